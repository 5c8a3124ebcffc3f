/*
 * Runs a game mode in which each tap sends the ball straight to the next launch target, instead of
 * letting it fly freely. A tap asks the level's item manager for the next launch or end item after
 * lastTarget and moves the ball there. The ball reads its destination back through
 * updateSafeDistance. Collecting a launch node consumes its obstacle and retargets the camera, aim
 * line and aim particles at the following item. Each late update redraws the aim visuals and
 * checks a timed bonus mode. Bonus mode is started by special stars, doubles collect counts, and
 * swaps star visuals and music until it expires or the game resets, ends or continues.
 */
using UnityEngine;
using System.Collections;
using System;

using Tether;
using Tether.ColorSwitch;
using Helpers;

public class GameModeControllerLaunch : GameModeController, IBallMoveDelegate, IManagedLateUpdate {
	
	/// <summary>
	/// Assigned in init, so it refers to the most recently initialized controller of this type.
	/// </summary>
	public static GameModeControllerLaunch Instance;

	[Header("Audio")]
	public ModeAudioModelLaunch audioModel;
	private Transform nextAimTransform; //FX target
	/// <summary>
	/// Written by tapStart and autoTapRepeat before each move, and handed to the ball whenever it
	/// calls updateSafeDistance.
	/// </summary>
	private Vector3 nextTargetPos; //Used for when next target is obstructed

	/// <summary>
	/// lastTarget is the cursor findNextItem searches forward from, and the item a continued game
	/// retargets.
	/// </summary>
	private Tether.LevelItem nextTarget;
	private Tether.LevelItem lastTarget;

	/// <summary>
	/// Copied from the tracked item's endlessForceSwitch in trackNextItem, then moved into
	/// lastSafeColor when that item's launch node is collected.
	/// </summary>
	private ColorModel.Preset nextSafeColor = ColorModel.Preset.Random;
	[Header("Tutorial")]
	public bool forceTutorial;
	public GameObject modeTutorialPrefab;
	private GameObject tutorialParent;

	/// <summary>
	/// Set by continueGame so the next tap goes back to lastTarget instead of advancing past it;
	/// cleared by a successful tap, reset and beginGame.
	/// </summary>
	private bool skipTargetAdvance;

	[Header("Camera Settings")]
	public float cameraMoveThreshold = 0.5f;
	public float cameraMoveSmoothTime = 0.1f;
	public float cameraAngSmoothTime = 0.5f;
	public Vector2 cameraAngleRange = new Vector2(-10f, 10f);

	[Header("Aim Line")]
	public GameObject aimLinePrefab;
	public GameObject[] aimFXPrefabs;
	private GameObject aimFXParent;
	
	private Vector3 aimFXStart;
	private Vector3 aimFXEnd;
	private ParticleSystem aimFXParticles;
	/// <summary>
	/// Raised while the ball is travelling or no FX exists, so stale particles are cleared once
	/// when the aim effect is next shown.
	/// </summary>
	private bool clearParticles = false;
	
	private LineRenderer aimLine;
	/// <summary>
	/// Filled from the line's gradient on first use and then reused, so the key layout and times
	/// stay the gradient's own.
	/// </summary>
	private GradientColorKey[] aimLineColors;
	private GradientAlphaKey[] aimLineAlpha;

	[Header("Aim FX")]
	public bool hideAimLineOnTap = true;
	public float aimLineTimeMax = 1f;
	public Anim.Modes aimLineMode = Anim.Modes.EaseOut;
	private bool aimLineNeedsUpdate = true;
	public bool useAimLine;
	private float aimLineTime = 0f;

	public bool useAimFX = true;
	public bool recolorTrail = true;
	public Vector2 aimFXMinMax = new Vector2(0f, 0.8f);
	public float aimFXCycle = 1f;
	public Anim.Modes aimFXMode = Anim.Modes.Linear;
	private float aimFXTime = 0f;
	
	[Header("Bonus Mode")]
	public float bonusModeDuration = 5f;
	public GameObject bonusModeFXPrefab;
	private GameObject bonusModeFX;
	public int bonusModeLevelStart = 5;
	public int bonusModeEndlessStart = 5;
	/// <summary>
	/// A spawned star becomes a bonus trigger only when this value is greater than a roll over 0 to
	/// 101, so larger values make triggers more frequent.
	/// </summary>
	public int bonusModeChance = 5;

