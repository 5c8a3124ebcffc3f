/*
 * Runs a mode in which the ball walks on its own and each tap makes it jump, with a limited number
 * of jumps before it touches ground again. setupLayoutDelegate must run before anything reads the
 * layout, because it picks a horizontal stacked layout and copies the obstacle camera buffer into
 * it. activate then allocates the overlap buffer, notes whether this is the first level and may
 * spawn the tutorial. The jump count currNumJumps is shared state: tapStart raises it, ballDidJump
 * sets it to 1, and reset, continueGame and ManagedUpdate clear it. Mode triggers change walking
 * speed and switch air jumps on or off, and the continue methods decide whether and where the ball
 * comes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;
using static Tether.Anim;

public class GameModeControllerIce : GameModeController, IManagedUpdate, IBallWalkingDelegate {

	/// <summary>
	/// Set by setupLayoutDelegate, so it points at whichever controller ran that method last.
	/// </summary>
	public static GameModeControllerIce instance;
	// ------ ------ ------ ------ -------- Inspector

	[Header("Audio")]
	public ModeAudioModelClassic audioModel;

	[Header("Camera Settings")]
	public float obstacleCameraBuffer;
	// Game Camera settings
	public float cameraFieldWidth = 6f;
	/// <summary>
	/// Used as the camera's ray offsets, with z set to 0.
	/// </summary>
	public Vector2 cameraOffsets = new Vector2(0f, 0f);
	/// <summary>
	/// Applied in assignCamera as the camera's z rotation, in degrees.
	/// </summary>
	public float cameraRotation = 15f;
	/// <summary>
	/// Passed to the camera as extra boundary margins before its boundaries are recomputed.
	/// </summary>
	public Vector2 cameraMargins = new Vector2(0f, 0f);

	[Header("Jump Settings")]
	public int maxNumberOfJumps = 2;

	// ------ ------ ------ ------ -------- World Properties
	// Level Objects
	LevelItemStartLeftPivot startItemIce;

	// ------ ------ ------ ------ -------- Tutorial
	[Header("Tutorial")]
	public bool forceTutorial;
	/// <summary>
	/// Assigned by viewTutorial when a tutorial is spawned; while it is non-null, updateModeTitles
	/// hides the normal start title.
	/// </summary>
	public GameObject tutorialParent;
	public GameObject modeTutorialPrefab;
	/// <summary>
	/// Only ever set to true in this class, so it stays true for the rest of this controller's
	/// life.
	/// </summary>
	bool firstLevel;

	/// <summary>
	/// Jumps used since the ball last rested on ground without moving upward.
	/// </summary>
	int currNumJumps;
	bool lastGroundedCheck;
	/// <summary>
	/// While true, shouldKillTriggerDeath reports that kill triggers should not kill the ball.
	/// </summary>
	bool ignoreKillTriggers;

	/// <summary>
	/// Fixed buffer of 8 for the overlap query; any hits beyond 8 are dropped. It is allocated in
	/// activate, so the overlap query needs activate to have run first.
	/// </summary>
	Collider2D[] hitCastResults;

	// World Properties
	LevelItemEndHorizontal endItemHorizontal;
	/// <summary>
	/// Direction of the ray the camera tracks along, passed to the camera in assignCamera.
	/// </summary>
	Vector2 cameraDir = Vector2.right;

	// ------ ------ ------ ------ -------- Mode Delegate

	public override void setupLayoutDelegate() {
		instance = this;
		layoutDelegate = new LevelLayoutDelegateStackHorizontal();
		// Has to come after the layout delegate is assigned, because setupCameraBuffer checks the
		// delegate's type.
		setupCameraBuffer();
	}

	void setupCameraBuffer() {
		if (layoutDelegate is LevelLayoutDelegateStackHorizontal) {
			LevelLayoutDelegateStackHorizontal stackDel = (LevelLayoutDelegateStackHorizontal)layoutDelegate;
			stackDel.obstacleCameraBuffer = obstacleCameraBuffer;
		}
			
		// The runtime layout model takes priority; the editor organizer gets the buffer only when
		// no layout model exists.
		if (LevelLayoutModel.Instance != null) {
			LevelLayoutModel.Instance.inRangeBuffer = obstacleCameraBuffer;
		} else if (LevelEditorOrganizer.Instance != null) {
			LevelEditorOrganizer.Instance.inRangeBuffer = obstacleCameraBuffer;
		}
	}

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);

		warmupPrefabs ();

		// Allocated once and reused on later activations.
		if (hitCastResults == null) {
			hitCastResults = new Collider2D[8];
		}
		if (AppModel.ActiveDisplayLevel == 0) {
			firstLevel = true;
		}

		// Runs after firstLevel is set, because the tutorial check reads it.
		viewTutorial ();
	}

	public override bool tapStart(Vector2 inputPos) {
		if (activeBall == null) {
			return false;
		}

		// A resting ball only starts walking on this tap: no jump is counted and no sound plays.
		if (activeBall.getState () == ColorBall.BallState.Resting) {
			// start the ball moving
			activeBall.setWalkingGravityFlip (false, false);
			// Hands this controller to the ball as the walking delegate, which is how ballDidJump
			// and ballEnteredBoost get called.
			activeBall.startWalking (true, this);
			return true;
		} else if (currNumJumps < maxNumberOfJumps) {
			currNumJumps++;
			activeBall.setWalkingAirJump (true);
			if (base.tapStart (inputPos)) {
				audioModel.Play (audioModel.tapBall);
				return true;
			}
		} else {
			// Once all jumps are spent, air jumping is turned off, but the base tap below still
			// runs.
			activeBall.setWalkingAirJump (false);
		}

		if (base.tapStart (inputPos)) {
			audioModel.Play (audioModel.tapBall);
			return true;
		}

		return false;
	}

	public override void reset() {
		base.reset ();

		// The start item is turned back on each time the level resets.
		if (startItemIce != null) {
			startItemIce.gameObject.Activate();
		}
		ignoreKillTriggers = false;
		// Jumps start from zero after a reset.
		currNumJumps = 0;
	}

	public override void endlessLevelReset() {
		base.endlessLevelReset ();
		if (startItemIce != null) {
			startItemIce.colorCorrection ();
		}
	}

	/// <summary>
	/// The ball and the object that was hit are not considered; only the flag decides.
	/// </summary>
	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject) {
		return !ignoreKillTriggers;
	}

	/// <summary>
	/// Despawns every color switch on the obstacle layer within radius 1 of the ball and clears its
	/// autoSpawn so it stays gone. It then has a left-pivot item disable switchers within the
	/// ball's size plus 0.5; for example, a size of 0.5 gives a radius of 1.0.
	/// </summary>
	void clearNearestSwitcher(LevelItem fromItem) {
		// Get Nearest Switchers
		Vector3 ppos = activeBall.getPosition ();
		Vector2 ppp = new Vector2 (ppos.x, ppos.y);
		float detectRadius = 1.0f;
		int hitMask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
		// Only the first numHits entries are valid; any slots after them still hold results from
		// earlier calls.
		int numHits = Physics2D.OverlapCircleNonAlloc (ppp, detectRadius, hitCastResults, hitMask);
		if (numHits > 0) {
			for (int i=0; i<numHits; i++) {
				Collider2D hit = hitCastResults [i];
				CollectibleTrigger trigger = hit.GetComponent<CollectibleTrigger> ();
				if (trigger != null) {
					Collectible colSwitch = trigger.parent;
					if (colSwitch.type == Collectible.Type.ColorSwitch) {
						// Hide all switchers we find as we spin the ball
						colSwitch.despawnItem ();
						colSwitch.autoSpawn = false;
					}
				}
			}
		}

		if (fromItem != null) {
			float switchDistBuffer = 0.5f;
			if (fromItem is LevelItemLeftPivot) {
				LevelItemLeftPivot ip = (LevelItemLeftPivot)fromItem;
				ip.disableSwitcherNear (activeBall.getPosition (), activeBall.getSize () + switchDistBuffer);
			}
		}
	}

	/// <summary>
	/// Steps forward from fromItem with getNextItem, skipping other item types, until it finds a
	/// left-pivot item or an end item. It returns null when items run out or no level manager
	/// exists.
	/// </summary>
	LevelItem findNextItem(LevelItem fromItem) {
		LevelItem nextItem = null;
		ILevelItemManager levelManager = null;
		if (LevelLayoutModel.Instance != null) {
			levelManager = LevelLayoutModel.Instance;
		} else if (LevelEditorOrganizer.Instance != null) {
			levelManager = LevelEditorOrganizer.Instance;
		}
		if (levelManager != null) {

			LevelItem checkItem = fromItem;
			do {
				checkItem = levelManager.getNextItem(checkItem);
				if (checkItem == null) {
					break;
				}

				if (checkItem is LevelItemLeftPivot || checkItem is LevelItemEnd) {
					nextItem = checkItem;
				}
			} while (nextItem == null);

			if (nextItem != null) {
				return nextItem;
			}
		}

		return null;
	}

	// ------ ------ ------ ------ -------- Level Settings

	public override void setupStartItem(GameObject obstacleParent) {
		// Both are cleared first, so a parent with no start item leaves startItem null.
		startItem = null;
		endItem = null;

		LevelItemStart[] startItems = obstacleParent.GetComponentsInChildren<LevelItemStart> ();
		if (startItems != null) {
			// The first start item in hierarchy order wins, and its endlessForceSwitch becomes the
			// start color.
			foreach (LevelItemStart i in startItems) {
				startItem = i;
				startColor = i.endlessForceSwitch;
				break;
			}
		}
		// A null or non-left-pivot start item leaves startItemIce null.
		if (startItem is LevelItemStartLeftPivot) {
			startItemIce = (LevelItemStartLeftPivot)startItem;
		} else {
			startItemIce = null;
		}

		LevelItemEndHorizontal[] endItems = obstacleParent.GetComponentsInChildren<LevelItemEndHorizontal> ();
		if (endItems != null) {
			// Takes the first horizontal end item. If none is found, the previous value of
			// endItemHorizontal is kept.
			foreach (LevelItemEndHorizontal i in endItems) {
				endItemHorizontal = i;
				break;
			}
		}
	}

	public override void updateModeTitles() {
		// Turn on Level Titles
		if (GameModeModel.isEndless (AppModel.ActiveMode)) {
			// Endless
			if (modeTitleStart != null) {
				modeTitleStart.gameObject.Deactivate ();
			}
			if (modeTitleEnd != null) {
				modeTitleEnd.gameObject.Deactivate ();
			}

			if (endlessTitlePrefab != null) {
				GameObject tObj = (GameObject)GameObject.Instantiate (endlessTitlePrefab);
				modeTitleStart = tObj.GetComponent<ModeTitleView> ();
				modeTitleStart.show ("", 0);

				if (startItem != null) {
					startItem.hideTitle ();
					// get start tutorial
					modeTitleStart.transform.position = startItem.getTitlePosition ();
				}
			}
		} else {
			// Normal Mode
			if (levelTitlePrefab != null) {

				// In normal mode the start and end titles each show the mode name and display
				// level, but only when their flag is set; otherwise any existing title is hidden.
				if (showTitleStart) {
					GameObject tObj = (GameObject)GameObject.Instantiate (levelTitlePrefab);
					modeTitleStart = tObj.GetComponent<ModeTitleView> ();
					modeTitleStart.show (AppModel.ModeName (AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
					if (startItem != null) {
						startItem.hideTitle ();
						// get start tutorial
						modeTitleStart.transform.position = startItem.getTitlePosition ();
					}

					if (tutorialParent != null) {
						modeTitleStart.gameObject.Deactivate ();
					}
				} else if (modeTitleStart != null) {
					modeTitleStart.gameObject.Deactivate ();
				}
					
				if (showTitleEnd) {
					GameObject tObj = (GameObject)GameObject.Instantiate (levelTitlePrefab);
					modeTitleEnd = tObj.GetComponent<ModeTitleView> ();
					modeTitleEnd.show (AppModel.ModeName (AppModel.ActiveMode), AppModel.ActiveDisplayLevel);

					if (endItemHorizontal != null) {
						modeTitleEnd.transform.position = endItemHorizontal.getTitlePosition ();
					}
				} else if (modeTitleEnd != null) {
					modeTitleEnd.gameObject.Deactivate ();
				}
			}
		}
	}

	// ------ ------ ------ ------ -------- Camera

	public override void assignCamera(ColorSwitchCamera cam) {
		base.assignCamera (cam);

		// Boundaries are off; the camera follows a ray through the ball along cameraDir, using the
		// origin when there is no ball.
		gameCamera.enableBoundary (false);
		gameCamera.setExtraBoundaryMargins (cameraMargins);
		gameCamera.setCustomWidth (cameraFieldWidth);
		// Recomputed after the margins and width are set, so both are included.
		gameCamera.updateBoundaries ();
		gameCamera.rayOffsets = new Vector3 (cameraOffsets.x, cameraOffsets.y, 0f);
		gameCamera.setTrackingStyle (ColorSwitchCamera.TrackingStyle.AlongRay);
		gameCamera.transform.eulerAngles = new Vector3 (0f, 0f, cameraRotation);
		if (activeBall != null) {
			gameCamera.setTrackingRay (activeBall.getPosition (), cameraDir);
		} else {
			gameCamera.setTrackingRay (Vector3.zero, cameraDir);
		}
	}

	// ------ ------ ------ ------ -------- Tutorial Screen

	void viewTutorial() {
		if (modeTutorialPrefab != null) {

			// The tutorial spawns when it is forced, when the Ice checkpoint has not been reached,
			// or on the first level.
			if (forceTutorial 
				|| !SettingsModel.checkCheckpoint (AppModel.Mode.Ice, true) 
				|| firstLevel) {

				tutorialParent = (GameObject)GameObject.Instantiate (modeTutorialPrefab);
			}
		}
	}

	// ------ ------ ------ ------ -------- Game Loop

	public override void trackBall(bool firstBall) {
		if (activeBall == null) {
			activeBall = spawnNewBall ();
		} else {
			activeBall.Activate ();
		}

		stopAutoTap ();
		if (firstBall) {
			lastCollectedItem = null;
			// Captured before the teleport, so the safe position is where the ball stood before it
			// was moved to the start.
			lastSafePos = activeBall.mTransform.position;
			lastSafeColor = getStartColorNoLookAhead ();
			activeBall.setColor (lastSafeColor);
			activeBall.teleport (getBallStartPosition());
		}
		// The ball always ends up resting, so the next tap goes through tapStart's resting branch
		// and starts it walking.
		activeBall.setResting ();
		activeBall.enableModeTrail (true);
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		// Stars and color switches record their parent item, or the item itself, as the progress
		// marker for shouldContinue. A switch also records the ball's color so a continue can
		// restore it.
		switch (item.type) {
		case Collectible.Type.Star :
			// star collected
			if (item.itemParent != null) {
				lastCollectedItem = item.itemParent;
			} else {
				lastCollectedItem = item;
			}
			break;
		case Collectible.Type.ColorSwitch :
			// Color Switch
			if (item.itemParent != null) {
				lastCollectedItem = item.itemParent;
			} else {
				lastCollectedItem = item;
			}
			lastSafeColor = activeBall.colorType;
			break;
		default:
			break;
		}
	}


	public override bool shouldContinue(GameSession game, LevelItem fromObstacle) {
		// Determine if game should show continue
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			float topScore = ProgressModel.Instance.getTopScore (AppModel.ActiveMode);
			// For example, with a top score of 200 and a target of 50, the score must reach at
			// least 100 as well as the minimum score.
			if (game.score >= endlessContinueMinScore && 
				game.score >= topScore * endlessContinueScoreTarget * 0.01f) {
				return true;
			}
		} else {
			// Normal check for recent collectables
			float lastItemCol;
			// Progress comes from the last collected item if there is one, otherwise from the
			// obstacle that was hit. A target of 30 requires progress of 0.3.
			if (lastCollectedItem != null) {
				lastItemCol = LevelLayoutModel.Instance.calculateItemProgress (lastCollectedItem);
			} else {
				lastItemCol = LevelLayoutModel.Instance.calculateItemProgress (fromObstacle);
			}
			if (game.score >= levelContinueMinScore && lastItemCol >= levelContinueScoreTarget * 0.01f) {
				return true;
			}
		}
		return false;
	}

	public override Vector3 getSafeLocation(LevelItem hitObstacle) {
		return LevelLayoutModel.Instance.getSafeLocation (lastSafePos, hitObstacle);
	}

	public override void continueGame(LevelItem hitObstacle) {
		// Setup things to continue the game
		LevelItem.resetAllOnContinue ();

		// Setup ball, just old safe position.
		if(!activeBalls.Contains(activeBall)){
			activeBalls.Add (activeBall);
		}
		// From the level item continue position
		LevelItemIce ii = hitObstacle as LevelItemIce;
		Vector3 continueTo = new Vector3();
		if (ii != null) {
			Vector3 tp = ii.transform.position;
			// An ice item places the ball one unit above its platform height; other obstacles fall
			// back to the safe location derived from lastSafePos.
			continueTo = new Vector3(tp.x, tp.y + ii.platformHeight + 1f, tp.z);
		} else {
			continueTo = LevelLayoutModel.Instance.getSafeLocation (lastSafePos, hitObstacle);
		}
		// Continue
		activeBall.setColor (lastSafeColor);
		activeBall.teleport (continueTo);
		gameCamera.trackObject (activeBall.gameObject);
		// The camera snaps straight to the ball's new position after it is told to track the ball.
		gameCamera.snapToPosition (activeBall.mTransform.position);
		activeBall.setResting();
		activeBall.enableModeTrail (true);

		activeBall.setWalkingDirection (true);

		// Jumps are cleared and air jumps enabled, so the player gets a full set after continuing.
		currNumJumps = 0;
		toggleAirJump (true);
	}

	// ------ ------ ------ ------ -------- Mode Specific
	void OnEnable() {
		// ManagedUpdate runs only while this component is enabled.
		ManagedUpdateController.registerUpdate (this);
	}
	void OnDisable() {
		ManagedUpdateController.unregisterUpdate (this);
	}

	public void ManagedUpdate() {
		if (activeBall != null) {
			if (activeBall.getWalkingOnGround ()) {
				// The count is cleared only when the ball is grounded and its vertical velocity is
				// not above Epsilon, so an upward-moving ball does not reset it.
				if (Mathf.Epsilon >= activeBall.getVelocity ().y) {
					currNumJumps = 0;
				}
			}
		}
	}

	// ------ ------ ------ ------ -------- Ball Walking Delegate

	public void ballDidJump(ColorBall ball) {
		// ball did do a ground jump
		this.currNumJumps = 1;
	}

	public void ballEnteredBoost(ColorBall ball, GameObject obj) {
		// Entering a boost object turns off the ball's walk speed.
		ball.disableWalkSpeed ();
	}

	// ------ ------ ------ ------ -------- Internal Scripting

	public override void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger) {
		// After the game ends, triggers are ignored and the base handler is skipped as well.
		if (gameDone) {
			return;
		}
		base.ballEnteredModeTrigger (ball, trigger);
		// Event names are matched without regard to case; a speed boost adds the trigger's
		// eventValue.
		switch (trigger.eventName.ToLowerInvariant ()) {
		case "ice-speed-boost":
			// Add Speed By:
			addSpeedBoost (trigger.eventValue);
			break;
		case "ice-air-jump":
			toggleAirJump (true);
			break;
		default:
			break;
		}
	}
	public override void ballExitedModeTrigger(ColorBall ball, TriggerModeEvent trigger) {
		if (gameDone) {
			return;
		}
		base.ballExitedModeTrigger (ball, trigger);
		switch (trigger.eventName.ToLowerInvariant ()) {
		// Leaving the air-jump zone turns air jumps back off.
		case "ice-air-jump":
			toggleAirJump (false);
			break;
		default:
			break;
		}
	}


	void addSpeedBoost(float boost) {
		// The boost eases out over 0.5 seconds with no custom curve.
		float boostTime = 0.5f;
		Modes boostType = Modes.EaseOut;
		AnimationCurve boostCurve = null;

		activeBall.setWalkSpeedBoost (boost, boostTime, boostType, boostCurve);
	}

	void toggleAirJump(bool toActive) {
		// Does nothing when there is no ball.
		if (activeBall == null) {
			return;
		}
		activeBall.setWalkingAirJump (toActive);
	}

	// ------ ------ ------ ------ -------- Auto Tap Delegate Function

	public override IEnumerator autoTapRepeat(ColorBall ball) {

		float fastRepeatTime = 0.1f;
		WaitForSeconds tapFastWait = new WaitForSeconds (fastRepeatTime);

		float slowRepeatTime = 0.65f;
		WaitForSeconds tapSlowWait = new WaitForSeconds (slowRepeatTime);

		autoTapActive = true;
		// While the ball is at or below y 0 it is pushed every 0.1 seconds. Above that, the loop
		// waits 0.65 seconds and pushes only if the ball is then at or below y 2. This repeats
		// until autoTapActive turns false.
		while (autoTapActive) {
			if (ball.mTransform.position.y <= 0f) {
				ball.addForce ();
				yield return tapFastWait;
			} else {
				yield return tapSlowWait;
				if (ball.mTransform.position.y <= 2f) {
					ball.addForce ();
				}
			}
		}
	}
		
	// ------ ------ ------ ------ -------- Object Pooler
	public override void itemSpawning(GameSessionColorSwitch game, Collectible item) {
		// Spawning uses the standard shared handling without any changes for this mode.
		itemSpawningStandard (game, item);
	}

}
