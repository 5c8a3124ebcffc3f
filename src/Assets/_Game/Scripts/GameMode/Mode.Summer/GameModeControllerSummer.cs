/*
 * Summer-mode controller in which the ball floats under a gravity direction and a sliding current,
 * and trigger volumes change both as the ball passes through them. reset makes this controller the
 * delegate of every active gravity, current and camera-tracking trigger. It then restores gravity,
 * current and camera from the summer start item, or from fixed defaults when there is none. The
 * trigger callbacks update the shared cameraDir, gravityDir, slideDir and speed fields, push them
 * to the active ball and the camera, and record the position that continueGame re-aims the camera
 * from. Each tap chooses a left or right jump and spawns pooled jump FX, and every managed update
 * eases the background FX rotation toward an angle derived from gravity.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tether;

public class GameModeControllerSummer : GameModeController, IGravityGameDelegate, ICurrentFlowGameDelegate, ICameraTrackingGameDelegate, IManagedUpdate
{
	/// <summary>
	/// Assigned in setupLayoutDelegate, so it points at the summer controller set up most recently.
	/// </summary>
	public static GameModeControllerSummer instance;
	
	[Header("Audio")]
	public ModeAudioModelSummer audioModel;

	#region ocean
	/// <summary>
	/// Start item cast to the summer type in setupStartItem; it is null when the level starts with
	/// another item type, and resetGravity then uses fixed defaults.
	/// </summary>
	private LevelItemStartSummer startItemSummer;

	/// <summary>
	/// Besides steering the camera ray, its dominant axis picks the vertical or horizontal jump
	/// parameter set in setBallJumpParams.
	/// </summary>
	private Vector2 cameraDir = Vector2.up;
	private Vector2 gravityDir = Vector2.down;
	private Vector2 slideDir = Vector2.right;

	private LevelItem nextItem;
	[HideInInspector]
	private float gravityScale = 1.0f;

	[HideInInspector]
	private float slideSpeed = 0.0f;

	/// <summary>
	/// The current trigger now in effect; ballExitedCurrentFlow ignores exits from any other
	/// trigger, so leaving an overlapping current does not cancel this one.
	/// </summary>
	private TriggerSwitchCurrent activeFlow;

	[Header("Tutorial")]
	public bool forceTutorial;

	private GameObject tutorialParent;
	public GameObject modeTutorialPrefab;

	/// <summary>
	/// Set to the ball start on reset and to each gravity trigger's position on entry; continueGame
	/// and the default resetGravity branch aim the camera ray from here.
	/// </summary>
	public Vector3 lastMoveToPos = Vector3.zero;
	public Vector3 lastGravityDir = Vector3.down;
	public Vector2 lastCameraDir = Vector2.up;
	public Vector2 lastCameraOffset = Vector2.zero;
	
	[Header("Background FX")]
	private Transform backgroundFXParent;
	private float backgroundFXAngleTarget = 0;
	/// <summary>
	/// Velocity state passed by ref to SmoothDampAngle; it must persist between frames for the
	/// easing to be smooth.
	/// </summary>
	private float backgroundFXAngleSpeed = 0;
	public float backgroundFXAngleTime = 0.1f;

	[Header("Water Jump FX")]
	public GameObject jumpFXDefault;

	[Header("Input Controls")]
	public bool sideJumpUseScreenSpace = false;

	/// <summary>
	/// Set by autoTapBall and cleared by reset; while it is true, shouldKillTriggerDeath returns
	/// false.
	/// </summary>
	private bool ignoreKillTriggers = false;

	#endregion

	#region Ball Mechanics
	[Header("Ball Mechanics Parameters")]
	[Tooltip("Jump side, up, decay time parameters for regular ball")]
	public float ballDefaultSideFriction = 1.0f;
	/// <summary>
	/// Packed values: x, y and z are passed as the first three jump arguments, and the ballGravity
	/// vector's x and y as the last two.
	/// </summary>
	public Vector3 ballDefaultJumpUpSideDecay = new Vector3(8.0f, 11.0f, 0.1667f);

	public Vector2 ballGravityDefault = new Vector2(3.0f, 1.0f);

	public float ballHorizSideFriction = 1.0f;
	public Vector3 ballHorizJumpUpSideDecay = new Vector3(8.0f, 11.0f, 0.1667f);
	public Vector2 ballGravityHoriz = new Vector2(3.0f, 1.0f);
	#endregion

	#region Raycast Vars
	/// <summary>
	/// Reused buffer for OverlapCircleNonAlloc; a query returns at most 8 colliders, and any
	/// further overlaps are not reported.
	/// </summary>
	private Collider2D[] hitCastResults;
	#endregion

	[Header("Prefab to insert for tunnel sections in endless")]
	public GameObject endlessTunnelPrefab;
	public Vector2 endlessTunnelDistance = new Vector2(40.0f, 60.0f);
	public Vector3 endlessTunnelSafeRange = new Vector3(3.0f, 30.0f, 33.0f);
	public Vector3 endlessStartSafeRange = new Vector3(3.0f, 30.0f, 33.0f);

	public override void setupLayoutDelegate()
	{
		instance = this;
		this.layoutDelegate = new LevelLayoutDelegateOcean();
	}

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);

		// Warm the pool before the tutorial is shown.
		warmupPrefabs();

		// Allocated on the first activation and kept across later ones.
		if (this.hitCastResults == null) {
			this.hitCastResults = new Collider2D[8];
		}

		this.viewTutorial();
	}

	public override void setupCompositionDelegate()
	{
		var compDel = new LevelCompositionDelegateOcean();

		// The ocean composition delegate receives the tunnel prefab and ranges before it is
		// stored, so endless layouts can use them.
		compDel.setEndlessTunnelPrefab(this.endlessTunnelPrefab, this.endlessTunnelDistance, this.endlessTunnelSafeRange, this.endlessStartSafeRange);

		this.compositionDelegate = compDel;
	}

	#region Init & Setup
	protected override void warmupPrefabs()
	{
		base.warmupPrefabs();
		// Pre-creates two jump FX instances so the first taps take them from the pool instead of
		// instantiating.
		prefabPool.warmup(this.jumpFXDefault, 2);
	}

	public override void spawnFXPrefabs()
	{
		if (fxPrefabs != null && fxPrefabs.Length > 0)
		{
			for (int i = 0; i < fxPrefabs.Length; i++)
			{
				var fxObj = GameObject.Instantiate(fxPrefabs[i]);
				fxObj.transform.SetParent(this.transform, false);
				// Only the first FX prefab becomes the rotating background; later ones keep their
				// own orientation.
				if (backgroundFXParent == null) {
					backgroundFXParent = fxObj.transform;
				}
			}
		}
	}

	public override void reset()
	{
		base.reset();

		// resetUses lets each gravity trigger fire again, because ballEnteredGravity ignores
		// triggers that have already been used.
		foreach (TriggerSwitchGravity grav in TriggerSwitchGravity.ActiveTriggers)
		{
			grav.setDelegate(this);
			grav.resetUses();
		}

		foreach (TriggerSwitchCurrent flow in TriggerSwitchCurrent.ActiveTriggers)
		{
			flow.setDelegate(this);
		}

		foreach (TriggerCameraTracking trig in TriggerCameraTracking.ActiveTriggers)
		{
			trig.setDelegate(this);
		}

		if (this.startItemSummer != null)
		{
			startItemSummer.gameObject.Activate();
		}

		// Record the restart state before resetGravity, whose default branch aims the camera from
		// lastMoveToPos.
		this.lastMoveToPos = this.getBallStartPosition();
		this.lastGravityDir = this.gravityDir;
		this.lastCameraDir = this.cameraDir;
		if (this.startItemSummer != null) {
			this.lastCameraOffset = this.startItemSummer.getCameraStart();
		}
		this.ignoreKillTriggers = false;

		this.resetGravity();
		// Runs after resetGravity so that it sees the camera direction chosen there.
		this.setBallJumpParams();
	}

	public override void autoTapBall()
	{
		base.autoTapBall();
		this.ignoreKillTriggers = true;
	}

	public override IEnumerator autoTapRepeat(ColorBall ball)
	{
		// Taps alternately right, then left, every 0.25 s while autoTapActive stays true; clearing
		// that flag ends the loop after the current wait.
		float autoTapRepeatTime = 0.25f;
		WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);
		bool sideRight = true;
		autoTapActive = true;
		while (autoTapActive)
		{
			this.tapStartSided(sideRight);
			sideRight = !sideRight;

			yield return tapWait;
		}
	}

	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
	{
		// override is ignoring kill triggers in NUX mode
		return !this.ignoreKillTriggers;
	}

	/// <summary>
	/// Called on continue so the ball does not restart inside a color switcher. Color-switch
	/// collectibles within 1 unit of the ball on obstacle layers are despawned and have autoSpawn
	/// cleared, then the item disables its own switchers within ball size plus 0.5.
	/// </summary>
	private void clearNearestSwitcher(LevelItem fromItem)
	{
		Vector3 ballPos = activeBall.getPosition();
		Vector2 pos2D = new Vector2(ballPos.x, ballPos.y);

		float range = 1.0f;
		int layerMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);

		int count = Physics2D.OverlapCircleNonAlloc(pos2D, range, this.hitCastResults, layerMask);
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Collider2D col = this.hitCastResults[i];

				// check for trigger
				var trigger = col.GetComponent<CollectibleTrigger>();
				if (trigger != null)
				{
					// disable this collectable - disable AFTER stars
					Collectible collectible = trigger.parent;
					// Only color switchers are removed; stars and other collectibles in range
					// stay.
					if (collectible.type == Collectible.Type.ColorSwitch)
					{
						collectible.despawnItem();
						collectible.autoSpawn = false;
					}
				}
			}
		}

		if (fromItem != null)
		{
			float clearWidth = 0.5f;
			// Only ocean and gravity items have disableSwitcherNear; any other item type skips
			// this step.
			if (fromItem is LevelItemOcean)
			{
				var item = fromItem as LevelItemOcean;
				item.disableSwitcherNear(this.activeBall.getPosition(), this.activeBall.getSize() + clearWidth);
			} else if (fromItem is LevelItemGravity) {
				var item = fromItem as LevelItemGravity;
				item.disableSwitcherNear(this.activeBall.getPosition(), this.activeBall.getSize() + clearWidth);
			}
		}
	}
	#endregion


	#region Obstacle & Continue
	/// <summary>
	/// Walks forward from fromItem through the layout model, or the editor organizer when there is
	/// no layout model, and returns the first ocean, gravity or end item. It returns null when
	/// there is no manager or the chain ends first; for example, start, plain, ocean yields the
	/// ocean item.
	/// </summary>
	private LevelItem findNextItem(LevelItem fromItem)
	{
		LevelItem nextOcean = null;

		ILevelItemManager manager = null;
		if (LevelLayoutModel.Instance != null) {
			manager = LevelLayoutModel.Instance;
		}
		else if (LevelEditorOrganizer.Instance != null) {
			manager = LevelEditorOrganizer.Instance;
		}

		if (manager != null)
		{
			LevelItem current = fromItem;
			do {
				current = manager.getNextItem(current);
				// The chain has ended; leaving the loop with nextOcean still null makes the method
				// return null.
				if (current == null) break;

				if (current is LevelItemOcean || current is LevelItemGravity || current is LevelItemEnd)
				{
					nextOcean = current;
				}
			} while (nextOcean == null);

			if (nextOcean != null) {
				return nextOcean;
			}
		}
		return null;
	}

	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);

		// Cleared for other start types so the summer start item of a previous level is not
		// reused.
		if (this.startItem is LevelItemStartSummer) {
			this.startItemSummer = (LevelItemStartSummer)this.startItem;
		}
		else {
			this.startItemSummer = null;
		}
	}

	public override void assignCamera(ColorSwitchCamera cam)
	{
		base.assignCamera(cam);
		// Boundary off and kill on; the camera follows a ray along cameraDir that starts at the
		// ball, or at the world origin when no ball exists yet.
		gameCamera.enableBoundary(false);
		gameCamera.enableKill();
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);

		if (this.activeBall != null) {
			gameCamera.setTrackingRay(activeBall.getPosition(), this.cameraDir);
		}
		else {
			gameCamera.setTrackingRay(Vector3.zero, this.cameraDir);
		}
	}

	private void viewTutorial()
	{
		if (this.modeTutorialPrefab != null)
			{
			// Shown when forced or when the summer checkpoint check returns false;
			// worldPositionStays false keeps the prefab's local layout under the UI parent.
			if (this.forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Summer, true)) {
				// instantiate tutorial prefab to the UI parent
				this.tutorialParent = GameObject.Instantiate(this.modeTutorialPrefab);
				this.tutorialParent.transform.SetParent(this.getUIParent(false), false);
			}
		}
	}

	/// <summary>
	/// Restores either the fixed defaults (camera up, gravity down, slide right at speed 0, scale
	/// 1) or the start item's values. Only the start-item branch also updates the background target
	/// angle.
	/// </summary>
	private void resetGravity()
	{
		if (this.startItemSummer == null)
		{
			// defaults
			this.cameraDir = Vector2.up;
			this.gravityDir = Vector2.down;
			this.slideDir = Vector2.right;
			this.gravityScale = 1.0f;
			this.slideSpeed = 0.0f;

			gameCamera.setTrackingRay(lastMoveToPos, this.cameraDir);
		}
		else
		{
			this.gravityDir = this.startItemSummer.gravityDirection;
			this.gravityScale = this.startItemSummer.gravityScale;

			// gravityDir is assigned first because updateBackgroundTargetAngle reads it.
			this.setDefaultCurrent();
			this.setDefaultCamera();
			this.updateBackgroundTargetAngle();
		}
	}

	private void setDefaultCamera()
	{
		this.cameraDir = this.startItemSummer.cameraDirection;
		// The camera ray starts at the start item's camera start rather than at the ball, and that
		// point is kept as lastCameraOffset.
		this.lastCameraOffset = this.startItemSummer.getCameraStart();

		gameCamera.setTrackingRay(this.lastCameraOffset, this.cameraDir);
	}

	private void setDefaultCurrent()
	{
		// Null-checked here because ballExitedCurrentFlow also calls this method, not only the
		// start-item branch of resetGravity.
		if (this.startItemSummer != null) {
			this.slideDir = this.startItemSummer.slideDirection;
			this.slideSpeed = this.startItemSummer.slideSpeed;
		}
		else {
			this.slideDir = Vector2.right;
			this.slideSpeed = 0.0f;
		}
		// With no active flow, exits from current triggers are ignored until a new current is
		// entered.
		this.activeFlow = null;

		if (this.activeBall != null) {
			this.activeBall.setFloatingCurrent(this.slideDir, this.slideSpeed);
		}
	}
	#endregion

	public override void trackBall(bool firstBall)
	{
		base.trackBall(firstBall);

		this.setBallJumpParams();
		// Gravity is applied with a zero side component; the sliding current is set separately on
		// the next line, and then the ball is put into its resting state.
		this.activeBall.setCustomGravity(this.gravityDir, this.gravityScale, Vector2.right, 0.0f);
		this.activeBall.setFloatingCurrent(this.slideDir, this.slideSpeed);
		this.activeBall.setResting();
	}

	/// <summary>
	/// Chooses parameters by the dominant axis of cameraDir, e.g. (0.6, 0.8) has |y| &gt; |x| and
	/// uses the default set, while (1, 0) or an exact diagonal such as (0.7, 0.7) uses the
	/// horizontal set because the comparison is strict.
	/// </summary>
	private void setBallJumpParams()
	{
		// Returns early when there is no ball yet, as can happen during reset; trackBall calls
		// this again once a ball exists.
		if (activeBall == null) return;

		// Enable double jump vs wall jump behavior here
		
		if (Mathf.Abs(cameraDir.y) > Mathf.Abs(cameraDir.x)) { //Ball going vertically (long up/down sections)
			this.activeBall.setCustomJumpParams(this.ballDefaultJumpUpSideDecay.x, 
				this.ballDefaultJumpUpSideDecay.y,
				this.ballDefaultJumpUpSideDecay.z,
				this.ballDefaultSideFriction,
				this.ballGravityDefault.x,
				this.ballGravityDefault.y);
		} else { //Ball going horizontally (long right/left sections)
			this.activeBall.setCustomJumpParams(this.ballHorizJumpUpSideDecay.x, 
				this.ballHorizJumpUpSideDecay.y,
				this.ballHorizJumpUpSideDecay.z,
				this.ballHorizSideFriction,
				this.ballGravityHoriz.x,
				this.ballGravityHoriz.y);
		}
	}

	#region Keeping track of game status
	public void ballEnteredCameraTracking(ColorBall ball, TriggerCameraTracking trigger)
	{
		// The ray restarts at the ball's current position, and jump parameters are re-picked for
		// the new direction.
		this.cameraDir = trigger.getDirection();
		this.lastCameraDir = this.cameraDir;
		gameCamera.setTrackingRay(ball.getPosition(), this.cameraDir);
		this.setBallJumpParams();
	}

	public void ballExitedCameraTracking(ColorBall ball, TriggerCameraTracking trigger)
	{
	}

	public void ballExitedCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow)
	{
		if (flow != this.activeFlow) {
			return;
		}

		// if flow.disableOnExit, set back to default
		if (flow.disableOnExit) {
			this.activeBall.clearFloatingCurrent();
			this.setDefaultCurrent();
		}
	}

	public void ballEnteredCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow)
	{
		// slideDirection is in the trigger's local space; TransformDirection applies the trigger's
		// rotation, not its scale, so a rotated trigger pushes along its own orientation.
		var transSlideDir = new Vector3(flow.slideDirection.x, flow.slideDirection.y, 0.0f);
		this.slideDir = flow.transform.TransformDirection(transSlideDir);
		this.slideSpeed = flow.slideSpeed;
		this.activeFlow = flow;

		this.activeBall.setFloatingCurrent(this.slideDir, this.slideSpeed);
	}

	public void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav)
	{
		// return if grav has been used already
		if (grav.timesUsed > 0) {
			return;
		}

		// un-transform grav's direction & current to evaluate move position
		Vector3 lastGravDirV3 = this.gravityDir;
		var transGravDir = new Vector3(grav.gravityDirection.x, grav.gravityDirection.y, 0.0f);
		this.gravityDir = grav.transform.TransformDirection(transGravDir);

		var transSlideDir = new Vector3(grav.slideDirection.x, grav.slideDirection.y, 0.0f);
		this.slideDir = grav.transform.TransformDirection(transSlideDir);

		this.gravityScale = grav.gravityScale;
		this.slideSpeed = grav.slideSpeed;

		this.activeBall.setFloatingCurrent(this.gravityDir, this.gravityScale, this.slideDir, this.slideSpeed);

		// The trigger's position becomes the continue anchor and the point the ball is aligned to
		// along the new gravity.
		this.lastMoveToPos = grav.transform.position;

		this.activeBall.setRayAlign(this.lastMoveToPos, this.gravityDir);
		
		// For unit directions, a turn of more than about 26 degrees (cos ≈ 0.9) adds a boost, e.g.
		// down to left gives a dot of 0 and a boost, while unchanged gravity gives 1 and none.
		var comparisonThreshold = 0.9f;
		float dirCompare = Vector3.Dot(lastGravDirV3, this.gravityDir);
		if (dirCompare < comparisonThreshold) {
			this.activeBall.addInlineBoost();
		}

		this.updateBackgroundTargetAngle();
	}
	#endregion

	#region Collectibles & Climbable Wall
	/// <summary>
	/// Stars and color switchers record the item, or its parent item, as lastCollectedItem, which
	/// shouldContinue and continueGame prefer over the hit obstacle; color switchers also save the
	/// ball's color as lastSafeColor. The base method is not called.
	/// </summary>
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type)
		{
			case Collectible.Type.Star:
				if (item.itemParent != null) {
					this.lastCollectedItem = item.itemParent;
				}
				else {
					this.lastCollectedItem = item;
				}
				break;

			case Collectible.Type.ColorSwitch:
				if (item.itemParent != null) {
					this.lastCollectedItem = item.itemParent;
				}
				else {
					this.lastCollectedItem = item;
				}
				this.lastSafeColor = this.activeBall.colorType;
				break;

			default:
				break;
		}
	}
	#endregion

	#region Continue
	/// <summary>
	/// In endless mode, the score must reach the minimum and a percentage of the best score, e.g.
	/// best 200 and target 50 require 200 × 50 × 0.01 = 100. In levels, the progress ratio of the
	/// last collected item, or of the obstacle, must reach the target percentage, e.g. 40 requires
	/// 0.4.
	/// </summary>
	public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
	{
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			float best = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
			if (game.score >= this.endlessContinueMinScore && game.score >= (best * this.endlessContinueScoreTarget * 0.01f)) {
				return true;
			}
		}
		else
		{
			float progressRatio;
			if (this.lastCollectedItem != null) {
				progressRatio = LevelLayoutModel.Instance.calculateItemProgress(this.lastCollectedItem);
			}
			else {
				progressRatio = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
			}

			if (game.score >= levelContinueMinScore && progressRatio >= this.levelContinueScoreTarget * 0.01f) {
				return true;
			}
		}

		// not valid, return false
		return false;
	}

	public override Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		// lastSafePos is the furthest position recorded in tapStart.
		var safe = LevelLayoutModel.Instance.getSafeLocation(this.lastSafePos, hitObstacle);
		return safe;
	}

	public override void continueGame(LevelItem hitObstacle)
	{
		base.continueGame(hitObstacle);

		// Gravity and current are reapplied after the base continue, then the ball rests.
		this.activeBall.setFloatingCurrent(this.gravityDir, this.gravityScale, this.slideDir, this.slideSpeed);
		this.activeBall.setResting();

		var fromItem = this.lastCollectedItem;
		// Same fallback as shouldContinue: the obstacle is used when nothing has been collected.
		if (fromItem == null) fromItem = hitObstacle;

		this.clearNearestSwitcher(fromItem);

		gameCamera.setTrackingRay(lastMoveToPos, cameraDir); //Move camera to position before transitioning games 
	}
	#endregion

	#region Tap, Swipe Callbacks
	/// <summary>
	/// Does not call the base tap handling. It returns false when there is no ball or the ball
	/// rejects the jump; on success it advances lastSafePos only if the new position is further,
	/// and plays the tap sound.
	/// </summary>
	public override bool tapStart(Vector2 inputPos)
	{
		if (this.activeBall == null) {
			return false;
		}

		// swipe direction - swipe right if right half, left if left half
		var ballPos = this.activeBall.getPosition();
		var _screenPos = this.gameCamera.WorldToScreen(ballPos);

		bool sideRight = (inputPos.x >= _screenPos.x);
		// In screen-space mode the side is the screen half; otherwise it is relative to the ball's
		// screen x. An equal x counts as right in both cases.
		if (this.sideJumpUseScreenSpace) {
			sideRight = (inputPos.x >= (Screen.width * 0.5f));
		} else {
			sideRight = (inputPos.x >= _screenPos.x);
		}

		if (!this.tapStartSided(sideRight)) {
			return false;
		}

		if (isNewPositionFurther(this.lastSafePos, this.activeBall.mTransform.position)) {
			this.lastSafePos = this.activeBall.mTransform.position;
		}

		audioModel.Play(audioModel.tapBall);

		return true;
	}

	/// <summary>
	/// Shared by player taps and autoTapRepeat. FX are spawned only when the ball accepts the
	/// floating jump.
	/// </summary>
	private bool tapStartSided(bool sideRight)
	{
		// Response & state change
		if (this.activeBall == null || !this.activeBall.addForceFloating(sideRight)) {
			return false;
		}

		// FX reaction to jump
		this.spawnTapFX(this.activeBall);

		// Default FX exists
		if (jumpFXDefault != null)
		{
			// Create fx
			GameObject fx = null;

			if (fx == null) {
				fx = this.prefabPool.getInstance(jumpFXDefault);
			}

			// attach fx to activeball
			if (fx != null)
			{
				// With FollowTrackedObject, the FX follows the ball's rigidbody from the current
				// velocity. Otherwise it is parented at the ball's center and turned so its up
				// axis points along the velocity, e.g. (1, 0) gives SignedAngle(up, right) = −90
				// on z.
				var followScript = fx.GetComponent<FollowTrackedObject>();
				if (followScript != null)
				{
					followScript.setParent(this.activeBall.mRB, this.activeBall.getVelocity());
				}
				else
				{
					var fxTrans = fx.transform;
					fxTrans.SetParent(this.activeBall.mTransform, false);
					fxTrans.localPosition = Vector3.zero;

					Vector2 vel2D = this.activeBall.getVelocity();
					Vector2 to2D = vel2D.normalized;
					float ang = Vector2.SignedAngle(Vector2.up, to2D);

					fxTrans.localEulerAngles = new Vector3(0.0f, 0.0f, ang);
				}
			}
		}

		return true;
	}
	#endregion

	#region Unity Callbacks
	void OnEnable()
	{
		// Registration is paired with OnDisable so a disabled controller stops receiving
		// ManagedUpdate.
		ManagedUpdateController.registerUpdate(this);
	}

	void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	public void ManagedUpdate()
	{
		// update background z rotation to match camera vector
		this.updateBackgroundFX();
	}

	/// <summary>
	/// Angle measured from straight-down gravity: (0, −1) gives 0, (0, 1) gives 180, (1, 0) gives
	/// acos(0) = 90, and (−1, 0) gives −90 after the sign flip. The ±1 branches keep Acos within
	/// its domain.
	/// </summary>
	private void updateBackgroundTargetAngle()
	{
		if (this.gravityDir.y <= -1.0f) 
		{
			backgroundFXAngleTarget = 0;
		}
		else if (this.gravityDir.y >= 1.0f)
		{
			backgroundFXAngleTarget = 180;
		}
		else
		{
			backgroundFXAngleTarget = Mathf.Acos(-gravityDir.y) * Mathf.Rad2Deg;
		}

		if (this.gravityDir.x < 0.0f) {
			backgroundFXAngleTarget = -backgroundFXAngleTarget; 
		}
	}

	private void updateBackgroundFX()
	{
		if (this.backgroundFXParent == null) {
			return;
		}

		// SmoothDampAngle takes the shortest path across the 0/360 wrap and settles in roughly
		// backgroundFXAngleTime seconds.
		float _lerpAngle = Mathf.SmoothDampAngle(this.backgroundFXParent.eulerAngles.z, this.backgroundFXAngleTarget, ref backgroundFXAngleSpeed, backgroundFXAngleTime);
		this.backgroundFXParent.eulerAngles = new Vector3(0, 0, _lerpAngle);

	}
	#endregion

	#region Gizmos for RayCasts and step OnDrawGizmos
	void OnDrawGizmos()
	{
		// we need their debug draw behaviour through this proxy
		var myCompositionDelegate = (LevelCompositionDelegateOcean)this.compositionDelegate;
		if (myCompositionDelegate != null) {
			myCompositionDelegate.OnDrawGizmos();
		}
	}
	#endregion
}
