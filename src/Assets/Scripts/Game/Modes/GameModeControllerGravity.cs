/*
 * Runs a game mode in which trigger switches turn the ball's gravity and slide direction. A
 * TriggerSwitchGravity that has not been used sets the new gravity on the ball and aims the
 * camera's tracking ray opposite it. It also sets a target angle that the background FX rotates
 * toward on each managed update, and enables the switchers of the next gravity item ahead. reset
 * restores gravity from the start item, or uses the defaults. continueGame puts the ball back at
 * lastMoveToPos with the current gravity, re-enables nearby switchers and then clears any color
 * switch under the ball.
 */
using UnityEngine;
using Tether;
using Colors = ColorSwitch.Common.Colors;

public class GameModeControllerGravity : GameModeController, IGravityGameDelegate, IManagedUpdate
{
	/// <summary>
	/// Assigned in setupLayoutDelegate, so it points at whichever controller ran that most
	/// recently.
	/// </summary>
	public static GameModeControllerGravity instance;
    [Header("Audio")]
    public ModeAudioModelGravity audioModel;
    /// <summary>
    /// Set in setupStartItem only when the start item is a LevelItemStartGravity; when null,
    /// resetGravity falls back to down/right at scale 1.
    /// </summary>
    private LevelItemStartGravity startItemGravity;
    /// <summary>
    /// Cursor moved by enableNextItemSwitchers as it walks forward through the items.
    /// </summary>
    private LevelItem nextItem;
    [Header("Tutorial")]
    public bool forceTutorial = false;
    private GameObject tutorialParent;
    public GameObject modeTutorialPrefab;
    [Header("Background FX")]
    private Transform backgroundFXParent;
    private float backgroundFXAngleTarget = 0f;
    /// <summary>
    /// Velocity state that SmoothDampAngle carries from frame to frame.
    /// </summary>
    private float backgroundFXAngleSpeed = 0f;
    /// <summary>
    /// Set by autoTapBall and cleared by reset; while it is true, shouldKillTriggerDeath returns
    /// false.
    /// </summary>
    private bool ignoreKillTriggers = false;
    /// <summary>
    /// Overlap buffer of 8; OverlapCircleNonAlloc fills no more than that, so any further overlaps
    /// are not seen.
    /// </summary>
    private Collider2D[] hitCastResults = null;

