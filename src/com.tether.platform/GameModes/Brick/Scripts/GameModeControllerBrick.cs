/*
 * Runs the brick-breaking game mode. A drag-driven paddle launches balls at bricks, and broken
 * bricks drop stars or powerups that resize the paddle, change ball speed, add balls, or fire
 * rockets, bombs and lasers. Hit callbacks from balls, bricks and weapons do not break bricks
 * directly: they queue them in killBricks. The managed late update drains that queue once per
 * frame, breaks each brick, spawns its drop, and completes the level when the count of bricks to
 * clear reaches zero. reset recounts those bricks, marks bricks that hold a forced powerup, and
 * picks the random powerup table, while a per-frame audio offset staggers sounds when several
 * bricks are hit together.
 */
using UnityEngine;
using UnityEngine.Sprites;
using System;
using System.Collections;
using System.Collections.Generic;
using Tether;
using CollectibleType = Tether.Collectible.Type;

public class GameModeControllerBrick : GameModeController, ICollideGameDelegate, IMultiBallGameDelegate, IBallSpeedDelegate, IPowerupGameDelegate, IManagedLateUpdate
{
	/// <summary>
	/// Assigned in init before base.init runs, so it refers to the most recently initialized
	/// controller of this mode.
	/// </summary>
	public static GameModeControllerBrick instance;

	#region Inspector

	[Header ("Audio")]
	public ModeAudioModelBrick audioModel;
	/// <summary>
	/// Stored by prepareTimer; in this mode it is only used to zero the score.
	/// </summary>
	private GameTimerView timerView;
	[Header("Tutorial")]
	public bool forceTutorial = false;
	public GameObject modeTutorialPrefab;
	/// <summary>
	/// Created from modeTutorialPrefab by viewTutorial; modeTutorial is its AlertDialog, which is
	/// hidden when a drag launches a resting ball.
	/// </summary>
	private GameObject tutorialParent;
	private AlertDialog modeTutorial;

    /// <summary>
    /// Speed added to ballSpeedBase for each speed step: step n uses index n-1, and steps beyond
    /// the array length are clamped to its last entry.
    /// </summary>
    public float[] ballSpeedupSteps;
    public float paddleWidth = 1f;
    /// <summary>
    /// Paddle widths for grow steps; step n uses index n-1 in getPaddleWidth, with the shrink array
    /// used the same way for negative steps.
    /// </summary>
    public float[] paddleWidthGrow;
	public float[] paddleWidthShrink;
	/// <summary>
	/// Min and max seconds of random spacing added between successive brick sounds within one
	/// frame.
	/// </summary>
	public Vector2 multiBrickAudioDelays = new Vector2(0.05f, 0.2f);

	[Header ("Camera Settings")]
	public float cameraStartEndPosition = 0.5f;
	public float cameraFitWidth = 8f;
	/// <summary>
	/// Vertical world range the fixed camera frames; with the defaults the frame is 13 units tall
	/// and centred at y = 3.5.
	/// </summary>
	public Vector2 cameraFitYMinMax = new Vector2(-3f, 10f);

	[Header ("Ball Settings")]
	public Vector3 ballStartOffset = new Vector3(0f, 0.5f, 0f);
	public Vector3 ballStartDir = new Vector3(0.707f, 0.707f, 0f);
	/// <summary>
	/// Base ball speed at 0% and 100% start item difficulty, interpolated in setupStartItem.
	/// </summary>
	public Vector2 ballSpeedMinMax = new Vector2(8f, 10f);

	/// <summary>
	/// Overwritten in setupStartItem from the start item's difficulty; getSpeedForStep adds
	/// speed-up steps on top of it.
	/// </summary>
	private float ballSpeedBase = 8f;
	/// <summary>
	/// The slow powerup passes ballSlowdownSpeed and ballSlowdownTime to each ball, and the fast
	/// powerup passes ballSpeedupTime as the step duration.
	/// </summary>
	public float ballSlowdownTime = 4f;
	public float ballSlowdownSpeed = 2f;
	public float ballSpeedupTime = 6f;

	[Header ("Padding Settings")]
	public Vector3 paddleLimits = new Vector3 (8f, 0f, 0f);

	[Header ("Stars & Powerups")]
	public CollectibleType[] randomPowerups;
	public float[] randomWeights;
	private CollectibleType[] randomPowerupsCurrent;
	private float[] randomWeightsCurrent;
	public GameObject powerupPrefabGrow;
	public GameObject powerupPrefabShrink;
	public GameObject powerupPrefabFast;
	public GameObject powerupPrefabSlow;
	public GameObject powerupPrefabMultiball;
	public GameObject powerupPrefabShooter;
	public GameObject powerupPrefabMagnet;
	public GameObject powerupPrefabSpike;
	public GameObject powerupPrefabRocket;
	public GameObject powerupPrefabBomb;
	public GameObject powerupPrefabLaserCross;
	public GameObject powerupPrefabLaserHorizontal;
	public GameObject powerupPrefabLaserVertical;
	public GameObject powerupPrefabPhoenix;
	public GameObject powerupPrefabSwitch;
	public GameObject powerupPrefabReset;

    /// <summary>
    /// Set to now plus spikePowerupTime when a spike ball activates; triggerPowerupReset treats any
    /// positive value as a spike still running and zeroes it.
    /// </summary>
    private float spikeActiveUntil;
    public float spikePowerupTime = 10f;
    public float spikeSpeed = 10f;
    public GameObject spikeBallPrefab;
	public GameObject rocketPrefab;
	public GameObject bombPrefab;
	public GameObject laserCrossPrefab;
	public GameObject laserHorizontalPrefab;
	public GameObject laserVerticalPrefab;
	public GameObject brickContainsPowerupPrefab;
	public GameObject brickContainsRocketPrefab;
	public GameObject brickContainsBombPrefab;
	/// <summary>
	/// Seconds a ball-hit bomb brick waits before destroyBrickOnDelay forces it to break.
	/// </summary>
	public float bombBrickExplodeDelay = 0.5f;
	[Tooltip("First value = starting chance to spawn a spike from a brick, Second value = final % chance to spawn a spike from a brick")]
    public Vector2 powerupChance = new Vector2(0f, 10f);
	[Tooltip("Time to ramp from powerupChange Min to Max, following the curve below (linear if no curve)")]
    public float powerupChanceRampTime = 60f;
	/// <summary>
	/// When present, reshapes the 0..1 ramp fraction before it interpolates powerupChance.
	/// </summary>
	public AnimationCurve powerupChanceRamp;
	/// <summary>
	/// When true, every random powerup spawn restarts the ramp clock, so the chance drops back to
	/// its starting value.
	/// </summary>
	public bool powerupChanceReset = false;
    /// <summary>
    /// Start of the chance ramp. It is reset on level reset and whenever a drag launches a resting
    /// ball.
    /// </summary>
    private float lastPowerupTime;

	public bool recolorBrickBreak = true;
	[Header ("Visual FX")]
	public GameObject brickBreakPrefab;
	public GameObject powerupLostPrefab;
	public GameObject phoenixEffectPrefab;

	#endregion

	#region Instance Variables

	/// <summary>
	/// Bricks whose hits reached breaking during this frame. Callers check Contains before adding,
	/// and ManagedLateUpdate breaks and clears them.
	/// </summary>
	private List<LevelItemBrick> killBricks;
	/// <summary>
	/// Bomb bricks hit by a normal ball that are waiting out their explode delay. The routines are
	/// kept per brick so clearDelayedBricks can stop them on fail or continue.
	/// </summary>
	private List<LevelItemBrick> delayKillBricks;
	private Dictionary<LevelItemBrick, Coroutine> delayKillRoutines = new Dictionary<LevelItemBrick, Coroutine> ();
	private List<GameObject> activePowerups;
	/// <summary>
	/// Glow instance from the pool for each brick gameObject that holds a forced powerup; it is
	/// released when the brick breaks or the level resets.
	/// </summary>
	private Dictionary<GameObject, GameObject> brickGlows;
	private LevelItemStartBrick startItemBrick;
	/// <summary>
	/// Bricks still needed to finish, and the total counted in reset; boundary and internal
	/// boundary bricks are excluded from both.
	/// </summary>
	private int bricksRemain;
	private int bricksMax;
	/// <summary>
	/// Growing offset for brick sounds queued in the current frame; it is reset to zero at the end
	/// of each ManagedLateUpdate.
	/// </summary>
	private float bricksHitAudioDelay;

