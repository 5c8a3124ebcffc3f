/*
 * Runs a lucky-clover mode in which the ball climbs a vertical stack of obstacles, and the
 * obstacle speed is tied to the ball's speed. Level setup installs a clover composition delegate
 * and a constant-motion vertical layout, and both share the camera buffer. setupStartItem then
 * reads the start speed, and in endless modes ManagedUpdate raises the speed with height and
 * pushes it to every lucky obstacle. Collected leaves and full clovers are stored as per-level
 * progress markers. Under the main game controller, spawned clovers that were already earned are
 * swapped for replacement prefabs, and safe items record where and in what color the ball resumes
 * after a continue.
 */
using UnityEngine;
using System.Collections.Generic;

using Tether;

public class GameModeControllerLucky : GameModeController, IManagedUpdate
{
	[Header("Audio")]
	public ModeAudioModelClassic audioModel;

	[Header("Tutorial")]
	public bool forceTutorial = false;
	/// <summary>
	/// Set only when the level tutorial dialog is created; while it is non-null, viewTutorial skips
	/// the clover tutorial, and dragStart hides the dialog.
	/// </summary>
	private AlertDialog modeTutorial;
	public GameObject modeTutorialPrefab;

	private GameObject cloverTutorial;
	public GameObject cloverTutorialPrefab;

	// Space to render beyond camera bounds
	public float obstacleCameraBuffer = 2f;


	// Who wants the clover replaced with the final thing
	[Header("Lucky Clover Settings")]
	public GameObject replaceLuckyClover;
	public GameObject replaceFullClover;

	[Header("Lucky Endless Tuning")]
	public EndlessObstacleScheduleEntry[] endlessCloverSchedule;



	/// <summary>
	/// Handed to the composition delegate in setupCompositionDelegate.
	/// </summary>
	public GameObject fullClover;

	// with this setup, we don't add the clover medals to the ProgressModel
	// as they arent' unlockables.	We'll track our own progress here
	private LevelItemStartLucky startItemLucky;
	/// <summary>
	/// Cleared on every activate and set again in beginGame only when
	/// GameControllerColorSwitch.instance exists; itemSpawning swaps prefabs only while it is true.
	/// </summary>
	private bool enableReplacement = false;

	/// <summary>
	/// Compared against ActiveDisplayLevel + 1. Below it the mode tutorial may show, and at or
	/// above it the clover tutorial may show; with 4, display levels 0 to 2 get the mode tutorial
	/// and 3 onward get the clover tutorial.
	/// </summary>
	public int minLevelForScoringTutorial = 4;

	[Header("Camera Settings")]
	public float cameraFieldHeight = 6f;
	public Vector2 cameraOffsets = new Vector2(0.0f,0.0f);
	/// <summary>
	/// The camera tracks along a ray pointing straight up.
	/// </summary>
	private Vector2 cameraDir = Vector2.up;

	[Header("Ball Settings")]
	public Vector3 ballLimits = new Vector3(8.0f, 0f, 0f);
	public float ballSpeedBase = 4f;
	private float ballSpeed = 4f;
	/// <summary>
	/// Obstacle speed as a multiple of the base, computed as ballSpeed / ballSpeedBase, so a speed
	/// of 6 over a base of 4 gives 1.5.
	/// </summary>
	private float itemSpeed = 1.0f;
	/// <summary>
	/// Speed gained per world unit of height in endless modes; at 0.005 the ball must climb 400
	/// units above zero to gain 2 and reach the default cap of 6.
	/// </summary>
	public float endlessSpeedScaleRate = 0.005f;
	public float endlessMaxSpeed = 6f;

	/// <summary>
	/// Key pieces already seen by itemSpawning, so each one is considered for replacement only on
	/// its first spawn.
	/// </summary>
	private List<Collectible> leaves = new List<Collectible>();


