/*
 * Runs the brick-breaking game mode: a paddle launches balls that break bricks, and broken bricks
 * may drop powerups or stars. Brick hits and damage arrive through delegate callbacks. Each hit is
 * judged at once, but kills only go into a queue. ManagedLateUpdate then breaks the queued bricks
 * once per frame, staggers their sounds, spawns drops and checks for a cleared level. The
 * bricksRemain/bricksMax counters set up by reset drive both level completion and the continue
 * threshold. Powerup pickups are routed from itemCollected to trigger methods that change the
 * paddle, the ball speeds or the ball count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tether;

public class GameModeControllerRicochet : GameModeController,
	ICollideGameDelegate, IMultiBallGameDelegate, IBallSpeedDelegate,
	IPowerupGameDelegate, IManagedLateUpdate {
	
	/// <summary>
	/// Set in init, so it points at the most recently initialised controller of this mode.
	/// </summary>
	public static GameModeControllerRicochet instance;

	// ---- Audio ----
	[Header("Audio")]
	public ModeAudioModelBrick audioModel;


	private GameTimerView timerView;

	[Header("Tutorial")]
	public bool forceTutorial = false;
	public GameObject modeTutorialPrefab;
	private GameObject tutorialParent;
	private AlertDialog modeTutorial;

	/// <summary>
	/// Extra speed added to ballSpeedBase for each speed step; index n-1 serves step n, and steps
	/// beyond the array length are clamped to its last entry.
	/// </summary>
	public float[] ballSpeedupSteps;

	[Header("Aim Line")]
	public GameObject aimLinePrefab;
	public GameObject ballAimLinePrefab;
	private Vector3 aimFXStart;
	private Vector3 aimFXEnd;
	private LineRenderer aimLine;
	private LineRenderer ballAimLine;
	private GradientColorKey[] aimLineColors;
	private GradientAlphaKey[] aimLineAlpha;
	[Header("Aim FX")]
	public bool useAimLine = false;
	public AnimationCurve aimReadyCycleCurve;
	public AnimationCurve aimPowerCurve;

	[Header("Aim Drag Mechanics")]
	public bool aimAhead;

	[Header("Custom Jump FX")]
	public GameObject jumpFXDefault;
	public GameObject kickBallFXDefault;

	[Header("Stars & Powerups")]
	public Collectible.Type[] randomPowerups;
	public float[] randomWeights;
	/// <summary>
	/// Powerup pool in use for this level, chosen in reset either from the start brick's override
	/// or from the inspector lists; the weights are indexed in parallel with the powerups.
	/// </summary>
	private Collectible.Type[] randomPowerupsCurrent;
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
	public GameObject powerupPrefabSwitch;
	public GameObject powerupPrefabReset;
	/// <summary>
	/// Level time until which the spike powerup was last set to run; it stays 0 until a spike is
	/// triggered, and the reset powerup checks it for &gt; 0.
	/// </summary>
	private float spikeActiveUntil = 0;
	public GameObject spikeBallPrefab;
	public GameObject rocketPrefab;

	public GameObject brickContainsPowerupPrefab;
	public GameObject brickContainsRocketPrefab;

	public AnimationCurve powerupChanceRamp;
	public bool powerupChanceReset;
	/// <summary>
	/// Level time the random spike-drop chance ramps from; it restarts on reset, on each launch
	/// from rest and, with powerupChanceReset, on each random powerup spawn.
	/// </summary>
	private float lastPowerupTime;

	[Header("Visual FX")]
	public GameObject brickBreakPrefab;
	public GameObject powerupLostPrefab;
	
	// ---- Level Settings ----

	// custom
	[Header("Camera Settings")]
	public float cameraStartEndPosition = 0.5f;	// postion of end of first column near the top of camera frame
	public float cameraFitWidth = 8;			// locked screen frame width, scaled to fit 768 at 1024x768 (16:9 27.2 width)
	public Vector2 cameraFitYMinMax = new Vector2(-3f,10f);	// locked screen frame height, scaled to fit 1024 at 1024x768 (16:9 40.3 height)

	// custom
	[Header("Ball Settings")]
	public Vector3 ballStartOffset = new Vector3(0,0.5f,0);	// Offset from stardBrick to start
	public Vector3 ballStartDir = new Vector3(.707f,.707f,0);	// Angled starting direction in worldSpace X Y
	public Vector2 ballSpeedMinMax = new Vector2(8f,10f);	// Min/max speed of a slide between targets at startup
	/// <summary>
	/// Overwritten in setupStartItem from the start item's custom difficulty; the default only
	/// holds until then.
	/// </summary>
	private float ballSpeedBase = 8f;
	public float ballSlowdownTime = 4;					// Time that the ball will stay slowed
	public float ballSlowdownSpeed = 2;					// Speed of ball when slowed
	public float ballSpeedupTime = 6;					// Time that the ball will stay sped up
	// Aim line parameters
	public float aimFXOffset = .666f;					// World X where the source of the aim line should be, in free mode
	public Vector2 aimFXMinMax = new Vector2(0,3);		// Min/max length of aim indicator, localScale X
	public float aimFXRampTimeDrag = .5f;				// Time to ramp the length of the drag arrow after touching
	public float aimFXRampTime = .5f;					// Time to ramp up the length of the aim FX after a ball arrives
	// Aim Hold Mechanics
	[Header("Aim Hold Mechanics")]
	public float aimReadyCycleTime = 1.0f;				// Time to cycle through "Ready" angles before locking
	public Anim.Modes aimReadyCycleMode = Anim.Modes.Linear;
	public Vector2 aimReadyAngleMinMax = new Vector2(-30f,30f);	// Angle range of "Ready" cycle, held before touching
	public float aimBiasAngleMax = 10f;					// Max left/right bias from cycled angle based on slank of drag
	public float aimPowerCycleTime = 2.0f;				// Time to cycle through power values
	public Anim.Modes aimPowerCycleMode = Anim.Modes.Linear;
	public Vector2 aimDragWorldRange = new Vector2(.0f,5.0f);	// World distance from origin to finger represent 100% on Power cycle
	// Ball parameters
	[Header("Ball parameters")]
	public Vector2 ballShootSpeed = new Vector2(5,20);	// Min/max speed of ball when energy is minimum and maximum (aimPowerCycle)
	public float ballFrictionShoot = 1;					// Ball rolling friction when it is still on the paddle, 0 = rolling on launch

	public float spikePowerupTime = 10;
	public float spikeSpeed = 10;

	[Tooltip("First value = starting chance to spawn a spike from a brick, Second value = final % chance to spawn a spike from a brick")]
	public Vector2 powerupChance = new Vector2(0,10f);
	[Tooltip("Time to ramp from powerupChange Min to Max, following the curve below (linear if no curve)")]
	public float powerupChanceRampTime = 60f;


	public bool recolorBrickBreak = true;
	// Level parameters
	private List<LevelItemBrick> killBricks;
	/// <summary>
	/// Spawned powerup pickups that are still uncollected; collection removes them, so
	/// clearPowerups only plays the lost FX for ones left in play.
	/// </summary>
	private List<GameObject> activePowerups;

	/// <summary>
	/// Glow object shown on each brick that forces a powerup, keyed by the brick's GameObject so
	/// brickBroke can hand the glow back when that brick breaks.
	/// </summary>
	private Dictionary<GameObject, GameObject> brickGlows;

	private LevelItemStartBrick startItemBrick;
	/// <summary>
	/// Counts only bricks that are neither boundary nor internal boundary; the level completes when
	/// it reaches 0.
	/// </summary>
	private int bricksRemain;
	private int bricksMax;

	/// <summary>
	/// Running audio offset for hits within one frame; ManagedLateUpdate sets it back to 0 every
	/// frame.
	/// </summary>
	private float bricksHitAudioDelay = 0;
	public Vector2 multiBrickAudioDelays = new Vector2(.05f,.2f);

	/// <summary>
	/// Sets the static instance, allocates the per-level collections and points every brick's
	/// delegate at this controller before any callback can arrive.
	/// </summary>
	protected override void init() {
		instance = this;
		base.init();
		killBricks = new List<LevelItemBrick>(4);
		brickGlows = new Dictionary<GameObject, GameObject>();
		activePowerups = new List<GameObject>();
		LevelItemBrick.setAllDelegates(this);
	}


	void OnEnable() {
		ManagedUpdateController.registerLateUpdate(this);
	}

	void OnDisable() {
		ManagedUpdateController.unregisterLateUpdate(this);
	}


	/// <summary>
	/// Warms the pool before showing the tutorial, so the first pickups and breaks can be taken
	/// from instances that already exist.
	/// </summary>
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);
		warmupPrefabs();
		viewTutorial();
	}

	/// <summary>
	/// Shows the tutorial dialog only when a prefab is assigned and either forceTutorial is on or
	/// the mode's checkpoint check returns false. If UIParent is unset, it falls back to the object
	/// tagged "UI Parent"; SetParent with false keeps the prefab's local layout instead of its
	/// world position.
	/// </summary>
	private void viewTutorial() {
		if (modeTutorialPrefab != null) {
			if (forceTutorial ||
				!SettingsModel.checkCheckpoint(AppModel.Mode.Ricochet, true)) {
				tutorialParent = GameObject.Instantiate(modeTutorialPrefab);
				if (UIParent == null) {
					GameObject altUI = GameObject.FindGameObjectWithTag("UI Parent");
					if (altUI != null) {
						UIParent = altUI.transform;
					}
				}
				tutorialParent.transform.SetParent(UIParent, false);
				modeTutorial = tutorialParent.GetComponent<AlertDialog>();
			}
		}
	}

	/// <summary>
	/// Pre-creates four instances of the break and lost FX, since several of these can play at once
	/// in one frame, and one instance of each powerup and helper prefab.
	/// </summary>
	protected override void warmupPrefabs() {
		base.warmupPrefabs();

		prefabPool.warmup(brickBreakPrefab, 4);
		prefabPool.warmup(powerupLostPrefab, 4);
		prefabPool.warmup(powerupPrefabGrow, 1);
		prefabPool.warmup(powerupPrefabShrink, 1);
		prefabPool.warmup(powerupPrefabFast, 1);
		prefabPool.warmup(powerupPrefabSlow, 1);
		prefabPool.warmup(powerupPrefabMultiball, 1);
		prefabPool.warmup(powerupPrefabShooter, 1);
		prefabPool.warmup(powerupPrefabMagnet, 1);
		prefabPool.warmup(powerupPrefabSpike, 1);
		prefabPool.warmup(powerupPrefabRocket, 1);
		prefabPool.warmup(powerupPrefabSwitch, 1);
		prefabPool.warmup(powerupPrefabReset, 1);
		prefabPool.warmup(spikeBallPrefab, 1);
		prefabPool.warmup(rocketPrefab, 1);
		prefabPool.warmup(brickContainsPowerupPrefab, 1);
		prefabPool.warmup(brickContainsRocketPrefab, 1);
	}

	/// <summary>
	/// Sends every pooled instance of the star-schedule, powerup, spike, rocket and glow prefabs
	/// back to the pool, so a reset starts with none of them in the scene.
	/// </summary>
	private void cleanupPrefabs() {
		foreach (StarScheduleEntry entry in starSchedule) {
			prefabPool.deactivateAll(entry.prefab);
		}
		prefabPool.deactivateAll(powerupPrefabGrow);
		prefabPool.deactivateAll(powerupPrefabShrink);
		prefabPool.deactivateAll(powerupPrefabFast);
		prefabPool.deactivateAll(powerupPrefabSlow);
		prefabPool.deactivateAll(powerupPrefabMultiball);
		prefabPool.deactivateAll(powerupPrefabShooter);
		prefabPool.deactivateAll(powerupPrefabMagnet);
		prefabPool.deactivateAll(powerupPrefabSpike);
		prefabPool.deactivateAll(powerupPrefabRocket);
		prefabPool.deactivateAll(powerupPrefabSwitch);
		prefabPool.deactivateAll(powerupPrefabReset);
		prefabPool.deactivateAll(spikeBallPrefab);
		prefabPool.deactivateAll(rocketPrefab);
		prefabPool.deactivateAll(brickContainsPowerupPrefab);
		prefabPool.deactivateAll(brickContainsRocketPrefab);
	}

	/// <summary>
	/// Locks the camera to a fixed frame. Its height is the span of cameraFitYMinMax and it is
	/// centred on that span: with (-3,10) the height is 13 and the offset y is -3 + 6.5 = 3.5.
	/// </summary>
	public override void assignCamera(ColorSwitchCamera cam) {
		base.assignCamera(cam);

		gameCamera.enableBoundary(false);	// turns off Mulitcam's physics boundary

		gameCamera.fixedFrameWidth = cameraFitWidth;
		gameCamera.fixedFrameHeight = cameraFitYMinMax.y - cameraFitYMinMax.x;
		gameCamera.fixedOffset = new Vector3(0,cameraFitYMinMax.x + gameCamera.fixedFrameHeight*.5f,0);
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Fixed);
		gameCamera.requestBoundaryUpdate();
	}

	public override void prepareTimer(GameTimerView newTimerView) {
		timerView = newTimerView;
		if (timerView != null) {
			timerView.setScore(0, false);
		}
	}

	/// <summary>
	/// Sets startColor as a side effect, which later callers such as the spike powerup also
	/// trigger, before returning the colour from the no-look-ahead variant.
	/// </summary>
	protected override ColorModel.Preset getStartColorWithLookAhead() {
		if (startItem != null)
			startColor = startItem.endlessForceSwitch;
		else
			startColor = ColorModel.Preset.Blue;
		return getStartColorNoLookAhead();
	}

	/// <summary>
	/// Parenting the glow back under this controller detaches it from the brick, so the glow is not
	/// moved or disabled along with that brick.
	/// </summary>
	private void releaseBrickGlow(GameObject glow) {
		glow.Deactivate();
		glow.transform.SetParent(this.transform, false);
	}
	
	/// <summary>
	/// Rebuilds the level state: it returns every glow and pooled object, then walks all active
	/// bricks. Boundary bricks are never reset, and internal boundaries are reset but not counted.
	/// A forcing brick gets the rocket glow only when its type limit is exactly one rocket;
	/// otherwise it gets the generic glow.
	/// </summary>
	public override void reset() {
		base.reset();
		// game delegate reset
		resetModeTitles();
		foreach (KeyValuePair<GameObject,GameObject> glow in brickGlows) {
			releaseBrickGlow(glow.Value);
		}
		brickGlows.Clear();
		cleanupPrefabs();
		activePowerups.Clear();

		bricksMax = 0;
		foreach (LevelItemBrick brick in LevelItemBrick.ActiveBricks) {
			brick.setupDelegate(this);
			if (brick.isBoundary == false) {
				if (brick.isInternalBoundary == false) {
					bricksMax++;
				}
				brick.reset();
			}
			if (brick.forcePowerup) {
				GameObject bodyPrefab;
				if (brick.limitPowerupTypes != null && brick.limitPowerupTypes.Length == 1 &&
					brick.limitPowerupTypes[0] == Collectible.Type.BrickPowerupRocket) {
					bodyPrefab = brickContainsRocketPrefab;
				} else {
					bodyPrefab = brickContainsPowerupPrefab;
				}

				if (bodyPrefab != null) {
					GameObject glow = prefabPool.getInstance(bodyPrefab);
					if (glow != null) {
						brick.addPowerupGlow(glow.transform);
						brickGlows[brick.gameObject] = glow;
					}
				}
			}
		}
		// Every counted brick starts out remaining; brickBroke decrements this.
		bricksRemain = bricksMax;

		// Starts the random-drop chance ramp from this moment.
		lastPowerupTime = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
		// Determine random spawn set here!
		if (startItemBrick != null && startItemBrick.overrideRandomPowerups == true) {
			randomPowerupsCurrent = startItemBrick.randomPowerups;
			randomWeightsCurrent = startItemBrick.randomWeights;
		} else {
			randomPowerupsCurrent = randomPowerups;
			randomWeightsCurrent = randomWeights;
		}
	}

	/// <summary>
	/// Endless modes always hide both titles; other modes show or hide each title according to its
	/// own show flag.
	/// </summary>
	private void resetModeTitles() {
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			if (modeTitleStart != null)
				modeTitleStart.gameObject.Deactivate();
			if (modeTitleEnd != null)
				modeTitleEnd.gameObject.Deactivate();
		} else {
			if (modeTitleStart != null) {
				if (showTitleStart) {
					modeTitleStart.gameObject.Activate();
					modeTitleStart.unhide();
				} else {
					modeTitleStart.hide(false);
				}
			}
			if (modeTitleEnd != null) {
				if (showTitleEnd) {
					modeTitleEnd.gameObject.Activate();
					modeTitleEnd.unhide();
				} else {
					modeTitleEnd.hide(false);
				}
			}
		}
	}

	/// <summary>
	/// trackBall(true) has to come first so the ball exists and is coloured and placed before the
	/// simulation starts.
	/// </summary>
	public override void beginGame() {
		trackBall(true);

		gameActive = true;
		gameStarted = true;
		activeBall.startSimulation();
	}

	public override void levelFailed() {
		failLevel();
	}

	/// <summary>
	/// Clears powerups and stars on every call, whatever the outcome, then allows a continue only
	/// if the share of broken bricks reaches levelContinueScoreTarget percent. For example, with 40
	/// bricks and 10 left the completion is 0.75, which passes a target of 70. With no counted
	/// bricks the completion is 0.
	/// </summary>
	public override bool shouldContinue(GameSession game, LevelItem fromObstacle) {
		clearPowerups();
		clearStars();

		float targetCompletion;
		if (bricksMax > 0) {
			targetCompletion = (float)(bricksMax-bricksRemain) / bricksMax;
		} else {
			targetCompletion = 0;
		}

		if (targetCompletion >= levelContinueScoreTarget * 0.01f) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Puts the main ball back into activeBalls if completeLevel or something else removed it, then
	/// restores the start colour and position.
	/// </summary>
	public override void continueGame(LevelItem hitObstacle) {
		LevelItem.resetAllOnContinue();

		// Reset ball to visible!
		if (!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}
		activeBall.setColor(startColor);
		activeBall.teleport(getBallStartPosition());
	}

	/// <summary>
	/// A background continue leaves the ball paused; otherwise the ball is unpaused here.
	/// </summary>
	public override GameObject gameContinued(bool backgroundContinue) {
		GameObject togo = base.gameContinued(backgroundContinue);
		// Kick the ball back into play after the restore timing
		if (!backgroundContinue) {
			activeBall.unpause();
		}
		return togo;
	}

	public override bool ballActiveFromContinue() {
		return true;
	}

	public override void setupLayoutDelegate() {
		layoutDelegate = new LevelLayoutDelegateGrid();
	}

	/// <summary>
	/// The start item's customDifficulty is a percentage between the min and max slide speed. With
	/// 50 and (8,10) the base speed is 9, and Mathf.Lerp clamps any value outside 0–100 to the
	/// ends.
	/// </summary>
	public override void setupStartItem(GameObject obstacleParent) {
		base.setupStartItem(obstacleParent);
		if (startItem is LevelItemStartBrick) {
			startItemBrick = (LevelItemStartBrick) startItem;
		} else {
			startItemBrick = null;
		}

		// Apply custom difficulty to speeds.
		float pct = startItem.customDifficulty / 100f;
		ballSpeedBase = Mathf.Lerp(ballSpeedMinMax.x, ballSpeedMinMax.y, pct);
	}


	/// <summary>
	/// Reuses the existing ball when there is one and adds it to activeBalls only once. Only the
	/// first ball gets the start colour and the start position.
	/// </summary>
	public override void trackBall(bool firstBall) {
		if (activeBall == null) {
			activeBall = spawnNewBall();
		} else {
			activeBall.Activate();
		}
		stopAutoTap();
		if (!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}
		activeBall.ballSpeedDelegate = this;
		// cheeky way to configure first ball?
		if (firstBall == true) {
			startColor = getStartColorWithLookAhead();
			activeBall.setColor(startColor);
			activeBall.teleport(getBallStartPosition());
		}
	}

	public override void autoTapBall() {
		activeBall.pause(false);
		activeBall.Deactivate();
	}

	/// <summary>
	/// Brick powerups can only be collected while the game is active; every other type defers to
	/// the base rules.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
		case Collectible.Type.BrickPowerupGrow:
		case Collectible.Type.BrickPowerupShrink:
		case Collectible.Type.BrickPowerupFast:
		case Collectible.Type.BrickPowerupSlow:
		case Collectible.Type.BrickPowerupMultiball:
		case Collectible.Type.BrickPowerupShooter:
		case Collectible.Type.BrickPowerupSpike:
		case Collectible.Type.BrickPowerupSwitch:
		case Collectible.Type.BrickPowerupMagnet:
		case Collectible.Type.BrickPowerupRocket:
		case Collectible.Type.BrickPowerupReset:
			return gameActive;
		default:
			return base.canCollectItem(game, item, withBall, withPaddle);
		}
	}
	/// <summary>
	/// Always reports success; the actual effect is applied in itemCollected.
	/// </summary>
	public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		// magic passthrough - handled by itemCollected
		return true;
	}
	/// <summary>
	/// The Switch pickup goes to the four-ball variant, triggerPowerupSwitch2.
	/// </summary>
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
		case Collectible.Type.BrickPowerupGrow:
			triggerPowerupGrow(item);
			break;
		case Collectible.Type.BrickPowerupShrink:
			triggerPowerupShrink(item);
			break;
		case Collectible.Type.BrickPowerupFast:
			triggerPowerupFast(item);
			break;
		case Collectible.Type.BrickPowerupSlow:
			triggerPowerupSlow(item);
			break;
		case Collectible.Type.BrickPowerupMultiball:
			triggerPowerupMultiball(item);
			break;
		case Collectible.Type.BrickPowerupShooter:
			triggerPowerupShooter(item);
			break;
		case Collectible.Type.BrickPowerupMagnet:
			triggerPowerupMagnet(item);
			break;
		case Collectible.Type.BrickPowerupSpike:
			triggerPowerupSpike(item);
			break;
		case Collectible.Type.BrickPowerupRocket:
			triggerPowerupRocket(item);
			break;
		case Collectible.Type.BrickPowerupSwitch:
			triggerPowerupSwitch2(item);
			break;
		case Collectible.Type.BrickPowerupReset:
			triggerPowerupReset(item);
			break;
		default:
			base.itemCollected(item, withBall, withPaddle);
			break;
		}
	}
	public override int getCollectibleCount(Collectible item) {
		return item.getCollectCount();
	}

	/// <summary>
	/// Obstacles never kill the ball in this mode.
	/// </summary>
	public override bool shouldObstacleKill(ColorBall ball, LevelItem obstacle) {
		return false;
	}

	/// <summary>
	/// The paddle position is read before the paddle receives the drag, so the launch side can be
	/// chosen by comparing the new drag target with the old position. Each resting ball is
	/// launched, and every second one is mirrored. For example, with ballStartDir (.707,.707) and a
	/// target to the left, the first ball goes (-.707,.707) and the second (.707,.707). Each launch
	/// also restarts the powerup chance ramp.
	/// </summary>
	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		Vector2 lastRBPosition = activePaddle.mRB.position;
		activePaddle.dragStart(dragPos2D);

		bool inverse = false;
		for (int i = 0; i < activeBalls.Count; i++) {
			ColorBall ball = activeBalls[i];
			if (ball.getState() == ColorBall.BallState.Resting) {
				if (modeTutorial != null) {
					modeTutorial.hide(true);
				}
				if (modeTitleStart != null && modeTitleStart.isVisible()) {
					modeTitleStart.hide(true);
				}

				Vector2 target = activePaddle.dragTarget;
				Vector3 startDir = ballStartDir;
				if (target.x < lastRBPosition.x) {
					startDir.x = -startDir.x;
				}
				if (inverse) {
					startDir.x = -startDir.x;
				}
				inverse = !inverse;
				ball.slideTo(startDir);
				lastPowerupTime = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
			}
		}
		return true;
	}

	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		activePaddle.dragUpdate(dragPos2D);
		return true;
	}

	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		activePaddle.dragEnd(dragPos2D);
		return true;
	}
	
	/// <summary>
	/// A lone ball can always be recoloured; with several balls, only a ball already matching one
	/// of the paddle's two colours can be.
	/// </summary>
	public bool canRecolorBall(ColorPaddle pad, ColorBall ball) {
		if (activeBalls.Count <= 1 || ball.colorType == pad.colorL || ball.colorType == pad.colorR) {
			return true;
		}
		return false;
	}

	public float getPaddleWidth(int step) {
		return 0;
	}
	
	public int getPaddleSizeStep(int step) {
		return 0;
	}

	public Vector3 getMoveLimits() {
		return new Vector3(8f,0,0);
	}

	/// <summary>
	/// A hit kills the brick when the ball is invincible or its colour matches the brick. A killed
	/// brick is queued only once per frame, so its bounce sound also plays only once. A brick that
	/// survives cracks after a staggered delay, so that several hits in one frame don't play on top
	/// of each other.
	/// </summary>
	public void ballHitBrick(ColorBall ball, LevelItemBrick item) {
		bool kill = ball.isInvincible() || ball.colorType == item.getColorType();
		bool killed = item.addHit(kill, 1);
		if (killed) {
			if (!killBricks.Contains(item)) {
				audioModel.Play(audioModel.ballBounceBrick, 0);
				killBricks.Add(item);
			}
		} else {
			float delay = getBrickHitDelay();
			audioModel.Play(audioModel.ballBounceBrick, 0);
			audioModel.PlayDelayed(audioModel.brickCrack, delay);
		}
	}

	public void ballHitBoundary(ColorBall ball, LevelItemBrick item) {
		audioModel.Play(audioModel.ballBounceBoundary, 0);
	}

	public void ballHitPaddle(ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel) {
		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
		audioModel.Play(audioModel.ballBouncePaddle, 0);
	}

	/// <summary>
	/// Handles damage from non-ball sources such as the rocket, using the damage model's force-kill
	/// flag and amount instead of colour matching; kills are queued for ManagedLateUpdate just as
	/// ball kills are.
	/// </summary>
	public void brickDamaged(LevelItemBrick item, ObstacleDamageModel dmg) {
		bool kill = dmg.forceKill;
		bool killed = item.addHit(kill, dmg.damage);
		if (killed) {
			float delay = getBrickHitDelay();
			audioModel.Play(audioModel.brickHitByDamageable, delay);
			killBricks.Add(item);
		} else {
			float delay = getBrickHitDelay();
			audioModel.Play(audioModel.brickCrack, delay);
		}
	}

	/// <summary>
	/// Takes the running audio delay for the batch and returns it with a random step added, so each
	/// following brick's break sound plays a little later. Internal boundary bricks break and show
	/// FX but do not lower bricksRemain.
	/// </summary>
	public float brickBroke(LevelItemBrick item, bool canFinishLevel, float audioDelay) {
		if (brickGlows.ContainsKey(item.gameObject)) {
			releaseBrickGlow(brickGlows[item.gameObject]);
			brickGlows.Remove(item.gameObject);
		}
		audioModel.PlayDelayed(audioModel.brickBreak, audioDelay);
		audioDelay += RandomModel.Range(multiBrickAudioDelays.x, multiBrickAudioDelays.y);

		item.forceKill();
		// spawn a particle
		if (brickBreakPrefab != null) {
			GameObject brickFX = prefabPool.getInstance(brickBreakPrefab);
			brickFX.transform.position = item.getBrickPosition();
			if (recolorBrickBreak) {
				brickFX.RecolorParticles(ColorModel.getColor(item.getColorType(), false));
			}
		}
		if (!item.isInternalBoundary) {
			bricksRemain--;
		}
		return audioDelay;
	}
	/// <summary>
	/// Returns the current offset, then advances it. With steps of .05–.2, the first hit in a frame
	/// plays at 0, the second at about .05–.2, and the third at the sum of two steps.
	/// </summary>
	private float getBrickHitDelay() {
		float thisDelay = bricksHitAudioDelay;
		bricksHitAudioDelay += RandomModel.Range(multiBrickAudioDelays.x, multiBrickAudioDelays.y);
		return thisDelay;
	}

	/// <summary>
	/// Breaks every brick queued this frame in one pass. canFinishLevel is computed before any
	/// decrement: with 3 bricks remaining and 3 queued it is false, so the batch that clears the
	/// level drops no random spike or star. Forced powerups still drop.
	/// </summary>
	public void ManagedLateUpdate() {
		if (killBricks.Count > 0) {
			float delay = 0;
			bool canFinishLevel = bricksRemain > killBricks.Count;
			for (int i = 0; i < killBricks.Count; i++) {
				delay = brickBroke(killBricks[i], false, delay);
				spawnStuffFromBrick(killBricks[i], canFinishLevel);
			}
			killBricks.Clear();

			if (bricksRemain <= 0) {
				// Do level complete
				completeLevel();
			}
		}
		bricksHitAudioDelay = 0;
	}

	/// <summary>
	/// Expects at least one entry in activeBalls, since the level-done FX is placed on the first
	/// one. It strips the spike state, clears the pickups and removes all balls before reporting
	/// completion.
	/// </summary>
	private void completeLevel() {
		FX.instance.spawnLevelDone(activeBalls[0].mTransform);
		deactivateSpikeBalls();
		clearPowerups();
		// Deactivate all balls?
		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls[i].Deactivate();
		}
		activeBalls.Clear();

		gameDelegate.levelComplete(null, 1.3f, null);

		// Finish stars on any spawners still available
		Collectible[] spawnersLeft = new Collectible[Collectible.ActiveSpawners.Count];
		Collectible.ActiveSpawners.CopyTo(spawnersLeft);
		for (int i=0; i < spawnersLeft.Length; i++) {
			Collectible item = spawnersLeft[i];
			if (item.type == Collectible.Type.Star && item.isAvailable()) {
				item.triggerEntered(activePaddle.colCapFull,null);
			}
		}
	}

	/// <summary>
	/// Only pickups still active in the hierarchy get a lost FX, tinted from their first child
	/// SpriteRenderer; the list is emptied in every case.
	/// </summary>
	private void clearPowerups() {
		int count = activePowerups.Count;
		for (int i = 0; i < count; i++) {
			if (activePowerups[i].activeInHierarchy) {
				if (powerupLostPrefab != null) {
					GameObject deathFX = prefabPool.getInstance(powerupLostPrefab);
					deathFX.transform.position = activePowerups[i].transform.position;
					SpriteRenderer colorSource = activePowerups[i].GetComponentInChildren<SpriteRenderer>();
					if (colorSource != null)
						deathFX.RecolorParticles(colorSource.color);
				}
				activePowerups[i].Deactivate();
			}
		}
		activePowerups.Clear();
	}

	/// <summary>
	/// Removes uncollected stars without awarding them, marking each one with a white lost FX.
	/// </summary>
	private void clearStars() {
		Collectible[] spawnersLeft = new Collectible[Collectible.ActiveSpawners.Count];
		Collectible.ActiveSpawners.CopyTo(spawnersLeft);
		for (int i=0; i < spawnersLeft.Length; i++) {
			Collectible item = spawnersLeft[i];
			if (item.type == Collectible.Type.Star && item.isAvailable()) {
				// Just deactive this sucka
				GameObject deathFX = prefabPool.getInstance(powerupLostPrefab);
				deathFX.transform.position = item.transform.position;
				deathFX.RecolorParticles(Colors.white(1));
				item.gameObject.Deactivate();
			}
		}
	}

	private void failLevel() {
		clearPowerups();
		clearStars();
	}

	/// <summary>
	/// A brick that forces a powerup drops one of its limited types, picked uniformly, or a
	/// weighted random type if it has no limit. Other bricks drop only when canDropRandom is set: a
	/// spike with a chance that ramps from powerupChance.x to .y percent, and a star otherwise. For
	/// example, (0,10) over 60 s with a linear curve gives 5% at 30 s.
	/// </summary>
	private void spawnStuffFromBrick(LevelItemBrick item, bool canDropRandom) {
		if (item.forcePowerup) {
			if (item.limitPowerupTypes != null && item.limitPowerupTypes.Length > 0) {
				int which = RandomModel.Range(0, item.limitPowerupTypes.Length);
				spawnPowerup(item.limitPowerupTypes[which], item.getBrickPosition());
			} else {
				spawnRandomPowerup(item.getBrickPosition());
			}
		} else {
			if (canDropRandom) {
				// Random powerup chance!
				// are we curved in time?
				float timeRamped = (TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level) - lastPowerupTime);
				float valuePct = Mathf.Clamp01(timeRamped / powerupChanceRampTime);
				if (powerupChanceRamp != null) {
					valuePct = Anim.getPct(valuePct, 1, Anim.Modes.CustomCurve, powerupChanceRamp);
				}
				// now lerp is in 0-1
				float chanceNow = Mathf.Lerp(powerupChance.x, powerupChance.y, valuePct);

				if (RandomModel.Value()*100 < chanceNow) {
					// hit
					spawnPowerup(Collectible.Type.BrickPowerupSpike, item.getBrickPosition());
				} else {
					// roll for a star instead
					dropStar(applyStarSchedule(false), item.getBrickPosition());
				}
			}
		}
	}

	private GameObject getPrefabForPowerup(Collectible.Type which) {
		switch(which) {
		case Collectible.Type.BrickPowerupGrow:
			return powerupPrefabGrow;
		case Collectible.Type.BrickPowerupShrink:
			return powerupPrefabShrink;
		case Collectible.Type.BrickPowerupFast:
			return powerupPrefabFast;
		case Collectible.Type.BrickPowerupSlow:
			return powerupPrefabSlow;
		case Collectible.Type.BrickPowerupMultiball:
			return powerupPrefabMultiball;
		case Collectible.Type.BrickPowerupShooter:
			return powerupPrefabShooter;
		case Collectible.Type.BrickPowerupMagnet:
			return powerupPrefabMagnet;
		case Collectible.Type.BrickPowerupSpike:
			return powerupPrefabSpike;
		case Collectible.Type.BrickPowerupRocket:
			return powerupPrefabRocket;
		case Collectible.Type.BrickPowerupSwitch:
			return powerupPrefabSwitch;
		case Collectible.Type.BrickPowerupReset:
			return powerupPrefabReset;
		default:
			return null;
		}
	}

	/// <summary>
	/// Falls back to Spike when no pool is set. A weighted roll walks the cumulative sums: with
	/// weights [1,3] and a roll of 2.5, the sums 1 and then 4 pick index 1. The pick starts at the
	/// last index to cover a roll at the exact total. It falls back to a uniform pick when there
	/// are no weights or their total is not positive. The weights array must not be longer than the
	/// powerup array.
	/// </summary>
	private bool spawnRandomPowerup(Vector3 pos) {
		Collectible.Type whichPowerup = Collectible.Type.BrickPowerupSpike;
		if (randomPowerupsCurrent != null) {
			int whichNum = -1;
			if (randomWeightsCurrent != null && randomWeightsCurrent.Length > 0) {
				// Do weights of powerups
				float totalWeight = 0;
				for (int i = 0; i < randomWeightsCurrent.Length; i++) {
					totalWeight += randomWeightsCurrent[i];
				}
				if (totalWeight > 0) {
					whichNum = randomWeightsCurrent.Length-1;
					float rand = RandomModel.Range(0, totalWeight);
					float soFar = 0;
					for (int i = 0; i < randomWeightsCurrent.Length; i++) {
						soFar += randomWeightsCurrent[i];
						if (rand <= soFar) {
							whichNum = i;
							break;
						}
					}
				}
			}
			if (whichNum < 0) {
				whichNum = RandomModel.Range(0, randomPowerupsCurrent.Length);
			}
			if (whichNum >= 0) {
				whichPowerup = randomPowerupsCurrent[whichNum];
			}
		}
		if (powerupChanceReset) {
			lastPowerupTime = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
		}
		return spawnPowerup(whichPowerup, pos);
	}

	/// <summary>
	/// A pickup is only tracked in activePowerups when it carries a CollectiblePowerup; otherwise
	/// the instance is deactivated again and false is returned.
	/// </summary>
	private bool spawnPowerup(Collectible.Type which, Vector3 pos) {
		GameObject prefab = getPrefabForPowerup(which);
		GameObject powerupItem = prefabPool.getInstance(prefab);
		if (powerupItem != null) {
			powerupItem.Activate();
			powerupItem.transform.position = pos;
			CollectiblePowerup col = powerupItem.GetComponent<CollectiblePowerup>();
			if (col != null) {
				audioModel.Play(audioModel.powerupSpawn, 0);
				activePowerups.Add(powerupItem);
				col.refreshItem();
				return true;
			}
			// Error on powerup col - fail fast
			Debug.LogFormat("FAILED to spawn powerup at pos {0}",pos);
			powerupItem.Deactivate();
		}
		return false;
	}

	/// <summary>
	/// Null means there is nothing to drop, so the call returns without spawning.
	/// </summary>
	private void dropStar(GameObject starDropPrefab, Vector3 pos) {
		if (starDropPrefab == null) {
			// Unavailable drop (e.g. no more stars)
			return;
		}
		GameObject star = prefabPool.getInstance(starDropPrefab);
		star.transform.position = pos;
		Collectible cStar = star.GetComponent<Collectible>();
		cStar.spawnItem(false);
	}

	private void triggerPowerupGrow(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		activePaddle.addPowerupGrow();
	}

	private void triggerPowerupShrink(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		activePaddle.addPowerupShrink();
	}

	/// <summary>
	/// Each active ball moves up one speed step from its own current step, for ballSpeedupTime.
	/// </summary>
	private void triggerPowerupFast(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		// Stack the speed for all balls
		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls[i].setSlideSpeedStep(activeBalls[i].slideSpeedStep+1, ballSpeedupTime);
		}
	}

	private void triggerPowerupSlow(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		// Only set the speed down for now (don't want to stack this "defensive" powerup!)
		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls[i].setSlideSpeedDown(ballSlowdownSpeed, ballSlowdownTime);
		}
	}

	public float getSpeedForSlowdown() {
		return ballSlowdownSpeed;
	}

	/// <summary>
	/// Maps a speed step to a slide speed for the balls. Step 0 or less uses the base; step n uses
	/// the base plus ballSpeedupSteps[n-1], clamped to the array length. For example, with base 9
	/// and steps [2,4], step 5 clamps to 2 and gives 13.
	/// </summary>
	public float getSpeedForStep(int step) {
		// speeds go 1..N, but we want 0 to just use base!
		int limitedStep = limitSpeedSteps(step);
		if (limitedStep > 0) {
			return ballSpeedBase + ballSpeedupSteps[limitedStep-1];
		} else {
			return ballSpeedBase;
		}
	}

	public int limitSpeedSteps(int targetStep) {
		return Mathf.Clamp(targetStep, 0, ballSpeedupSteps.Length);
	}

	/// <summary>
	/// The centre ± half the span rebuilds the paddle's min..max bounce range exactly, converted to
	/// radians; for example, (20,60) degrees stays (20,60) degrees.
	/// </summary>
	private Vector2 getRandomBounceAngleRange() {
		// Make a random angle (honored by ColorBall.slideTo)
		float diff = (activePaddle.bounceAngleMinMax.y - activePaddle.bounceAngleMinMax.x)*.5f;
		float center = Mathf.Lerp(activePaddle.bounceAngleMinMax.x, activePaddle.bounceAngleMinMax.y, .5f);
		return new Vector2(center-diff, center+diff) * Mathf.Deg2Rad;	
	}

	/// <summary>
	/// Spawns two balls at the pickup in the paddle's two colours. The first gets a negated angle,
	/// which mirrors it in x. The direction is (sin, cos) of an angle from vertical, so 30° gives
	/// (0.5,0.866) and -30° gives (-0.5,0.866).
	/// </summary>
	private void triggerPowerupMultiball(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		bool doOppositeX = true;
		Vector2 startRange = getRandomBounceAngleRange();
		for (int i = 0; i < 2; i++) {
			// Configure the ball
			ColorBall newBall = spawnNewBall();
			newBall.teleport(item.transform.position);
			newBall.startSimulation();
			newBall.ballSpeedDelegate = this;
			// Use a -1 to prevent the new ball from overriding the shared slideSpeedStep (uses the argument instead)
			newBall.setSlideSpeedStep(0, -1);
			float newAngle = RandomModel.Range(startRange.x, startRange.y);
			if (doOppositeX) {
				newAngle = -newAngle;
				newBall.setColor(activePaddle.colorL);
			} else {
				newBall.setColor(activePaddle.colorR);
			}
			doOppositeX = !doOppositeX;
			Vector2 newSlideTarget = new Vector2(
				Mathf.Sin(newAngle),
				Mathf.Cos(newAngle));
			newBall.slideTo(newSlideTarget);
		}
	}

	private void triggerPowerupShooter(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		Debug.LogFormat("Spawn shooter");
	}

	private void triggerPowerupMagnet(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		Debug.LogFormat("spawn magnet");
		activePaddle.addPowerupMagnet();
	}

	/// <summary>
	/// Spawns one extra ball at the pickup and turns it into the spike ball. The colour lookup also
	/// overwrites startColor.
	/// </summary>
	private void triggerPowerupSpike(Collectible item) {
		Vector2 bounceAngleRange = getRandomBounceAngleRange();

		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		bool doOppositeX = RandomModel.Bool();
		// Spawn 1 invicible kill ball
		ColorBall spikeBall = spawnNewBall();
		spikeBall.ballSpeedDelegate = this;
		ColorModel.Preset useColor = getStartColorWithLookAhead();
		spikeBall.setColor(useColor);
		spikeBall.teleport(item.transform.position);
		spikeBall.startSimulation();

		float newAngle = RandomModel.Range(bounceAngleRange.x, bounceAngleRange.y);
		doOppositeX = !doOppositeX;
		Vector2 newSlideTarget = new Vector2(
			Mathf.Sin(newAngle),
			Mathf.Cos(newAngle));
		spikeBall.slideTo(newSlideTarget);

		// Now configure it
		activateSpikeBall(spikeBall);
	}

	/// <summary>
	/// The ball becomes invincible with no end of its own and is hidden behind the sparks object,
	/// which it tracks. The tracked powerup's timer, spikePowerupTime, decides when powerupTimedOut
	/// reverts the ball.
	/// </summary>
	private void activateSpikeBall(ColorBall ball) {
		spikeActiveUntil = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level) + spikePowerupTime;
		ball.setInvincible(float.MaxValue);
		ball.setAlpha(0);
		ball.setSlideSpeedStep(1, -1);

		GameObject sparksObject = prefabPool.getInstance(spikeBallPrefab);
		ball.trackPowerupObject(this,
			Collectible.Type.BrickPowerupSpike,
			sparksObject, true, spikePowerupTime);
	}

	/// <summary>
	/// Reverts the spike state on every active ball, not only on spike balls, and puts each one
	/// back on speed step 0.
	/// </summary>
	private void deactivateSpikeBalls() {
		for (int i = 0; i < activeBalls.Count; i++) {
			activeBalls[i].setInvincible(0);
			activeBalls[i].setAlpha(1);
			activeBalls[i].updateTrailColor();
			// Best effort cleanup just in case it was still running somehow previously
			activeBalls[i].clearPowerupObject();
			activeBalls[i].setSlideSpeedStep(0, -1);
		}
	}

	/// <summary>
	/// Called back when a ball's tracked powerup runs out; only the spike type has anything to
	/// undo.
	/// </summary>
	public void powerupTimedOut(ColorBall ball, Collectible.Type type, GameObject powerupObject) {
		if (type == Collectible.Type.BrickPowerupSpike) {
			ball.setInvincible(0);
			ball.setAlpha(1);
			ball.updateTrailColor();
			ball.clearPowerupObject();
			ball.setSlideSpeedStep(0, -1);
		}
	}

	/// <summary>
	/// The rocket is launched with the paddle's transform; its explosion is reported back through
	/// rocketExploded.
	/// </summary>
	private void triggerPowerupRocket(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		GameObject rocket = prefabPool.getInstance(rocketPrefab);
		if (rocket != null) {
			rocket.Activate();
			rocket.transform.position = item.mTransform.position;
			ColorRocket col = rocket.GetComponent<ColorRocket>();
			if (col != null) {
				col.launch(this, activePaddle.mTransform);
				audioModel.Play(audioModel.powerupRocketStart, 0);
			}
		}
	}

	public void rocketExploded(ColorRocket rocket) {
		audioModel.Play(audioModel.powerupRocketExplode, 0);
	}

	private void triggerPowerupSwitch1(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		activePaddle.addPowerupSwitch();
	}
	
	/// <summary>
	/// Spawns four balls at the pickup, coloured Blue, Gold, Purple and Pink by index. Balls 0 and
	/// 2 have mirrored angles, so the four spread to both sides.
	/// </summary>
	private void triggerPowerupSwitch2(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		Vector2 bounceAngleRange = getRandomBounceAngleRange();
		bool doOppositeX = true;
		for (int i = 0; i < 4; i++) {
			// Configure the ball
			ColorBall newBall = spawnNewBall();
			newBall.teleport(item.mTransform.position);
			newBall.startSimulation();
			newBall.ballSpeedDelegate = this;
			// Use a -1 to prevent the new ball from overriding the shared slideSpeedStep (uses the argument instead)
			newBall.setSlideSpeedStep(0, -1);
			float newAngle = RandomModel.Range(bounceAngleRange.x, bounceAngleRange.y);
			ColorModel.Preset color = ColorModel.Preset.Blue;
			switch (i) {
			case 0:
				color = ColorModel.Preset.Blue;
				break;
			case 1:
				color = ColorModel.Preset.Gold;
				break;
			case 2:
				color = ColorModel.Preset.Purple;
				break;
			case 3:
				color = ColorModel.Preset.Pink;
				break;
			default:
				break;
			}
			newBall.setColor(color);
			if (doOppositeX) {
				newAngle = -newAngle;
			}
			doOppositeX = !doOppositeX;
			Vector2 newSlideTarget = new Vector2(
				Mathf.Sin(newAngle),
				Mathf.Cos(newAngle));
			newBall.slideTo(newSlideTarget);
		}
	}

	/// <summary>
	/// Spike balls are only reverted when a spike has been triggered since the last reset, which
	/// spikeActiveUntil &gt; 0 shows; the paddle's powerups are always reset.
	/// </summary>
	private void triggerPowerupReset(Collectible item) {
		audioModel.Play(audioModel.powerupCollect, 0);
		activePowerups.Remove(item.gameObject);
		if (spikeActiveUntil > 0) {
			spikeActiveUntil = 0;
			deactivateSpikeBalls();
		}
		activePaddle.resetPowerups();
	}

	/// <summary>
	/// Returns the live list that the controller modifies, not a copy.
	/// </summary>
	public List<ColorBall> getActiveBalls() {
		return activeBalls;
	}
}