	#endregion

	#region Init

	/// <summary>
	/// Sets the static instance, creates the brick and powerup collections, then registers this
	/// controller as the delegate for all bricks so their hit callbacks land here.
	/// </summary>
	protected override void init()
	{
		instance = this;
		base.init ();

		killBricks = new List<LevelItemBrick> (4);
		delayKillBricks = new List<LevelItemBrick> (4);
		brickGlows = new Dictionary<GameObject, GameObject> ();
		activePowerups = new List<GameObject> ();
		LevelItemBrick.setAllDelegates (this);
	}

	/// <summary>
	/// Registration ties ManagedLateUpdate, and so all brick breaking, to this component being
	/// enabled.
	/// </summary>
	private void OnEnable()
	{
		ManagedUpdateController.registerLateUpdate(this);
	}

	private void OnDisable()
	{
		ManagedUpdateController.unregisterLateUpdate(this);
	}


	/// <summary>
	/// Warms the pool before the tutorial is shown, so the first drops do not instantiate mid-game.
	/// </summary>
	public override void activate( IGameControllerDelegate newDel, ColorSwitchCamera cam )
	{
		base.activate ( newDel, cam );
		warmupPrefabs ();
		viewTutorial();
	}
	/// <summary>
	/// Shows the tutorial only when a prefab is assigned and either forceTutorial is set or the
	/// Brick checkpoint has not been recorded. If no UI parent is known, one is looked up by the
	/// "UI Parent" tag; if that also fails, the dialog is parented to the scene root.
	/// </summary>
	private void viewTutorial()
	{
		if( modeTutorialPrefab != null )
		{
			if(forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Brick))
			{
				tutorialParent = GameObject.Instantiate(modeTutorialPrefab) as GameObject;

				if (UIParent == null) {
					GameObject uiParent = GameObject.FindGameObjectWithTag ("UI Parent");

					if (uiParent != null) {
						UIParent = uiParent.transform;
					}
				}

				tutorialParent.transform.SetParent( UIParent, false );
				modeTutorial = tutorialParent.GetComponent<AlertDialog>();
			}
		}
	}

	/// <summary>
	/// Break and lost-powerup effects get four instances because several bricks can break, or
	/// several powerups vanish, in the same frame; every other prefab gets one.
	/// </summary>
	protected override void warmupPrefabs()
	{
		base.warmupPrefabs ();

		prefabPool.warmup (brickBreakPrefab, 4);
		prefabPool.warmup (powerupLostPrefab, 4);
		prefabPool.warmup (powerupPrefabGrow, 1);
		prefabPool.warmup (powerupPrefabShrink, 1);
		prefabPool.warmup (powerupPrefabFast, 1);
		prefabPool.warmup (powerupPrefabSlow, 1);
		prefabPool.warmup (powerupPrefabMultiball, 1);
		prefabPool.warmup (powerupPrefabShooter, 1);
		prefabPool.warmup (powerupPrefabMagnet, 1);
		prefabPool.warmup (powerupPrefabSpike, 1);
		prefabPool.warmup (powerupPrefabRocket, 1);
		prefabPool.warmup (powerupPrefabBomb, 1);
		prefabPool.warmup (powerupPrefabLaserCross, 1);
		prefabPool.warmup (powerupPrefabLaserHorizontal, 1);
		prefabPool.warmup (powerupPrefabLaserVertical, 1);
		prefabPool.warmup (powerupPrefabPhoenix, 1);
		prefabPool.warmup (powerupPrefabSwitch, 1);
		prefabPool.warmup (powerupPrefabReset, 1);
		prefabPool.warmup (spikeBallPrefab, 1);
		prefabPool.warmup (rocketPrefab, 1);
		prefabPool.warmup (bombPrefab, 1);
		prefabPool.warmup (laserCrossPrefab, 1);
		prefabPool.warmup (laserHorizontalPrefab, 1);
		prefabPool.warmup (laserVerticalPrefab, 1);
		prefabPool.warmup (brickContainsPowerupPrefab, 1);
		prefabPool.warmup (brickContainsRocketPrefab, 1);
		prefabPool.warmup (brickContainsBombPrefab, 1);
		prefabPool.warmup (phoenixEffectPrefab, 1);
	}

	/// <summary>
	/// Deactivates every pooled instance of the star schedule prefabs and of all powerup, weapon,
	/// glow and phoenix prefabs, so nothing from the previous attempt stays visible after reset.
	/// </summary>
	private void cleanupPrefabs()
	{
		foreach (StarScheduleEntry starEntry in starSchedule) {
			prefabPool.deactivateAll (starEntry.prefab);
		}

		prefabPool.deactivateAll (powerupPrefabGrow);
		prefabPool.deactivateAll (powerupPrefabShrink);
		prefabPool.deactivateAll (powerupPrefabFast);
		prefabPool.deactivateAll (powerupPrefabSlow);
		prefabPool.deactivateAll (powerupPrefabMultiball);
		prefabPool.deactivateAll (powerupPrefabShooter);
		prefabPool.deactivateAll (powerupPrefabMagnet);
		prefabPool.deactivateAll (powerupPrefabSpike);
		prefabPool.deactivateAll (powerupPrefabRocket);
		prefabPool.deactivateAll (powerupPrefabBomb);
		prefabPool.deactivateAll (powerupPrefabLaserCross);
		prefabPool.deactivateAll (powerupPrefabLaserHorizontal);
		prefabPool.deactivateAll (powerupPrefabLaserVertical);
		prefabPool.deactivateAll (powerupPrefabPhoenix);
		prefabPool.deactivateAll (powerupPrefabSwitch);
		prefabPool.deactivateAll (powerupPrefabReset);
		prefabPool.deactivateAll (spikeBallPrefab);
		prefabPool.deactivateAll (rocketPrefab);
		prefabPool.deactivateAll (bombPrefab);
		prefabPool.deactivateAll (laserCrossPrefab);
		prefabPool.deactivateAll (laserHorizontalPrefab);
		prefabPool.deactivateAll (laserVerticalPrefab);
		prefabPool.deactivateAll (brickContainsPowerupPrefab);
		prefabPool.deactivateAll (brickContainsRocketPrefab);
		prefabPool.deactivateAll (brickContainsBombPrefab);
		prefabPool.deactivateAll (phoenixEffectPrefab);
	}

	/// <summary>
	/// Locks the camera to a fixed frame. With defaults of width 8 and Y range -3..10, the frame
	/// height is 13 and the centre offset y is -3 + 6.5 = 3.5.
	/// </summary>
	public override void assignCamera( ColorSwitchCamera cam )
	{
		base.assignCamera (cam);
		gameCamera.enableBoundary (false);

		gameCamera.fixedFrameWidth = cameraFitWidth;
		gameCamera.fixedFrameHeight = cameraFitYMinMax.y - cameraFitYMinMax.x;
		gameCamera.fixedOffset = new Vector3 (0, cameraFitYMinMax.x + (gameCamera.fixedFrameHeight * 0.5f), 0);
		gameCamera.setTrackingStyle (ColorSwitchCamera.TrackingStyle.Fixed);
		gameCamera.requestBoundaryUpdate();
	}

	/// <summary>
	/// Keeps the view and zeroes its score; a null view is accepted and simply skipped.
	/// </summary>
	public override void prepareTimer(GameTimerView newTimerView)
	{
		timerView = newTimerView;

		if( timerView != null )
		{
			timerView.setScore( 0, false );
		}
	}

	/// <summary>
	/// Writes startColor from the start item's endlessForceSwitch, or Blue when there is no start
	/// item, then returns whatever getStartColorNoLookAhead derives from it.
	/// </summary>
	protected override ColorModel.Preset getStartColorWithLookAhead()
	{
		// always set from start item, it knows best
		if( startItem != null )
		{
			startColor = startItem.endlessForceSwitch;
		}
		else
		{
			startColor = ColorModel.Preset.Blue;
		}
		return getStartColorNoLookAhead ();
	}
		

	#endregion

	#region Level Reset

	/// <summary>
	/// Reparented under this controller with local values kept, so the glow stops following its
	/// brick and returns to a neutral place.
	/// </summary>
	private void releaseBrickGlow( GameObject glow )
	{
		glow.Deactivate();
		glow.transform.SetParent (transform, false);
	}

	/// <summary>
	/// Releases glows before the lists are cleared and pooled objects deactivated, then walks every
	/// active brick. Boundary bricks are neither reset nor counted, and internal boundaries are
	/// reset but not counted. Any brick with forcePowerup gets a glow: the rocket or bomb glow when
	/// its only allowed type is that one, and the generic glow otherwise.
	/// </summary>
	public override void reset()
	{
		base.reset ();

		resetModeTitles ();

		foreach (KeyValuePair<GameObject, GameObject> kv in brickGlows) {
			releaseBrickGlow (kv.Value);
		}
		brickGlows.Clear ();

		cleanupPrefabs ();

		activePowerups.Clear ();
		bricksMax = 0;

		foreach( LevelItemBrick brick in LevelItemBrick.ActiveBricks )
		{
			brick.setupDelegate (this);

			// don't count boundaries
			if( !brick.isBoundary ) {
				if( !brick.isInternalBoundary ) {
					bricksMax++;
				}
				brick.reset ();
			}

			if( brick.forcePowerup ) {
				
				GameObject glowPrefab;

				if (brick.limitPowerupTypes != null && brick.limitPowerupTypes.Length == 1 && brick.limitPowerupTypes [0] == CollectibleType.BrickPowerupRocket) {
					glowPrefab = brickContainsRocketPrefab;
				} else if (brick.limitPowerupTypes != null && brick.limitPowerupTypes.Length == 1 && brick.limitPowerupTypes [0] == CollectibleType.BrickPowerupBomb) {
					glowPrefab = brickContainsBombPrefab;
				} else {
					glowPrefab = brickContainsPowerupPrefab;
				}

				if( glowPrefab != null )
				{
					GameObject glow = prefabPool.getInstance (glowPrefab);
					if (glow != null) {
						brick.addPowerupGlow (glow.transform);
						brickGlows[brick.gameObject] = glow;
					}
				}

			}
		}

		// Both counters start equal, so shouldContinue reads 0% cleared at level start.
		bricksRemain = bricksMax;

		// Restarts the random-spike chance ramp from its starting value.
		lastPowerupTime = TimeModel.Instance.timeSinceLoad (TimeModel.Channel.Level);

        if (startItemBrick != null && startItemBrick.overrideRandomPowerups)
        {
            randomPowerupsCurrent = startItemBrick.randomPowerups;
            randomWeightsCurrent = startItemBrick.randomWeights;
        }
        else
        {
            randomPowerupsCurrent = randomPowerups;
            randomWeightsCurrent = randomWeights;
        }
	}

	/// <summary>
	/// Endless modes hide both titles; other modes show or hide each title according to
	/// showTitleStart and showTitleEnd.
	/// </summary>
	private void resetModeTitles()
	{
		if( GameModeModel.isEndless( AppModel.ActiveMode ) )
		{
			if( modeTitleStart != null )
			{
				modeTitleStart.gameObject.Deactivate ();
			}
			if( modeTitleEnd != null )
			{
				modeTitleEnd.gameObject.Deactivate ();
			}
		}
		else
		{
			if( modeTitleStart != null )
			{
				if( showTitleStart )
				{
					modeTitleStart.gameObject.Activate ();
					modeTitleStart.unhide ();
				}
				else
				{
					modeTitleStart.hide (false);
				}
			}
			if( modeTitleEnd != null )
			{
				if( showTitleEnd )
				{
					modeTitleEnd.gameObject.Activate ();
					modeTitleEnd.unhide ();
				}
				else
				{
					modeTitleEnd.hide (false);
				}
			}
		}
	}
		
	/// <summary>
	/// The paddle is placed before trackBall positions the first ball. The flags are set before the
	/// simulation restarts.
	/// </summary>
	public override void beginGame()
	{
		spawnPaddle();
		trackBall( true );

		gameActive = true;
		gameStarted = true;

		// restart ball simulation if needed
		activeBall.startSimulation();
	}

	#endregion

	#region Level Fail & Continue

	public override void levelFailed()
	{
		failLevel ();
	}

	/// <summary>
	/// Clears powerups, stars and pending bomb bricks whatever the answer. For example, with 40
	/// bricks and 10 remaining the cleared share is 0.75, and a target of 70 gives 0.70, so the
	/// player may continue. With no countable bricks the share is 0.
	/// </summary>
	public override bool shouldContinue( GameSession game, LevelItem fromObstacle )
	{
		clearPowerups();
		clearStars();
		clearDelayedBricks();

		float levelPercent;

		if (bricksMax > 0) {
			levelPercent = (float)(bricksMax - bricksRemain) / (float)bricksMax;
		} else {
			levelPercent = 0;
		}

		if( levelPercent >= (levelContinueScoreTarget * 0.01f) )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Puts the main ball back into activeBalls if it was removed, then returns the paddle and the
	/// ball to their start positions with the ball in startColor.
	/// </summary>
	public override void continueGame( LevelItem hitObstacle )
	{
		LevelItem.resetAllOnContinue();

		if (!activeBalls.Contains (activeBall)) {
			activeBalls.Add (activeBall);
		}

		activePaddle.teleport (getPaddleStartPosition ());
		activeBall.setColor (startColor);
		activeBall.teleport (getBallStartPosition ());
	}

	/// <summary>
	/// A background continue leaves the ball paused; a foreground one resumes it.
	/// </summary>
	public override GameObject gameContinued( bool backgroundContinue )
	{
		GameObject ret = base.gameContinued( backgroundContinue );

		if( !backgroundContinue )
		{
			activeBall.unpause ();
		}
		return ret;
	}

	public override bool ballActiveFromContinue()
	{
		return true;
	}

	#endregion

	#region Level Setup

	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateGrid();
	}

	/// <summary>
	/// Caches the start item as the brick-specific type when possible, otherwise null so defaults
	/// apply. Difficulty then sets the base speed: customDifficulty 50 with the default 8..10 gives
	/// 9, and Mathf.Lerp clamps values above 100 to 10.
	/// </summary>
	public override void setupStartItem( GameObject obstacleParent )
	{
		base.setupStartItem( obstacleParent );

		// Start item is Brick type?
		if( startItem is LevelItemStartBrick )
		{
			startItemBrick = (LevelItemStartBrick)startItem;
		}
		else
		{
			startItemBrick = null;	// use default values
		}

		float diffPercent = startItem.customDifficulty / 100f;

		ballSpeedBase = Mathf.Lerp (ballSpeedMinMax.x, ballSpeedMinMax.y, diffPercent);
	}

	/// <summary>
	/// Prefers the brick start item's paddleOffset, falls back to a generic start item's
	/// ballOffset, and uses the origin when there is no start item.
	/// </summary>
	public override Vector3 getPaddleStartPosition()
	{
		if( startItemBrick != null )
		{
			return startItemBrick.transform.TransformPoint (startItemBrick.paddleOffset);
		}
		else if( startItem != null )
		{
			return startItem.transform.TransformPoint(startItem.ballOffset);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The paddle is instantiated only once and reused on later spawns, with its delegate and
	/// position refreshed each time.
	/// </summary>
	public override void spawnPaddle()
	{
		if( activePaddle == null )
		{
			GameObject newPad = GameObject.Instantiate( paddlePrefab );
			activePaddle = newPad.GetComponent<ColorPaddle>();
		}
		activePaddle.setDelegate(this);
		activePaddle.teleport( getPaddleStartPosition() );

		// never switch colors on bounce (just reset to normal on hit!), brick spawns only use active color as ball color
		activePaddle.swapAnyBallColor = false;
	}

	/// <summary>
	/// Reuses the existing main ball when there is one, and adds it to activeBalls without
	/// duplicating it. Only the first ball is recolored and moved to the start position, so later
	/// calls keep its current color and place.
	/// </summary>
	public override void trackBall( bool firstBall )
	{
		if( activeBall == null )
		{
			activeBall = spawnNewBall ();
		}
		else
		{
			activeBall.Activate ();
		}

		stopAutoTap ();

		if (!activeBalls.Contains (activeBall)) {
			activeBalls.Add (activeBall);
		}

		activeBall.ballSpeedDelegate = this;

		if (firstBall) {
			startColor = getStartColorWithLookAhead ();
			activeBall.setColor (startColor);
			activeBall.teleport (getBallStartPosition ());
		}
	}

	/// <summary>
	/// Instead of launching automatically, the ball is paused and hidden.
	/// </summary>
	public override void autoTapBall()
	{
		activeBall.pause (false);
		activeBall.Deactivate();
	}

	#endregion

	#region Collect Items

	/// <summary>
	/// Every brick powerup can be picked up only while gameActive is true, so drops falling after
	/// completion or failure are ignored; other types defer to the base rules.
	/// </summary>
	public override bool canCollectItem (GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type) {
		case CollectibleType.BrickPowerupGrow:
		case CollectibleType.BrickPowerupShrink:
		case CollectibleType.BrickPowerupFast:
		case CollectibleType.BrickPowerupSlow:
		case CollectibleType.BrickPowerupMultiball:
		case CollectibleType.BrickPowerupShooter:
        case CollectibleType.BrickPowerupSpike:
		case CollectibleType.BrickPowerupSwitch:
		case CollectibleType.BrickPowerupMagnet:
		case CollectibleType.BrickPowerupRocket:
        case CollectibleType.BrickPowerupReset:
		case CollectibleType.BrickPowerupPhoenix:
		case CollectibleType.BrickPowerupBomb:
		case CollectibleType.BrickPowerupLaserVertical:
		case CollectibleType.BrickPowerupLaserHorizontal:
		case CollectibleType.BrickPowerupLaserCross:
			return gameActive;
		}
		return base.canCollectItem (game, item, withBall, withPaddle);
	}

	public override bool collectItem( GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle )
	{
		return true;
	}

	/// <summary>
	/// Routes each brick powerup to its handler, with the three laser types sharing one. Any other
	/// collectible goes to the base handling.
	/// </summary>
	public override void itemCollected( Collectible item, ColorBall withBall, ColorPaddle withPaddle )
	{
		switch (item.type) {
		case CollectibleType.BrickPowerupGrow:
			triggerPowerupGrow ( item );
			break;
		case CollectibleType.BrickPowerupShrink:
			triggerPowerupShrink ( item );
			break;
		case CollectibleType.BrickPowerupFast:
			triggerPowerupFast ( item );
			break;
		case CollectibleType.BrickPowerupSlow:
			triggerPowerupSlow ( item );
			break;
		case CollectibleType.BrickPowerupMultiball:
			triggerPowerupMultiball ( item );
			break;
		case CollectibleType.BrickPowerupShooter:
			triggerPowerupShooter ( item );
			break;
		case CollectibleType.BrickPowerupMagnet:
			triggerPowerupMagnet ( item );
			break;
        case CollectibleType.BrickPowerupSpike:
			triggerPowerupSpike ( item );
			break;
		case CollectibleType.BrickPowerupRocket:
			triggerPowerupRocket ( item );
			break;
		case CollectibleType.BrickPowerupBomb:
			triggerPowerupBomb ( item );
			break;
		case CollectibleType.BrickPowerupLaserVertical:
		case CollectibleType.BrickPowerupLaserHorizontal:
		case CollectibleType.BrickPowerupLaserCross:
			triggerPowerupLaser ( item, item.type );
			break;
		case CollectibleType.BrickPowerupPhoenix:
			triggerPowerupPhoenix ( item );
			break;
		case CollectibleType.BrickPowerupSwitch:
			triggerPowerupSwitch2 (item);
			break;
        case CollectibleType.BrickPowerupReset:
			triggerPowerupReset ( item );
			break;
		default:
			base.itemCollected ( item, withBall, withPaddle );
			break;
		}
	}

	#endregion

	#region Obstacle Collide

	public override int getCollectibleCount( Collectible item )
	{
		return item.getCollectCount ();
	}

	/// <summary>
	/// No obstacle touch kills a ball in this mode.
	/// </summary>
	public override bool shouldObstacleKill( ColorBall ball, LevelItem obstacle )
	{
		return false;
	}

	#endregion

	#region Touch Input

	/// <summary>
	/// Captures the paddle position before the drag moves it, so the launch direction can follow
	/// the drag: moving left mirrors ballStartDir. Resting balls alternate, so with two balls and a
	/// leftward drag the first gets (-0.707, 0.707) and the second (0.707, 0.707). Any launch also
	/// hides the tutorial and start title and restarts the chance ramp.
	/// </summary>
	public override bool dragStart( GameObject obj, Vector3 dragPos, Vector2 dragPos2D )
	{
		Vector2 prevPos = activePaddle.mRB.position;
		activePaddle.dragStart( dragPos2D );

		bool flipDir = false;

		for (int i = 0; i < activeBalls.Count; i++) {

			ColorBall theBall = activeBalls [i];

			if( theBall.getState() == ColorBall.BallState.Resting )
			{
				if( modeTutorial != null )
				{
					modeTutorial.hide(true);
				}
				if( modeTitleStart != null && modeTitleStart.isVisible() )
				{
					modeTitleStart.hide(true);
				}

				Vector2 paddlePos = activePaddle.dragTarget;
				Vector3 dir = ballStartDir;
				if (paddlePos.x < prevPos.x) {
					dir.x = -dir.x;
				}
				// if there already a sliding ball, force negative to start 2nd in a new direction
				if (flipDir) {
					dir.x = -dir.x;
				}
				flipDir = !flipDir;

				theBall.slideTo( dir );

				lastPowerupTime = TimeModel.Instance.timeSinceLoad (TimeModel.Channel.Level);
			}
		}
		return true;
	}

	public override bool dragUpdate( GameObject obj, Vector3 dragPos, Vector2 dragPos2D )
	{
		activePaddle.dragUpdate( dragPos2D );
		return true;
	}

	public override bool dragEnd( GameObject obj, Vector3 dragPos, Vector2 dragPos2D )
	{
		activePaddle.dragEnd( dragPos2D );
		return true;
	}

	#endregion

	#region ColorPaddle Implementation

	public Vector3 getMoveLimits ()
	{
		return paddleLimits;
	}
	
	/// <summary>
	/// With one ball or none, any recolor is allowed. With several balls, only a ball already
	/// matching one of the paddle's two colors can be recolored.
	/// </summary>
	public bool canRecolorBall (ColorPaddle pad, ColorBall ball)
	{
		if( activeBalls.Count <= 1 || ball.colorType == pad.colorL || ball.colorType == pad.colorR)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clamps a requested step to the available widths: with 3 grow widths, step 5 becomes 3, and
	/// with 2 shrink widths, step -5 becomes -2. Step 0 stays 0.
	/// </summary>
	public int getPaddleSizeStep( int step )
	{
		if( step > 0 ) {
			return Mathf.Clamp (step, 1, paddleWidthGrow.Length);
		} else if( step < 0 ) {
			return -Mathf.Clamp (-step, 1, paddleWidthShrink.Length);
		}
		return 0;
	}

	/// <summary>
	/// Step 2 reads paddleWidthGrow[1], step -1 reads paddleWidthShrink[0], and step 0 returns the
	/// default paddleWidth.
	/// </summary>
	public float getPaddleWidth( int step )
	{
		if (step > 0) {
			int index = step - 1;
			int val = Mathf.Clamp (index, 0, paddleWidthGrow.Length - 1);
			return paddleWidthGrow [val];
		} else if (step < 0) {
			int index = (-step) - 1;
			int val = Mathf.Clamp (index, 0, paddleWidthShrink.Length - 1);
			return paddleWidthShrink [val];
		}
		return paddleWidth;
	}
	#endregion

	#region ColorObstacleState/Brick Implementation

	/// <summary>
	/// When addHit reports the brick should break, it is queued only if it is still active and not
	/// already queued. A bomb brick hit by a normal ball starts a single delayed explosion instead.
	/// On a non-breaking hit, only an invincible ball can break a shield; otherwise a crack plays
	/// at the frame's staggered delay.
	/// </summary>
	public void ballHitBrick ( ColorBall ball, LevelItemBrick item )
	{
		// invincible balls will smash through bricks of any color
		bool matchBall = ball.isInvincible () || ball.colorType == item.getColorType ();
		
		if( item.addHit( matchBall, 1 ) ) {
			
			if( !killBricks.Contains( item ) && LevelItemBrick.ActiveBricks.Contains(item) ) {

				// a bomb brick that can't be smashed by a spike ball will explode after a brief delay
				if( item.isBombBrick && !ball.isInvincible() )
				{
					audioModel.Play( audioModel.ballBounceBrick, 0f );

					if( !delayKillBricks.Contains( item ) ) {
						delayKillBricks.Add (item);
						delayKillRoutines[item] = StartCoroutine( destroyBrickOnDelay( item ) );
					}
				}
				// regular brick
				else
				{
					audioModel.Play(audioModel.ballBounceBrick, 0);
					killBricks.Add ( item );
				}
			}
		} else {
			
			float delay = getBrickHitDelay ();

			audioModel.Play(audioModel.ballBounceBrick, 0);

			if( item.isShielded() && ball.isInvincible() )
			{
				breakShield (item);
				audioModel.PlayDelayed (audioModel.brickBreak, delay);
			}
			else
			{
				audioModel.Play(audioModel.brickCrack, delay );
			}
		}
	}

	public void ballHitBoundary ( ColorBall ball, LevelItemBrick item )
	{
		audioModel.Play(audioModel.ballBounceBoundary, 0);
	}

	/// <summary>
	/// Fires a light haptic impact along with the paddle bounce sound.
	/// </summary>
	public void ballHitPaddle ( ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel )
    {
        AudioModel.TriggerImpact(AudioModel.Impact.Light);
		audioModel.Play(audioModel.ballBouncePaddle, 0f );
	}

	/// <summary>
	/// A null damage model is ignored. Unlike ball hits, any non-breaking damage breaks a shield,
	/// so weapon damage strips shields without needing an invincible source.
	/// </summary>
	public void brickDamaged( LevelItemBrick item, ObstacleDamageModel dmg )
	{
		if( dmg == null )
		{
			return;
		}

		bool doKill = dmg.forceKill;

		if( item.addHit(doKill, dmg.damage) )
		{
			float delay = getBrickHitDelay();

			audioModel.Play (audioModel.brickHitByDamageable, delay);
			if( !killBricks.Contains( item ) ) {
				killBricks.Add (item);
			}

		}
		else
		{
			float delay = getBrickHitDelay();

			if( item.isShielded() )
			{
				breakShield ( item );
				audioModel.PlayDelayed (audioModel.brickBreak, delay);
			}
			else
			{
				audioModel.Play(audioModel.brickCrack, delay );
			}
		}
	}

	/// <summary>
	/// Same flow as brickDamaged but with raw values; the bomb brick routine calls it with 99
	/// damage and a forced kill.
	/// </summary>
	public void brickDamagedDirectly( LevelItemBrick item, int damage, bool forceKill )
	{
		if( item.addHit( forceKill, damage))
		{
			float delay = getBrickHitDelay();

			audioModel.Play (audioModel.brickHitByDamageable, delay);
			if( !killBricks.Contains( item ) )
			{
				killBricks.Add (item);
			}

		}
		else
		{
			float delay = getBrickHitDelay();

			if( item.isShielded() )
			{
				breakShield ( item );
				audioModel.PlayDelayed (audioModel.brickBreak, delay);
			}
			else
			{
				audioModel.Play(audioModel.brickCrack, delay );
			}
		}
	}

	/// <summary>
	/// Plays the break sound at audioDelay and returns it plus a random 0.05–0.2 s, so each brick
	/// in a batch sounds a little after the previous one. A shielded brick only loses its shield
	/// and stays countable. Otherwise it is killed, shows a break effect in its color, and
	/// decrements bricksRemain unless it is an internal boundary.
	/// </summary>
	public float brickBroke( LevelItemBrick item, bool canFinishLevel, float audioDelay )
	{
		if( brickGlows.ContainsKey( item.gameObject ) ) {
			releaseBrickGlow( brickGlows[item.gameObject] );
			brickGlows.Remove (item.gameObject);
		}

		audioModel.PlayDelayed (audioModel.brickBreak, audioDelay);

		audioDelay += RandomModel.Range (multiBrickAudioDelays.x, multiBrickAudioDelays.y);

		// brick has more hit points to destroy
		if( item.isShielded() )
		{
			breakShield (item);
			return audioDelay;
		}
		// otherwise, pro ceed to kill it
		else
		{
			item.forceKill ();

			if (brickBreakPrefab != null) {
				GameObject breakInstance = prefabPool.getInstance (brickBreakPrefab);
				breakInstance.transform.position = item.getBrickPosition();

				if( recolorBrickBreak ) {
					breakInstance.RecolorParticles( ColorModel.getColor( item.getColorType(), false ) );
				}
			}

			// some bricks don't count for success completion, only needed to locate the ball
			if( !item.isInternalBoundary ) {
				bricksRemain--;
			}
		}
		return audioDelay;
	}

	/// <summary>
	/// Uses gray particles so a shield break reads differently from a brick break.
	/// </summary>
	public void breakShield( LevelItemBrick item )
	{
		if (brickBreakPrefab != null) {
			GameObject breakInstance = prefabPool.getInstance (brickBreakPrefab);
			breakInstance.transform.position = item.getBrickPosition();

			if( recolorBrickBreak ) {
				breakInstance.RecolorParticles( Color.gray );
			}
		}
		item.breakShield ();
	}

	/// <summary>
	/// Marks the bomb brick broken, waits, then forces a kill only if the brick is still active.
	/// The kill goes through killBricks, so the brick actually breaks on the next late update.
	/// </summary>
	IEnumerator destroyBrickOnDelay( LevelItemBrick brick )
	{
		brick.bombBrickBrokenByBall ();

		yield return new WaitForSeconds (bombBrickExplodeDelay);

		if( LevelItemBrick.ActiveBricks.Contains(brick) )
		{
			brickDamagedDirectly(brick, 99, true);
		}

		delayKillBricks.Remove(brick);
	}

	/// <summary>
	/// Returns the current offset and then advances it, so three hits in one frame get about 0,
	/// 0.12 and 0.25 s.
	/// </summary>
	private float getBrickHitDelay()
	{
		float ret = bricksHitAudioDelay;
		bricksHitAudioDelay += RandomModel.Range (multiBrickAudioDelays.x, multiBrickAudioDelays.y);
		return ret;
	}

	/// <summary>
	/// The local flag shadows the field and is true only when more bricks remain than are queued.
	/// For example, with 3 remaining and 3 queued it is false, so bricks without a forced powerup
	/// drop nothing when the batch could end the level. Each brick is rechecked as active because
	/// it may have gone since it was queued.
	/// </summary>
	public void ManagedLateUpdate()
	{
		if( killBricks.Count > 0 )
		{
			float audioDelay = 0f;
			bool bricksRemain = this.bricksRemain > killBricks.Count;

			for( int i = 0; i < killBricks.Count; i++ ) {
				if( LevelItemBrick.ActiveBricks.Contains(killBricks[i]) )
				{
					audioDelay = brickBroke( killBricks[i], false, audioDelay );
					spawnStuffFromBrick( killBricks[i], bricksRemain );
				}
			}
			killBricks.Clear ();

			if( this.bricksRemain <= 0 ) {
				completeLevel ();
			}
		}

		bricksHitAudioDelay = 0;
	}

	#endregion

	#region Level Outcome

	/// <summary>
	/// Spawns the finish effect at the first ball, so at least one ball must still be listed.
	/// Spikes and powerups are cleared and all balls deactivated before the delegate is told.
	/// Remaining stars are then collected through the paddle's collider from a snapshot array
	/// rather than the live spawner collection.
	/// </summary>
	private void completeLevel()
    {
        FX.instance.spawnLevelDone(activeBalls[0].mTransform);

		deactivateSpikeBalls ();
		clearPowerups ();

		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls [i].Deactivate ();
		}
		activeBalls.Clear ();
			

		gameDelegate.levelComplete( null, 1.3f );

		// auto-collect remaining stars
		Collectible[] stars = new Collectible[Collectible.ActiveSpawners.Count];
		Collectible.ActiveSpawners.CopyTo(stars);

		for (int i = 0; i < stars.Length; i++) {
			Collectible col = stars [i];
			if( col.type == CollectibleType.Star && col.isAvailable() ) {
				col.triggerEntered (activePaddle.colCapFull, null);
			}
		}
	}

	/// <summary>
	/// Only powerups still visible get the lost effect, tinted from their sprite color. The list is
	/// emptied either way.
	/// </summary>
	private void clearPowerups()
	{
		for (int i = 0, count = activePowerups.Count; i < count; i++) {
			if( activePowerups [i].activeInHierarchy ) {
				if( powerupLostPrefab != null ) {
					GameObject fxInstance = prefabPool.getInstance (powerupLostPrefab);
					fxInstance.transform.position = activePowerups [i].transform.position;
					SpriteRenderer sr = activePowerups [i].GetComponentInChildren<SpriteRenderer> ();
					if( sr != null ) {
						fxInstance.RecolorParticles (sr.color);
					}
				}
				activePowerups [i].Deactivate ();
			}
		}
		activePowerups.Clear ();
	}

	/// <summary>
	/// Works on a snapshot of the spawners, replacing each available star with a white lost effect.
	/// </summary>
	private void clearStars()
	{
		Collectible[] stars = new Collectible[Collectible.ActiveSpawners.Count];
		Collectible.ActiveSpawners.CopyTo(stars);

		for (int i = 0; i < stars.Length; i++) {
			Collectible col = stars [i];
			if( col.type == CollectibleType.Star && col.isAvailable() ) {
				GameObject fxInstance = prefabPool.getInstance (powerupLostPrefab);
				fxInstance.transform.position = col.transform.position;
				fxInstance.RecolorParticles (Colors.white(1f));
				col.gameObject.Deactivate ();
			}
		}
	}

	/// <summary>
	/// Stops each pending bomb-brick routine and resets its brick. The collections are cleared only
	/// after the loop, so none is modified while being enumerated.
	/// </summary>
	private void clearDelayedBricks()
	{
		foreach (LevelItemBrick brick in delayKillBricks) {
			Coroutine routine;
			if( delayKillRoutines.TryGetValue( brick, out routine ) && routine != null ) {
				StopCoroutine( routine );
			}
			brick.reset ();
		}
		delayKillBricks.Clear ();
		delayKillRoutines.Clear ();
	}

	private void failLevel()
	{
		clearPowerups ();
		clearStars ();
		clearDelayedBricks ();
	}

	/// <summary>
	/// Forced bricks pick uniformly from their allowed types, or use the weighted random table when
	/// none are set. Other bricks drop only when allowed: the ramp decides between a spike and a
	/// scheduled star. For example, 10 s into a 60 s linear ramp with 0..10 gives about a 1.67%
	/// spike chance.
	/// </summary>
	private void spawnStuffFromBrick( LevelItemBrick item, bool canDropRandom )
	{
		if (item.forcePowerup) {

			if (item.limitPowerupTypes != null && item.limitPowerupTypes.Length > 0) {

				int selectIndex = RandomModel.Range (0, item.limitPowerupTypes.Length);
				spawnPowerup (item.limitPowerupTypes [selectIndex], item.getBrickPosition ());

			} else {
				
				spawnRandomPowerup (item.getBrickPosition ());
			}

		} else if( canDropRandom ) {

			float pctSec = TimeModel.Instance.timeSinceLoad( TimeModel.Channel.Level ) - lastPowerupTime;

			float pctOfRampTime = Mathf.Clamp01 (pctSec / powerupChanceRampTime);

			if( powerupChanceRamp != null ) {
				pctOfRampTime = Anim.getPct (pctOfRampTime, 1f, Anim.Modes.CustomCurve, powerupChanceRamp);
			}

			float pctChance = Mathf.Lerp (powerupChance.x, powerupChance.y, pctOfRampTime);

			if( RandomModel.Value()*100f < pctChance ) {
				spawnPowerup( CollectibleType.BrickPowerupSpike, item.getBrickPosition() );
			} else {
				dropStar( applyStarSchedule(false), item.getBrickPosition() );
			}
		}
	}

	/// <summary>
	/// Returns null for any type that is not a brick powerup.
	/// </summary>
	private GameObject getPrefabForPowerup( CollectibleType which )
	{
		switch( which )
		{
		case CollectibleType.BrickPowerupGrow:
			return powerupPrefabGrow;
		case CollectibleType.BrickPowerupShrink:
			return powerupPrefabShrink;
		case CollectibleType.BrickPowerupFast:
			return powerupPrefabFast;
		case CollectibleType.BrickPowerupSlow:
			return powerupPrefabSlow;
		case CollectibleType.BrickPowerupMultiball:
			return powerupPrefabMultiball;
		case CollectibleType.BrickPowerupShooter:
			return powerupPrefabShooter;
		case CollectibleType.BrickPowerupMagnet:
			return powerupPrefabMagnet;      
		case CollectibleType.BrickPowerupSpike:
			return powerupPrefabSpike;		
		case CollectibleType.BrickPowerupRocket:
			return powerupPrefabRocket;
		case CollectibleType.BrickPowerupBomb:
			return powerupPrefabBomb;
		case CollectibleType.BrickPowerupLaserCross:
			return powerupPrefabLaserCross;
		case CollectibleType.BrickPowerupLaserHorizontal:
			return powerupPrefabLaserHorizontal;
		case CollectibleType.BrickPowerupLaserVertical:
			return powerupPrefabLaserVertical;
		case CollectibleType.BrickPowerupPhoenix:
			return powerupPrefabPhoenix;
		case CollectibleType.BrickPowerupSwitch:
			return powerupPrefabSwitch;
		case CollectibleType.BrickPowerupReset:
			return powerupPrefabReset;
		}
		return null;
	}

	/// <summary>
	/// Falls back to a spike when no table is set. Weighted pick: with weights [1, 3], the sum is 4
	/// and a roll of 2.5 passes the first cumulative value of 1 and stops at 4, giving index 1. The
	/// last index is preset so a roll landing exactly on the sum still selects something. Missing
	/// or all-zero weights fall back to a uniform pick.
	/// </summary>
	private bool spawnRandomPowerup( Vector3 pos )
	{
		CollectibleType selectType = CollectibleType.BrickPowerupSpike;

		if (randomPowerupsCurrent != null) {

			int selectIndex = -1;

			if (randomWeightsCurrent != null && randomWeightsCurrent.Length > 0) {

				float weightSum = 0f;
				for (int i = 0; i < randomWeightsCurrent.Length; i++) {
					weightSum += randomWeightsCurrent [i];
				}

				if (weightSum > 0f) {

					selectIndex = randomWeightsCurrent.Length - 1;

					float randomPct = RandomModel.Range (0f, weightSum);
					float cumWeight = 0f;

					for (int i = 0; i < randomWeightsCurrent.Length; i++) {
						cumWeight += randomWeightsCurrent [i];
						if (randomPct <= cumWeight) {
							selectIndex = i;
							break;
						}
					}

				}

			}

			if (selectIndex < 0)	// none selected by weights OR no weights available
			{
				selectIndex = RandomModel.Range (0, randomPowerupsCurrent.Length);
			}

			if (selectIndex >= 0) {
				selectType = randomPowerupsCurrent [selectIndex];
			}

		}

		if (powerupChanceReset) {
			lastPowerupTime = TimeModel.Instance.timeSinceLoad (TimeModel.Channel.Level);
		}

		return spawnPowerup (selectType, pos);
	}

	/// <summary>
	/// Places a pooled instance, tracks it in activePowerups and refreshes it. Bomb and laser drops
	/// are collected immediately, so they go off where the brick broke. An instance without
	/// CollectiblePowerup is logged, deactivated and reported as false.
	/// </summary>
	private bool spawnPowerup( CollectibleType which, Vector3 pos )
	{
		GameObject prefab = getPrefabForPowerup (which);
		GameObject instance = prefabPool.getInstance (prefab);

		if (instance != null) {
			instance.Activate ();
			instance.transform.position = pos;

			CollectiblePowerup script = instance.GetComponent<CollectiblePowerup>();
			if (script != null) {
				audioModel.Play (audioModel.powerupSpawn, 0);

				activePowerups.Add (instance);
				script.refreshItem ();

				if( which == CollectibleType.BrickPowerupBomb
					|| which == CollectibleType.BrickPowerupLaserCross
					|| which == CollectibleType.BrickPowerupLaserHorizontal
					|| which == CollectibleType.BrickPowerupLaserVertical
				) {
					script.autoCollect(); 
				}
				return true;
			}
				
			Debug.LogFormat ("FAILED to spawn powerup at pos {0}", pos);
			instance.Deactivate ();
		}
		return false;
	}

	/// <summary>
	/// A null prefab, for example when the star schedule yields none, drops nothing.
	/// </summary>
	private void dropStar( GameObject starDropPrefab, Vector3 pos )
	{
		if (starDropPrefab == null) {
			return;
		}

		GameObject starInstance = prefabPool.getInstance ( starDropPrefab );
		starInstance.transform.position = pos;

		Collectible col = starInstance.GetComponent<Collectible>();
		col.spawnItem (false);
	}

	/// <summary>
	/// Each trigger removes the collected object from activePowerups, so clearPowerups does not
	/// show a lost effect for it.
	/// </summary>
	private void triggerPowerupGrow( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );
		activePaddle.addPowerupGrow ();
	}

	private void triggerPowerupShrink( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );
		activePaddle.addPowerupShrink ();
	}

	/// <summary>
	/// Raises every ball one speed step for ballSpeedupTime; getSpeedForStep caps the step at the
	/// array length.
	/// </summary>
	private void triggerPowerupFast( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls[i].setSlideSpeedStep( activeBalls[i].slideSpeedStep+1, ballSpeedupTime, false );
		}
	}

	private void triggerPowerupSlow( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls [i].setSlideSpeedDown (ballSlowdownSpeed, ballSlowdownTime);
		}
	}

	public float getSpeedForSlowdown()
	{
		return ballSlowdownSpeed;
	}

	/// <summary>
	/// With a base of 9 and steps [1, 2.5], step 1 gives 10 and step 5 clamps to 2, giving 11.5.
	/// Step 0 or below returns the base.
	/// </summary>
	public float getSpeedForStep (int step)
	{
		int steps = limitSpeedSteps(step);

		if (steps > 0) {
			return ballSpeedBase + ballSpeedupSteps [steps - 1];
		}

		return ballSpeedBase;
	}
	
	public int limitSpeedSteps (int targetStep)
	{
		return Mathf.Clamp (targetStep, 0, ballSpeedupSteps.Length);
	}

	/// <summary>
	/// Half-width around the midpoint rebuilds exactly the paddle's min..max bounce angles,
	/// returned in radians.
	/// </summary>
	private Vector2 getRandomBounceAngleRange()
	{
		float width = (activePaddle.bounceAngleMinMax.y - activePaddle.bounceAngleMinMax.x) * 0.5f;
		float center = Mathf.Lerp (activePaddle.bounceAngleMinMax.x, activePaddle.bounceAngleMinMax.y, 0.5f);
		return new Vector2 (center - width, center + width) * Mathf.Deg2Rad;
	}

	/// <summary>
	/// Maps paddle x from -3..3 to 0..1, and Lerp clamps beyond that. At x = -3 the range is
	/// 0..30°, at 0 it is -15..15°, and at 3 it is -30..0°. With the (sin, cos) direction used by
	/// callers, the ball tilts toward the middle.
	/// </summary>
	private float getRandomBounceAngleNarrow()
	{
		float midlinePct = (activePaddle.transform.position.x + 3) / 6;
		Vector2 range = new Vector2(Mathf.Lerp (0f, -30f, midlinePct), Mathf.Lerp (30f, 0f, midlinePct));
		float ret = RandomModel.Range (range.x, range.y);
		return ret * Mathf.Deg2Rad;
	}

	/// <summary>
	/// Spawns two balls at the pickup point. The first takes the mirrored angle and the paddle's
	/// left color, the second the paddle's right color. Angles are measured from straight up: (sin,
	/// cos) of 0 is (0, 1).
	/// </summary>
	private void triggerPowerupMultiball( Collectible item )
	{
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		bool flip = true;
		Vector2 randomRange = getRandomBounceAngleRange();

		for( int i = 0; i < 2; i++ )
		{
			ColorBall newBall = spawnNewBall();
			newBall.teleport( item.transform.position );
			newBall.startSimulation();
			newBall.ballSpeedDelegate = this;
			newBall.setSlideSpeedStep (0, -1f, false);

			float randomAngle = RandomModel.Range( randomRange.x, randomRange.y );

			if( flip )
			{
				randomAngle = -randomAngle;
				newBall.setColor (activePaddle.colorL);
			}
			else
			{
				newBall.setColor (activePaddle.colorR);
			}
			flip = !flip;

			Vector2 dir = new Vector2(Mathf.Sin(randomAngle), Mathf.Cos(randomAngle));
			newBall.slideTo(dir);
		}
	}

	private void triggerPowerupShooter( Collectible item )
	{
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		Debug.LogFormat ("Spawn shooter");
	}

	/// <summary>
	/// Plays the pickup sound, logs the pickup and gives the paddle its magnet.
	/// </summary>
	private void triggerPowerupMagnet( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove (item.gameObject);

		Debug.LogFormat ("spawn magnet");

		activePaddle.addPowerupMagnet ();
	}

	/// <summary>
	/// Spawns a new ball in the start color at the pickup point, launches it at a random
	/// paddle-range angle, then turns it into a spike ball.
	/// </summary>
	private void triggerPowerupSpike( Collectible item )
	{
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		Vector2 randomRange = getRandomBounceAngleRange();

		bool flip = RandomModel.Bool ();

		ColorBall newBall = spawnNewBall();
		newBall.ballSpeedDelegate = this;
		newBall.setColor( getStartColorWithLookAhead() );
		newBall.teleport( item.transform.position );
		newBall.startSimulation();

		float randomAngle = RandomModel.Range( randomRange.x, randomRange.y );

		flip = !flip;

		Vector2 dir = new Vector2(Mathf.Sin(randomAngle), Mathf.Cos(randomAngle));
		newBall.slideTo(dir);

		activateSpikeBall( newBall );
	}

    /// <summary>
    /// Near-permanent invincibility and zero alpha let the tracked spike visual stand in for the
    /// ball, and speed step 1 speeds it up. The real duration comes from trackPowerupObject, which
    /// later reports back through powerupTimedOut. spikeActiveUntil is shared by every spike ball.
    /// </summary>
    void activateSpikeBall( ColorBall ball )
    {
		spikeActiveUntil = TimeModel.Instance.timeSinceLoad (TimeModel.Channel.Level) + spikePowerupTime;
		ball.setInvincible( float.MaxValue );
		ball.setAlpha (0f);
		ball.setSlideSpeedStep (1, -1f, false);

        GameObject spikeInstance = prefabPool.getInstance(spikeBallPrefab);

        ball.trackPowerupObject(this, CollectibleType.BrickPowerupSpike, spikeInstance, true, spikePowerupTime);
    }

	/// <summary>
	/// The phoenix effect is tracked with -1, which this code passes as no time limit. The ball is
	/// configured as a phoenix and launched with the narrow, paddle-dependent angle.
	/// </summary>
	private void triggerPowerupPhoenix( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove (item.gameObject);

		ColorBall newBall = spawnNewBall();

		GameObject effect = prefabPool.getInstance( phoenixEffectPrefab );
		if( effect != null ) {
			effect.Activate ();
			newBall.trackPowerupObject (this, CollectibleType.BrickPowerupPhoenix, effect, false, -1);
		}

		PhoenixBall phx = newBall.GetComponent<PhoenixBall>();
		if( phx != null ) {
			phx.SetPhoenixBall();
		} else {
			Debug.Log("Please add GhostBall component to ball prefab.");
			return;
		}

		newBall.ballSpeedDelegate = this;
		newBall.setAlpha( 0 );
		newBall.setColor (getStartColorWithLookAhead ());
		newBall.teleport( item.transform.position );
		newBall.startSimulation();

		float randomAngle = getRandomBounceAngleNarrow();

		Vector2 dir = new Vector2(Mathf.Sin(randomAngle), Mathf.Cos(randomAngle));
		newBall.slideTo(dir);
	}

    /// <summary>
    /// Restores every active ball to normal, not only spike balls: invincibility, alpha, trail,
    /// tracked object and speed step.
    /// </summary>
    void deactivateSpikeBalls()
    {
        for (int b = 0; b < activeBalls.Count; b++)
        {
			activeBalls[b].setInvincible (0);
			activeBalls[b].setAlpha (1);
			activeBalls[b].updateTrailColor ();
			activeBalls [b].clearPowerupObject ();
			activeBalls[b].setSlideSpeedStep (0, -1f, false);
		}
    }

    /// <summary>
    /// Only spike timeouts are handled; the single ball gets the same restore that
    /// deactivateSpikeBalls applies to all.
    /// </summary>
    public void powerupTimedOut( ColorBall ball, CollectibleType type, GameObject powerupObject )
    {
        if (type == CollectibleType.BrickPowerupSpike)
        {
			ball.setInvincible( 0 );
			ball.setAlpha(1);
			ball.updateTrailColor();
			ball.clearPowerupObject();
			ball.setSlideSpeedStep(0, -1f, false);
        }
    }

	/// <summary>
	/// Launches a pooled rocket from the pickup point, handing it this controller and the paddle
	/// transform.
	/// </summary>
	private void triggerPowerupRocket( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		GameObject rocketInstance = prefabPool.getInstance (rocketPrefab);
		if (rocketInstance != null) {
			rocketInstance.Activate ();
			rocketInstance.transform.position = item.mTransform.position;
			ColorRocket script = rocketInstance.GetComponent<ColorRocket>();

			if( script != null ) {
				script.launch (this, activePaddle.mTransform);
				audioModel.Play (audioModel.powerupRocketStart, 0);
			}
		}
	}

	/// <summary>
	/// Explodes a pooled bomb at once at the pickup point, which is the broken brick's position
	/// because bombs are auto-collected on spawn.
	/// </summary>
	private void triggerPowerupBomb( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		GameObject bombInstance = prefabPool.getInstance (bombPrefab);
		if (bombInstance != null) {
			bombInstance.Activate ();
			bombInstance.transform.position = item.mTransform.position;
			ColorBomb script = bombInstance.GetComponent<ColorBomb>();

			if( script != null ) {
				script.explode(this);
				audioModel.Play (audioModel.powerupRocketExplode, 0);
			}
		}
	}

	/// <summary>
	/// Picks the laser prefab matching the collected type, then fires it at the pickup point like
	/// the bomb.
	/// </summary>
	private void triggerPowerupLaser( Collectible item, CollectibleType which )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		GameObject laserInstance = null;

		switch( which )
		{
		case CollectibleType.BrickPowerupLaserCross:
			laserInstance = prefabPool.getInstance (laserCrossPrefab);
			break;
		case CollectibleType.BrickPowerupLaserHorizontal:
			laserInstance = prefabPool.getInstance (laserHorizontalPrefab);
			break;
		case CollectibleType.BrickPowerupLaserVertical:
			laserInstance = prefabPool.getInstance (laserVerticalPrefab);
			break;
		}

		if (laserInstance != null) {
			laserInstance.Activate ();
			laserInstance.transform.position = item.mTransform.position;

			ColorLaser script = laserInstance.GetComponent<ColorLaser> ();
			if (script != null) {
				script.explode (this);
				audioModel.Play (audioModel.powerupRocketExplode, 0);
			}
		}
	}

	public void rocketExploded (ColorRocket rocket)
	{
		audioModel.Play (audioModel.powerupRocketExplode, 0);
	}

	private void triggerPowerupSwitch1( Collectible item )
	{
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		activePaddle.addPowerupSwitch ();
	}

	/// <summary>
	/// Spawns four balls at the pickup point in fixed Blue, Gold, Purple and Pink, alternating the
	/// sign of their random angles, starting with a mirrored one.
	/// </summary>
	private void triggerPowerupSwitch2( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove (item.gameObject);

		bool flip = true;
		Vector2 randomRange = getRandomBounceAngleRange();

		for( int i = 0; i < 4; i++ )
		{
			ColorBall newBall = spawnNewBall();
			newBall.teleport( item.mTransform.position );
			newBall.startSimulation();
			newBall.ballSpeedDelegate = this;
			newBall.setSlideSpeedStep (0, -1f, false);

			float randomAngle = RandomModel.Range( randomRange.x, randomRange.y );

			ColorModel.Preset useCol = ColorModel.Preset.Blue;

			switch (i) {
			case 0:
				useCol = ColorModel.Preset.Blue;
				break;
			case 1:
				useCol = ColorModel.Preset.Gold;
				break;
			case 2:
				useCol = ColorModel.Preset.Purple;
				break;
			case 3:
				useCol = ColorModel.Preset.Pink;
				break;
			default:
				break;
			}

			newBall.setColor (useCol);

			if( flip )
			{
				randomAngle = -randomAngle;
			}
			flip = !flip;

			Vector2 dir = new Vector2(Mathf.Sin(randomAngle), Mathf.Cos(randomAngle));
			newBall.slideTo(dir);
		}
	}

	/// <summary>
	/// Ends any running spike effect on all balls, then clears the paddle's powerups.
	/// </summary>
	private void triggerPowerupReset( Collectible item )
	{
		audioModel.Play (audioModel.powerupCollect, 0);
		activePowerups.Remove( item.gameObject );

		if( spikeActiveUntil > 0 )
		{
			spikeActiveUntil = 0;
			deactivateSpikeBalls ();
		}

		activePaddle.resetPowerups ();
	}

	/// <summary>
	/// Returns the live list itself, so callers see, and can change, the controller's set of balls.
	/// </summary>
	public List<ColorBall> getActiveBalls()
	{
		return activeBalls;
	}
		
	#endregion


}