    // MARK: - Setup
    public override void setupLayoutDelegate() {
		instance = this;
		layoutDelegate = new LevelLayoutDelegateGravity();
	}
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);
		// Allocated only once, so reactivating the controller reuses the same buffer.
		if (hitCastResults == null) {
			hitCastResults = new Collider2D[8];
		}
		viewTutorial();
		if (LevelLayoutModel.Instance != null) {
			LevelLayoutModel.Instance.disableEndlessHighScore();
		}
	}
	public override void spawnFXPrefabs() {
		if (fxPrefabs != null && fxPrefabs.Length > 0) {
			for (int i = 0; i < fxPrefabs.Length; i++) {
				GameObject prefab = (GameObject)Instantiate(fxPrefabs[i]);
				prefab.transform.SetParent(transform, false);
				if (backgroundFXParent == null) {
					backgroundFXParent = prefab.transform;
				}
			}
		}
	}
    public override void beginGame() {
		base.beginGame();
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			//endless: disabled on clear all
			disableSwitchers(1);
		} else {
			//level: enable levels after diagondal front items
			disableSwitchers(-1);
		}
		// When there is no gravity start item, or disableFirstObstacleSwitchers is positive, delay
		// 1 lets the first gravity item be passed over if its z angle is near zero.
		if (startItemGravity != null && startItemGravity.disableFirstObstacleSwitchers <= 0) {
			enableNextItemSwitchers(startItem, 0);
		} else {
			enableNextItemSwitchers(startItem, 1);
		}
	}
    
    // MARK: - Reset
    public override void reset() {
		base.reset();
		// Re-attaching the delegate and resetting uses lets every switch fire again after a reset.
		foreach (TriggerSwitchGravity switcher in TriggerSwitchGravity.ActiveTriggers) {
			switcher.setDelegate(this);
			switcher.resetUses();
		}
		if (startItemGravity != null) {
			startItemGravity.gameObject.Activate();
		}
		if (modeTitleStart != null) {
			modeTitleStart.gameObject.Activate();
		}
		resetGravity();
		// Until a switch fires, a continue returns the ball to its start position.
		lastMoveToPos = getBallStartPosition();
		// Copied after resetGravity so it holds the restored direction, not the previous one.
		lastGravityDir = gravityDir;
		ignoreKillTriggers = false;
	}
	public override void autoTapBall() {
		base.autoTapBall();
		ignoreKillTriggers = true;
	}
	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject) {
		return !ignoreKillTriggers;
	}

	// MARK: - Switcher Triggers
    private void clearNearestSwitcher(LevelItem fromItem) {
		// Despawns color-switch collectibles within 1 unit of the ball and stops them
		// auto-spawning; the gravity item then turns off its switcher within ball size plus 0.5.
		Vector3 ballPos = activeBall.getPosition();
		Vector2 doublePos = new Vector2(ballPos.x, ballPos.y);
		float circleRad = 1f;
		int circleMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
		int result = Physics2D.OverlapCircleNonAlloc(doublePos, circleRad, hitCastResults, circleMask);
		if (result > 0) {
			//store this result
			for (int i = 0; i < result; i++) {
				Collider2D col = hitCastResults[i];
				CollectibleTrigger trigger = col.GetComponent<CollectibleTrigger>();
				if (trigger != null) {
					Collectible parent = trigger.parent;
					if (parent.type == Collectible.Type.ColorSwitch) {
						parent.despawnItem(); //do not send this IS a collect event
						parent.autoSpawn = false;
					}
				}
			}
		}
		if (fromItem != null && fromItem is LevelItemGravity) {
			float buff = 0.5f;
			((LevelItemGravity)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize()+buff);
		}
	}
	private void enableItemSwitchers(LevelItem fromItem) {
		if (fromItem != null && fromItem is LevelItemGravity) {
			((LevelItemGravity)fromItem).enableSwitchers();
		}
	}
	/// <summary>
	/// delayItem counts the gravity items that may be skipped while their |startAngles.z| is under
	/// 1. Example: with delay 1, a first item at z=0 is skipped and the next gravity item is
	/// enabled at any angle; a first item at z=90 is enabled at once. LevelItemEnd results are
	/// stepped past, and the search ends on null.
	/// </summary>
	private void enableNextItemSwitchers(LevelItem fromItem, int delayItem = 0) {
		nextItem = fromItem;
		while (true) {
			nextItem = findNextItem(nextItem);
			if (nextItem == null) {
				//stop searching at end of all items
				break;
			} else if (nextItem is LevelItemGravity) {
				//avoid enabling an item with 0.0f in area that could be confused 
				if (delayItem <= 0 || Mathf.Abs(nextItem.startAngles.z) >= 1f) {
					((LevelItemGravity)nextItem).enableSwitchers();
					break; 
				} else {
					delayItem--; //break afer
				}
			}
		}
	}
	/// <summary>
	/// Uses the layout model, else the level editor organizer. Steps forward from fromItem and
	/// returns the first LevelItemGravity or LevelItemEnd it meets, or null if the items run out or
	/// there is no manager.
	/// </summary>
	private LevelItem findNextItem(LevelItem fromItem) {
		LevelItem returnItem = null;
		ILevelItemManager fromManager = null;
		if (LevelLayoutModel.Instance != null) {
			fromManager = LevelLayoutModel.Instance;
		} else if (LevelEditorOrganizer.Instance != null) {
			fromManager = LevelEditorOrganizer.Instance;
		}
		if (fromManager != null) {
			//search go start and then stop at first grav obstacle
			LevelItem currentItem = fromItem;
			do {
				currentItem = fromManager.getNextItem(currentItem);
				if (currentItem == null) {
					break; //end of all items
				}
				if (currentItem is LevelItemGravity || currentItem is LevelItemEnd) {
					returnItem = currentItem;
				}
			} while (returnItem == null);
			if (returnItem != null) {
				return returnItem; //stop once we find the very next item
			}
		}
		return null;
	}
	/// <summary>
	/// A positive limit disables that many gravity items in ActiveItems order. Otherwise the count
	/// is ActiveItems.Count, which the loop can never use up, so every gravity item is disabled.
	/// </summary>
	private void disableSwitchers(int limit = -1) {
		int currentLimit;
		if (limit > 0) {
			currentLimit = limit;
		} else {
			currentLimit = LevelItem.ActiveItems.Count;
		}
		foreach (LevelItem item in LevelItem.ActiveItems) {
			if (item is LevelItemGravity) {
				((LevelItemGravity)item).disableSwitchers();
				currentLimit--;
				if (currentLimit <= 0) {
					break;
				}
			}
		}
	}
	public override void setupStartItem(GameObject obstacleParent) {
		base.setupStartItem(obstacleParent);
		if (startItem is LevelItemStartGravity) {
			startItemGravity = (LevelItemStartGravity)startItem;
		} else {
			startItemGravity = null;
		}
	}

	// MARK: - Endless
	public override void endlessItemDespawned(LevelItem oldItem) {
		base.endlessItemDespawned(oldItem);
		if (modeTitleStart != null) {
			modeTitleStart.gameObject.Deactivate(); //only show if player approaches first
		}
	}

	// MARK: - Camera
	public override void assignCamera(ColorSwitchCamera cam) {
		//gravity should have return to start on by default
		base.assignCamera(cam);
		// The camera follows a ray opposite gravity, pointing up for the default downward gravity,
		// and has boundaries off and the kill check on.
		gameCamera.enableBoundary(false);
		gameCamera.enableKill();
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);
		gameCamera.setTrackingRay(Vector3.zero, -gravityDir);
	}

	//MARK: - Tutorial
	private void viewTutorial() {
		// Shown when a prefab is set and either forceTutorial is on or the Gravity checkpoint
		// check returns false.
		if (modeTutorialPrefab != null && (forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Gravity, true))) {
			tutorialParent = (GameObject)GameObject.Instantiate(modeTutorialPrefab);
			tutorialParent.transform.SetParent(getUIParent(false), false);
		}
	}

	// MARK: - Gravity
	private void resetGravity() {
		if (startItemGravity == null) {
			gravityDir = Vector2.down;
			slideDir = Vector2.right;
			gravityScale = 1f;
			slideSpeed = 1f;
			gameCamera.setTrackingRay(Vector3.zero, -gravityDir);
		} else {
			gravityDir = startItemGravity.gravityDirection;
			gravityScale = startItemGravity.gravityScale;
			slideDir = startItemGravity.slideDirection;
			slideSpeed = startItemGravity.slideSpeed;
			gameCamera.setTrackingRay(Vector3.zero, -gravityDir);
			// Only this branch updates the background target angle.
			updateBackgroundTargetAngle();
		}
	}
	public override void trackBall(bool firstBall) {
		base.trackBall(firstBall);
		activeBall.setCustomGravity(gravityDir, gravityScale, slideDir, slideSpeed, false);
		activeBall.setResting();
	}

    // MARK: - Gravity Switch
    [Header("Random Angles")]
    public float randomAngleStepSize = 15f;
    /// <summary>
    /// Gravity state shared by trackBall, ballEnteredGravity and continueGame, so a continue
    /// resumes under the last switch's gravity.
    /// </summary>
    private Vector2 gravityDir = Vector2.down;
    private Vector2 slideDir = Vector2.right;
    public float gravityScale = 1f;
    public float slideSpeed = 1f;
    public Vector3 lastMoveToPos = Vector3.zero;
    public Vector3 lastGravityDir = Vector3.down;
    public float backgroundFXAngleTime = 0.1f;


	//this function can be called explicity from the ball, or implicity through the BallInput component
	public void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav) {

		// all triggers are one-offs
		if (grav.timesUsed > 0) {
			return;
		}

		// Enables the next gravity item's switchers as soon as this switch fires, with no delay.
		if (grav.itemParent != null) {
			enableNextItemSwitchers(grav.itemParent, 0);
		}
		Vector3 newRaw;
		Vector3 prevGravityDir = gravityDir;
		newRaw = new Vector3(grav.gravityDirection.x, grav.gravityDirection.y, 0f);
		// The trigger's local direction is rotated into world space. Example: a trigger rotated
		// 90° about z turns local (0,-1) into world (1,0).
		gravityDir = grav.transform.TransformDirection(newRaw);
		newRaw = new Vector3(grav.slideDirection.x, grav.slideDirection.y, 0f);
		slideDir = grav.transform.TransformDirection(newRaw);
		gravityScale = grav.gravityScale;
		slideSpeed = grav.slideSpeed;

		activeBall.setCustomGravity(gravityDir, gravityScale, slideDir, slideSpeed, true);
		// This switch position is where getSafeLocation and continueGame send the ball.
		lastMoveToPos = grav.transform.position;
		activeBall.setRayAlign(lastMoveToPos, gravityDir);
		//side drag
		float minimumSharpTurnValue = 0.9f;
		float dot = Vector3.Dot(prevGravityDir, gravityDir);
		// For unit vectors, a dot product below 0.9 means a turn of about 26° or more. Example:
		// down to right gives 0, which adds a boost.
		if (dot < minimumSharpTurnValue) {
			activeBall.addInlineBoost();
		}
		gameCamera.setTrackingRay(lastMoveToPos, -gravityDir);
		updateBackgroundTargetAngle();
	}

    // MARK: - Item Collect
    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		// Both stars and color switches record their parent item, if any, as the continue point.
		// Only color switches also enable the next switchers and store the safe color.
		switch (item.type) {
			case Collectible.Type.Star:
				if (item.itemParent != null) {
					lastCollectedItem = item.itemParent;
				} else {
					lastCollectedItem = item;
				}
				// In endless mode, the first star hides the start item.
				if (startItemGravity != null && GameModeModel.isEndless(AppModel.ActiveMode)) {
					startItemGravity.gameObject.Deactivate();
				}
				break;
			case Collectible.Type.ColorSwitch:
				if (item.itemParent != null) {
					lastCollectedItem = item.itemParent;
					enableNextItemSwitchers(item.itemParent, 0);
				} else {
					lastCollectedItem = item;
				}
				lastSafeColor = activeBall.colorType;
				break;
			default:
				//others are just ignored and despawned
				break;
		}
	}

    // MARK: - Continue
    public override bool shouldContinue(GameSession game, LevelItem fromObstacle) {
		// Endless mode needs the minimum score and a percentage of the top score. Example: top 200
		// with target 50 requires 100. Levels compare layout progress at the last collected item,
		// or else at the obstacle, against the target percentage.
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
			if (game.score >= endlessContinueMinScore && game.score >= topScore * endlessContinueScoreTarget * 0.01f) {
				return true;
			}
		} else {
			float progress;
			if (lastCollectedItem != null) {
				progress = LevelLayoutModel.Instance.calculateItemProgress(lastCollectedItem);
			} else {
				progress = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
			}
			if (game.score >= levelContinueMinScore && progress >= levelContinueScoreTarget * 0.01f) {
				return true;
			}
		}
		return false;
	}

    public override Vector3 getSafeLocation(LevelItem hitObstacle) {
		// Always the last switch position, or the ball start after a reset.
		return lastMoveToPos;
	}
    public override void continueGame(LevelItem hitObstacle) {
		// The current item's and next item's switchers are enabled before clearNearestSwitcher, so
		// the switcher under the ball ends up off.
		LevelItem.resetAllOnContinue();
		if (!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(lastMoveToPos);
		activeBall.setCustomGravity(gravityDir, gravityScale, slideDir, slideSpeed, false);
		activeBall.setResting();
		LevelItem whichItem = lastCollectedItem;
		if (whichItem == null) {
			whichItem = hitObstacle;
		}
		enableItemSwitchers(whichItem);
		enableNextItemSwitchers(whichItem);
		clearNearestSwitcher(whichItem);
		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.mTransform.position);
		gameCamera.setTrackingRay(lastMoveToPos, -gravityDir);
	}

    // MARK: - Touches
    public override bool tapStart(Vector2 inputPos) {
		if (base.tapStart(inputPos)) {
			audioModel.Play(audioModel.tapBall);
			return true;
		}
		return false;
	}

    // MARK: - Gameplay Events
    public override void itemSpawning(GameSessionColorSwitch game, Collectible item) {
		itemSpawningStandard(game, item);
	}

    // MARK: - Unity Events
    void OnEnable() {
		ManagedUpdateController.registerUpdate(this);
    }
	void OnDisable() {
		ManagedUpdateController.unregisterUpdate(this);
	}
    public void ManagedUpdate() {
		updateBackgroundFX();
    }
	/// <summary>
	/// Signed angle in degrees between gravity and straight down, with the sign taken from the x
	/// component. Examples: (1,0) gives 90, (-1,0) gives -90, and (0,1) gives 180. The y branches
	/// keep Acos inside its [-1,1] domain.
	/// </summary>
	private void updateBackgroundTargetAngle() {
		if (gravityDir.y <= -1f) {
			backgroundFXAngleTarget = 0f;
		} else if (gravityDir.y >= 1f) {
			backgroundFXAngleTarget = 180f;
		} else {
			backgroundFXAngleTarget = Mathf.Acos(-gravityDir.y) * Mathf.Rad2Deg;
		}
		if (gravityDir.x < 0) {
			backgroundFXAngleTarget = -backgroundFXAngleTarget;
		}
	}
	private void updateBackgroundFX() {

		if (backgroundFXParent == null) {
			return;
		}
		// SmoothDampAngle turns the shortest way around and takes roughly backgroundFXAngleTime
		// seconds to settle.
		float newZ = Mathf.SmoothDampAngle(backgroundFXParent.eulerAngles.z, backgroundFXAngleTarget, ref backgroundFXAngleSpeed, backgroundFXAngleTime);
		backgroundFXParent.eulerAngles = new Vector3(0f, 0f, newZ);
	}

	// MARK: - Debug
    public Vector3 lastRandomPos;
    public float lastRandomRad;
    public Vector3 lastRandomNormal;
    public Vector3 lastRandomBoundMin;
    public Vector3 lastRandomBoundMax;
    public Vector2 lastRandomTiltLimits;
    public Vector3 lastRandomTiltPos;
    /// <summary>
    /// Draws the recorded values: a green sphere with its normal line, and a cyan box between the
    /// min and max bounds. Two unit lines, offset 0.1, show the tilt limits; 0 points up, and
    /// positive angles turn counterclockwise.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(lastRandomPos, lastRandomRad);
        Gizmos.DrawLine(lastRandomPos + lastRandomNormal*lastRandomRad, lastRandomPos + lastRandomNormal*(lastRandomRad + 2f));
        Gizmos.color = Color.cyan;
        Vector3 center = Vector3.Lerp(lastRandomBoundMin, lastRandomBoundMax, 0.5f);
        Vector3 size = lastRandomBoundMax - lastRandomBoundMin;
        Gizmos.DrawWireCube(center, size);
        var lim = lastRandomTiltLimits;
        Vector3 p = lastRandomTiltPos + Vector3.one*0.1f;
        Gizmos.color = Color.magenta;
        float r = -lim.x * Mathf.Deg2Rad;
        Gizmos.DrawLine(p, p + new Vector3(Mathf.Sin(r), Mathf.Cos(r), 0f));
        Gizmos.color = Colors.switchPink(1f);
        r = -lim.y * Mathf.Deg2Rad;
        Gizmos.DrawLine(p, p + new Vector3(Mathf.Sin(r), Mathf.Cos(r), 0f));
    }
}
