/*
 * Runs a mode where a tracked ball slides upward at ballSpeed. Each tap sends a resting ball
 * cruising up, adds framesPerTap fixed-update ticks of the background "play" animation, passes the
 * same tick count to LevelItemControl and plays the tap sound. The backgrounds are stacked end to
 * end upward as a ring, and ManagedFixedUpdate moves the ring forward as the camera passes the
 * current one. Collecting a safe colour switch records the continue point, and continueGame
 * teleports the ball back to it with that colour.
 */
using UnityEngine;
using Tether;

public class GameModeControllerControl : GameModeController, IManagedFixedUpdate
{
    [Header("Audio")]
    public ModeAudioModelClassic audioModel;

	[Header("Background Prefabs")]
	public GameObject[] activeBackgrounds;
	/// <summary>
	/// Height of each background, matched by index to activeBackgrounds; placeBackgrounds stacks
	/// them with these values, so both arrays need the same length.
	/// </summary>
	public float[] backgroundSizes;
	/// <summary>
	/// Distance added to the camera bound before the current background counts as passed and the
	/// ring is moved forward.
	/// </summary>
	public float backgroundBuffer = 5f;

    public float ballSpeed = 3f;
    /// <summary>
    /// Ticks added per tap, counted in fixed updates, to the background play animation and to
    /// LevelItemControl.
    /// </summary>
    public int framesPerTap = 30;

