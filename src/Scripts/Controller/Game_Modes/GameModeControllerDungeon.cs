/*
 * Extends the tower mode with a darkness overlay around the ball. Each ManagedUpdate centres the
 * overlay on the ball, grows its scale when a star was collected since the last update and
 * otherwise shrinks it, and raises its alpha with depth below zero. The camera moves down with
 * sprite lighting enabled, and stacking uses the inverted multipath layout.
 */
using UnityEngine;
using Tether;

/// <summary>
/// This controller positions background objects around the active ball.
/// </summary>
public class GameModeControllerDungeon : GameModeControllerTower, IModeEventGameDelegate, IBoostGameDelegate, IBallWalkingDelegate, IManagedUpdate
{
    [Header("Cave Overlay Prefabs")]
    public GameObject backgroundOverlay;
    public float starScaleIncrease = 5f;
    public float scaleFadeSpeed = 0.1f;

    public Vector2 minMaxSightRadius = new Vector2(5, 30);

    public float caveDarknessPercentageStart = 0.6f;
    public float darknessAlphaScaleRate = 0.01f;

    private float caveDarknessPercentage = 1.0f;

	private bool starPickedUpThisFrame;

	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateStackVertMultipathInverted();
	}

    public override void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);
        gameCamera.setMoveDirection(Vector3.down);
        cam.enableSpriteLighting(true);
    }

    private void updateCavePercentage()
    {
		if (activeBall == null)
		{
			return;
		}

		if (backgroundOverlay == null)
		{
			return;
		}

		SpriteRenderer sprite = backgroundOverlay.GetComponent<SpriteRenderer>();
		if (sprite == null)
		{
			return;
		}

		Color color = sprite.color;
		// Example with rate 0.01 and start 0.6: y = -30 gives alpha 0.9, heights at or above zero
		// keep 0.6, and the result never exceeds 1.
		float ballPositionY = activeBall.mTransform.position.y < 0 ? Mathf.Abs(activeBall.mTransform.position.y) : 0;

		caveDarknessPercentage = Mathf.Min((darknessAlphaScaleRate * ballPositionY) + caveDarknessPercentageStart, 1.0f);

		color.a = caveDarknessPercentage;
		sprite.color = color;
	}

    private void OnEnable()
    {
        ManagedUpdateController.registerUpdate(this);
    }

    private void OnDisable()
    {
        ManagedUpdateController.unregisterUpdate(this);
    }

    public void ManagedUpdate()
    {
		positionOverlay(activeBall);
		// adjustSightRadius runs even without a ball, and it needs backgroundOverlay assigned.
		adjustSightRadius();
		updateCavePercentage();
	}

	private void positionOverlay(ColorBall ball)
    {
		if (backgroundOverlay == null)
		{
			return;
		}

		if (ball == null)
		{
			return;
		}

		backgroundOverlay.transform.position = ball.transform.position;
	}

	private void increaseSightRadius()
	{
		float scale = backgroundOverlay.transform.localScale.x;
		scale += starScaleIncrease;
		if (scale >= minMaxSightRadius.y)
		{
			scale = minMaxSightRadius.y;
		}
		backgroundOverlay.transform.localScale = new Vector3(scale, scale, scale);
	}

    private void reduceSightRadius()
    {
        float scale = backgroundOverlay.transform.localScale.x;
        scale -= scaleFadeSpeed;
        if (scale <= minMaxSightRadius.x)
        {
            scale = minMaxSightRadius.x;
        }
        backgroundOverlay.transform.localScale = new Vector3(scale, scale, scale);
    }

    private void adjustSightRadius()
    {
        // Several stars collected before one update give a single increase of starScaleIncrease,
        // capped at minMaxSightRadius.y.
        if (starPickedUpThisFrame)
        {
            increaseSightRadius();
            starPickedUpThisFrame = false;
        }
        else
        {
            reduceSightRadius();
        }
    }

    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // Only stars are handled. Other collectibles, colour switches included, do nothing here,
        // and the base handling is not called.
        switch (item.type)
        {
            case Collectible.Type.Star:
                starPickedUpThisFrame = true;
                break;
            default:
                break;
        }
    }
}