	[Tooltip("The object prefab to use for stars that trigger bonus mode")]
	public GameObject bonusModeTriggerStarPrefab;
	
	[Tooltip("The sprite prefab to use in place of normal stars when Bonus Mode is active")]
	public GameObject bonusModeStarCollectPrefab;
	
	/// <summary>
	/// Measured on the TimeModel.timeSinceLoad clock and checked each late update by
	/// updateBonusMode.
	/// </summary>
	private float bonusModeTimeEnd = 0;
	private bool bonusModeOn = false;

	private bool silenceSwitcherSFX = true;

	protected override void init() {
		base.init();
		Instance = this;
	}

	/// <summary>
	/// Runs the base activation first, then warms pools, builds the aim objects and finally shows
	/// the tutorial if needed.
	/// </summary>
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);
		warmupPrefabs();
		setupAimLine();
		silenceSwitcherSFX = true;
		viewTutorial();
	}

	/// <summary>
	/// Shown when forced or when the Launch checkpoint isn't recorded; while it stays active,
	/// tapStart ignores taps.
	/// </summary>
	private void viewTutorial() {
		if (modeTutorialPrefab != null) {
			if (forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Launch)) {
				tutorialParent = GameObject.Instantiate(modeTutorialPrefab);
				tutorialParent.transform.SetParent(getUIParent(false), false);
			}
		}
	}

	protected override void warmupPrefabs() {
		base.warmupPrefabs();
		prefabPool.warmup(bonusModeFXPrefab, 1);
		prefabPool.warmup(bonusModeStarCollectPrefab, 3);
		prefabPool.warmup(bonusModeTriggerStarPrefab, 1);
	}

	public override void setupLayoutDelegate() {
		var flavor = new LevelLayoutDelegateLaunch();
		layoutDelegate = flavor;
		// Endless play passes 1 to setSkipTilt and level play passes 0.
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			flavor.setSkipTilt(1);
		} else {
			flavor.setSkipTilt(0);
		}
	}
	
	public override void updateModeTitles() {
		base.updateModeTitles();
		if (startItem != null) {
			startItem.hideTitle();
		}
	}
	
	public override void assignCamera(ColorSwitchCamera cam) {
		base.assignCamera(cam);
		// The inspector camera values are copied here, so changing them after assignment has no
		// effect until the camera is assigned again.
		gameCamera.disableBoundary();
		gameCamera.moveThreshold = cameraMoveThreshold;
		gameCamera.smoothTime = cameraMoveSmoothTime;
		gameCamera.smoothTimeAng = cameraAngSmoothTime;
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Absolute);
	}

	private void setupAimLine() {
		//FX setup
		if (aimFXPrefabs != null && aimFXPrefabs.Length > 0) {
			// One aim effect prefab is picked at random per activation and kept hidden until
			// updateAimFX finds a target to point at.
			int aimFXIndex = RandomModel.Range(0, aimFXPrefabs.Length);
			aimFXParent = GameObject.Instantiate(aimFXPrefabs[aimFXIndex]) as GameObject;
			aimFXParent.transform.SetParent(transform);
			aimFXParent.Deactivate();
			aimFXParticles = aimFXParent.GetComponent<ParticleSystem>();
		}

		//Aim Line setup
		if (aimLinePrefab != null) {
			GameObject ind = GameObject.Instantiate(aimLinePrefab) as GameObject;
			ind.transform.SetParent(transform);
			aimLine = ind.GetComponent<LineRenderer>();
		}
	}

	public override void reset() {
		base.reset();
		// Clearing lastTarget makes the next search start from a null cursor instead of from a
		// previous run's item.
		lastTarget = null;
		gameCamera.clearSecondaryTargets();
		gameCamera.setTargetAngle(0f);
		skipTargetAdvance = false;
		silenceSwitcherSFX = true;
		bonusModeStop();
	}

	public override void endGame() {
		base.endGame();
		bonusModeStop();
	}

	public override void beginGame() {
		base.beginGame();
		skipTargetAdvance = false;
		StartCoroutine(trackFirstItem());
	}

	/// <summary>
	/// The base call receives lastCollectedItem, the launch node recorded by getSafeParameters, so
	/// play resumes there rather than at hitObstacle.
	/// </summary>
	public override void continueGame(Tether.LevelItem hitObstacle) {
		bonusModeStop();
		// While silenced, collectItem returns false for color switches; the next successful tap
		// lifts it.
		silenceSwitcherSFX = true;
		Tether.Collectible.respawnAllType(Tether.Collectible.Type.ColorSwitch);
		base.continueGame(lastCollectedItem);
		// Retargets the item the ball was heading for when the run ended and restarts its star
		// timer and camera angle.
		trackNextItem(lastTarget, true);
		if (lastTarget is LevelItemLaunch) {
			LevelItemLaunch itemL = (LevelItemLaunch)lastTarget;
			if (itemL.collectSwitch != null) {
				// If that target carries a color switch, the ball takes a random one of its colors
				// and the switch is used up, so the resumed run starts matched to it.
				var newSCol = ColorModel.instance.getRandomType(itemL.collectSwitch.colorTypes);
				activeBall.switchColor(newSCol);
				itemL.collectSwitch.consumeItem();
			}
		}
		skipTargetAdvance = true;
	}

	public override GameObject gameContinued(bool backgroundContinue) {
		var ball = base.gameContinued(backgroundContinue);
		if (!backgroundContinue) {
			activeBall.startSimulation();
		}
		return ball;
	}

	/// <summary>
	/// Polls once per frame because level items may not exist yet when the game begins; after 120
	/// failed attempts it gives up without tracking anything.
	/// </summary>
	IEnumerator trackFirstItem() {
		int remain = 120;
		do {
			var targetItem = findNextItem();
			if (targetItem != null) {
				trackNextItem(targetItem, false);
				break;
			}
			yield return null;
		} while (--remain > 0);
	}

	/// <summary>
	/// Launch items are aimed at their target node; any other item is aimed above its position by
	/// its size, e.g. an item at (0, 10, 0) with size 2 gives (0, 12, 0).
	/// </summary>
	private Vector3 getTargetForItem(Tether.LevelItem item) {
		if (item is LevelItemLaunch) {
			LevelItemLaunch itemL = (LevelItemLaunch)item;
			return itemL.targetNode.position;
		}
		return item.transform.position + Vector3.up * item.size;
	}

	//Aim calls
	void OnEnable() {
		ManagedUpdateController.registerLateUpdate(this);
	}
	
	void OnDisable() {
		ManagedUpdateController.unregisterLateUpdate(this);
	}
	
	/// <summary>
	/// Aim line, aim particles and then the bonus timer are updated after all regular updates, so
	/// they follow the ball's final position for the frame.
	/// </summary>
	public void ManagedLateUpdate() {
		updateAimLine();
		updateAimFX();
		updateBonusMode();
	}
	
	//This method runs when the player isn't doing anything
	//Let it tap when it "thinks"
	//I.e. This is the last thing it happens before the ball launches to the next target
	public override void autoTapBall() {
		gameCamera.trackObject(null); //null makes it use the ball
		StartCoroutine(autoTapRepeat(activeBall));
	}
	
	//Roughly a (crazy) pattern of demo taps for this mode :D
	//Basically random taps
	public override IEnumerator autoTapRepeat(ColorBall ball) {
		//persist between taps
		float autoTapRepeatTime = 0.3f;
		// From a ball at (0, 0, 0) the demo visits (-3, 2), (3, 4), (-3, 6) and finally (0, 15),
		// 0.3 seconds apart; nextTargetPos is set first each time because the ball reads it
		// through updateSafeDistance.
		WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);
		
		Vector3 pos = activeBall.mTransform.position;
		Vector3 pos1 = pos + (new Vector3(-3f, 2f, 0f));
		Vector3 pos2 = pos + (new Vector3(3f, 4f, 0f));
		Vector3 pos3 = pos + (new Vector3(-3f, 6f, 0f));
		Vector3 pos4 = pos + (new Vector3(0f, 15f, 0f));
		
		nextTargetPos = pos1;
		activeBall.moveTo(this, nextTargetPos, 0.0f, ColorBall.BallState.Resting, true);
		yield return tapWait;
		
		nextTargetPos = pos2;
		activeBall.moveTo(this, nextTargetPos, 0.0f, ColorBall.BallState.Resting, true);
		yield return tapWait;
		
		nextTargetPos = pos3;
		activeBall.moveTo(this, nextTargetPos, 0.0f, ColorBall.BallState.Resting, true);
		yield return tapWait;
		
		nextTargetPos = pos4;
		activeBall.moveTo(this, nextTargetPos, 0.0f, ColorBall.BallState.Resting, true);
	}

	/// <summary>
	/// Returns false, leaving the tap unused, while the tutorial is visible, when there is no ball,
	/// while the ball is already travelling, or when no target is found.
	/// </summary>
	public override bool tapStart(Vector2 inputPos) {
		if (tutorialParent != null && tutorialParent.activeSelf) {
			return false;
		}
		if (activeBall != null && activeBall.getState() != ColorBall.BallState.MovingToPoint) {
			if (skipTargetAdvance) {
				nextTarget = lastTarget;
			} else {
				nextTarget = findNextItem();
			}
			if (nextTarget != null) {
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
				// The bonus tap sound is used only when one is assigned; otherwise the normal tap
				// sound plays even in bonus mode.
				if (bonusModeOn && audioModel.tapBallInBonus != null) {
					audioModel.Play(audioModel.tapBallInBonus, 0f);
				} else {
					audioModel.Play(audioModel.tapBall, 0f);
				}
				silenceSwitcherSFX = false;
				skipTargetAdvance = false;
				// lastTarget is advanced before moving, so the following search and any continue
				// start from this target.
				lastTarget = nextTarget;
				nextTargetPos = getTargetForItem(nextTarget);
				if (recolorTrail) {
					activeBall.updateTrailColor();
					if (aimFXParticles != null) {
						aimFXParticles.Clear();
					}
				}

				//Turn components off per tap
				if (hideAimLineOnTap && aimLine != null) {
					aimLine.enabled = false;
					aimLineTime = 0f;
				}

				//Move to next target
				activeBall.moveTo(this, nextTargetPos, 0.0f, ColorBall.BallState.Resting, true);

				return true; //Make it swing
			}
		}
		return false;
	}
	
	/// <summary>
	/// Prefers the live level layout and falls back to the level editor's organizer, returning null
	/// when neither exists.
	/// </summary>
	private Tether.LevelItem findNextItem() {
		Tether.LevelItem nextItem = null;
		ILevelItemManager manager = null;
		if (LevelLayoutModel.Instance != null) {
			manager = LevelLayoutModel.Instance;
		} else if (LevelEditorOrganizer.Instance != null) {
			manager = LevelEditorOrganizer.Instance;
		}
		if (manager != null) {
			var searchItem = lastTarget;
			// Walks forward from lastTarget, skipping items that are neither launch items nor end
			// items, and stops at the first match or when the manager returns null.
			do {
				searchItem = manager.getNextItem(searchItem);
				if (searchItem == null) break;
				if (searchItem is LevelItemLaunch || searchItem is Tether.LevelItemEnd) {
					nextItem = searchItem;
				}
			} while (nextItem == null);
			if (nextItem != null) {
				return nextItem;
			}
		}
		return null;
	}
	
	public void moveComplete(ColorBall ball) {
	}
	
	/// <summary>
	/// The ball's own target is replaced by nextTargetPos every time, and true is returned in every
	/// case.
	/// </summary>
	public bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos) {
		targetPos = nextTargetPos;
		return true;
	}
	
	//Here's the fun
	public override void itemSpawning(GameSessionColorSwitch game, Tether.Collectible item) {
		if (item.type != Tether.Collectible.Type.Star) {
			return;
		}
		if (bonusModeOn) {
			item.setOverrideItem(prefabPool.getInstance(bonusModeStarCollectPrefab));
		} else if (item.allowBonusUpgrade) {
			if (GameModeModel.isEndless(AppModel.ActiveMode)) {
				if (game == null || game.score >= bonusModeEndlessStart) {
					if (bonusModeChance > RandomModel.Range(0, 101)) {
						// This stars makes GLIMMERS appear.
						item.setOverrideType(Tether.Collectible.Type.LaunchBonusTrigger);
						item.setOverrideItem(prefabPool.getInstance(bonusModeTriggerStarPrefab));
					}
				}
			} else {
				if (AppModel.ActiveLevel >= bonusModeLevelStart) {
					if (bonusModeChance > RandomModel.Range(0, 101)) {
						// This stars makes GLIMMERS appear.
						item.setOverrideType(Tether.Collectible.Type.LaunchBonusTrigger);
						item.setOverrideItem(prefabPool.getInstance(bonusModeTriggerStarPrefab));
					}
				}
			}
		} else if (item.collectCount == 1) {
			var starSchedule = applyStarSchedule(true);
			if (starSchedule != null) {
				// The static flag is raised only for the duration of this one override call.
				Tether.Collectible.isOverriding = true;
				item.gameObject.name = "overridden";
				item.setOverrideItem(prefabPool.getInstance(starSchedule), true);
				Tether.Collectible.isOverriding = false;
			}
		}
	}

	/// <summary>
	/// Launch nodes and bonus triggers depend only on availability, bypassing the base class
	/// checks.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
			case Tether.Collectible.Type.LaunchNode:
			case Tether.Collectible.Type.LaunchBonusTrigger:
				return item.isAvailable();
		}
		return base.canCollectItem(game, item, withBall, withPaddle);
	}
	
	public override bool collectItem(GameSessionColorSwitch game, Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		
		var processed = true; //If we processed the item, let's not do anything more
		// A star overridden into a bonus trigger starts bonus mode here; processed then turns
		// false, so the Star case below skips the bonus star sound for that same star.
		if (item.overrideType && item.typeOverride == Tether.Collectible.Type.LaunchBonusTrigger && !bonusModeOn) {
			bonusModeStart();
			processed = false;
		}
		
		switch (item.type) {
			case Tether.Collectible.Type.Star:
				if (processed && bonusModeOn) {
					audioModel.Play(audioModel.bonusModeStar, 0.0f);
					processed = false;
				}
				break;
			case Tether.Collectible.Type.LaunchNode: // Were done with the circle
				// The node belongs to a launch obstacle up its hierarchy; consuming it and
				// tracking from lastTarget moves the aim and camera on to the item after the one
				// just reached.
				LevelItemLaunch obstacle = item.gameObject.GetComponentInParent<LevelItemLaunch>();
				if (obstacle != null) {
					obstacle.consumeObstacle();
				}
				trackNextItem(null, true);
				break;
			case Tether.Collectible.Type.LaunchBonusTrigger: // This is the glimmer star
				bonusModeStart();
				audioModel.Play(audioModel.bonusTrigger, 0f);
				processed = false;
				break;
			case Tether.Collectible.Type.ColorSwitch:
				// Color switches report collection only after the player has tapped since the last
				// reset or continue.
				return !silenceSwitcherSFX;
			default:
				break;
		}
		
		return true;
	}

	public override int getCollectibleCount(Tether.Collectible item) {
		// In bonus mode every collectible counts double, e.g. a collect count of 3 gives 6.
		var multiplier = bonusModeOn ? 2 : 1;
		return multiplier * item.getCollectCount();
	}

	public override void itemCollected(Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
			case Tether.Collectible.Type.LaunchNode:
				getSafeParameters(item);
				break;
			case Tether.Collectible.Type.ColorSwitch:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Records the restart point that continueGame resumes from, with the color chosen when that
	/// item was tracked.
	/// </summary>
	private void getSafeParameters(Tether.LevelItem item) {
		lastCollectedItem = item;
		lastSafePos = item.transform.position;
		lastSafeColor = nextSafeColor;
	}

	/// <summary>
	/// Uses forceItem when given, otherwise searches from lastTarget; if nothing is found,
	/// nextAimTransform keeps its previous value. The star timer and a new random camera tilt
	/// within cameraAngleRange are applied only when timeOutStar is true.
	/// </summary>
	private void trackNextItem(Tether.LevelItem forceItem = null, bool timeOutStar = true) {
		gameCamera.clearSecondaryTargets();
		var item = forceItem != null ? forceItem : findNextItem();
		if (item != null) {
			if (item is LevelItemLaunch) {
				LevelItemLaunch itemL = (LevelItemLaunch)item;
				gameCamera.addSecondaryTarget(itemL.targetNode);
				if (timeOutStar) {
					itemL.beginStarTimer();
				}
				nextAimTransform = itemL.targetNode;
			} else if (item is Tether.LevelItemEnd) {
				Tether.LevelItemEnd itemE = (Tether.LevelItemEnd)item;
				nextAimTransform = itemE.finishLine;
				gameCamera.addSecondaryTarget(nextAimTransform);
			}
			nextSafeColor = item.endlessForceSwitch;
		}
		if (timeOutStar) {
			var rand = RandomModel.Range(cameraAngleRange.x, cameraAngleRange.y);
			gameCamera.setTargetAngle(rand);
		}
	}
	
	//Basically, as long as there's a target and a ball, aim FX and aim line
	//can update. It's allowed to lose all its targets or its ball between
	//levels or whatever game mode lifecycle changing things, however
	private void updateAimFX() {
		if (activeBall == null) {
			return;
		}
		if (aimFXParent == null || activeBall.getState() == ColorBall.BallState.MovingToPoint) {
			clearParticles = true;
			aimFXTime = 0f;
			return;
		}
		if (!useAimFX) {
			aimFXParent.Deactivate();
			return;
		}
		if (nextAimTransform == null) {
			aimFXParent.Deactivate();
		} else {
			aimFXParent.Activate();
			
			aimFXStart = activeBall.mTransform.position;
			aimFXEnd = nextAimTransform.position;
			Vector3 aimDir = nextAimTransform.position - activeBall.mTransform.position;
			// Near-zero directions are skipped so normalizing never produces a meaningless vector;
			// the effect faces the camera with its up axis along the aim.
			if (aimDir.sqrMagnitude > Mathf.Epsilon) {
				Vector3 targetDir = aimDir.normalized;
				aimFXParent.transform.LookAt(gameCamera.transform, targetDir);
			}
			
			if (aimFXParticles != null) {
				if (clearParticles) {
					clearParticles = false;
					aimFXParticles.Clear();
				}
				var main = aimFXParticles.main;
				main.startColor = activeBall.sprite.color;
			}
		}
		updateAimFXPosition();
	}
	
	/// <summary>
	/// Time wraps every aimFXCycle seconds, and the eased fraction is mapped into aimFXMinMax; with
	/// the default range 0 to 0.8, an eased 0.5 places the effect 0.4 of the way from ball to
	/// target.
	/// </summary>
	private void updateAimFXPosition() {
		aimFXTime += TimeModel.Instance.deltaTime();
		float cyclePct = aimFXTime % aimFXCycle;
		float pct = Mathf.Clamp01(Anim.getPct(cyclePct, aimFXCycle, aimFXMode));
		aimFXParent.transform.position = Vector3.Lerp(aimFXStart, aimFXEnd, Mathf.Lerp(aimFXMinMax.x, aimFXMinMax.y, pct));
	}
	
	private void updateAimLine() {
		if (activeBall == null) {
			return;
		}
		// While the ball travels, the reveal timer is reset so the line grows again from the ball
		// once it settles.
		if (aimLine == null || activeBall.getState() == ColorBall.BallState.MovingToPoint) {
			aimLineNeedsUpdate = true;
			aimLineTime = 0f;
			return;
		}
		if (!useAimLine) {
			aimLine.enabled = false;
			return;
		}
		if (nextAimTransform == null) {
			aimLine.enabled = false;
			aimLineNeedsUpdate = true;
		} else {
			aimLine.enabled = true;
			
			float pct = 1f;
			aimLineTime += TimeModel.Instance.deltaTime();
			// During the first aimLineTimeMax seconds the line's end grows eased from the ball
			// toward the target; after that pct stays 1 and the line reaches the target.
			if (aimLineTime < aimLineTimeMax) {
				aimLineNeedsUpdate = true;
				pct = Anim.getPct(aimLineTime, aimLineTimeMax, aimLineMode);
			}
			
			if (aimLineNeedsUpdate) {
				int aimLineSegments = aimLine.positionCount;
				Vector3 startPos = activeBall.mTransform.position;
				Vector3 endPos = nextAimTransform.position;
				endPos = Vector3.Lerp(startPos, endPos, pct);
				
				if (aimLine.positionCount == 2) {
					aimLine.SetPosition(0, startPos);
					aimLine.SetPosition(1, endPos);
				} else {
					// Point i sits at i / count, so the last point never reaches the end; with 5
					// points and the default range 0 to 0.8, they land at 0, 0.16, 0.32, 0.48 and
					// 0.64 of the way.
					for (int i = 0; i < aimLineSegments; i++) {
						float linePct = Mathf.Clamp01(i / (float)aimLineSegments);
						aimLine.SetPosition(i, Vector3.Lerp(startPos, endPos, Mathf.Lerp(aimFXMinMax.x, aimFXMinMax.y, linePct)));
					}
				}
				
				Color c = activeBall.sprite.color;
				var g = aimLine.colorGradient;
				if (g != null) {
					// Every cached color key takes the ball's color while the gradient's alpha
					// keys are kept.
					if (aimLineColors == null) {
						aimLineColors = g.colorKeys;
					}
					if (!c.Equals(g.colorKeys[0])) {
		                for (int i = 0; i < aimLineColors.Length; i++) {
		                    aimLineColors[i].color = c;
		                }
		                g.SetKeys(aimLineColors, g.alphaKeys);
						aimLine.colorGradient = g;
					}
				} else {
					// Without a gradient, the line runs from the ball's color to the same color
					// fully transparent.
					aimLine.startColor = c;
					aimLine.endColor = c.alpha(0f);
				}
			}
		}
	}
	
	//star is now a chompie
	//handle him missing and going away
	//so eated!
	public void starMissed(LevelItemLaunch item, Tether.Collectible col) {
		// A star still available when its launch item reports it missed is used up with a poof
		// effect, so it can no longer be collected.
		if (col.isAvailable()) {
			col.consumeItem();
			FX.instance.spawnStarPoof(col.mTransform.position);
		}
	}
	
	//Start the timer for bonus mode (always increment)
	//Also start bonus mode if it's not on
	private void bonusModeStart() {
		// Every call pushes the end time to now plus bonusModeDuration, e.g. with 5 seconds a
		// trigger at 12 ends at 17, and another at 15 moves it to 20; only the first call while
		// off does the setup below.
		bonusModeTimeEnd = bonusModeDuration + TimeModel.Instance.timeSinceLoad();
		if (bonusModeOn) {
			return;
		}
		bonusModeOn = true;
		
		//Activate trail and override stars
		if (bonusModeFX == null) {
			if (bonusModeFXPrefab != null) {
				bonusModeFX = GameObject.Instantiate(bonusModeFXPrefab) as GameObject;
			}
		} else if (bonusModeFX != null) {
			bonusModeFX.Activate();
		}
		
		// Upgradable stars lose their overrides first, so the loop below can give every available,
		// unoverridden star the bonus sprite.
		Tether.Collectible.clearAllOverrides(delegate(Tether.Collectible item) {
			return item.allowBonusUpgrade;
		});
		
		foreach (var star in Tether.Collectible.ActiveSpawners) {
			if (star.type == Tether.Collectible.Type.Star && star.isAvailable() && star.itemOverride == null) {
				star.setOverrideItem(prefabPool.getInstance(bonusModeStarCollectPrefab));
			}
		}

		// Swapping Music Clips and Trigger Sound
		if (audioModel.bonusModeMusic != null) {
			if (AudioController.instance != null) {
				AudioController.instance.PauseMusic();
			}
			audioModel.PlayLoop(audioModel.bonusModeMusic, true);
		}
		audioModel.Play(audioModel.bonusTrigger, 0.0f);
		AudioModel.TriggerImpact(AudioModel.Impact.Heavy);
	}
	
	//Shut down bonus mode if it's going
	private void bonusModeStop() {
		// Safe to call repeatedly, since reset, endGame, continueGame and the timer all call it;
		// music is restored only if the bonus loop is still playing.
		if (!bonusModeOn) {
			return;
		}
		bonusModeOn = false;

		if (bonusModeFX != null) {
			bonusModeFX.Deactivate();
		}

		//Quiet music
		if (audioModel.bonusModeMusic != null && audioModel.bonusModeMusic.isPlaying) {
			audioModel.StopLoop(audioModel.bonusModeMusic, true);
			if (AudioController.instance != null) {
				AudioController.instance.ResumeMusic();
			}
		}
		
		// Clearing the overrides returns upgradable stars, including unused bonus triggers, to
		// their normal form.
		Tether.Collectible.clearAllOverrides(delegate(Tether.Collectible item) {
			return item.allowBonusUpgrade;
		});
	}
	
	//Check to see if we should be in bonus mode
	private void updateBonusMode() {
		// Bonus mode ends on the first late update after the clock passes bonusModeTimeEnd.
		if (!bonusModeOn) {
			return;
		}
		var diff = TimeModel.Instance.timeSinceLoad();
		if (diff > bonusModeTimeEnd) {
			bonusModeStop();
		}
	}
}