	public override void beginGame()
	{
		base.beginGame();
		// Replacement of already-earned clovers is only turned on when
		// GameControllerColorSwitch.instance exists.
		if (GameControllerColorSwitch.instance != null)
		{
			enableReplacement = true;
		}
		// Recolors the leaf sprites for the current level once play begins.
		updateClovers();
	}

	public override void setupCompositionDelegate()
	{

		// The composition delegate receives the endless clover schedule and the full clover prefab
		// it spawns from.
		LevelCompositionDelegateLucky cd = new LevelCompositionDelegateLucky();
		cd.setSchedule(endlessCloverSchedule);
		cd.setFullClover(fullClover);
		compositionDelegate = cd;
	}
	public override void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateStackVertConstantMotion();
		// The buffer is applied after the layout delegate is created, because setupCameraBuffer
		// only configures a delegate of the constant-motion type.
		setupCameraBuffer();
		layoutDelegate.setStartPosition(-7.0f);
	}


	private void setupCameraBuffer()
	{
		if (layoutDelegate is LevelLayoutDelegateStackVertConstantMotion)
		{
			LevelLayoutDelegateStackVertConstantMotion la = (LevelLayoutDelegateStackVertConstantMotion)layoutDelegate;
			la.obstacleCameraBuffer = obstacleCameraBuffer;

		}

		// The same buffer goes to whichever range model exists, preferring LevelLayoutModel over
		// the editor organizer, so in-range checks match the layout's buffer.
		if (LevelLayoutModel.Instance != null)
		{
			LevelLayoutModel.Instance.inRangeBuffer = obstacleCameraBuffer;
		}
		else	if (LevelEditorOrganizer.Instance != null)
		{
			LevelEditorOrganizer.Instance.inRangeBuffer = obstacleCameraBuffer;
		}


	}


	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		warmupPrefabs();
		// Replacement is cleared on every activation; beginGame turns it back on when its
		// condition holds.
		enableReplacement = false;

		viewTutorial();
	}
	private void viewTutorial()
	{



		// check for a level specific tutorial
		if (modeTutorialPrefab != null)
		{

			// One is added to the display level before comparing, so with the default threshold of
			// 4, display levels 0, 1 and 2 qualify.
			if (AppModel.ActiveDisplayLevel + 1 < minLevelForScoringTutorial)
			{
				// Shown when forced, or when checkCheckpoint for the Lucky mode returns false.
				if ( forceTutorial || !SettingsModel.checkCheckpoint (AppModel.Mode.Lucky, true)) {
					GameObject pauseDialog = UnityEngine.Object.Instantiate<GameObject> (modeTutorialPrefab);
					pauseDialog.transform.SetParent (this.getUIParent (false), false);
					modeTutorial = pauseDialog.GetComponent<AlertDialog> ();
				}
			}
		}


		// The two tutorials use opposite level conditions, so one call creates at most one of
		// them; a mode tutorial kept from an earlier activation also blocks this one.
		if ((modeTutorial == null)&&(cloverTutorialPrefab!=null) && (AppModel.ActiveDisplayLevel + 1 >= minLevelForScoringTutorial))
		{
			if (forceTutorial || !SettingsModel.checkCheckpoint (AppModel.Mode.Lucky,"CloverTutorial", true)) {
				cloverTutorial = UnityEngine.Object.Instantiate<GameObject> (cloverTutorialPrefab);
				cloverTutorial.transform.SetParent (this.getUIParent (false), false);
			}
		}

	}

	public override void assignCamera(ColorSwitchCamera cam)
	{
		base.assignCamera(cam);

		// Turns the boundary off and fixes the field height and offsets so the view follows the
		// ball along an upward ray.
		gameCamera.enableBoundary(false);
		gameCamera.setCustomHeight(cameraFieldHeight);
		gameCamera.rayOffsets = new Vector3(cameraOffsets.x, cameraOffsets.y, 0.0f);
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);


		// Before any ball exists, the ray starts at the origin.
		if (activeBall != null)
		{
			gameCamera.setTrackingRay(activeBall.getPosition(), cameraDir);
		}
		else
		{
			gameCamera.setTrackingRay(Vector3.zero, cameraDir);
		}

		// Bounds are recomputed after the height and ray have changed.
		gameCamera.updateBoundaries();
	}

	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		// A resting ball is first sent cruising upward before the drag slide begins.
		if (activeBall.getState () == ColorBall.BallState.Resting) {
			activeBall.cruiseTo (Vector3.up);
		}

		// The slide speed is set on every drag so that a speed changed by setupStartItem or by the
		// endless ramp takes effect.
		activeBall.setSlideSpeed(ballSpeed);
		activeBall.startDragSlide();
		activeBall.dragUpdate(dragPos2D);

		// just in case, stop a tutorial from stealing drags
		if (modeTutorial != null) {
			modeTutorial.hide(true);
		}
			
		return true;
	}
	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		activeBall.dragUpdate(dragPos2D);
		return true;
	}

	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		activeBall.dragEnd(dragPos2D);
		return true;
	}





	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);
		// Start items of any other type leave startItemLucky null, and the ball falls back to
		// ballSpeedBase.
		if (startItem is LevelItemStartLucky)
		{
			startItemLucky = (LevelItemStartLucky)startItem;
		}
		else
		{
			startItemLucky = null;
		}
		if (startItemLucky != null)
		{
			ballSpeed = startItemLucky.ballSpeed;
			// For example, a start speed of 5 over a base of 4 makes obstacles move at 1.25.
			itemSpeed = ballSpeed / ballSpeedBase;
		}
		else
		{
			ballSpeed = ballSpeedBase;
		}
		// Pushes the new speed to every lucky obstacle already placed.
		updateLevelItemSpeeds();
	}


	private void updateBallAndObstacleSpeedEndless()
	{
		if (activeBall == null)
		{
			return;
		}

		// Only height above zero counts; a ball below zero is treated as being at height 0.
		float height = (activeBall.mTransform.position.y > 0.0f)  ? 
			Mathf.Abs(activeBall.mTransform.position.y)
				: 0.0f;
		// Speed rises linearly with height up to a cap: with base 4 and rate 0.005, a height of
		// 200 gives 5, while 600 would give 7 and is clamped to 6.
		ballSpeed = Mathf.Min( (endlessSpeedScaleRate * height) + ballSpeedBase,endlessMaxSpeed);
		// This floors the result at ballSpeedBase, which takes effect if endlessMaxSpeed is set
		// below the base.
		ballSpeed = Mathf.Max(ballSpeed, ballSpeedBase);
		itemSpeed = ballSpeed / ballSpeedBase;
		activeBall.setSlideSpeed(ballSpeed);
		updateLevelItemSpeeds();
	}

	public override void endlessItemSpawned(LevelItem newItem)
	{
		// Newly spawned endless items take the current multiplier so they match the obstacles
		// already moving.
		newItem.setSpeed(itemSpeed);
	}


	public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
	{

		// special case for lucky clover endless mode

		if (AppModel.ActiveMode == AppModel.Mode.LuckyEndless)
		{
			// Items spawned in LuckyEndless are left untouched.
			return;
		}


		GameObject replaceWith = null;

		if (enableReplacement)
		{
			// A key piece seen before falls through both branches, so it is never replaced twice.
			if ((item.type == Collectible.Type.KeyPiece) && (leaves.Contains (item) == false)) {
				leaves.Add (item);
				// A leaf already recorded for this display level is swapped for a pooled
				// replaceLuckyClover.
				if (isLevelLeafCollected (AppModel.ActiveDisplayLevel) && replaceLuckyClover != null) {
					replaceWith = prefabPool.getInstance (replaceLuckyClover);
				}
			} else if ((item.type == Collectible.Type.Unlockable) && isLevelFullCloverCollected (AppModel.ActiveDisplayLevel) && replaceFullClover != null) {
				replaceWith = prefabPool.getInstance (replaceFullClover);
			}
		}
		if (replaceWith != null) {

			// This is handled in the collectible, though we replace
			// with the object afterwards
			Collectible.isOverriding = true;

			// When the item carries a TriggerEndGoal, its colliders stay on so the goal can still
			// be crossed; otherwise the hidden original stops colliding.
			TriggerEndGoal goal = item.GetComponentInChildren<TriggerEndGoal>();
			if( goal == null)
			{
				item.enableColliders(false);
			}
			else
			{
				item.enableColliders(true);

				// prevents this from counting when the goal is crossed
				item.collectCount = 0;
			}


			// The original is hidden and the replacement is attached to it through
			// setOverrideItem.
			item.enableRenderers(false);
			Collectible replaceItem = replaceWith.GetComponent<Collectible>();
			item.setOverrideItem(replaceWith, false, 1.0f);

			if (replaceItem != null)
			{
				// Registers the replacement in the static spawner list when it has a Collectible.
				Collectible.ActiveSpawners.Add(replaceItem);
			}

			replaceWith.GetComponent<Collectible> ().enableRenderers (true);	

			// The flag is reset before returning so later spawns are not treated as overrides.
			Collectible.isOverriding = false;
		}
	}

	public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{

		// When a test controller is present, every collected item goes straight to it, and no
		// progress markers are written.
		if (TestControllerColorSwitch.instance != null)
		{
			TestControllerColorSwitch.instance.collectStar(item, item.collectCount, true);
			return true;
		}


		if (item.type == Collectible.Type.KeyPiece)
		{

			if (GameControllerColorSwitch.instance != null)
			{
				// Stores the marker key "clover" plus the display level, for example clover7,
				// which isLevelLeafCollected reads back.
				string leafName = string.Format ("clover{0}",AppModel.ActiveDisplayLevel);
				ProgressModel.Instance.setLevelMarker(AppModel.ActiveMode, leafName,1);
				GameControllerColorSwitch.instance.collectStar (item, item.collectCount, true);
			} 
			else if (TestControllerColorSwitch.instance != null)
			{
				// let the default handle leaf collection
				TestControllerColorSwitch.instance.collectStar(item, item.collectCount, true);
			}

			// Leaf sprites are refreshed right after the marker is stored so the new leaf shows.
			updateClovers();

			// special case, we're tracking local time
			if (compositionDelegate != null) {
				if (compositionDelegate is LevelCompositionDelegateLucky) {
					LevelCompositionDelegateLucky cd = (LevelCompositionDelegateLucky)compositionDelegate;
					// Tells the composition delegate that a leaf was taken.
					cd.collectCloverLeaf ();
				}
			}
		} else if (item.type == Collectible.Type.Unlockable)
		{
			if (GameControllerColorSwitch.instance != null)
			{
				// Full clovers use the "fullclover" prefix, which isLevelFullCloverCollected reads
				// back.
				string cloverName = string.Format ("fullclover{0}",AppModel.ActiveDisplayLevel);
				ProgressModel.Instance.setLevelMarker(AppModel.ActiveMode, cloverName,1);
				GameControllerColorSwitch.instance.collectStar (item, item.collectCount, true);
			} 
			else if (TestControllerColorSwitch.instance != null)
			{
				// let default handle clover collection
				TestControllerColorSwitch.instance.collectStar(item, item.collectCount, true);
			}

		}

		// Every item type is accepted.
		return true;
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{

		switch (item.type)
		{
		case Collectible.Type.ColorSwitch:
		case Collectible.Type.Star:
		case Collectible.Type.KeyPiece:
			// Only safe color switches, stars and leaves become the resume point used by
			// continueGame.
			if (item.isSafe == true)
			{
				lastCollectedItem = item;
				// color is locked here, so use the ball?
				lastSafeColor = activeBall.colorType;
				lastSafePos = item.transform.position;
			}
			break;
		default:
			break;
		}
	}


	public override Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		// The obstacle is ignored; the result is always the position of the last safe item.
		return lastSafePos;
	}
	public override void continueGame(LevelItem hitObstacle)
	{
		// Level items are reset first, and then the ball is put back in activeBalls if it had been
		// removed.
		LevelItem.resetAllOnContinue();

		// restore the ball to the list
		if (!activeBalls.Contains(activeBall))
		{
			activeBalls.Add(activeBall);
		}

		// get a safe position given the player's last safe position

		Vector3 safePos = getSafeLocation(null);
		// The color is restored before the teleport; the camera is then retargeted and snapped to
		// the ball's new position.
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(safePos);
		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.mTransform.position);

	}



	// match the ball and obstacles
	private void updateLevelItemSpeeds()
	{
		// we know the levels are a parallel stream
		foreach (LevelItem patternItem in LevelItemLucky.LuckyObstacles)
		{
			// Each obstacle keeps its direction and only its magnitude changes: an obstacle at -1
			// with itemSpeed 1.5 becomes -1.5, and one at exactly 0 becomes positive.
			if ((patternItem.speed < 0.0f))
			{
				patternItem.speed = -itemSpeed;
			}
			else
			{
				patternItem.speed = itemSpeed;
			}
		}
	}





	private bool isCloverLevel()
	{
		// based on level?
		return (AppModel.ActiveLevel%4)==3;
	}


	private bool[] leavesGathered(int level)
	{

		// Always four entries, one per leaf; levels below 3 leave all of them false.
		bool[] result = new bool[4];

		// Leaves come from this level and the three before it, so level 7 reads levels 4 to 7.
		int baseLevel = level - 3;
		if (baseLevel >= 0)
		{
			for (int i = 0; i<=3; i++)
			{
				result [i] = isLevelLeafCollected(baseLevel+i);
			}
		}
		return result;
	}

	/**
	 * This is a level based check to color the clover leaves
	 * already collected marking
	 */
	private void updateClovers()
	{

		// Runs on clover levels, or on any level when the test controller is present.
		if ( (isCloverLevel()) || (TestControllerColorSwitch.instance != null))
		{
			foreach (UnlockableCollectible unlockable in UnlockableCollectible.unlockables)
			{
				// Each unlockable shows or hides its four leaf sprites according to whether the
				// matching level's leaf was collected.
				bool[] found = leavesGathered (AppModel.ActiveDisplayLevel);
				if (found.Length == 0) {
					unlockable.collectibleActivation ();
				} else {
					for (int j = 0; j < 4; j++) {
						unlockable.changeSpriteActive (j, found [j]);
					}
				}
			}
		}
	}


	public bool isLevelLeafCollected(int level)
	{
		string leafName = string.Format("clover{0}",level);
		// Any marker above 0 counts as collected; collectItem stores 1.
		if (ProgressModel.Instance.getLevelMarker (AppModel.ActiveMode, leafName) > 0) {
			return true;
		}
		return false;
	}

	public bool isLevelFullCloverCollected(int level)
	{
		string leafName = string.Format("fullclover{0}",level);
		if (ProgressModel.Instance.getLevelMarker (AppModel.ActiveMode, leafName) > 0) {
			return true;
		}
		return false;
	}



	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall,ColorPaddle withPaddle)
	{
		// Only color switches, stars, leaves and full clovers can be collected in this mode.
		switch (item.type)
		{
		case Collectible.Type.ColorSwitch:
		case Collectible.Type.Star:
		case Collectible.Type.KeyPiece:
		case Collectible.Type.Unlockable:
			return true;
		default:
			return false;
		}
	}


	private void OnEnable()
	{
		// Receives managed updates only while enabled.
		ManagedUpdateController.registerUpdate(this);
	}

	private void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}
	public void ManagedUpdate()
	{
		// The speed ramp runs only in endless modes; other levels keep the start item's speed.
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			updateBallAndObstacleSpeedEndless();
		}
	}


}
