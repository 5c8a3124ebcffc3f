/*
 * Runs an underwater mode. A drag turns the ball's thrust on and releasing turns it off, with
 * pooled bubble effects at the start of a drag and every bubblesFrequency drag updates. Each
 * ManagedUpdate centres a darkness overlay on the ball, grows its scale after a star and otherwise
 * shrinks it, and deepens its alpha with depth. The same update drives the propeller animation
 * from vertical speed and keeps the submarine on the ball in its colour. A safe colour switch
 * records the continue point; continuing rests the ball and clears nearby switchers. Kill triggers
 * stop ending the game once auto-tap starts, until reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// This controller positions background objects around the active ball.
/// </summary>
public class GameModeControllerDeepOcean : GameModeController, IManagedUpdate
{
	[Header("Audio")]
	public ModeAudioModelSummer audioModel;

	[Header("Tutorial")]
	public bool forceTutorial;
	private GameObject tutorialParent;
	public GameObject modeTutorialPrefab;

	[Header("Water Jump FX")]
	public GameObject jumpFXDefault;
	public bool updateBubbleColors;
	/// <summary>
	/// Offset passed to FollowTrackedObject when a bubble effect follows the ball's rigidbody.
	/// </summary>
	public Vector2 bubbleOffset;

	[Tooltip("Lower == More Bubbles")]
	public int bubblesFrequency = 6;

    [Header("Cave Overlay Prefabs")]
    public GameObject backgroundOverlay;
	/// <summary>
	/// Added to the overlay's uniform scale for each star update, capped at minMaxSightRadius.y.
	/// </summary>
	public float starScaleIncrease = 5f;
	/// <summary>
	/// Subtracted from the overlay scale on every ManagedUpdate without a star, floored at
	/// minMaxSightRadius.x.
	/// </summary>
	public float scaleFadeSpeed = 0.1f;

	/// <summary>
	/// x is the smallest overlay scale allowed and y the largest.
	/// </summary>
	public Vector2 minMaxSightRadius = new Vector2(5, 30);

	/// <summary>
	/// Overlay alpha at or above height zero; it rises by darknessAlphaScaleRate per unit of depth
	/// below zero, up to 1.
	/// </summary>
	public float caveDarknessPercentageStart = 0.6f;
	public float darknessAlphaScaleRate = 0.01f;

	private float caveDarknessPercentage = 1.0f;

	[Header("Submarine Prefabs and Settings")]
	public GameObject submarine;

	public bool updateSubColor;
	public Vector3 submarineOffsets;

	public Animator propAnimator;

	public float minAnimSpeed = 0.5f;
	public float maxAnimSpeed = 5.0f;

	private SpriteRecolor[] subColors;
	/// <summary>
	/// Last colour pushed to the submarine sprites, so recolouring runs only when the ball's colour
	/// changes.
	/// </summary>
	private ColorModel.Preset lastSubColor;
	/// <summary>
	/// Set by autoTapBall and cleared by reset; while it is true, shouldKillTriggerDeath reports
	/// false.
	/// </summary>
	private bool ignoreKillTriggers = false;
	/// <summary>
	/// Passed to the camera in assignCamera, so the camera moves downward.
	/// </summary>
	private Vector2 cameraDir = Vector2.down;

	private float currPropellorAnimSpeed = 0.5f;

    /// <summary>
    /// Fixed buffer of 8, created in activate. clearNearestSwitcher sees at most 8 overlaps and
    /// needs activate to have run first.
    /// </summary>
    private Collider2D[] hitCastResults;

	/// <summary>
	/// Set by itemCollected for a star and consumed by the next adjustSightRadius call, so several
	/// stars before one update count once.
	/// </summary>
	private bool starPickedUpThisFrame;

	/// <summary>
	/// Drag-update counter for bubbles; dragStart does not reset it, so the count carries over
	/// between drags.
	/// </summary>
	private int playBubblesFrame;


	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateOceanInvert();
	}

    public override void beginGame()
    {
        base.beginGame();
		if (submarine != null)
		{
			// updateSubmarine reads subColors when the colour changes and updateSubColor is set,
			// so beginGame must run before that happens.
			subColors = submarine.GetComponentsInChildren<SpriteRecolor>();
		}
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
		// Only depth below zero counts. Example with rate 0.01 and start 0.6: y = -20 gives alpha
		// 0.8, y = -50 gives 1.1 capped to 1, and any y above zero gives 0.6.
		float ballPositionY = activeBall.mTransform.position.y < 0 ? Mathf.Abs(activeBall.mTransform.position.y) : 0;

		caveDarknessPercentage = Mathf.Min((darknessAlphaScaleRate * ballPositionY) + caveDarknessPercentageStart, 1.0f);

		color.a = caveDarknessPercentage;
		sprite.color = color;
	}

	private void updatePropellorSpeed()
    {
		if (activeBall == null)
		{
			return;
		}

		if (propAnimator == null)
		{
			return;
		}

		var currBallVelocity = activeBall.mRB.velocity;
		// Only upward velocity counts, measured against thrustSpeedMin. Lerp clamps the ratio to
		// 0..1, so with min 0.5 and max 5 a ratio of 0.5 gives 2.75, and sinking gives 0.5.
		float currBallSpeed = currBallVelocity.y;
        float maxBallSpeed = activeBall.thrustSpeedMin;

		currPropellorAnimSpeed = Mathf.Max(minAnimSpeed, Mathf.Lerp(minAnimSpeed, maxAnimSpeed, currBallSpeed / maxBallSpeed));
        propAnimator.SetFloat("PropSpeed", currPropellorAnimSpeed);
    }

	private void updateSubmarine()
    {
		if (activeBall == null)
		{
			return;
		}
		if (submarine == null)
		{
			return;
		}

		submarine.transform.position = activeBall.transform.position + submarineOffsets;
		// Position follows the ball on every update, but colour is pushed only on a change and
		// only when updateSubColor is set.
		if (activeBall.colorType != lastSubColor && updateSubColor)
		{
			lastSubColor = activeBall.colorType;

			if (subColors.Length > 0)
			{
				foreach(var sub in subColors)
				{
					sub.adoptColor(lastSubColor);
				}
			}
		}
	}

	private void activateSubmarine(bool active)
    {
		// Requires submarine to be assigned; reset, unTrackBall and continueGame call this.
		submarine.gameObject.SetActive(active);
    }

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		warmupPrefabs();

        if (hitCastResults == null)
        {
            // Allocated once and reused on later activations.
            hitCastResults = new Collider2D[8];
        }
		viewTutorial();
	}

	protected override void warmupPrefabs()
	{
		base.warmupPrefabs();
		// Two bubble effect instances are created in the pool before any drag.
		prefabPool.warmup(jumpFXDefault, 2);
	}

	public override void reset()
	{
		base.reset();
		ignoreKillTriggers = false;
		activateSubmarine(true);
	}

	public override void autoTapBall()
	{
		base.autoTapBall();

		// Once auto-tapping starts, kill triggers no longer end the game until reset clears the
		// flag.
		ignoreKillTriggers = true;
	}

	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
	{
        return !ignoreKillTriggers;
	}

	public override bool unTrackBall(ColorBall ball)
	{
		// The submarine is hidden before the base untracks the ball.
		activateSubmarine(false);
        return base.unTrackBall(ball);
	}

    private void clearNearestSwitcher(LevelItem fromItem)
    {
        // Remove collectibles in within range
        Vector3 ballPos = activeBall.getPosition();
		Vector2 ballPos2 = new Vector2(ballPos.x, ballPos.y);
        float radius = 1.0f;
        LayerMask layerMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
        // Only obstacle-layer colliders within radius 1 of the ball count, and at most 8 of them.
        int hits = Physics2D.OverlapCircleNonAlloc(ballPos2, radius, hitCastResults, layerMask);
        if (hits > 0)
        {
            for (int i = 0; i < hits; i++)
            {
                Collider2D collider = hitCastResults[i];
                CollectibleTrigger trigger = collider.GetComponent<CollectibleTrigger>();
                if (trigger != null)
                {
                    Collectible item = trigger.parent;
                    // Each colour switch found is despawned and has autoSpawn turned off.
                    if (item.type == Collectible.Type.ColorSwitch)
                    {
                        item.despawnItem();
                        item.autoSpawn = false;
                    }
                }
            }
        }

        // Hide the switcher on the level item we're moving away from
        if (fromItem != null)
        {
			// Switchers within the ball's size plus 0.5 are disabled, but only on ocean or gravity
			// items; other item types are left alone.
			float padding = 0.5f;
            if (fromItem is LevelItemOcean)
            {
                ((LevelItemOcean)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize() + padding);
            }
            else if (fromItem is LevelItemGravity)
            {
                ((LevelItemGravity)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize() + padding);
            }
        }
    }

    private LevelItem findNextItem(LevelItem fromItem)
    {
        LevelItem newItem = null;

        ILevelItemManager itemManager = null;
        if (LevelLayoutModel.Instance != null)
        {
            itemManager = LevelLayoutModel.Instance;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            itemManager = LevelEditorOrganizer.Instance;
        }

        if (itemManager != null)
        {
            LevelItem item = fromItem;
            // Walks forward from fromItem to the first ocean, gravity or end item, skipping
            // others. Returns null if the chain ends first.
            do
            {
                item = itemManager.getNextItem(item);
                if (item == null) break;
                if (item is LevelItemOcean ||
                    item is LevelItemGravity ||
                    item is LevelItemEnd)
                {
                    newItem = item;
                }
            }
            while (newItem == null);

            if (newItem != null) return newItem;
        }
        return null;
    }

    public override void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);
        // The camera moves down and its kill is enabled; autoTapRepeat disables it again.
        cam.setMoveDirection(cameraDir);
		cam.enableKill();
    }

	private void viewTutorial()
    {
		if (modeTutorialPrefab != null)
		{
			// The tutorial is created when forced, or when the checkpoint check returns false.
			if (forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.DeepOcean, true))
			{
				tutorialParent = Instantiate(modeTutorialPrefab);
			}
		}
	}

	public override void updateModeTitles()
	{
		// Endless play deactivates existing titles and shows a new endless title with empty text
		// and level 0 at the start item's title position.
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			if (modeTitleStart != null)
			{
				modeTitleStart.gameObject.Deactivate();
			}

			if (modeTitleEnd != null)
			{
				modeTitleEnd.gameObject.Deactivate();
			}

			if (endlessTitlePrefab != null)
			{
				GameObject titleObj = Instantiate(endlessTitlePrefab);
				modeTitleStart = titleObj.GetComponent<ModeTitleView>();
				modeTitleStart.show(string.Empty, 0);

				if (startItem != null)
				{
					startItem.hideTitle();
					modeTitleStart.transform.position = startItem.getTitlePosition();
				}
			}
		}
		else if (levelTitlePrefab != null)
		{
			// In level play, start and end titles are built from levelTitlePrefab when enabled and
			// otherwise deactivated; with no levelTitlePrefab nothing changes.
			if (showTitleStart)
			{
				GameObject titleStart = Instantiate(levelTitlePrefab);
				modeTitleStart = titleStart.GetComponent<ModeTitleView>();
				modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
				if (startItem != null)
				{
					startItem.hideTitle();
					modeTitleStart.transform.position = startItem.getTitlePosition();
				}
			}
			else if(modeTitleStart != null)
			{
				modeTitleStart.gameObject.Deactivate();
			}

			if (showTitleEnd)
			{
				GameObject titleEnd = Instantiate(levelTitlePrefab);
				modeTitleEnd = titleEnd.GetComponent<ModeTitleView>();
				modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
				if (endItem != null)
				{
					modeTitleEnd.transform.position = endItem.getTitlePosition();
				}
			}
			else if (modeTitleEnd != null)
			{
				modeTitleEnd.gameObject.Deactivate();
			}
		}
	}

	public override void trackBall(bool firstBall)
	{
		base.trackBall(firstBall);

		// A newly tracked ball starts in the resting state.
		activeBall.setResting();
	}

    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        switch (item.type)
        {
            case Collectible.Type.Star:
				// Stars only raise a flag here; the sight radius grows on the next ManagedUpdate.
				starPickedUpThisFrame = true;
                break;
            case Collectible.Type.ColorSwitch:
                if (item.isSafe)
                {
                    lastCollectedItem = item;
                    lastSafeColor = activeBall.colorType;
                    lastSafePos = item.transform.position;
                }
                break;
            default:
                break;
        }
    }

    public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
    {
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
            // Example: top score 200 with endlessContinueScoreTarget 50 gives 100, so a score of
            // 120 qualifies if endlessContinueMinScore is at most 120.
            if (game.score >= endlessContinueMinScore && game.score >= ((topScore * endlessContinueScoreTarget) * 0.01f))
            {
                return true;
            }
        }
        else
        {
			// Progress is measured from the last safe switch collected, or from the obstacle hit
			// when none has been collected. It is compared with the target as a percentage: a
			// target of 40 needs progress of at least 0.4.
			float progress = 0f;
			if (lastCollectedItem != null)
			{
				progress = LevelLayoutModel.Instance.calculateItemProgress(lastCollectedItem);
			}
			else
			{
				progress = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
			}
			
			if (game.score >= levelContinueMinScore && progress >= ((float)levelContinueScoreTarget * 0.01f))
            {
                return true;
            }
        }
        return false;
    }

    public override Vector3 getSafeLocation(LevelItem hitObstacle)
    {
        // Passes lastSafePos together with the obstacle hit.
        return LevelLayoutModel.Instance.getSafeLocation(lastSafePos, hitObstacle);
    }

    public override void continueGame(LevelItem hitObstacle)
    {
        base.continueGame(hitObstacle);
        // After the base continue, the ball rests. Switchers near it are cleared starting from the
        // last collected switch, or from the hit obstacle when there is none.
        activeBall.setResting();
        LevelItem prevItem = lastCollectedItem;
        if(prevItem == null)
        {
            prevItem = hitObstacle;
        }
        clearNearestSwitcher(prevItem);
		activateSubmarine(true);
    }

	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
    {
        if (activeBall != null)
        {
			// Thrust stays on from drag start until dragEnd; bubbles and tap FX are spawned once
			// here.
			activeBall.setThrustActive(true);
			spawnTapFX(activeBall);
            activeBall.startSimulation();

			playBubblesEffect(obj);
        }
        return true;
    }

	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		// Example with bubblesFrequency 6: the counter climbs 0 to 5 over updates. The update that
		// finds 5 spawns bubbles and tap FX and resets it to 0, so a burst comes every sixth
		// update.
		if (playBubblesFrame % bubblesFrequency == bubblesFrequency - 1)
        {
			playBubblesFrame = 0;
			// Spawn FX on Ball
			if (activeBall != null)
			{
				playBubblesEffect(obj);
				spawnTapFX(activeBall);
			}
			return true;
		}

		playBubblesFrame++;

		return true;
	}

    public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
    {
		if (activeBall != null)
        {
			activeBall.setThrustActive(false);
        }
        return true;
    }

	private void playBubblesEffect(GameObject obj = null)
	{
		// Spawn drag FX from pool
		if (jumpFXDefault != null)
		{
			GameObject spawnInstance = null;
			if (spawnInstance == null)
			{
				spawnInstance = prefabPool.getInstance( jumpFXDefault );
			}
			if (spawnInstance != null)
			{
				FollowTrackedObject follow = spawnInstance.GetComponent<FollowTrackedObject>();
				if (follow != null)
				{
					Vector2 ballVel = activeBall.getVelocity();
					// Vertical velocity is forced to at most -0.1, so the velocity handed on
					// always points downward even when the ball rises or is still.
					if (ballVel.y > -0.1f)
					{
						ballVel.y = -0.1f;
					}
					follow.setParent(activeBall.mRB, ballVel, bubbleOffset);
					if (updateBubbleColors)
					{
						updateBubblesColor(spawnInstance, activeBall.getColor());
					}
				}
				else
				{
					Transform trans = spawnInstance.transform;
					// Without FollowTrackedObject, the effect is parented to the ball at its
					// centre and rotated so its up axis points along the clamped velocity.
					trans.SetParent(activeBall.mTransform, false);
					trans.localPosition = Vector3.zero;

					Vector2 ballVel = activeBall.mRB.velocity;
					if (ballVel.y > -0.1f)
					{
						ballVel.y = -0.1f;
					}
					Vector2 normVel = ballVel.normalized;
					float angle = Vector2.SignedAngle(Vector2.up, normVel);
					trans.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
					if (updateBubbleColors)
					{
						updateBubblesColor(spawnInstance, activeBall.getColor());
					}
				}
			}
		}
	}

	private void updateBubblesColor(GameObject bubbles, Color newColor)
	{
		var particleSys = bubbles.GetComponentsInChildren<ParticleSystem>();
		if (particleSys != null)
		{
			foreach (var particle in particleSys)
			{
				ParticleSystem.MainModule texMod = particle.main;
				texMod.startColor = newColor;
				// The system is stopped, cleared and restarted so particles in the old colour
				// disappear, then one particle is emitted at once.
				particle.Stop();
				particle.Clear();
				particle.Play();
				particle.Emit(1);
			}
		}
	}

    public override IEnumerator autoTapRepeat(ColorBall ball)
    {
        float autoTapRepeatTime = 0.5f;
        WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);

        // Disables the camera kill and stops the ball. Then thrust alternates on and off every 0.5
        // seconds until autoTapActive is false or the given ball is null.
        autoTapActive = true;

        if (gameCamera != null)
        {
            gameCamera.disableKill();
        }

		// Stop ball velocity
		if (ball != null)
		{
			ball.mRB.velocity = Vector3.zero;
		}

        while (autoTapActive)
        {
            if (ball != null)
            {
                activeBall.setThrustActive(true);
				spawnTapFX(activeBall);
                activeBall.startSimulation();
                yield return tapWait;
                activeBall.setThrustActive(false);
                yield return tapWait;
            }
            else
            {
                break;
            }
        }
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
		// Runs every frame. The position, cave, propeller and submarine steps return early without
		// a ball or their object, but adjustSightRadius needs backgroundOverlay assigned.
		positionOverlay(activeBall);
		adjustSightRadius();
		updateCavePercentage();
		updatePropellorSpeed();
		updateSubmarine();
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
		// Scale is read from x and written to all three axes.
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
		// Example with starScaleIncrease 5 and scaleFadeSpeed 0.1: a star lifts scale 10 to 15,
		// then each update without a star lowers it by 0.1 down to 5.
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
}
