/*
 * Runs a game mode in which the ball follows a chain of line items while a ghost moves along the
 * same chain. A runner ghost is used first. After a one-time collectible is picked up, a chaser
 * ghost takes over. The ball and the ghost each keep their position as a line item plus a distance
 * along it. walkTheLine moves such a position across neighbouring items, using the level's item
 * manager to find them. The ball's saved position lives in the lastLine* fields, and the snapshot
 * taken at each colour switch lives in the lastSafe* fields. setupStartItem picks the settings and
 * the start line, then reset saves the ball's start position before placing the ghost.
 * ManagedUpdate, registered while the component is enabled, moves the ghost every frame.
 */
using System;
using UnityEngine;
using Tether;
using UnityEngine.SceneManagement;

public class GameModeControllerGhost : GameModeController, IGravityGameDelegate, IBallLineMovementDelegate, IManagedUpdate
{
	/// <summary>
	/// Set by setupLayoutDelegate, so the most recent controller to call it is the one stored.
	/// </summary>
	public static GameModeControllerGhost instance;

	[UnityEngine.Header("End-Level title")]
	public GameObject endLevelTitlePrefab;
	public bool orientEndTitleToEndLine = true;

	[UnityEngine.Header("Distance from Start to Line")]
	public float lineStartDistance = 2;

	[UnityEngine.Header("Audio")]
	public ModeAudioModelClassic audioModel;

	[Header("Ghost Runner and Chaser Default Settings")]
	public RunnerChaser ghostRunnerDefaultSettings = new RunnerChaser();
	public RunnerChaser ghostChaserDefaultSettings = new RunnerChaser();
	/// <summary>
	/// Active settings chosen in setupStartItem; until then these are fresh empty instances.
	/// </summary>
	RunnerChaser runnerSettings = new RunnerChaser();
	RunnerChaser chaserSettings = new RunnerChaser();

	LevelItemStartGhost startItemGhost;
	/// <summary>
	/// Waiting after a reset, Running once the first tap starts line tracking, Chasing after a
	/// OneTimeCollect item is collected.
	/// </summary>
	enum GhostStatus { Running, Chasing, Waiting }

	[Header("Tutorial")]
	public bool forceTutorial = false;
	GameObject tutorialParent;
	public GameObject modeTutorialPrefab;

	[Header("Runner Ghosts")]
	public GameObject runnerEasy;
	public GameObject runnerMedium;
	public GameObject runnerHard;
	/// <summary>
	/// Shown instead of the difficulty-based runner once the level's ghost star marker has been
	/// earned.
	/// </summary>
	public GameObject runnerReplacer;

	[Header("Chaser Ghost")]
	public GameObject chaserGhost;

	/// <summary>
	/// One of the four runner objects, chosen in spawnRunnerGhost and then reused, because
	/// spawnGhosts only spawns when this is null.
	/// </summary>
	GameObject runnerGhost;
	AnimAutoColorCycle runnerRevealer;
	SpriteRenderer runnerSprite;

	AnimAutoColorCycle chaserRevealer;
	SpriteRenderer chaserSprite;

	/// <summary>
	/// The ghost's position along the chain, shared by the runner and the chaser since only one of
	/// them moves at a time.
	/// </summary>
	float ghostLineDistance;
	/// <summary>
	/// Seconds left before the ghost starts moving, counted down in ManagedUpdate on the Level time
	/// channel.
	/// </summary>
	float ghostDelayRemain;
	/// <summary>
	/// Cleared by unTrackBall to freeze the ghost; set again by resetGhosts and setChasingGhost.
	/// </summary>
	bool runnerShouldRun = true;
	/// <summary>
	/// Direction the runner walks; each change flips the ghost's x scale in ManagedUpdate.
	/// </summary>
	bool movingForward = true;

	ILevelItemLineDelegate ghostLineItem;
	/// <summary>
	/// The ball's saved line position, written by saveLinePosition and by the end-of-line
	/// extrapolation in walkTheLine; both ghosts start from it.
	/// </summary>
	float lastLineDist;
	Vector3 lastLineDir = Vector3.up;
	Vector3 lastLinePos = Vector3.zero;
	ILevelItemLineDelegate lastLineItem;

