/*
 * Runs a lava-climb game mode in which the player drags to bounce a ball while a lava transform
 * rises beneath it every managed late update, moving faster the further it sits below the camera
 * view. Bricks that report a break from the ball or from damage are queued in killBricks and
 * broken together in the next ManagedLateUpdate, and broken bricks with unhideWhenBroken are
 * briefly made non-lethal. The continue point (position, colour, item) is recorded from safe star
 * or colour-switch pickups, or in endless mode from every bounce; continueGame teleports the ball
 * there and pushes the lava down. Mode triggers named "eruption" and "eruptionscreen" shake the
 * camera and fire rocks from screen edges. The lists are created in init, so collision callbacks
 * rely on init having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tether;

public class GameModeControllerLava : GameModeController,
							IBounceGameDelegate, 
							IBoostGameDelegate, 
							ICollideGameDelegate, 
							ITeleportGameDelegate, 
							IModeEventGameDelegate, 
						    IManagedLateUpdate,
							IBallisticSpawnerDelegate {
	
	/// <summary>
	/// Assigned in init, so it refers to the most recently initialised controller.
	/// </summary>
	public static GameModeControllerLava instance;
	
	[Header("Audio")]
	public ModeAudioModelLava 	audioModel;
	
	/// <summary>
	/// Set in setupStartItem only when the start item is a LevelItemStartLava, otherwise null;
	/// reset copies its lavaCreepSpeed.
	/// </summary>
	private LevelItemStartLava	startItemLava;
	
	/* Tutorial */
	[Header("Tutorial")]
	public bool				forceTutorial = false;
	public GameObject		modeTutorialPrefab;
	private GameObject		tutorialParent;
	/// <summary>
	/// Non-null only after viewTutorial instantiated the prefab; dragStart hides it on the first
	/// drag.
	/// </summary>
	private AlertDialog		modeTutorial;
	
	/* Camera settings */
	[Header("Camera Settings")]
	public float 		cameraFieldWidth 		= 9.4f;
	public float 		cameraMoveThreshold		= -3f;
	public float 		cameraMoveSmoothTime 	= 0.3f;
	public float 		cameraAngSmoothTime		= 0.4f;
	public Vector2 		cameraAngleRange		= new Vector2(0.0f, 0.0f);

	/* Other */
	[Header("Lava Parent")]
	public Transform	lavaParent;
	/// <summary>
	/// Added to the start item's position; with no start item it is used as an absolute position.
	/// </summary>
	public Vector3		lavaStartOffset = new Vector3(0f, -1f, 0f);
	
	/// <summary>
	/// Speed range used while the lava is below the camera's bottom edge, interpolated across
	/// lavaOffscreenDistMinMax; with the defaults, lava 1.5 units below gives scale 0.5 and speed
	/// 3.
	/// </summary>
	public Vector2		lavaOffscreenSpeedMinMax = new Vector2(1f, 5f);
	public Vector2		lavaOffscreenDistMinMax = new Vector2(0f, 3f);
	/// <summary>
	/// Speed while the lava is on screen, and the minimum speed when it is off screen; reset
	/// overwrites it from a lava start item.
	/// </summary>
	public float		lavaCreepSpeed = 0.3f;
	/// <summary>
	/// Replaces lavaCreepSpeed once gameDone is set.
	/// </summary>
	public float		lavaCreepSpeedEnd = 2f;
	
	/// <summary>
	/// On continue the lava is lowered to at least this distance below the ball.
	/// </summary>
	public float		lavaContinueMax = 5f; // never above ball+

	[Header("Lava Rock spawners")]
	public ProjectileSpawner lavaRockSpawner;
	
	[Header("Visual FX")]
	public GameObject	brickBreakPrefab;

	/// <summary>
	/// Bricks waiting to be broken; ManagedLateUpdate breaks and clears them each frame.
	/// </summary>
	private List<LevelItemBrick>	killBricks;
	/// <summary>
	/// Game objects that shouldObstacleKill treats as harmless; cleared at the start of every
	/// ManagedLateUpdate.
	/// </summary>
	private List<GameObject>		immunityItems;
	/// <summary>
	/// Cycles 0 to 3; it is incremented before use, so the first manual spawn fires from the top.
	/// </summary>
	private int						spawnPos = 0;
	
	#region Endless Settings
	/// <summary>
	/// Added to the ball's position when an endless bounce records the continue point.
	/// </summary>
	public Vector3 endlessSafePosOffset = new Vector3(0f, 0.5f, 0f);
	public ColorModel.Preset endlessStartColor = ColorModel.Preset.Random3;
	#endregion
	
	#region Setup & Resets
	/************************************************************
	 * Setup & Resets
	 ************************************************************/
	protected override void init() {
		instance = this;
		
		// Both lists are allocated here, before base.init runs.
		killBricks = new List<LevelItemBrick>(4);
		immunityItems = new List<GameObject>(4);
		
		base.init();
	}

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);

		warmupPrefabs();
		viewTutorial();
	}
	
	private void viewTutorial() {
		if (this.modeTutorialPrefab != null) {
			// Shown when forced, or when the Lava checkpoint check returns false.
			if (this.forceTutorial || ! SettingsModel.checkCheckpoint(AppModel.Mode.Lava, true)) {
				this.tutorialParent = Instantiate(this.modeTutorialPrefab);

				// Falls back to the object tagged "UI Parent"; if none exists, SetParent receives
				// null and the tutorial stays at the scene root.
				if (UIParent == null) {
					GameObject ui = GameObject.FindGameObjectWithTag("UI Parent");
					if (ui != null) {
						UIParent = ui.transform;
					}
				}
				this.tutorialParent.transform.SetParent(this.UIParent, false);
				this.modeTutorial = this.tutorialParent.GetComponent<AlertDialog>();
			}
		}
	}
	
	protected override void warmupPrefabs() {
		base.warmupPrefabs();
		
		prefabPool.warmup(this.brickBreakPrefab, 1);
	}
	
	private void cleanupPrefabs() {
		// Deactivates every pooled instance of each prefab in starSchedule.
		foreach(var entry in this.starSchedule) {
			prefabPool.deactivateAll(entry.prefab);
		}
	}
	
	public override void assignCamera(ColorSwitchCamera cam) {
		base.assignCamera(cam);
		
		// The camera boundary is turned off for this mode.
		this.gameCamera.enableBoundary(false);
	}

	private Vector3 getLavaStartPosition() {
		if (this.startItem != null) {
			return this.startItem.transform.position + lavaStartOffset;
		} else {
			return lavaStartOffset;
		}
	}
	
	/// <summary>
	/// Picks the start colour in order: a non-grey endlessStartColor in endless mode, then a
	/// non-grey endlessForceSwitch on the start item, otherwise Blue; the result is stored in
	/// startColor before getStartColorNoLookAhead is called.
	/// </summary>
	protected override ColorModel.Preset getStartColorWithLookAhead() {
		if (GameModeModel.isEndless(AppModel.ActiveMode) && (endlessStartColor != ColorModel.Preset.Grey)) {
			startColor = endlessStartColor;
		} else if (this.startItem != null && this.startItem.endlessForceSwitch != ColorModel.Preset.Grey) {
			startColor = this.startItem.endlessForceSwitch;
		} else {
			startColor = ColorModel.Preset.Blue;
		}
		
		return getStartColorNoLookAhead();
	}
	
	// called at the start of a game to setup the level the first time
	public override void reset() {
		base.reset();
		
		if (this.activeBall != null) {
			this.activeBall.clearBoost();
		}
		
		// Lava returns to its start position on every reset, before projectiles are cleared.
		this.lavaParent.position = getLavaStartPosition();
		
		Projectile.resetAll();
		
		if (startItemLava != null) {
			this.lavaCreepSpeed = startItemLava.lavaCreepSpeed;
		}
		
		// Every active brick is routed to this controller; boundary bricks keep their state.
		foreach (LevelItemBrick brick in LevelItemBrick.ActiveBricks) {
			brick.setupDelegate(this);
			
			if (!brick.isBoundary) {
				brick.reset();
			}
		}
	}
	#endregion
	
	#region Continue Touches
	/************************************************************
	 * Continue Touches
	 ************************************************************/
	// called when an item is touched to be used on potential continues
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch(item.type) {
		case Collectible.Type.Star:
		case Collectible.Type.ColorSwitch:
			// Only safe stars and colour switches move the continue point; other collectible types
			// are ignored.
			if (item.isSafe) {
				this.lastCollectedItem = item;
				this.lastSafeColor = this.activeBall.colorType;
				this.lastSafePos = item.transform.position;
			}
			break;
		}
	}
	#endregion

	#region Continue Game
	/************************************************************
	 * Continue Game
	 ************************************************************/
	// should reset everything necessary to replay the level
	public override void continueGame(LevelItem hitObstacle) {
		LevelItem.resetAllOnContinue();
		
		foreach (LevelItemBrick brick in LevelItemBrick.ActiveBricks) {
			if (!brick.isBoundary) {
				brick.reset();
			}
		}
		
		// The ball is re-added because completeLevel clears activeBalls.
		if (! this.activeBalls.Contains(this.activeBall)) {
			this.activeBalls.Add(this.activeBall);
		}
		
		Vector3 ballPos = LevelLayoutModel.Instance.getSafeLocation(this.lastSafePos, this.lastCollectedItem);
		this.activeBall.setColor(this.lastSafeColor);
		this.activeBall.teleport(ballPos);
		
		this.gameCamera.trackObject(this.activeBall.gameObject);
		Vector3 cameraPos = this.gameCamera.transform.position;
		// Only the camera's y is changed, so it lines up vertically with the ball while keeping
		// its x and z.
		cameraPos.y = this.activeBall.mTransform.position.y;
		this.gameCamera.snapToPosition(cameraPos);
		// Invincibility lasts until dragStart resets it with setInvincible(0) on a bouncing ball.
		this.activeBall.setInvincible(float.MaxValue);
		
		// update lava
		Vector3 lavaPos = this.activeBall.getPosition();
		// The lava only ever moves down here: with the ball at y 20 and lavaContinueMax 5, lava at
		// 17 drops to 15, while lava at 10 stays put.
		if (this.lavaParent.position.y > (lavaPos.y - lavaContinueMax)) {
			Vector3 pos = this.lavaParent.position;
			pos.y = lavaPos.y - lavaContinueMax;
			this.lavaParent.position = pos;
		}
	}
	
	// called after a continue has been confirmed
	public override GameObject gameContinued(bool backgroundContinue) {
		GameObject preContinue = base.gameContinued(backgroundContinue);

		// A background continue leaves the ball paused and skips the invincibility reset.
		if(!backgroundContinue) {
			this.activeBall.unpause();
			this.activeBall.setInvincible(float.MaxValue);
		}

		return preContinue;
	}
	#endregion

	#region Gameplay Notifications
	/************************************************************
	 * Gameplay Notifications
	 ************************************************************/
	public override bool shouldObstacleKill(ColorBall ball, LevelItem obstacle) {
		// A null obstacle always kills; otherwise it kills unless it is in immunityItems.
		if (obstacle != null) {
			if (this.immunityItems.Contains(obstacle.gameObject)) {
				return false;
			}
		}
		
		return true;
	}
	#endregion

	#region Level Layout
	/************************************************************
	 * Level Layout
	 ************************************************************/
	public override LevelLayoutStyle getLayoutStyle() {
		// Endless mode ignores the configured layoutStyle.
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			return LevelLayoutStyle.StackVerticalMultipath;
		} else {
			return this.layoutStyle;
		}
	}
	
	public override void setupLayoutDelegate() {
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			this.layoutDelegate = new LevelLayoutDelegateStackVertMultipath();
			this.layoutDelegate.setStartPosition(0f);
		} else {
			this.layoutDelegate = new LevelLayoutDelegateGrid();
		}
	}
	
	public override void setupStartItem(GameObject obstacleParent) {
		// Trigger delegates are assigned before the base start-item setup runs.
		TriggerModeEvent.setAllDelegates(this);
		TriggerBoostPower.setAllDelegates(this);
		TriggerTeleport.setAllDelegates(this);
		
		base.setupStartItem(obstacleParent);
		
		if (this.startItem is LevelItemStartLava) {
			this.startItemLava = (LevelItemStartLava)this.startItem;
		} else {
			this.startItemLava = null;
		}
	}
	
	public override void endlessItemSpawned(LevelItem newItem) {
		// Items spawned after reset contain bricks and mode triggers that the reset loop never
		// saw, so they are wired to this controller here.
		LevelItemBrick[] bricks = newItem.GetComponentsInChildren<LevelItemBrick>();
		for (int i = 0; i < bricks.Length; i++) {
			bricks[i].setupDelegate(this);
		}
		
		TriggerModeEvent[] triggers = newItem.GetComponentsInChildren<TriggerModeEvent>();
		for (int j = 0; j < triggers.Length; j++) {
			triggers[j].setGameDelegate(this);
		}
	} 
	#endregion

	#region Ball Tracking
	/************************************************************
	 * Ball Tracking
	 ************************************************************/
	// called when this game mode loads the ball
	public override void trackBall(bool firstBall) {
		base.trackBall(firstBall);

		// Routes the ball's bounce callbacks to this controller.
		activeBall.bounceDelegate = this;
	}

	public override void autoTapBall() {
		// Instead of starting a bounce, the ball is paused and deactivated.
		this.activeBall.pause(false);
		this.activeBall.Deactivate();
	}
	#endregion

	#region Game Play
	/************************************************************
	 * Game Play
	 ************************************************************/
	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		// A resting ball starts bouncing on the first drag; if that leaves it Bouncing, the next
		// check also clears continue invincibility within the same drag.
		if (this.activeBall.getState() == ColorBall.BallState.Resting) {
			this.activeBall.startBouncing(this);
		}

		if (this.activeBall.getState() == ColorBall.BallState.Bouncing) {
			this.activeBall.setInvincible(0f);
		}

		this.activeBall.dragStart(dragPos2D);
		
		if (this.modeTutorial != null && this.modeTutorial.gameObject.activeSelf) {
			this.modeTutorial.hide(true);
		}
		
		return true;
	}

	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		this.activeBall.dragUpdate(dragPos2D);
		
		return true;
	}

	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		this.activeBall.dragEnd(dragPos2D);
		
		return true;
	}
	
	/**
	 * Complete level by cleaning up and telling the GameDelegate
	 */
	private void completeLevel() {
		// Reads activeBalls[0], so at least one active ball is required.
		FX.instance.spawnLevelDone(this.activeBalls[0].mTransform);
		
		for (int i = 0; i < this.activeBalls.Count; i++){
			this.activeBalls[i].Deactivate();
		}
		
		this.activeBalls.Clear();
		
		// Passes no item and 1.3 as the second argument to levelComplete.
		this.gameDelegate.levelComplete(null, 1.3f);
	}	
	#endregion

	#region Lava Rock Spawning
	/************************************************************
	 * Lava Rock Spawning
	 ************************************************************/
	private void updateLavaRockSpawning() {
		if (lavaRockSpawner == null) {
			return;
		}

		// Starting from 0, the spawn order is Top, Right, Left, Bottom, then repeats.
		this.spawnPos = (this.spawnPos + 1) % 4;
		switch(this.spawnPos) {
		case 0: lavaRockSpawner.spawnFromScreen(FireAngle.Bottom); break;
		case 1: lavaRockSpawner.spawnFromScreen(FireAngle.Top); break;
		case 2: lavaRockSpawner.spawnFromScreen(FireAngle.Right); break;
		case 3: lavaRockSpawner.spawnFromScreen(FireAngle.Left); break;
		}
	}

	private void updateLava() {
		// Lava only moves once the game has started and the ball is bouncing.
		if (!gameStarted || activeBall.getState() != ColorBall.BallState.Bouncing) {
			return;
		}

		// calculate how much lava offscreen and its move speed
		Vector2 camBounds = this.gameCamera.getVisibleBounds();
		Vector3 pos = lavaParent.position;
		if (pos.y < camBounds.x) {
			float heightOffscreen = camBounds.x - pos.y;
			// Maps the distance below the view onto 0–1 across lavaOffscreenDistMinMax, clamped at
			// both ends.
			float creepScale = Mathf.Clamp01((heightOffscreen - lavaOffscreenDistMinMax.x) /
				(lavaOffscreenDistMinMax.y - lavaOffscreenDistMinMax.x));
			float lavaSpeed = Mathf.Lerp(lavaOffscreenSpeedMinMax.x, lavaOffscreenSpeedMinMax.y, creepScale);
			lavaSpeed = Mathf.Max(lavaSpeed, lavaCreepSpeed);
			pos.y = pos.y + lavaSpeed * TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
		} else if (pos.y > camBounds.y) {
			// Lava above the view is snapped to the top edge instead of moving.
			pos.y = camBounds.y;
		} else {
			float creepSpeed = gameDone ? lavaCreepSpeedEnd : lavaCreepSpeed;
			// The Player time channel's delta is used, so its scaling and pausing also apply to
			// the lava.
			pos.y = pos.y + creepSpeed * TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
		}
		lavaParent.position = pos;
	}
	#endregion
	
	#region Level Events Delegates
	/************************************************************
	 * Level Events Delegates
	 ************************************************************/
	public void ballEnteredBoost(ColorBall ball, GameObject boost) {
		AudioModel.TriggerImpact(AudioModel.Impact.Light);
	}

	public void ballEnteredTeleport(ColorBall ball, GameObject obj) {
		AudioModel.TriggerImpact(AudioModel.Impact.Light);
	}
	
	public override void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger) {
		base.ballEnteredModeTrigger(ball, trigger);
		
		// The event name is lower-cased, so matching ignores case.
		switch(trigger.eventName.ToLowerInvariant()) {
		case "eruption":
			triggerEruption(trigger.eventValue);
			break;
		case "eruptionscreen":
			// When eventVector.x is above 1, floor(x) volleys are fired eventVector.y seconds
			// apart; otherwise a single volley fires, with eventVector.z as the shake level.
			if (trigger.eventVector.x > 1) {
				StartCoroutine(spawnScreenBasedRocks(trigger.eventValue,
				                                     Mathf.FloorToInt(trigger.eventVector.x),
				                                     trigger.eventVector.y,
				                                     trigger.eventVector.x));
			} else {
				triggerScreenBasedEruption(trigger.eventValue, trigger.eventVector.z);
			}
			break;
		}
	}

	private void triggerEruption(float size) {
		// A positive size calls startShake(true); zero or a negative size calls startShake(false).
		if (size > 0) {
			gameCamera.startShake(true);
		} else {
			gameCamera.startShake(false);
		}
	}

	private void triggerScreenBasedEruption(float val,
	                                        float shake) {
		// A shake of 2 or more calls startShake(true), 1 up to 2 calls startShake(false), and
		// below 1 gives no shake; for example, 1.5 gives startShake(false).
		if (shake >= 2) {
			gameCamera.startShake(true);
		} else if (shake >= 1) {
			gameCamera.startShake(false);
		}
		
		// The float is matched against exact whole values, so any value other than 0–3 spawns
		// nothing; this direction order differs from the manual spawning cycle.
		switch(val) {
		case 0: lavaRockSpawner.spawnFromScreen(FireAngle.Top);    break;
		case 1: lavaRockSpawner.spawnFromScreen(FireAngle.Left);   break;
		case 2: lavaRockSpawner.spawnFromScreen(FireAngle.Bottom); break;
		case 3: lavaRockSpawner.spawnFromScreen(FireAngle.Right);  break;
		}
	}

	private IEnumerator spawnScreenBasedRocks(float dir, int num, float delay, float shake) {
		WaitForSeconds wait = new WaitForSeconds(delay);
		// Before each volley the coroutine waits until the Level time channel is unpaused.
		WaitUntil whilePaused = new WaitUntil(() => !TimeModel.Instance.isPaused(TimeModel.Channel.Level));

		int remain = num;
		// Because this is a do-while loop, at least one volley fires even when num is zero or
		// negative.
		do {
			yield return whilePaused;
			triggerScreenBasedEruption(dir, shake);
			yield return wait;
			--remain;
		} while(remain > 0);
	}
	#endregion

	#region Collide Delegate
	/************************************************************
	 * Collide Delegate
	 ************************************************************/	
	public void ballHitBrick(ColorBall ball, LevelItemBrick item) {
		// addHit returns true when the brick should break; the check keeps a brick from being
		// queued twice.
		if(item.addHit(false)) {
            if(!killBricks.Contains(item)) {
				killBricks.Add(item);
			}
		}
		
		audioModel.Play(audioModel.tapBall);
	}
	
	public void brickDamaged(LevelItemBrick item, ObstacleDamageModel dmg) {
		bool forceKill = dmg.forceKill;
		// Passes the damage model's forceKill flag and damage amount through to addHit.
		if(item.addHit(forceKill, dmg.damage)) {
			killBricks.Add(item);
		}
	}
	#endregion

	/********** IManagedLateUpdate **********/
	private void OnEnable() {
		// Registration follows the component's enabled state, so ManagedLateUpdate stops while the
		// component is disabled.
		ManagedUpdateController.registerLateUpdate(this);
	}
	
	private void OnDisable() {
		ManagedUpdateController.unregisterLateUpdate(this);
	}

	public void ManagedLateUpdate() {
		updateLava();
		
		// show this for testing...
		if(Input.GetKeyDown(KeyCode.S)) {
			updateLavaRockSpawning();
		}
		
		// run updates
        immunityItems.Clear();
		if(killBricks.Count > 0) {
			for(int i = 0; i < killBricks.Count; i++) {
				brickBroke(killBricks[i], false, 0f);
			}

			killBricks.Clear();
		}
	}


	#region NEW COLLISION DELEGATE METHODS
	
	// audioDelay for chains of brick moving and motifs
	public float brickBroke(LevelItemBrick item, bool canFinishLevel, float audioDelay) {
		// canFinishLevel is not used, and audioDelay is returned unchanged.
		audioModel.PlayDelayed(audioModel.brickBreak, audioDelay);
		
		item.forceKill();
		if(item.unhideWhenBroken != null){
			// Bricks that reveal something when broken are made harmless until the next late
			// update.
			immunityItems.Add(item.gameObject);
		}
		
		if (this.brickBreakPrefab != null) {
			// Taken from the pool that warmupPrefabs primed with one instance.
			GameObject breakFX = prefabPool.getInstance(this.brickBreakPrefab);
			breakFX.transform.position = item.getBrickPosition();
		}
		
		return audioDelay;
	}
	
	/// <summary>
	/// The collision callbacks from here to rocketExploded are empty or return fixed values:
	/// recolouring is always allowed, move limits are Vector3.one, paddle width is 1 and the size
	/// step is 0.
	/// </summary>
	public void ballHitBoundary(ColorBall ball, LevelItemBrick item) {
	}
	
	public void ballHitPaddle(ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel) {
	}
	
	public bool canRecolorBall(ColorPaddle pad, ColorBall ball) {
		return true;
	}
	
	public Vector3 getMoveLimits() { // returns max/min values in x/y/z that the paddle/rocket should potentially move toward
		return Vector3.one;
	}
	
	public float getPaddleWidth(int step) { // gets the width of the paddle based on size step
		return 1f;
	}
	public int getPaddleSizeStep(int step) {
		return 0;
	}
	
	public void rocketExploded(ColorRocket rocket) {
	}
	
	
	
	public void ballBounced(ColorBall ball) {
		audioModel.Play(audioModel.tapBall);

		// In endless mode each bounce becomes the continue point, with no item and an offset
		// position.
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			this.lastCollectedItem = null;
			this.lastSafeColor = this.activeBall.colorType;
			this.lastSafePos = ball.mTransform.position + this.endlessSafePosOffset;
		}
	}
	#endregion

	public void itemSpawned(BallisticSpawner which, GameObject item) {
	}
	
	public override void itemSpawning(GameSessionColorSwitch game, Collectible item) {
		// Item spawning uses the standard behaviour.
		this.itemSpawningStandard(game, item);
	}
}