    public string stateIdle;
    public string statePlay;
	private Animator[] backgroundAnimators;
	private int activeBG;
	private float activeBGPos;
	private float activeBGSize;
	/// <summary>
	/// Remaining fixed-update ticks of background play animation; zero or less means the idle state
	/// is showing.
	/// </summary>
	private int updateTicks;

	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateStackVertMultipath();
	}

    public override bool tapStart(Vector2 inputPos)
	{
		// Without an active ball the tap is refused, and no movement, animation or sound happens.
		if (activeBall == null)
		{
			return false;
		}

		if (activeBall.getState() == ColorBall.BallState.Resting)
		{
			// Only a resting ball is sent cruising; taps while it moves only extend the animation
			// ticks.
			activeBall.cruiseTo(Vector3.up);
		}

		tickBackgrounds(framesPerTap);
		LevelItemControl.setUpdateTicks(framesPerTap);
		audioModel.Play(audioModel.tapBall, 0f);
		return true;
    }

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		setupBackgrounds();

		SettingsModel.checkCheckpoint(AppModel.Mode.Control, true);
	}

	public override void reset()
	{
		base.reset();
		setupBackgrounds();
	}

	private void setupBackgrounds()
	{
		// A mismatch is only logged; placeBackgrounds still indexes backgroundSizes by background
		// index.
		if (backgroundSizes.Length != activeBackgrounds.Length)
		{
			Debug.LogFormat("ERROR: Mismatches background sizes Background[{0}] vs Sizes[{1}]",
				activeBackgrounds.Length,
				backgroundSizes.Length
			);
		}

		backgroundAnimators = new Animator[activeBackgrounds.Length];
		for (int i=0; i<activeBackgrounds.Length; i++)
		{
			backgroundAnimators[i] = activeBackgrounds[i].GetComponent<Animator>();
			// At this point animators later in the array are still null and are skipped by
			// animateBackground.
			animateBackground(stateIdle);
            RepositionBackgroundGears(activeBackgrounds[i]);
		}

		// Stacking restarts from index 0 at height 0, and any pending play ticks are cleared.
		activeBG = 0;
        placeBackgrounds(activeBG, 0f);
		updateTicks = 0;
	}

	private void updateBackgrounds()
	{
        Vector2 camBounds = gameCamera.getVisibleBounds();
        // activeBGPos is the top edge of the current background. Once it is within
        // backgroundBuffer of camBounds.x, the next background becomes current and the ring is
        // restacked from that edge, so the passed one moves to the far end.
        if (activeBGPos <= camBounds.x + backgroundBuffer)
        {
            activeBG = (activeBG + 1) % activeBackgrounds.Length;
            placeBackgrounds(activeBG, activeBGPos);
        }

		// Counts play ticks down once per fixed update; reaching zero returns every background to
		// idle.
		if (updateTicks > 0)
		{
			updateTicks--;
			if (updateTicks <= 0)
			{
				animateBackground(stateIdle);
			}
		}
	}

	private void animateBackground(string state)
	{
		for (int i=0; i<backgroundAnimators.Length; i++)
		{
			if (backgroundAnimators[i] != null)
			{
				backgroundAnimators[i].Play(state);
			}
		}
	}

	private void tickBackgrounds(int ticks)
	{
		// Example with framesPerTap 30: from idle, a tap starts play and sets 30 ticks. A second
		// tap with 12 ticks left makes 42 without restarting the animation.
		if (updateTicks <= 0)
		{
			animateBackground(statePlay);
			updateTicks = ticks;
		}
		else
		{
			updateTicks += ticks;
		}
	}

	private void placeBackgrounds(int startIndex, float startPos)
	{
		float pos = startPos;
		int count = activeBackgrounds.Length;

		for (int i=0; i<count; i++)
		{
			// Example: sizes 10, 12 and 8 with startIndex 1 and startPos 20 put index 1 at 20,
			// index 2 at 32 and index 0 at 40, and activeBGPos becomes 32.
			int offset = (startIndex + i) % count;
			activeBackgrounds[offset].transform.position = Vector3.up * pos;
			pos += backgroundSizes[offset];
		}

		activeBGSize = backgroundSizes[startIndex];
		activeBGPos = activeBackgrounds[startIndex].transform.position.y + activeBGSize;
	}

    private void RepositionBackgroundGears(GameObject activeBg)
    {
        if (activeBg.transform.childCount < 0)
        {
            return;
        }
        for (int childIndex = 0; childIndex < activeBg.transform.childCount; childIndex++)
        {
            Transform gear = activeBg.transform.GetChild(childIndex);
            if(gear)
            {
                Vector3 gearPos = gear.transform.position;
                Vector3 gearPosInCam = gameCamera.getCamera().WorldToViewportPoint(gearPos);
                // Viewport x runs from 0 to 1 across the screen. A child at or beyond the 0.1 or
                // 0.9 line ends the whole pass for this background.
                if (gearPosInCam.x <= 0.1f || gearPosInCam.x >= 0.9f)
                {
                    return;
                }
                bool offScreenL = gearPosInCam.x < 0.5f;
                // A gear in the middle band is pushed to the nearer edge line. Even-indexed
                // children move a further 0.5 world units outward.
                gearPosInCam.x = offScreenL ? 0.1f : 0.9f;
                Vector3 gearPosWorld = gameCamera.getCamera().ViewportToWorldPoint(gearPosInCam);
                if (childIndex % 2 == 0)
                {
                    gearPosWorld.x += offScreenL ? -0.5f : 0.5f;
                }
                // Only x is taken from the projected point, so the gear keeps its height and
                // depth.
                gearPos.x = gearPosWorld.x;
                gear.transform.position = gearPos;
            }

        }
    }

    public override void trackBall(bool firstBall)
    {
        base.trackBall(firstBall);
        // After base tracking, the ball is given an upward slide at ballSpeed.
        activeBall.setSlideSpeed(Vector2.up, ballSpeed);
    }

	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);
	}

	/// <summary>
	/// Items spawned in endless play get no extra handling in this mode.
	/// </summary>
	public override void endlessItemSpawned(LevelItem item)
	{
	}

	public override void beginGame()
	{
		base.beginGame();

		hideFirstSwitcher();
	}

	private void hideFirstSwitcher()
	{
		// The layout model is preferred, and the level editor organizer is used only when there is
		// no layout model. With neither, the switcher stays visible.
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
			// Only the item directly after startItem has its switcher hidden.
			var item = itemManager.getNextItem(startItem);
			if (item != null)
			{
				item.hideSwitcher();
			}
		}
	}

    private void OnEnable()
    {
        ManagedUpdateController.registerFixedUpdate( this );
    }

    private void OnDisable()
    {
        ManagedUpdateController.unregisterFixedUpdate( this );
    }

    public void ManagedFixedUpdate()
	{
		updateBackgrounds();
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type)
		{
			case Collectible.Type.Star:
				FX.instance.spawnStars(item, false);
				audioModel.Play(audioModel.collectStar, 0f);
				break;

			case Collectible.Type.ColorSwitch:
				if (item.isSafe)
				{
					// Only safe colour switches update the continue point that continueGame reads.
					lastCollectedItem = item;
					lastSafeColor = activeBall.colorType;
					lastSafePos = item.transform.position;
				}
				break;

			default:
				break;
		}
	}

    public override void continueGame(LevelItem hitObstacle)
    {
        LevelItem.resetAllOnContinue();
        // The active ball is re-added only if it is absent, so repeated continues never duplicate
        // it.
        if (!activeBalls.Contains(activeBall))
        {
            activeBalls.Add(activeBall);
        }

		// Reads LevelLayoutModel.Instance directly, so continuing needs a layout model; the editor
		// organizer is not used here.
		Vector3 pos = LevelLayoutModel.Instance.getSafeLocation(lastSafePos, lastCollectedItem);
        activeBall.setColor(lastSafeColor);
		activeBall.teleport(pos);

		// The camera resumes tracking and snaps straight to the ball's new position.
		gameCamera.trackObject( activeBall.gameObject );
        gameCamera.snapToPosition(activeBall.mTransform.position);
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        itemSpawningStandard(game, item);
    }

    public override bool isNewPositionFurther(
        UnityEngine.Vector3 oldPos,
        UnityEngine.Vector3 newPos)
    {
        // No new position ever counts as further in this mode.
        return false;
    }
}