	/// <summary>
	/// Snapshot of the lastLine* fields taken when a ColorSwitch item is collected; continueGame
	/// returns the ball to it.
	/// </summary>
	ILevelItemLineDelegate lastSafeLineItem;
	float lastSafeLineDist;
	Vector3 lastSafeLineDir;
	Vector3 lastSafeLinePos;

	/// <summary>
	/// Set by autoTapBall and cleared on reset; while it is set, shouldKillTriggerDeath returns
	/// false.
	/// </summary>
	bool ignoreKillTriggers = false;
	Collider2D[] hitCastResults;

	GhostStatus ghostStatus = GhostStatus.Waiting;

	/// <summary>
	/// Set when a OneTimeCollect item is collected; levelComplete awards the ghost star only when
	/// it is true.
	/// </summary>
	bool playerCaughtGhost = false;

	public override void setupLayoutDelegate()
	{
		instance = this;
		this.layoutDelegate = new LevelLayoutDelegateLine();
	}

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);

		// Allocated only on the first activation, with capacity 8; later activations reuse the
		// array.
		if (hitCastResults == null) {
			hitCastResults = new Collider2D[8];
		}

		this.viewTutorial();

		if (LevelLayoutModel.Instance != null) {
			LevelLayoutModel.Instance.disableEndlessHighScore();
		}
	}

	public override void beginGame()
	{
		base.beginGame();
	}

	public override void updateModeTitles()
	{
		// The start title is placed at the start item's title position, and the start item's own
		// title is hidden so only one shows.
		if (this.levelTitlePrefab != null) {
			if (this.showTitleStart) {
				GameObject levelTitle = GameObject.Instantiate(this.levelTitlePrefab);
				this.modeTitleStart = levelTitle.GetComponent<ModeTitleView>();
				this.modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);

				if (this.startItem != null) {
					this.startItem.hideTitle();
					this.modeTitleStart.transform.position = this.startItem.getTitlePosition();
				}
			}
			else if (this.modeTitleStart != null) {
				this.modeTitleStart.gameObject.Deactivate();
			}
		}

		// The end title falls back to levelTitlePrefab when no end-specific prefab is set.
		GameObject endTitle = this.endLevelTitlePrefab;

		if (endTitle == null) {
			endTitle = this.levelTitlePrefab;
		}

		if (endTitle != null) {
			if (this.showTitleEnd) {
				GameObject levelTitleEnd = GameObject.Instantiate(endTitle);
				this.modeTitleEnd = levelTitleEnd.GetComponent<ModeTitleView>();
				this.modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);

				if (this.endItem != null) {
					this.modeTitleEnd.transform.position = this.endItem.getTitlePosition();
					// Copying the end item's rotation lines the title up with the end line.
					if (this.orientEndTitleToEndLine) {
						this.modeTitleEnd.transform.eulerAngles = this.endItem.transform.eulerAngles;
					}
				}
			}
			else if (this.modeTitleEnd != null) {
				this.modeTitleEnd.gameObject.Deactivate();
			}
		}
	}

	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);

		// Only a ghost start item supplies a line distance and per-level settings. Otherwise
		// startItemGhost is null, and reset leaves the lastLine* fields as they were.
		if (startItem is LevelItemStartGhost) {
			this.startItemGhost = (LevelItemStartGhost) startItem;
			this.lineStartDistance = this.startItemGhost.lineStartDistance;
			this.chaserSettings = this.UpdateRunnerChaserSettings(ghostChaserDefaultSettings, this.startItemGhost.bigGhostChaser);
			this.runnerSettings = this.UpdateRunnerChaserSettings(ghostRunnerDefaultSettings, this.startItemGhost.littleGhostRunner);
		} else {
			this.startItemGhost = null;
		}
	}

	/// <summary>
	/// Returns newSettings whole unless it is null; fields are not merged, so a supplied object
	/// never takes individual values from the defaults.
	/// </summary>
	RunnerChaser UpdateRunnerChaserSettings(RunnerChaser defaultSettings, RunnerChaser newSettings)
	{
		RunnerChaser settings = newSettings == null ? defaultSettings : newSettings;
		return settings;
	}

	public override void reset()
	{
		base.reset();

		// Each active gravity trigger is bound to this controller again and has its use count
		// reset.
		foreach (TriggerSwitchGravity triggerGrav in TriggerSwitchGravity.ActiveTriggers)
		{
			triggerGrav.setDelegate(this);
			triggerGrav.resetUses();
		}

		if (this.startItem != null && !this.startItem.gameObject.activeSelf) {
			this.startItem.gameObject.Activate();
		}

		// Must run before resetGhosts, which reads lastLineDist and lastLineItem to place the
		// ghost.
		if (this.startItemGhost != null) {
			this.saveLinePosition(this.startItemGhost, this.lineStartDistance);
		}
		this.resetGhosts();
		this.playerCaughtGhost = false;
		this.ignoreKillTriggers = false;
	}

	private void spawnGhosts()
	{
		if (this.runnerGhost == null) {
			this.spawnRunnerGhost();
		}

		if (this.chaserGhost == null) {
			this.spawnChaserGhost();
		}
	}

	private void spawnRunnerGhost()
	{
		// Hiding all four runner objects first leaves only the chosen one visible.
		this.runnerEasy.Deactivate();
		this.runnerMedium.Deactivate();
		this.runnerHard.Deactivate();
		this.runnerReplacer.Deactivate();

		// Medium and Hard map to their own runners; Easy and any other value use the easy runner.
		switch (AppModel.ActiveDifficulty) {
			case GameModeModel.LevelDifficulty.Medium: {
				this.runnerGhost = runnerMedium;
				break;
			}

			case GameModeModel.LevelDifficulty.Hard: {
				this.runnerGhost = runnerHard;
				break;
			}

			case GameModeModel.LevelDifficulty.Easy:
			default: {
				this.runnerGhost = runnerEasy;
				break;
			}
		}

		if (this.isLevelGhostStarCollected(AppModel.ActiveDisplayLevel)) {
			this.runnerGhost = runnerReplacer;
		}

		this.runnerGhost.Activate();
		this.runnerRevealer = this.runnerGhost.GetComponentInChildren<AnimAutoColorCycle>();
		this.runnerSprite = this.runnerGhost.GetComponentInChildren<SpriteRenderer>();

		// While chasing, the runner stays hidden because the chaser is the active ghost.
		if (this.ghostStatus == GhostStatus.Chasing) {
			this.runnerGhost.Deactivate();
		}
	}

	private void spawnChaserGhost()
	{
		if (this.chaserGhost == null) {
			Debug.Log("Chaser gameObject not declared. Please add to game mode controller.");
		}

		this.chaserRevealer = this.chaserGhost.GetComponentInChildren<AnimAutoColorCycle>();
		this.chaserSprite = this.chaserGhost.GetComponentInChildren<SpriteRenderer>();

		// The chaser is shown only while chasing.
		if (this.ghostStatus == GhostStatus.Waiting || this.ghostStatus == GhostStatus.Running) {
			this.chaserGhost.Deactivate();
		}
	}

	/// <summary>
	/// Puts the runner back in the Waiting state, offset units behind the ball's saved position.
	/// Example: lastLineDist 2 and startOffset 5 give a target of -3; walkTheLine then moves into
	/// previous line items, or clamps to 0 on the current item if none exist. Continue uses
	/// continueDelay and continueOffset, while a plain reset uses delay and startOffset.
	/// </summary>
	private void resetGhosts(bool fromContinue = false)
	{
		this.runnerShouldRun = true;
		this.ghostStatus = GhostStatus.Waiting;
		this.ghostDelayRemain = (fromContinue == true) ? runnerSettings.continueDelay : runnerSettings.delay;
		this.ghostLineDistance = this.lastLineDist;
		this.ghostLineItem = this.lastLineItem;
		this.spawnGhosts();

		var offset = (fromContinue == true) ? runnerSettings.continueOffset : runnerSettings.startOffset;
		// savePos is false, so the ball's lastLine* fields are not changed by placing the ghost.
		this.runnerGhost.transform.position = this.walkTheLine(-offset, ref this.ghostLineDistance, ref this.ghostLineItem, false);

		if (this.runnerRevealer != null) {
			this.runnerRevealer.reset();
			this.runnerRevealer.stop();
		}

		if (this.runnerSprite != null) {
			// Alpha zero leaves the runner sprite transparent after the reset; tapStart later
			// plays the revealer.
			this.runnerSprite.color = new Color(255.0f, 255.0f, 255.0f, 0.0f);
		}

		if (this.chaserGhost.activeSelf) {
			this.chaserGhost.Deactivate();
		}
	}

	/// <summary>
	/// Places the chaser behind the ball's saved position using the chaser settings, reusing the
	/// shared ghostLineItem and ghostLineDistance.
	/// </summary>
	private void setChasingGhost(bool fromContinue = false)
	{
		this.spawnGhosts();

		if (!this.chaserGhost.activeSelf) {
			this.chaserGhost.Activate();
		}

		this.runnerShouldRun = true;
		this.ghostDelayRemain = (fromContinue == true) ? chaserSettings.continueDelay : chaserSettings.delay;
		this.ghostLineDistance = this.lastLineDist;
		this.ghostLineItem = this.lastLineItem;

		var offset = (fromContinue == true) ? chaserSettings.continueOffset : chaserSettings.startOffset;
		this.chaserGhost.transform.position = this.walkTheLine(-offset, ref this.ghostLineDistance, ref this.ghostLineItem, false);
	}

	public override void autoTapBall()
	{
		base.autoTapBall();
		// After an auto tap, kill triggers are ignored until the next reset.
		this.ignoreKillTriggers = true;
	}

	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
	{
		return !this.ignoreKillTriggers;
	}

	/// <summary>
	/// Prefers the layout model and falls back to the level editor organizer. A null result,
	/// including the case where neither exists, is treated by walkTheLine as the end of the chain.
	/// </summary>
	LevelItem findNextItem(LevelItem fromItem)
	{
		ILevelItemManager manager = null;

		if (LevelLayoutModel.Instance != null) {
			manager = LevelLayoutModel.Instance;
		}
		else if (LevelEditorOrganizer.Instance != null) {
			manager = LevelEditorOrganizer.Instance;
		}

		if (manager != null) {
			return manager.getNextItem(fromItem);
		}

		return null;
	}

	LevelItem findPrevItem(LevelItem fromItem)
	{
		ILevelItemManager manager = null;

		if (LevelLayoutModel.Instance != null) {
			manager = LevelLayoutModel.Instance;
		}
		else if (LevelEditorOrganizer.Instance != null) {
			manager = LevelEditorOrganizer.Instance;
		}

		if (manager != null) {
			return manager.getPrevItem(fromItem);
		}

		return null;
	}

	/// <summary>
	/// Read by OnDrawGizmos to draw a sphere, a bounding box and tilt-limit rays in the editor.
	/// </summary>
	public Vector3 lastRandomPos;
	public float lastRandomRad;

	public Vector3 lastRandomNormal;

	public Vector3 lastRandomBoundMin;
	public Vector3 lastRandomBoundMax;

	public Vector2 lastRandomTiltLimits;
	public Vector3 lastRandomTiltPos;

	/// <summary>
	/// Tilt limits are degrees and are negated before the sin/cos ray, so 90 gives the direction
	/// (-1, 0), a turn from up toward negative x.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(this.lastRandomPos, this.lastRandomRad);
		Gizmos.DrawLine(this.lastRandomPos + this.lastRandomNormal * this.lastRandomRad, this.lastRandomPos + this.lastRandomNormal * (this.lastRandomRad + 2.0f));

		Gizmos.color = Color.cyan;
		var boundCenter = Vector3.Lerp(this.lastRandomBoundMin, this.lastRandomBoundMax, 0.5f);
		var boundSize = this.lastRandomBoundMax - this.lastRandomBoundMin;
		Gizmos.DrawWireCube(boundCenter, boundSize);

		// The 0.1 offset on each axis moves the tilt rays slightly off the point itself.
		var tpnt = this.lastRandomTiltPos + (Vector3.one * 0.1f);
		Gizmos.color = Color.magenta;
		float rad = -this.lastRandomTiltLimits.x * Mathf.Deg2Rad;
		Gizmos.DrawLine(tpnt, tpnt + new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0.0f));

		Gizmos.color = Colors.switchPink(1.0f);
		rad = -this.lastRandomTiltLimits.y * Mathf.Deg2Rad;
		Gizmos.DrawLine(tpnt, tpnt + new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0.0f));
	}

	public override void assignCamera(ColorSwitchCamera cam)
	{
		base.assignCamera(cam);

		// The boundary is disabled and the kill is enabled. The camera tracks along an upward ray
		// from the origin until ManagedUpdate replaces it each frame.
		this.gameCamera.enableBoundary(false);
		this.gameCamera.enableKill();

		this.gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);
		this.gameCamera.setTrackingRay(Vector3.zero, Vector3.up);
	}

	private void viewTutorial()
	{
		if (this.modeTutorialPrefab != null) {
			// The tutorial appears when forced or when the Line mode checkpoint is not yet set.
			if (this.forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Line, true)) {
				this.tutorialParent = GameObject.Instantiate(this.modeTutorialPrefab);
				this.tutorialParent.transform.SetParent(this.getUIParent(false), false);
			}
		}
	}

	public override void trackBall(bool firstBall)
	{
		base.trackBall(firstBall);
		// Leaving the ball resting lets the first tap in tapStart start line tracking.
		this.activeBall.setResting();
	}

	public void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav)
	{
	}

	public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		// Switches the ghost to chase mode and remembers the catch; every item type is accepted
		// here.
		if (item.type == Collectible.Type.OneTimeCollect) {
			this.playerCaughtGhost = true;
			this.ghostStatus = GhostStatus.Chasing;
			this.setChasingGhost();
		}

		return true;
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type) {
			case Collectible.Type.Star: {
				break;
			}
				
			// Records the checkpoint: the parent item if one exists, the ball's colour, and a copy
			// of the ball's current line position.
			case Collectible.Type.ColorSwitch: {
				if (item.itemParent != null) {
					this.lastCollectedItem = item.itemParent;
				}
				else {
					this.lastCollectedItem = item;
				}

				this.lastSafeColor = this.activeBall.colorType;
				this.lastSafeLineItem = this.lastLineItem;
				this.lastSafeLineDist = this.lastLineDist;
				this.lastSafeLineDir = this.lastLineDir;
				this.lastSafeLinePos = this.lastLinePos;
				break;
			}
		}
	}

	public bool isLevelGhostStarCollected(int level)
	{
		// For example, level 3 gives the marker name ghoststar3; any value above 0 counts as
		// earned.
		var ghostStarName = string.Format("ghoststar{0}", level);

		if (Tether.ProgressModel.Instance.getLevelMarker(AppModel.ActiveMode, ghostStarName) > 0) {
			return true;
		}

		return false;
	}

	public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
	{
		if (GameModeModel.isEndless(AppModel.ActiveMode) == true) {
			var topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);

			// The target is a percentage of the top score. For example, a top score of 200 with a
			// target of 50 requires a score of at least 100 as well as the minimum score.
			if (game.score >= this.endlessContinueMinScore && game.score >= (topScore * this.endlessContinueScoreTarget * 0.01f)) {
				return true;
			}
		}
		else {
			// Without a collected checkpoint there is nowhere to continue from.
			if (this.lastCollectedItem == null) {
				return false;
			}

			var prog = LevelLayoutModel.Instance.calculateItemProgress(this.lastCollectedItem);

			// Item progress is compared as a fraction, so a target of 40 needs a progress of at
			// least 0.4.
			if (game.score >= this.levelContinueMinScore && prog >= (this.levelContinueScoreTarget * 0.01f)) {
				return true;
			}
		}

		return false;
	}

	public override Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		return this.lastSafeLinePos;
	}

	public override void continueGame(LevelItem hitObstacle)
	{
    	LevelItem.resetAllOnContinue();

		if (!this.activeBalls.Contains(this.activeBall)) {
			this.activeBalls.Add(this.activeBall);
		}

		// Restores the lastLine* fields from the snapshot first, because the ball's tracking ray
		// and the ghost placement below read them.
		this.saveLinePosition(this.lastSafeLineItem, this.lastSafeLineDist);

		this.activeBall.setColor(this.lastSafeColor);
		this.activeBall.teleport(this.lastSafeLinePos);
		this.activeBall.setResting();

		this.gameCamera.trackObject(this.activeBall.gameObject);
		this.gameCamera.snapToPosition(this.activeBall.mTransform.position);
		this.gameCamera.setTrackingRay(this.lastSafeLinePos, this.lastSafeLineDir);

		// A chase continues with the chaser's continue settings; any other state resets the runner
		// with its continue settings.
		switch (this.ghostStatus) {
			case GhostStatus.Chasing: {
				this.setChasingGhost(true);
				break;
			}

			default: {
				this.resetGhosts(true);
				break;
			}
		}
	}

	public override bool tapStart(Vector2 inputPos)
	{
		// Only a tap while the ball is resting starts line tracking, reveals the runner and sets
		// Running; the base tap handling then runs either way.
		if (this.activeBall.getState() == ColorBall.BallState.Resting) {
			this.activeBall.startTrackingLine(this, this.lastLineItem, this.lastLineDist);

			if (this.runnerRevealer != null) {
				this.runnerRevealer.play();
			}

			this.ghostStatus = GhostStatus.Running;
		}

		if (base.tapStart(inputPos) == true) {
			// The tap sound plays only when the base handler accepts the tap.
			this.audioModel.Play(this.audioModel.tapBall, 0.0f);
			return true;
		}

		return false;
	}

	private void OnEnable() {
		ManagedUpdateController.registerUpdate(this);
	}

	private void OnDisable() {
		ManagedUpdateController.unregisterUpdate(this);
	}

	public void ManagedUpdate() {
		if (this.activeBall != null) {
			// Runs before the early returns, so the camera ray follows the ball even when the
			// ghost is not moving.
			this.gameCamera.setTrackingRay(this.activeBall.getPosition(), this.lastLineDir);
		}

		// The ghost moves only after the game starts, while runnerShouldRun is set, and while the
		// ball is line tracking.
		if (!this.gameStarted || this.runnerShouldRun == false) {
			return;
		}

		if (this.activeBall.getState() != ColorBall.BallState.LineTracking) {
			return;
		}

		GameObject ghostTarget;

		switch (this.ghostStatus) {
			case GhostStatus.Chasing: {
				ghostTarget = this.chaserGhost;
				break;
			}

			default: {
				ghostTarget = this.runnerGhost;
				break;
			}
		}
			
		var oldMoveForward = this.movingForward;
		var distToBall = (ghostTarget.transform.position - this.activeBall.transform.position).magnitude;
		var useThisSpeed = 0.0f;

			
		// The chaser always moves forward; only the runner can turn around.
		if (this.ghostStatus == GhostStatus.Chasing) {
			this.movingForward = true;

			if (chaserSettings.useDynamicMovementSpeed == true) {
				// The y component of boundingRangeStartMax is used as the minimum distance and x
				// as the maximum; smoothSpeedRange x is the minimum speed and y the maximum.
				useThisSpeed = getDynamicGhostSpeed(distToBall, chaserSettings.boundingRangeStartMax.y, chaserSettings.boundingRangeStartMax.x, chaserSettings.smoothSpeedRange.x, chaserSettings.smoothSpeedRange.y);
			} else {
				useThisSpeed = chaserSettings.speed;
			}

		} else {

			if (runnerSettings.useDynamicMovementSpeed == true) {
				useThisSpeed = getDynamicGhostSpeed(distToBall, runnerSettings.boundingRangeStartMax.y, runnerSettings.boundingRangeStartMax.x, runnerSettings.smoothSpeedRange.x, runnerSettings.smoothSpeedRange.y);
			} else {
				useThisSpeed = runnerSettings.speed;
			}

		}

		var dt = TimeModel.Instance.deltaTime(TimeModel.Channel.Level);

		// On the frame the delay reaches zero the ghost does not move yet; movement starts on the
		// next frame.
		if (this.ghostDelayRemain > 0.0f) {
			this.ghostDelayRemain -= dt;
		}
		else {
			var delta = useThisSpeed * dt;

			if (!this.movingForward) {
				delta = -delta;
			}

			// savePos is false, so the ghost's walk leaves the ball's lastLine* fields alone.
			var realPos = this.walkTheLine(delta, ref this.ghostLineDistance, ref this.ghostLineItem, false);

			if (this.ghostStatus == GhostStatus.Running) {
				var newDistToBall = (realPos - this.activeBall.transform.position).magnitude;

				// The runner turns only when the step brought it closer to the ball. Moving
				// forward, it turns back inside boundingRangeStartMax.x; moving back, it turns
				// forward inside boundingRangeStartMax.y.
				if (newDistToBall < distToBall) {
					if (this.movingForward == true && newDistToBall < runnerSettings.boundingRangeStartMax.x) {
						this.movingForward = false;
					} else if (this.movingForward == false && newDistToBall < runnerSettings.boundingRangeStartMax.y) {
						this.movingForward = true;
					}
				}
			}

			ghostTarget.transform.position = realPos;

			// Flipping the x scale makes the ghost face its new direction.
			if (oldMoveForward != this.movingForward) {
				var scaleFlip = ghostTarget.transform.localScale;
				scaleFlip.x = -scaleFlip.x;
				ghostTarget.transform.localScale = scaleFlip;
			}
		}
	}

	/// <summary>
	/// Linear in distance and not clamped: speed equals maxSpeed at distance 0. For example, with
	/// minDist 1, maxDist 5, minSpeed 2 and maxSpeed 6, the slope is -1, giving 2 at distance 4 and
	/// 1 at distance 5. Larger distances give lower speeds, which can become negative.
	/// </summary>
	private float getDynamicGhostSpeed(float distToBall, float minDist, float maxDist, float minSpeed, float maxSpeed)
	{
		var newSpeed = ((minSpeed - maxSpeed) / (maxDist - minDist)) * distToBall + maxSpeed;
		return newSpeed;
	}

	/// <summary>
	/// Moves a position by delta across the chain, updating fromLinePos and lineItem by reference,
	/// and writes the ball's lastLine* fields only when savePos is true. Example going forward:
	/// with lineLen 10, position 8 and delta 5, the position becomes 13, leaving 3 on the next
	/// item; if that item has length 6, the result is 3 along it.
	/// </summary>
	public Vector3 walkTheLine(float delta, ref float fromLinePos, ref ILevelItemLineDelegate lineItem, bool savePos)
	{
		var lineLen = lineItem.getLineLength();
		fromLinePos += delta;

		// Going backward, each previous line item's length is added until the position is
		// positive; items that are not line items are skipped. If there is no previous item, the
		// position clamps to 0.
		if (fromLinePos < 0.0f) {
			LevelItem searchItem = lineItem.getItem();

			do {
				searchItem = this.findPrevItem(searchItem);

				if (searchItem == null) {
					fromLinePos = 0.0f;

					if (savePos == true) {
						return this.saveLinePosition(lineItem, 0.0f);
					}

					return this.computeLinePosition(lineItem, 0.0f);
				}

				if (searchItem is ILevelItemLineDelegate) {
					lineItem = (ILevelItemLineDelegate) searchItem;
					lineLen = lineItem.getLineLength();

					fromLinePos += lineLen;

					if (fromLinePos > 0.0f) {

						if (savePos == true) {
							return this.saveLinePosition(lineItem, fromLinePos);
						}

						return this.computeLinePosition(lineItem, fromLinePos);
					}
				}
			} while (lineItem != null);
		}
		else if (fromLinePos > lineLen) {
			fromLinePos -= (lineLen);
			LevelItem searchItem = lineItem.getItem();

			do {
				searchItem = this.findNextItem(searchItem);

				if (searchItem == null) {
					fromLinePos = lineLen;

					if (savePos == true) {
						return this.saveLinePosition(lineItem, lineLen);
					}

					return this.computeLinePosition(lineItem, lineLen);
				}

				if (searchItem is ILevelItemLineDelegate) {
					lineItem = (ILevelItemLineDelegate) searchItem;
					lineLen = lineItem.getLineLength();

					if (fromLinePos < lineLen) {

						if (savePos == true) {
							return this.saveLinePosition(lineItem, fromLinePos);
						}

						return this.computeLinePosition(lineItem, fromLinePos);
					}
				}
				else if (searchItem is LevelItemEnd) {
					var linePnt = lineItem.getLineAtDistance(lineLen);
					var endPos = linePnt + (this.lastLineDir * (fromLinePos));
					fromLinePos += lineLen;

					if (savePos == true) {
						this.lastLinePos = endPos;
						this.lastLineDist = fromLinePos;
					}

					return endPos;
				}
			} while (lineItem != null);
		}
		else {
			if (savePos == true) {
				return this.saveLinePosition(lineItem, fromLinePos);
			}

			return this.computeLinePosition(lineItem, fromLinePos);
		}

		// Reached only if a search loop ends with lineItem null.
		return this.activeBall.getPosition();
	}

	/// <summary>
	/// Reads a point without changing any saved state.
	/// </summary>
	private Vector3 computeLinePosition(ILevelItemLineDelegate lineItem, float lineDist)
	{
		return lineItem.getLineAtDistance(lineDist);
	}

	/// <summary>
	/// The only writer of lastLineItem and lastLineDir; it updates all four lastLine* fields
	/// together.
	/// </summary>
	private Vector3 saveLinePosition(ILevelItemLineDelegate lineItem, float lineDist)
	{
		this.lastLineDist = lineDist;
		this.lastLineItem = lineItem;
		this.lastLineDir = lineItem.getLineDirAtDistance(lineDist);
		this.lastLinePos = lineItem.getLineAtDistance(lineDist);

		return this.lastLinePos;
	}

	public override bool unTrackBall(ColorBall ball)
	{
		// Freezes the ghost as soon as the ball stops tracking.
		this.runnerShouldRun = false;
		return base.unTrackBall(ball);
	}

	/// <summary>
	/// When the item under the ghost is despawned in endless play, the ghost moves to distance 0 on
	/// the next line item. The loop ends only through its breaks, and a message is logged when no
	/// next item exists.
	/// </summary>
	public override void endlessItemDespawned(LevelItem oldItem)
	{
		base.endlessItemDespawned(oldItem);
			
		LevelItem searchItem = this.ghostLineItem.getItem();

		if (searchItem == oldItem) {
			searchItem = oldItem;
			var done = false;

			do {
				searchItem = this.findNextItem(searchItem);

				if (searchItem == null) {
					break;
				}

				if (searchItem is ILevelItemLineDelegate) {
					this.ghostLineItem = (ILevelItemLineDelegate) searchItem;
					this.ghostLineDistance = 0.0f;
					break;
				}
			} while (done == false);

			if (searchItem == null) {
				Debug.LogFormat("Ninja star is lost... ");
			}
		}
	}

	/// <summary>
	/// ColorSwitch, Star and OneTimeCollect items can be collected; every other type is refused.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type) {
			case Collectible.Type.ColorSwitch: {
				return true;
			}

			case Collectible.Type.Star: {
				return true;
			}

			case Collectible.Type.OneTimeCollect: {
				return true;
			}
		}

		return false;
	}

	public override void levelComplete()
	{
		// The runner must carry a Collectible component, or no star is awarded.
		var npsg = this.runnerGhost.GetComponent<Collectible>();

		if (npsg == null) {
			return;
		}

		// In the game controller the ghost star marker is saved and the star collected. The test
		// controller only collects the star and writes no marker.
		if (this.playerCaughtGhost == true) {
			if (GameControllerColorSwitch.instance != null) {
				var ghostStarName = string.Format("ghoststar{0}", AppModel.ActiveDisplayLevel);
				Tether.ProgressModel.Instance.setLevelMarker(AppModel.ActiveMode, ghostStarName, 1);

				GameControllerColorSwitch.instance.collectStar(npsg, npsg.collectCount, true);
			} else if (TestControllerColorSwitch.instance != null) {
				TestControllerColorSwitch.instance.collectStar(npsg, npsg.collectCount, true);
			}
		}
	}
}
