/*
 * Runs a soccer-style mode in which the player shoots a ball toward a chain of target nodes and
 * finally into a goal. Input callbacks and a per-frame state machine (Ready, Aiming, ShotActive,
 * ShotFailed, LevelComplete) turn a tap-hold or drag gesture into a roll direction and speed. The
 * state machine is driven from ManagedLateUpdate, and the ball's rest events decide whether a shot
 * succeeded, gets a grace period or fails. Reaching a node consumes it, scans the level for the
 * next node or end item, retargets the camera and aim bias, and records a checkpoint position and
 * color for continues. Trigger callbacks adjust the speed of the ball or of kicked obstacles on
 * boosts and kicks, and end the level when a goal is entered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Implements the trigger and ball delegate interfaces so that setupStartItem and trackBall can
/// route collision and rest events here.
/// </summary>
public class GameModeControllerWorldCup : GameModeController, IBallMoveDelegate, IBallStateDelegate, 
	IBoostGameDelegate, ITeleportGameDelegate, IGoalGameDelegate, IPhysicalObstacleDelegate, IManagedLateUpdate
{
	/// <summary>
	/// Assigned in init, so it refers to the most recently initialised controller.
	/// </summary>
	public static GameModeControllerWorldCup Instance;
	
	/// <summary>
	/// Chosen from the start item when it is a LevelItemStartWorldCup; otherwise the inspector
	/// value is kept.
	/// </summary>
	public enum ControlMode { TapHold, Drag }
	public enum State { Ready, Aiming, ShotActive, ShotFailed, LevelComplete }

	[Header("Audio")]
	public ModeAudioModelWorldCup audioModel;
	//
	// movement & aim parameters
	//
	private Transform nextAimTransform;	// for aim-bias
	private Vector3 nextTargetPos;	// for aim-bias
	private Tether.LevelItem nextTarget = null;
	/// <summary>
	/// The item the ball was last aimed from; findNextItem scans forward from it, and null means
	/// scan from the start of the level.
	/// </summary>
	private Tether.LevelItem lastTarget = null;

	[Header("Camera Settings")]
	public float cameraFieldWidth = 6f;
	public float cameraMoveThreshold = 0.5f;
	public float cameraMoveSmoothTime = 0.1f;
	public float cameraAngSmoothTime = 0.5f;
	public Vector2 cameraAngleRange = new Vector2(-10f, 10f);

	/// <summary>
	/// Holds the forced color of the current target; consumeObstacle passes it to getRandomType
	/// when it recolors the ball.
	/// </summary>
	ColorModel.Preset nextSafeColor = ColorModel.Preset.Random;

	[Header("Tutorial")]
	public bool forceTutorial = false;
	public GameObject modeTutorialPrefab;
	/// <summary>
	/// Non-null and active while the tutorial is shown; dragStart ignores input during that time.
	/// </summary>
	GameObject tutorialParent;
	AlertDialog modeTutorial;

	[Header("Aim Line")]
	public GameObject aimLinePrefab;
	public GameObject ballAimLinePrefab;
	/// <summary>
	/// Cached so that setAimLineColor only rebuilds the gradient when the ball color actually
	/// changes.
	/// </summary>
	private Color lastAimLineColor = Colors.black (1f);
	private Vector3 aimFXStart, aimFXEnd;
	/// <summary>
	/// The aim line starts this far from the ball centre along aimDir.
	/// </summary>
	public float aimFXOffset = 0.666f;
	/// <summary>
	/// Aim line length at aimPower 0 (x) and aimPower 1 (y), before fade-in and obstacle clipping.
	/// </summary>
	public Vector2 aimFXMinMax = new Vector2 (0f, 3f);
	/// <summary>
	/// The line grows from zero to full length over this many seconds of state time; a value of 0
	/// or less shows it at full length at once.
	/// </summary>
	public float aimFXRampTimeDrag = 0.5f;
	public float aimFXRampTime = 0.5f;
	LineRenderer aimLine;
	LineRenderer ballAimLine;
	/// <summary>
	/// Copied from the gradient on the first color change and reused afterwards, so entry 0 holds
	/// the last applied color.
	/// </summary>
	GradientColorKey[] aimLineColors;
	GradientAlphaKey[] aimLineAlpha;

	[Header("Aim FX")]
	public bool useAimLine = true;

	[Header("Aim Hold Mechanics")]
	public float aimReadyCycleTime = 1.0f;
	public Anim.Modes aimReadyCycleMode = Anim.Modes.Linear;
	public AnimationCurve aimReadyCycleCurve;
	/// <summary>
	/// Degrees from straight up, with positive values to the right; 30 gives the direction (0.5,
	/// 0.866).
	/// </summary>
	public Vector2 aimReadyAngleMinMax = new Vector2(-30f, 30f);
	/// <summary>
	/// Added to the Ready sweep so the sweep is centred toward the next target; setAimBias clamps
	/// it to ±aimBiasAngleMax.
	/// </summary>
	private float aimBiasAngle = 0f;
	public float aimBiasAngleMax = 10f;
	public float aimPowerCycleTime = 2.0f;
	public Anim.Modes aimPowerCycleMode = Anim.Modes.Linear;
	public AnimationCurve aimPowerCurve;
	public Vector2 aimDragWorldRange = new Vector2(0f, 5f);

	[Header("Ball parameters")]
	public Vector2 ballShootSpeed = new Vector2(5f, 20f);
	public float ballFrictionShoot = 1f;
	/// <summary>
	/// These four values are passed straight to startRollingBounce when applyRollingBounce is set.
	/// </summary>
	public float rollingBounceStart = 2f;
	public float rollingBounceVelMin = 0.1f;
	public float rollingBounceGrav = -10f;
	public float rollingBounciness = 0.7f;
	public bool applyRollingBounce = true;

	[Header("Aim Drag Mechanics")]
	public bool aimAhead = false;

	[Header("Soccer Ball Kicks")]
	public float soccerKickVelMin = 5f;
	public float soccerKickVelAdd = 5f;

	[Header("Custom Jump FX")]
	public GameObject jumpFXDefault;
	public GameObject kickBallFXDefault;

	[Header("Ball end of level behavior parameters")]
	public float autoTapMoveToSpeed = 10f;
	public Anim.Modes autoTapMoveToMode = Anim.Modes.EaseOut;
	public float autoTapDelay = 0.3f;
	public bool canCollectNearbyNodes = false;
	public bool autoTapCanCollect = false;

	[Header("Boost pads")]
	public float boostSpeedMin = 10f;
	public float boostSpeedAdd = 5f;
	/// <summary>
	/// Grace time after the ball stops once it has kicked an obstacle, which lets the obstacle
	/// still reach the goal; 0 disables the grace.
	/// </summary>
	public float timeToLiveAfterStop = 1f;
	/// <summary>
	/// Counts down on the Level time channel while positive in ShotActive, and reaching zero fails
	/// the shot; reset and continueGame set it to 0.
	/// </summary>
	float timeToDie = 1.5f;

	/// <summary>
	/// Ensures the level is completed only once per attempt; reset clears it.
	/// </summary>
	bool hitGoal = false;
	/// <summary>
	/// Set when the ball touches a physical obstacle; it switches a stopped ball from instant
	/// failure to the timeToDie grace.
	/// </summary>
	bool hitSoccerBall = false;

	[Header("Ball Mechanics")]
	public float shotActiveStopSpeed = 0.5f;
	/// <summary>
	/// Latest pointer position from the drag callbacks, converted to world space by computeDragAim.
	/// </summary>
	Vector2 dragPosEnd;
	/// <summary>
	/// Ranges from 0 to 1; it scales both the shot speed and the aim line length.
	/// </summary>
	private float aimPower = 0f;
	/// <summary>
	/// Unit direction in the world XY plane, used for the shot and the aim line.
	/// </summary>
	private Vector2 aimDir = Vector2.up;

	//
	// ball collision configuration
	//
	private List<PhysicalObstacle> hitPhysObs = new List<PhysicalObstacle>();
	public bool stickToObstacles = false;
	State state = State.Ready;
	/// <summary>
	/// Seconds since the last real state change, on the Player time channel; it drives the aim
	/// cycles and the line fade-in.
	/// </summary>
	float stateTime = 0f;
	/// <summary>
	/// Fixed buffers of 8 entries, so the NonAlloc physics queries report at most 8 hits.
	/// </summary>
	Collider2D[] hitCastResults;
	RaycastHit2D[] rayCastResults;
	LevelItemStartWorldCup startItemWorldCup;
	public ControlMode controlMode = ControlMode.TapHold;

	/// <summary>
	/// Allocates the physics buffers once and publishes Instance.
	/// </summary>
	protected override void init()
	{
		base.init();

		Instance = this;

		state = State.Ready;
		hitCastResults = new Collider2D[8];
		rayCastResults = new RaycastHit2D[8];
	}

	/// <summary>
	/// Warmup, aim line creation and tutorial display run only after the base activation has
	/// finished.
	/// </summary>
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		warmupPrefabs();
		setupAimLine();
		viewTutorial();
	}

	void viewTutorial()
	{
		if(modeTutorialPrefab != null)
		{
			// The tutorial appears when forced or when the mode's checkpoint check returns false.
			if(forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.WorldCup, true))
			{
				tutorialParent = GameObject.Instantiate(modeTutorialPrefab) as GameObject;
				tutorialParent.Activate();
				// Passing false keeps the prefab's local UI layout under the UI parent.
				tutorialParent.transform.SetParent(getUIParent(), false);
				modeTutorial = tutorialParent.GetComponent<AlertDialog>();
			}
		}
	}

	protected override void warmupPrefabs()
	{
		base.warmupPrefabs();
		prefabPool.warmup(jumpFXDefault);
		prefabPool.warmup(kickBallFXDefault);
	}

	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateStackVertMultipath();
	}

	public override void updateModeTitles()
	{
		base.updateModeTitles();

		// hide the global title, different in-scene titles are shown instead.
		if (startItem != null)
		{
			startItem.hideTitle();
		}
	}

	/// <summary>
	/// Registers this controller with every trigger type before the base builds the start item,
	/// then copies the control mode and obstacle stickiness from a world-cup start item.
	/// </summary>
	public override void setupStartItem(GameObject obstacleParent)
	{
		// setup delegation for collision events
		TriggerForcedBounce.setAllDelegates(this);
		TriggerBoostPower.setAllDelegates(this);
		TriggerTeleport.setAllDelegates(this);
		TriggerScoreGoal.setAllDelegates(this);
		PhysicalObstacle.setAllDelegates(this);

		base.setupStartItem(obstacleParent);

		if(startItem != null && startItem is LevelItemStartWorldCup)
		{
			startItemWorldCup = (LevelItemStartWorldCup)startItem;

			controlMode = startItemWorldCup.controlMode;
			stickToObstacles = startItemWorldCup.stickToObstacles;
		}
	}

	public override void assignCamera(ColorSwitchCamera cam)
	{
		base.assignCamera(cam);
		// Applies the field width, smoothing and along-vector tracking used by this mode.
		gameCamera.enableBoundary(true);
		gameCamera.setCustomWidth(cameraFieldWidth);
		gameCamera.moveThreshold = cameraMoveThreshold;
		gameCamera.smoothTime = cameraMoveSmoothTime;
		gameCamera.smoothTimeAng = cameraAngSmoothTime;
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongVector);
	}

	private void setupAimLine()
	{
		if(aimLinePrefab != null)
		{
			GameObject aimLineObj = GameObject.Instantiate (aimLinePrefab) as GameObject;
			aimLineObj.transform.SetParent (transform);
			aimLine = aimLineObj.GetComponent<LineRenderer> ();
		}
		if(ballAimLinePrefab != null)
		{
			GameObject ballAimLineObj = GameObject.Instantiate (ballAimLinePrefab) as GameObject;
			ballAimLineObj.transform.SetParent (transform);
			ballAimLine = ballAimLineObj.GetComponent<LineRenderer> ();
		}
	}

	/// <summary>
	/// Clears per-attempt flags, restores scored obstacles and records the ball's current position
	/// and color as the first checkpoint.
	/// </summary>
	public override void reset()
	{
		base.reset();
		lastTarget = null;
		gameCamera.clearSecondaryTargets ();
		gameCamera.setTargetAngle (0f);

		setState (State.Ready);
		hitGoal = false;
		hitSoccerBall = false;
		timeToDie = 0f;

		for (int i = 0; i < hitPhysObs.Count; ++i)
			hitPhysObs [i].gameObject.Activate ();
		hitPhysObs.Clear ();

		Projectile.resetAll ();

		// easier to do the affect of 'level complete' and 'continue'?
		if (activeBall != null)
		{
			lastSafePos = activeBall.getPosition ();
			lastSafeColor = activeBall.colorType;
		}
	}

	/// <summary>
	/// Target acquisition runs as a coroutine because the level item manager may not yet have items
	/// on the first frame.
	/// </summary>
	public override void beginGame()
	{
		base.beginGame();

		base.StartCoroutine(trackFirstItem ());
	}

	/// <summary>
	/// Player nodes are always collectible; all other types use the base rules.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		Collectible.Type type = item.type;

		if (type == Collectible.Type.WorldCupPlayerNode)
			return true;

		return base.canCollectItem (game, item, withBall, withPaddle);
	}

	/// <summary>
	/// A color switch updates the checkpoint color so a continue restores it, and a player node is
	/// consumed, which retargets the ball.
	/// </summary>
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch(item.type)
		{
		case Collectible.Type.ColorSwitch:

			lastSafeColor = activeBall.colorType;

			break;

		case Collectible.Type.WorldCupPlayerNode:

			consumeObstacle (item);

			break;
		}
	}

	/// <summary>
	/// Endless mode needs at least the minimum score and at least a percentage of the best score:
	/// with a best of 200 and a target of 50, that is 100. Level mode compares the fractional
	/// progress against a percentage target: a target of 40 needs progress of 0.4.
	/// </summary>
	public override bool shouldContinue(GameSession game, Tether.LevelItem fromObstacle)
	{
		// endless mode
		if(GameModeModel.isEndless(AppModel.ActiveMode))
		{
			float topScore = ProgressModel.Instance.getTopScore (AppModel.ActiveMode);
			float pctOfBest = topScore * endlessContinueScoreTarget * 0.01f;

			if(game.score >= endlessContinueMinScore && game.score >= pctOfBest)
				return true;
		}
		else // level progress
		{
			float progress = LevelLayoutModel.Instance.calculateItemProgress (fromObstacle);
			if(game.score >= levelContinueMinScore && progress >= levelContinueScoreTarget * 0.01f)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Respawns switches, puts the ball at the last checkpoint with the saved color, snaps the
	/// camera vertically to it and returns to Ready.
	/// </summary>
	public override void continueGame(Tether.LevelItem hitObstacle)
	{
		// refill collectables
		Collectible.respawnAllType(Collectible.Type.ColorSwitch);
		Projectile.resetAll ();
		LevelItem.resetAllOnContinue();

		// restore balls
		if(!activeBalls.Contains(activeBall))
			activeBalls.Add(activeBall);
		Vector3 pos = lastSafePos;
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(pos);

		gameCamera.trackObject(activeBall.gameObject);
		Vector3 camPos = gameCamera.transform.position;
		camPos.y = activeBall.mTransform.position.y;
		gameCamera.snapToPosition(camPos);
		hitSoccerBall = false;
		timeToDie = 0f;

		// trackItem aims at lastTarget itself; unlike trackNextItem it does not scan forward.
		trackItem(lastTarget);
		setState(State.Ready);
	}

	/// <summary>
	/// The base runs first because it resets the ball position and velocity; the simulation is only
	/// restarted for a foreground continue.
	/// </summary>
	public override GameObject gameContinued(bool backgroundContinue)
	{
		// call base first - will reset ball pos and vel
		GameObject target = base.gameContinued(backgroundContinue);

		if(!backgroundContinue)
			activeBall.startSimulation();

		return target;
	}

	public override bool ballActiveFromContinue()
	{
		return true;
	}

	/// <summary>
	/// Setting stateDelegate is what routes the ball's rest events to ballChangedState.
	/// </summary>
	public override void trackBall(bool firstBall)
	{
		base.trackBall(firstBall);
		activeBall.shouldStickToObstacles = stickToObstacles;
		activeBall.stateDelegate = this;
	}

	/// <summary>
	/// Enters LevelComplete before the base untracks the ball, so no further shot logic runs for
	/// it.
	/// </summary>
	public override bool unTrackBall(ColorBall ball)
	{
		setState (State.LevelComplete);
		return base.unTrackBall (ball);
	}

	/// <summary>
	/// Polls for up to 120 frames until an item manager reports an item, then stops.
	/// </summary>
	IEnumerator trackFirstItem()
	{
		lastTarget = null;

		// see if we run into infinite loop - ensure exit plan
		int remain = 120;
		while(remain-- > 0)
		{
			Tether.LevelItem targetItem = findNextItem ();

			if (targetItem != null)
			{
				// The first match is treated as the item the ball starts from; trackNextItem then
				// aims at the item after it.
				trackNextItem (targetItem);
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// World-cup items use their target node; any other item uses a point one item size above its
	/// position.
	/// </summary>
	Vector3 getTargetForItem(Tether.LevelItem item)
	{
		Vector3 itemTarget = Vector3.zero;
		if(item is LevelItemWorldCup)
		{
			LevelItemWorldCup goal = (LevelItemWorldCup)item;
			itemTarget = goal.targetNode.position;
		}
		else
		{
			itemTarget = item.transform.position + (Vector3.up * item.size);
		}

		return itemTarget;
	}

	/*
	 * 
	 * 
	 * ManagedUpdateController Interface
	 * 
	 * 
	 */

	void OnEnable()
	{
		// Registering on enable and unregistering on disable keeps ManagedLateUpdate running only
		// while the controller is enabled.
		ManagedUpdateController.registerLateUpdate (this);
	}

	void OnDisable()
	{
		ManagedUpdateController.unregisterLateUpdate (this);
	}

	/// <summary>
	/// Advances the state first so that the aim line is drawn from this frame's aimDir and
	/// aimPower.
	/// </summary>
	public void ManagedLateUpdate()
	{
		updateState ();
		updateAimLine();

		// The obstacle-contact line is hidden whenever the main aim line is hidden.
		if (!aimLine.enabled)
			disableBallAimLine ();
	}

	/*
	 * 
	 * 
	 * Game Logic / Ball Geometry Interface
	 * 
	 * 
	 * 
	 */

	bool setState(State newState, bool forced = false)
	{
		if ((forced == false) && (state == newState))
			return (state == newState);

		switch (newState)
		{
		case State.Ready:
			aimPower = 0f;
			break;
		case State.Aiming:
			break;
		case State.ShotActive:
			break;
		}

		state = newState;
		stateTime = 0f;
		return true;
	}

	/// <summary>
	/// stateTime advances after the handler runs, so each handler sees the time up to the previous
	/// frame.
	/// </summary>
	void updateState()
	{
		switch (state)
		{
		case State.Ready:
			updateStateReady ();
			break;
		case State.Aiming:
			updateStateAiming ();
			break;
		case State.ShotActive:
			updateStateShotActive ();
			break;
		case State.ShotFailed:
			updateStateShotFailed ();
			break;
		}

		stateTime += Tether.TimeModel.Instance.deltaTime (TimeModel.Channel.Player);
	}

	/// <summary>
	/// Only tap-hold sweeps the aim; drag mode aims from the pointer instead.
	/// </summary>
	void updateStateReady()
	{
		// adjust aim line
		if(controlMode != ControlMode.TapHold)
			return;

		/// apply simple update cycle, rotate between ready state min-max range
		if (activeBall.isStuckToObstacle)
		{
			// A ball stuck to an obstacle aims straight off the surface along its normal.
			aimDir = activeBall.getStuckNormal();
		}
		else
		{
			// Ping-pong sweep. With a cycle of 1 s and stateTime 1.25, tCycle is 0.25 and iCycle
			// is 1 (odd), so a linear pct becomes 0.75 and the angle is bias + lerp(-30, 30, 0.75)
			// = bias + 15.
			float tCycle = (stateTime % aimReadyCycleTime);
			float pct = Tether.Anim.getPct (tCycle, aimReadyCycleTime, aimReadyCycleMode, aimReadyCycleCurve);
			int iCycle = Mathf.FloorToInt (stateTime / aimReadyCycleTime);

			// advance easing in the opposite direction of the first
			if ((iCycle & 1) == 1)
				pct = 1f - pct;

			float aimAngle = aimBiasAngle + Mathf.Lerp (aimReadyAngleMinMax.x, aimReadyAngleMinMax.y, pct);
			float aimAngleRad = Mathf.Deg2Rad * aimAngle;
			// The angle is measured from +Y toward +X, so 0 points straight up.
			aimDir = new Vector2 (Mathf.Sin (aimAngleRad), Mathf.Cos (aimAngleRad));
		}
	}

	/// <summary>
	/// In tap-hold the direction stays frozen at the last Ready sweep value unless the ball is
	/// stuck, and only the power oscillates: with a cycle of 2 s and stateTime 3, tCycle is 1 and
	/// iCycle is odd, so a linear power is 1 - 0.5 = 0.5.
	/// </summary>
	void updateStateAiming()
	{
		if (controlMode == ControlMode.Drag)
		{
			computeDragAim (dragPosEnd);
			// Drag shots always use full power; the drag length is not used for power.
			aimPower = 1f;
		}
		else
		{
			if (activeBall.isStuckToObstacle)
				aimDir = activeBall.getStuckNormal ();

			float tCycle = (stateTime % aimPowerCycleTime);
			aimPower = Tether.Anim.getPct (tCycle, aimPowerCycleTime, aimPowerCycleMode, aimPowerCurve);
			int iCycle = Mathf.FloorToInt (stateTime / aimPowerCycleTime);

			// advance easing in the opposite direction of the first
			if ((iCycle & 1) == 1)
				aimPower = 1f - aimPower;
		}
	}

	/// <summary>
	/// Only counts while a grace period is running; when it expires the shot fails and the ball is
	/// killed.
	/// </summary>
	void updateStateShotActive()
	{
		// for ball capable of death (projectiles) apply DH like behavior
		if(timeToDie > 0f)
		{
			timeToDie -= TimeModel.Instance.deltaTime (TimeModel.Channel.Level);
			if(timeToDie <= 0.0f)
			{
				setState(State.ShotFailed);
				gameDelegate.hitKill(activeBall, null);
			}
		}
	}

	void updateStateShotFailed()
	{}

	/// <summary>
	/// Camera tracking is cleared before LevelComplete so the dribbling ball is not followed.
	/// </summary>
	public override void autoTapBall()
	{
		// don't let camera track this loose projectile after level ends
		gameCamera.trackObject(null);
		setState(State.LevelComplete);
		StartCoroutine(autoTapRepeat(activeBall));
	}

	/// <summary>
	/// Dribbles the ball upward in a zigzag: each step rises 2 units and alternates x by -1 and +1,
	/// so x moves between start-1 and start. It runs until autoTapActive is cleared elsewhere, then
	/// restores the collider.
	/// </summary>
	public override IEnumerator autoTapRepeat(ColorBall ball)
	{
		WaitForSeconds tapWait = new WaitForSeconds (autoTapDelay);
		Vector3 pos = activeBall.mTransform.position;
		Vector3 dribbleStep = new Vector3 (-1f, 2f, 0f);

		activeBall.moveToSpeed = autoTapMoveToSpeed;
		activeBall.moveToMode = autoTapMoveToMode;
		autoTapActive = true;

		// disable ball to ball collision effect.
		if(autoTapCanCollect)
			activeBall.mCol.isTrigger = true;
		else
			activeBall.mCol.enabled = false;

		while(autoTapActive)
		{
			pos += dribbleStep;
			dribbleStep.x = -dribbleStep.x;

			activeBall.moveTo(this, pos, 0f, ColorBall.BallState.Resting, true);
			yield return tapWait;
		}

		// restore ball to ball collision
		if(activeBall != null)
		{
			if(autoTapCanCollect)
				activeBall.mCol.isTrigger = false;
			else
				activeBall.mCol.enabled = true;
		}
	}

	// IBallMoveDelegate
	public void moveComplete(ColorBall ball)
	{
	}

	// IBallMoveDelegate
	public bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos)
	{
		return true;
	}

	//
	// IInputDelegate Interface
	//
	bool canDrag()
	{
		if(state == State.Ready)
			return true;

		return false;
	}

	/// <summary>
	/// Returns false while the tutorial is up. Returns true without aiming when not Ready.
	/// Otherwise it enters Aiming, collapses the old line and hides the tutorial.
	/// </summary>
	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		// ignore input during guidance
		if (tutorialParent != null && tutorialParent.activeSelf)
			return false;

		if (canDrag () == false)
			return true;

		setState (State.Aiming);
		resetAimLine ();

		dragPosEnd = dragPos2D;

		if (controlMode == ControlMode.Drag)
			aimDir = Vector2.up;	// just a default value

		if(modeTutorial != null)
			modeTutorial.hide(true);

		return true;
	}

	/// <summary>
	/// Records the pointer in every state and starts aiming if a drag is seen while still Ready.
	/// </summary>
	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		// fail save initiate aiming state
		if (state != State.Aiming)
		{
			if(canDrag())
				setState(State.Aiming);
		}

		dragPosEnd = dragPos2D;
		return true;
	}

	/// <summary>
	/// A release only shoots when Aiming; the final pointer position is stored first so that
	/// dragRelease aims with it.
	/// </summary>
	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		if (state != State.Aiming)
			return false;

		dragPosEnd = dragPos2D;

		if (controlMode == ControlMode.Drag)
			dragRelease ();
		else
			tapRelease ();

		return true;
	}

	/// <summary>
	/// Only rest events during ShotActive matter. Stuck to an obstacle or consuming a nearby node
	/// returns to Ready. Without a goal, the shot either gets the kick grace or fails immediately.
	/// With a goal, the state is left for levelComplete to handle.
	/// </summary>
	public void ballChangedState(ColorBall ball, ColorBall.BallState fromState, ColorBall.BallState toState)
	{
		if (state != State.ShotActive)
			return;
		
		switch(toState)
		{
		case ColorBall.BallState.Resting:
			
			if(ball.isStuckToObstacle)
			{
				setState(State.Ready);
			}
			else if(canCollectNearbyNodes && findNearbyNodes(ball))
			{
				setState(State.Ready);
			}
			else if(hitGoal == false)
			{
				if(hitSoccerBall && timeToLiveAfterStop > 0f)
				{
					timeToDie = timeToLiveAfterStop;
				}
				else
				{
					setState(State.ShotFailed);
					gameDelegate.hitKill(ball, null);
				}
			}

			break;

		default:
		case ColorBall.BallState.Rolling:
		case ColorBall.BallState.MovingToPoint:
			break;
		}
	}

	/// <summary>
	/// Overlaps a circle of the ball's size on the Obstacles layer. Every world-cup item found is
	/// consumed and checkpointed, but only the first one triggers retargeting.
	/// </summary>
	bool findNearbyNodes(ColorBall ball)
	{
		Vector2 ballPos2D = ball.getPosition();
		float checkRadius = ball.getSize();
		int obstacleMask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
		int numHits = Physics2D.OverlapCircleNonAlloc(ballPos2D, checkRadius, hitCastResults, obstacleMask);
		bool anyFound = false;

		if (numHits > 0)
		{
			for (int i = 0; i < numHits; i++)
			{
				LevelItemWorldCup item = hitCastResults [i].GetComponentInParent<LevelItemWorldCup> ();

				if (item != null)
				{
					consumeObstacle (item, (anyFound == false));
					anyFound = true;
				}
			}
		}

		return anyFound;
	}

	/// <summary>
	/// The item may be a child collider or collectible, so its LevelItemWorldCup parent is looked
	/// up; that parent must exist.
	/// </summary>
	void consumeObstacle(Tether.LevelItem item, bool trackNext = true)
	{
		if(item == null)
			return;

		LevelItemWorldCup nodeItem = item.GetComponentInParent<LevelItemWorldCup> ();
		audioModel.Play (audioModel.hitNode);
		nodeItem.consumeObstacle ();

		if(trackNext)
		{
			// reacquire roll target
			setState (State.Ready);
			activeBall.stopRolling(item.transform.position);
			trackNextItem(nodeItem);

			// change ball color before target is acquired, good way to match future colors
			ColorModel.Preset color = ColorModel.instance.getRandomType (nextSafeColor, null, activeBall.colorType);
			activeBall.switchColor (color);
		}

		// The checkpoint is taken after any recolor, so a continue restores the new color.
		getSafeParameters (nodeItem);
	}

	/// <summary>
	/// Moves the checkpoint only when progress does not go backwards: current 0.4 and new 0.35 is
	/// rejected, while an equal value is accepted. With no earlier item, or without a layout model,
	/// the checkpoint is always accepted.
	/// </summary>
	void getSafeParameters(Tether.LevelItem item)
	{
		// don't allow progress checkpoints when there is no new progress
		bool hasProgress = true;

		if (lastCollectedItem != null)
		{
			float currProgress = 0f;
			float newProgress = 1f;

			if (LevelLayoutModel.Instance != null)
			{
				currProgress = LevelLayoutModel.Instance.calculateItemProgress (lastCollectedItem);
				newProgress = LevelLayoutModel.Instance.calculateItemProgress (item);

				// Items reporting no progress of their own fall back to their parent's progress.
				if (newProgress <= 0 && item.itemParent != null)
					newProgress = LevelLayoutModel.Instance.calculateItemProgress (item.itemParent);
			}

			if (newProgress < currProgress)
				hasProgress = false;
		}

		if (hasProgress)
		{
			lastCollectedItem = item;
			if(item is LevelItemWorldCup)
			{
				LevelItemWorldCup nodeItem = (LevelItemWorldCup)item;
				lastSafePos = nodeItem.getTargetPosition ();
			}
			else
			{
				lastSafePos = item.transform.position;
			}

			lastSafeColor = activeBall.colorType;
		}
	}

	/// <summary>
	/// Prefers the level layout model and falls back to the editor organiser. It walks forward from
	/// lastTarget, skipping items other than world-cup items and end items, and returns null at the
	/// end of the level or when there is no manager.
	/// </summary>
	Tether.LevelItem findNextItem()
	{
		Tether.LevelItem nextItem = null;
		ILevelItemManager itemManager = null;

		// get the item in object hierarchy
		if (LevelLayoutModel.Instance != null)
		{
			itemManager = LevelLayoutModel.Instance;
		}
		else if(LevelEditorOrganizer.Instance != null)
		{
			itemManager = LevelEditorOrganizer.Instance;
		}

		if (itemManager != null)
		{
			Tether.LevelItem scanItem = lastTarget;
			do
			{
				scanItem = itemManager.getNextItem (scanItem);

				// we've reached the end of the level
				if (scanItem == null)
					break;
				
				if(scanItem is LevelItemWorldCup || scanItem is Tether.LevelItemEnd)
				{
					nextItem = scanItem;
				}
			}
			while(nextItem == null);

			// update the next target.
			if (nextItem != null)
			{
				return nextItem;
			}
		}

		return null;
	}

	/// <summary>
	/// Targets the given item directly. Other item types add no camera target and leave
	/// nextAimTransform unchanged, but still set nextSafeColor and the aim bias.
	/// </summary>
	void trackItem(Tether.LevelItem targetItem)
	{
		// remove previous
		gameCamera.clearSecondaryTargets ();

		if(targetItem != null)
		{
			if(targetItem is LevelItemWorldCup)
			{
				LevelItemWorldCup goal = (LevelItemWorldCup)targetItem;
				gameCamera.addSecondaryTarget (goal.targetNode);
				nextAimTransform = goal.targetNode;
			}
			else if(targetItem is Tether.LevelItemEnd)
			{
				Tether.LevelItemEnd end = (Tether.LevelItemEnd)targetItem;
				nextAimTransform = end.finishLine;
				gameCamera.addSecondaryTarget(nextAimTransform);
			}

			// if target has specified color, take note - fulfilled on ball reset
			nextSafeColor = targetItem.endlessForceSwitch;
		}

		setAimBias (targetItem);
	}

	/// <summary>
	/// lastTarget must be set before findNextItem, which scans forward from it.
	/// </summary>
	void trackNextItem(Tether.LevelItem fromItem)
	{
		// remove previous
		gameCamera.clearSecondaryTargets ();

		// keep track of the previous target
		lastTarget = fromItem;

		Tether.LevelItem targetItem = findNextItem();

		if(targetItem != null)
		{
			if(targetItem is LevelItemWorldCup)
			{
				LevelItemWorldCup goal = (LevelItemWorldCup)targetItem;
				gameCamera.addSecondaryTarget (goal.targetNode);
				nextAimTransform = goal.targetNode;
			}
			else if(targetItem is Tether.LevelItemEnd)
			{
				Tether.LevelItemEnd end = (Tether.LevelItemEnd)targetItem;
				nextAimTransform = end.finishLine;
				gameCamera.addSecondaryTarget(nextAimTransform);
			}

			// if target has specified color, take note - fulfilled on ball reset
			nextSafeColor = targetItem.endlessForceSwitch;
		}

		setAimBias (targetItem);
	}

	/// <summary>
	/// With no item or no ball the bias is 0. Otherwise it is the signed angle from the
	/// ball-to-target direction to up, clamped: a target up and to the right at (0.707, 0.707)
	/// gives +45, which clamps to +10, and a positive bias turns the Ready sweep to the right.
	/// </summary>
	void setAimBias(Tether.LevelItem item)
	{
		if(item == null || activeBall == null)
		{
			aimBiasAngle = 0f;
			return;
		}

		Vector2 objDiff;
		if(item is LevelItemWorldCup)
		{
			LevelItemWorldCup goal = (LevelItemWorldCup)item;
			Vector3 targetPos = goal.getTargetPosition ();
			objDiff = (targetPos - activeBall.getPosition ()).normalized;
		}
		else
		{
			Vector3 targetPos = item.getPositionEnd (Vector3.up);
			objDiff = (targetPos - activeBall.getPosition ()).normalized;
		}

		// bias the aim toward target
		float objAngle = Vector2.SignedAngle (objDiff, Vector2.up);
		aimBiasAngle = Mathf.Clamp (objAngle, -aimBiasAngleMax, aimBiasAngleMax);
	}

	/// <summary>
	/// Collapses every point onto the ball so the faded-in line doesn't show last frame's geometry;
	/// aimLine must exist here.
	/// </summary>
	void resetAimLine()
	{
		Vector3 startPos = activeBall.mTransform.position;
		int count = aimLine.positionCount;

		for (int i = 0; i < count; i++)
		{
			aimLine.SetPosition(i, startPos);
		}

		disableBallAimLine ();
	}

	/// <summary>
	/// Tap-hold shows the line in Ready and Aiming, while drag shows it only while Aiming.
	/// </summary>
	void updateAimLine()
	{
		if(activeBall == null)
			return;

		if (controlMode == ControlMode.TapHold)
		{
			// still show aim line when the ball is ready and locked (non-hold version)
			if (state == State.Ready || state == State.Aiming)
			{
				aimLine.enabled = true;
			}
			else
			{
				aimLine.enabled = false;
			}
		}
		else
		{
			if (state != State.Aiming)
			{
				aimLine.enabled = false;
			}
			else
			{
				aimLine.enabled = true;
			}
		}

		if (aimLine.enabled)
		{
			// update ball aim for ball-ball collisions
			float rayMult = updateBallAimLine();

			int count = aimLine.positionCount;
			Vector3 startPos = activeBall.mTransform.position;
			Vector3 fxOffset = aimDir * aimFXOffset;
			startPos += fxOffset;

			float aimFadeIn;
			if (controlMode == ControlMode.Drag)
			{
				aimFadeIn = aimFXRampTimeDrag <= 0f ? 1f : Mathf.Clamp01 (stateTime / aimFXRampTimeDrag);
			}
			else
			{
				aimFadeIn = aimFXRampTime <= 0f ? 1f : Mathf.Clamp01 (stateTime / aimFXRampTime);
			}

			// aimFXMinMax.x - minimum distance from ball.
			// aimFXMinMax.y - maximum distance from ball.
			float aimMult = Mathf.Lerp (aimFXMinMax.x, aimFXMinMax.y, aimPower) * aimFadeIn;
			if (rayMult >= 0f && aimMult > rayMult)
				aimMult = rayMult;	// reduce the aim line if something else is in the way of aiming.

			// draw from start to end
			Vector3 endPos = startPos + (new Vector3 (aimDir.x, aimDir.y, 0f) * aimMult);
			if (count == 2)
			{
				aimLine.SetPosition (0, startPos);
				aimLine.SetPosition (1, endPos);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					// The points are spaced at i/count, so with 4 points they sit at 0, 0.25, 0.5
					// and 0.75 of the way to endPos.
					float k = Mathf.Clamp01 ((float)i / (float)count);
					aimLine.SetPosition (i, Vector3.Lerp (startPos, endPos, k));
				}
			}

			setAimLineColor (activeBall.sprite.color);
		}
	}

	/// <summary>
	/// Casts a circle with the ball's size radius along aimDir, up to 10 units, against physical
	/// obstacles. The first result is marked with a 2-unit segment into the obstacle, opposite the
	/// surface normal. Returns the distance from the ball centre to the contact point, or -1 when
	/// there is no hit or no line.
	/// </summary>
	private float updateBallAimLine()
	{
		if (ballAimLine == null)
			return -1f;
		
		// set area to check for hits
		int layerMask = LayerModel.MaskIn (LayerModel.Presets.PhysicalObstacles);
		float size = activeBall.getSize ();
		Vector3 pos = activeBall.getPosition ();
		float maxLength = 10f;

		int numHits = Physics2D.CircleCastNonAlloc(pos, size, aimDir, rayCastResults, maxLength, layerMask);

		if (numHits > 0)
		{
			RaycastHit2D hit = rayCastResults [0];
			ballAimLine.enabled = true;
			ballAimLine.SetPosition (0, hit.point);
			ballAimLine.SetPosition (1, hit.point - (hit.normal * 2f));

			Vector3 ray = (Vector3)hit.point;
			ray -= pos;

			return ray.magnitude;
		}
		else
		{
			ballAimLine.enabled = false;
		}

		return -1f;
	}

	void disableBallAimLine()
	{
		if (ballAimLine == null)
			return;

		ballAimLine.enabled = false;
	}

	/// <summary>
	/// A gradient line gets every color key set to the ball color with its alpha keys kept; a line
	/// without a gradient fades from the ball color to transparent.
	/// </summary>
	private void setAimLineColor(Color newColor)
	{
		if (lastAimLineColor != newColor)
		{
			lastAimLineColor = newColor;

			// don't want the line to go to black - which is the gradient to clear
			Gradient colorGrad = aimLine.colorGradient;
			if (colorGrad != null)
			{
				// compare with the first color of the list.
				if (aimLineColors == null)
				{
					aimLineColors = colorGrad.colorKeys;
				}

				if (!newColor.Equals (aimLineColors [0]))
				{
					for (int i = 0; i < aimLineColors.Length; i++)
						aimLineColors [i].color = newColor;
					colorGrad.SetKeys (aimLineColors, colorGrad.alphaKeys);
					aimLine.colorGradient = colorGrad;
				}
			}
			else
			{
				aimLine.startColor = newColor;
				aimLine.endColor = Colors.alpha (newColor, 0f);
			}
		}
	}

	/// <summary>
	/// Tap shots fire without checking the ball's state and play no kick audio or effects.
	/// </summary>
	void tapRelease()
	{
		// this makes the ball catch up with negative takeoff velocity.
		activeBall.rollingDrag = ballFrictionShoot;

		// Speed is interpolated between the shot speed limits by aimPower.
		float rollSpeed = Mathf.Lerp (ballShootSpeed.x, ballShootSpeed.y, aimPower);
		activeBall.rollTo (aimDir, rollSpeed);

		if(applyRollingBounce)
			activeBall.startRollingBounce(rollingBounceStart, rollingBounceVelMin, rollingBounceGrav, rollingBounciness);

		setState(State.ShotActive);
	}

	/// <summary>
	/// Re-aims from the final pointer and only shoots a resting ball; otherwise the state stays
	/// Aiming. Once updateStateAiming has run, aimPower is 1, so drag shots use ballShootSpeed.y.
	/// </summary>
	void dragRelease()
	{
		computeDragAim (dragPosEnd);
		// only roll into activate ball state.
		if (activeBall.getState () != ColorBall.BallState.Resting)
			return;

		// this makes the ball catch up with negative takeoff velocity.
		activeBall.rollingDrag = ballFrictionShoot;

		float rollSpeed = Mathf.Lerp (ballShootSpeed.x, ballShootSpeed.y, aimPower);
		activeBall.rollTo(aimDir, rollSpeed);

		if(applyRollingBounce)
			activeBall.startRollingBounce(rollingBounceStart, rollingBounceVelMin, rollingBounceGrav, rollingBounciness);

		setState(State.ShotActive);

		// audio feedback for kicking ball
		audioModel.Play(audioModel.tapBall);

		spawnTapFX(activeBall);
		spawnJumpFX ();
	}

	/// <summary>
	/// Takes a pooled effect that either follows the ball's rigidbody or is parented to the ball
	/// and rotated to face its velocity.
	/// </summary>
	void spawnJumpFX()
	{
		if(jumpFXDefault != null)
		{
			GameObject fxInst = null;

			if(fxInst == null)
				fxInst = prefabPool.getInstance(jumpFXDefault);
			
			if(fxInst != null)
			{
				FollowTrackedObject track = fxInst.GetComponent<FollowTrackedObject>();
				if(track != null)
				{
					track.setParent(activeBall.mRB, activeBall.getVelocity());
				}
				else
				{
					Transform fxTrans = fxInst.transform;
					fxTrans.SetParent(activeBall.mTransform, false);
					fxTrans.localPosition = Vector3.zero;
					Vector2 vel = activeBall.getVelocity();
					Vector2 dir = vel.normalized;
					float angle = Vector2.SignedAngle(Vector2.up, dir);
					fxTrans.localEulerAngles = new Vector3(0f, 0f, angle);
				}
			}
		}
	}

	/// <summary>
	/// Converts the pointer to world space and returns the distance before normalising; a pointer
	/// exactly on the ball leaves aimDir at zero.
	/// </summary>
	float computeDragAim(Vector2 inputPos)
	{
		Vector3 aimToPos = gameCamera.worldPos (inputPos);
		Vector3 ballPos = activeBall.getPosition ();
		if (aimAhead)
			aimDir = aimToPos - ballPos;
		else
			aimDir = ballPos - aimToPos;

		float aimMag = aimDir.magnitude;
		aimDir.Normalize ();

		return aimMag;
	}

	/// <summary>
	/// Keeps the direction and raises the speed as described at boostSpeedMin; a ball with zero
	/// velocity stays still because its normalized vector is zero. A forced-bounce trigger only
	/// gets the shared audio and haptics.
	/// </summary>
	public void ballEnteredBoost(ColorBall ball, GameObject boost)
	{
		audioModel.Play(audioModel.ballHitSpeedupTrigger);

		TriggerBoostPower power = boost.GetComponent<TriggerBoostPower> ();
		if(power != null)
		{
			Vector2 bounceForce = ball.mRB.velocity;
			float prevMag = bounceForce.magnitude;
			if (prevMag < boostSpeedMin)
				prevMag = boostSpeedMin;

			float newMag = prevMag + boostSpeedAdd;
			ball.mRB.velocity = bounceForce.normalized * newMag;
		}
		else
		{
			TriggerForcedBounce bounce = boost.GetComponent<TriggerForcedBounce> ();
			if(bounce != null)
			{}
		}

		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
	}

	public void ballEnteredTeleport(ColorBall ball, GameObject obj)
	{
		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
		audioModel.Play(audioModel.ballTeleported);
	}

	/// <summary>
	/// Only the first goal of an attempt spawns effects and completes the level, after a 1.3-second
	/// delay argument.
	/// </summary>
	public void ballEnteredGoal(ColorBall ball, GameObject goal, bool goalPlayer, bool goalAI)
	{
		if (hitGoal)
			return;

		hitGoal = true;
		FX.instance.spawnLevelDone (ball.mTransform);

		gameDelegate.levelComplete (null, 1.3f);

		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Medium);
	}

	/// <summary>
	/// Completes the level on the first scoring obstacle. Each scored obstacle is hidden and
	/// recorded so that reset can bring it back.
	/// </summary>
	public void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal)
	{
		if (!hitGoal)
		{
			hitGoal = true;
			FX.instance.spawnLevelDone (ob.transform);
			gameDelegate.levelComplete (null, 1.3f);
		}

		if(!hitPhysObs.Contains (ob))		
			hitPhysObs.Add (ob);
		ob.gameObject.Deactivate ();

		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
	}

	/// <summary>
	/// Marks the attempt as a kick for the rest grace and places the kick effect midway between the
	/// ball and the obstacle. The effect's angle is the signed angle between their world position
	/// vectors.
	/// </summary>
	public void ballHitPhysicalObstacle(ColorBall ball, PhysicalObstacle ob)
	{
		hitSoccerBall = true;
		if(!hitPhysObs.Contains (ob))		
			hitPhysObs.Add (ob);

		if(kickBallFXDefault != null)
		{
			GameObject fxInst = prefabPool.getInstance(kickBallFXDefault);
			Transform trans = fxInst.transform;
			Vector3 ballPos = ball.getPosition();
			Vector3 obPos = ob.transform.position;
			Vector3 diff = obPos - ballPos;
			trans.position = ballPos + (diff * 0.5f);
			float angle = Vector3.SignedAngle (ballPos, obPos, Vector3.forward);
			trans.eulerAngles = new Vector3 (0f, 0f, angle);
		}

		Vector2 obForce = ob.getVelocity ();
		float prevMag = obForce.magnitude;
		if (prevMag < soccerKickVelMin)
			prevMag = soccerKickVelMin;

		float newMag = prevMag + soccerKickVelAdd;
		ob.setVelocity (obForce.normalized * newMag);

		Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
	}

	/// <summary>
	/// Spawning uses the standard rules without changes for this mode.
	/// </summary>
	public override void itemSpawning(GameSessionColorSwitch game, Tether.Collectible item)
	{
		itemSpawningStandard(game, item);
	}
}
