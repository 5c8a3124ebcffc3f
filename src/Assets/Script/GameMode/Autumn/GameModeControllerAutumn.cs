/*
 * Runs a side-scrolling mode in which holding a drag gives the ball thrust and releasing cuts it,
 * while the camera follows the ball along a ray. Setup installs a horizontal stacking layout and
 * pushes one obstacle buffer into whichever level manager exists, picks the start and end items
 * from the spawned obstacles, and places level titles on them. Each managed update recycles a ring
 * of background objects ahead of the camera and moves the background effects parent with the ball.
 * Collecting a color switch records a safe position and color, which continueGame uses to respawn
 * the ball before re-anchoring the camera and backgrounds.
 */
using UnityEngine;
using System.Collections;
using Tether;
using Tether.UI;

public class GameModeControllerAutumn : GameModeController, IManagedUpdate {
	/// <summary>
	/// Static reference assigned in setupLayoutDelegate, so it points at whichever controller ran
	/// that method last.
	/// </summary>
	public static GameModeControllerAutumn instance;
	
	[Header("Camera Settings")]
	public float cameraFieldWidth = 6f;
	public Vector2 cameraOffsets = new Vector2(0, 0);
	/// <summary>
	/// Direction of the camera tracking ray; it starts pointing right, is replaced by each
	/// camera-tracking trigger the ball enters, and is reused whenever the ray is reset.
	/// </summary>
	private Vector2 cameraDir = Vector2.right;

	[Header("Audio")]
	public ModeAudioModelClassic audioModel;

	public Vector2 lastCameraOffset = Vector2.zero;

	private LevelItemStartLeftPivot startItemAutumn;

	/// <summary>
	/// Base value for the in-range buffer computed in setupCameraBuffer; in endless modes half the
	/// visible camera width is subtracted from it first.
	/// </summary>
	public float obstacleCameraBuffer = 0f;

	public GameObject tutorialParent;
	public GameObject modeTutorialPrefab;
	[Header("Tutorial")]
	public bool forceTutorial;

	/// <summary>
	/// Set in activate only for display level 0 of a non-endless mode, and makes viewTutorial spawn
	/// the tutorial.
	/// </summary>
	private bool firstLevel;

	[Header("Background Prefabs")]
	public GameObject[] activeBackgrounds;
	/// <summary>
	/// Widths matched by index with activeBackgrounds; both layout methods read the two arrays with
	/// the same index, and setupBackgrounds only logs a length mismatch.
	/// </summary>
	public float[] backgroundSizes;
	public float backgroundBuffer = 5;
	/// <summary>
	/// Index of the leftmost background in the ring; activeBGPos is its right edge x, the threshold
	/// updateBackgrounds compares with the camera's left bound.
	/// </summary>
	private int activeBG;
	private float activeBGPos;
	private float activeBGSize;

	public float backgroundFXAngleTime = 0.1f;

	[Tooltip("0 = No fade; 1 = instant transition")]
	public float backgroundFadeRate = 0.08f;
	public float backgroundMaxAlpha = 0.5f;
	[Header("Background FX")]
	private Transform backgroundFXParent;
	private bool fadeInBGFX;
	private float bgFXAlpha;

	[Header("Jump FX")]
	public GameObject jumpFXDefault;

	[Header("Input Controls")]
	public bool sideJumpUseScreenSpace;

	/// <summary>
	/// Cleared on reset; while true, shouldKillTriggerDeath returns false.
	/// </summary>
	private bool ignoreKillTriggers;

	/// <summary>
	/// Reusable result buffer for OverlapCircleNonAlloc, so each overlap query reports at most
	/// eight colliders.
	/// </summary>
	private Collider2D[] hitCastResults;

	private LevelItemEndHorizontal endItemHorizontal;

	/// <summary>
	/// The layout delegate must exist before setupCameraBuffer runs, because the buffer is written
	/// into it only when it is a LevelLayoutDelegateStackHorizontal.
	/// </summary>
	public override void setupLayoutDelegate() {
		instance = this;
		layoutDelegate = new LevelLayoutDelegateStackHorizontal();

		setupCameraBuffer();
		
	}

	private void setupCameraBuffer() {
		float buffer = 0f;
		if(GameModeModel.isEndless(AppModel.ActiveMode)) {
			if(gameCamera != null) {
				Vector2 cameraBounds = gameCamera.getVisibleBoundsHorizontal();
				// Endless buffer is obstacleCameraBuffer minus half the visible width, floored at
				// 1: with 8 and bounds -3..3 it is 5, with 3 it becomes 1. Without a camera it
				// stays 0.
				buffer = obstacleCameraBuffer - (cameraBounds.y - cameraBounds.x) / 2f >= 1f ? obstacleCameraBuffer - (cameraBounds.y - cameraBounds.x)/2f : 1f;
			}

		} else {
			// Non-endless modes use the raw buffer, clamped to at least 1.
			buffer = obstacleCameraBuffer >= 1f ? obstacleCameraBuffer : 1f;
		}

		if(layoutDelegate is LevelLayoutDelegateStackHorizontal) {
			LevelLayoutDelegateStackHorizontal del = (LevelLayoutDelegateStackHorizontal) layoutDelegate;
			del.obstacleCameraBuffer = buffer;
		}

		// The level layout model takes priority; the editor organizer receives the buffer only
		// when no layout model instance exists.
		if(LevelLayoutModel.Instance != null) {
			LevelLayoutModel.Instance.inRangeBuffer = buffer;
		} else if(LevelEditorOrganizer.Instance != null) {
			LevelEditorOrganizer.Instance.inRangeBuffer = buffer;
		}
	}

	/// <summary>
	/// Backgrounds are laid out and the pool warmed after base activation; the hit buffer is
	/// allocated once and kept, and viewTutorial runs last because it reads firstLevel.
	/// </summary>
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate(newDel, cam);
		setupBackgrounds();
		warmupPrefabs();
		
		if(hitCastResults == null) {
			hitCastResults = new Collider2D[8];
		}
		
		if(AppModel.ActiveDisplayLevel == 0 && !GameModeModel.isEndless(AppModel.ActiveMode)) {
			firstLevel = true;
		}
		viewTutorial();
	}

	public override void setupStartItem(GameObject obstacleParent) {
		startItem = null;
		endItem = null;
		// Only the first LevelItemStart under the parent is used, together with its
		// endlessForceSwitch as start color; the loop breaks after one item.
		LevelItemStart[] candidates = obstacleParent.GetComponentsInChildren<LevelItemStart>();
		if(candidates != null) {
			foreach(LevelItemStart c in candidates) {
				startItem = c;
				startColor = c.endlessForceSwitch;
				break;
			}
		}
		// The typed reference lets reset reactivate the start item and endlessLevelReset call
		// colorCorrection on it.
		if(startItem is LevelItemStartLeftPivot) {
			startItemAutumn = (LevelItemStartLeftPivot) startItem;
		} else {
			startItemAutumn = null;
		}

		// Takes the first horizontal end item; if none is found, the field keeps its previous
		// value.
		LevelItemEndHorizontal[] candidates2 = obstacleParent.GetComponentsInChildren<LevelItemEndHorizontal>();
		if(candidates2 != null) {
			foreach(LevelItemEndHorizontal e in candidates2) {
				endItemHorizontal = e;
				break;
			}
		}
	}

	public override void endlessLevelReset() {
		base.endlessLevelReset();

		if(startItemAutumn != null) {
			startItemAutumn.colorCorrection();
		}
	}

	public override void updateModeTitles() {
		// Endless: both existing titles are hidden and a new endless title with empty text is
		// placed at the start item, then hidden at once if a tutorial exists.
		if(GameModeModel.isEndless(AppModel.ActiveMode)) {
            if(modeTitleStart != null) modeTitleStart.gameObject.Deactivate();
			if(modeTitleEnd != null) modeTitleEnd.gameObject.Deactivate();

			if(endlessTitlePrefab != null) {
				GameObject go = (GameObject) Object.Instantiate(endlessTitlePrefab);
                modeTitleStart = go.GetComponent<ModeTitleView>();
				modeTitleStart.show(string.Empty, 0);
				if(startItem != null) {
					startItem.hideTitle();
                    modeTitleStart.transform.position = startItem.getTitlePosition();
				}

				if(tutorialParent != null) {
                    modeTitleStart.gameObject.Deactivate();
				}
			}
		} else if(levelTitlePrefab != null) {
			// Levels: start and end titles show the mode name and display level, and the end title
			// is placed at the horizontal end item.
			if(showTitleStart) {
				GameObject go = (GameObject) Object.Instantiate(levelTitlePrefab);
                modeTitleStart = go.GetComponent<ModeTitleView>();
                modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
				if(startItem != null) {
					startItem.hideTitle();
                    modeTitleStart.transform.position = startItem.getTitlePosition();
				}

				if(tutorialParent != null) {
                    modeTitleStart.gameObject.Deactivate();
				}
			} else if(this.modeTitleStart != null) {
                modeTitleStart.gameObject.Deactivate();
			}

			if(showTitleEnd) {
				GameObject go = (GameObject)Object.Instantiate(levelTitlePrefab);
                modeTitleEnd = go.GetComponent<ModeTitleView>();
                modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
				if(endItemHorizontal != null) { 
					modeTitleEnd.transform.position = endItemHorizontal.getTitlePosition();
				}
			} else if(this.modeTitleEnd != null) {
                modeTitleEnd.gameObject.Deactivate();
			}
		}
	}

	private void setupBackgrounds() {
		// A length mismatch is only logged and setup continues.
		if(backgroundSizes.Length != activeBackgrounds.Length) {
			Debug.LogFormat("ERROR: Mismatches background sizes Background[{0}] vs Sizes[{1}]", activeBackgrounds.Length, backgroundSizes.Length);
		}
		activeBG = 0;
		this.placeBackgrounds(activeBG, 0f);
	}

	/// <summary>
	/// When the leading background's right edge comes within backgroundBuffer of the camera's left
	/// bound, the ring advances one step. Sizes 10 at 0, 10, 20 with buffer 5: once the left bound
	/// reaches 5, index 1 is laid from 10, giving 10, 20 and 30, and the threshold becomes 20.
	/// </summary>
	private void updateBackgrounds() {
		Vector2 cameraBounds = gameCamera.getVisibleBoundsHorizontal();
		if(activeBGPos <= cameraBounds.x + backgroundBuffer) {
			activeBG = (activeBG + 1) % activeBackgrounds.Length;
			placeBackgrounds(activeBG, activeBGPos);
		}
	}

	/// <summary>
	/// Lays the backgrounds end to end to the right from startPos in ring order from startIndex,
	/// with y and z set to zero.
	/// </summary>
	private void placeBackgrounds(int startIndex, float startPos) {
		float nextPos = startPos;
		int size = activeBackgrounds.Length;
		for(int i = 0; i < size; i++) {
			int index = (startIndex + i) % size;
			activeBackgrounds[index].transform.position = Vector3.right * nextPos;
			nextPos += backgroundSizes[index];
		}

		activeBGSize = backgroundSizes[startIndex];
		activeBGPos = activeBackgrounds[startIndex].transform.position.x + activeBGSize;
	}

	/// <summary>
	/// Lays the ring in array order, starting one first-background width left of the camera x and
	/// keeping each background's y; the threshold is taken from background 0.
	/// </summary>
	private void resetBackgroundPositionToCamera(ColorSwitchCamera cam) {
		Vector3 camPos = cam.transform.position;
		float nextPos = camPos.x;
		int size = activeBackgrounds.Length;
		if(backgroundSizes.Length > 0) {
			nextPos = camPos.x - backgroundSizes[0];
		}
		for(int i = 0; i < size; i++) {
			int index = (i) % size;
			activeBackgrounds[index].transform.position = new Vector3(nextPos, activeBackgrounds[index].transform.position.y, 0);
			nextPos += backgroundSizes[index];
		}

		activeBGSize = backgroundSizes[0];
		activeBGPos = activeBackgrounds[0].transform.position.x + activeBGSize;
	}

	protected override void warmupPrefabs() {
		base.warmupPrefabs();

		// Two jump effect instances are pooled ahead of use.
		prefabPool.warmup(jumpFXDefault, 2);
	}

	/// <summary>
	/// Instantiates each FX prefab under this transform, keeping local transform values; the first
	/// one becomes backgroundFXParent, which the fade and clear methods require.
	/// </summary>
	public override void spawnFXPrefabs() {
		if(fxPrefabs != null) {
			if(fxPrefabs.Length > 0) {
				for(int i = 0; i < fxPrefabs.Length; i++) {
					GameObject go = (GameObject) Object.Instantiate(fxPrefabs[i]);
					go.transform.SetParent(transform, false);

					if(backgroundFXParent == null) {
						backgroundFXParent = go.transform;
					}
				}
			}
		}
	}

	/// <summary>
	/// Base reset runs first, then backgrounds are relaid from index 0 at x 0, trail alpha is
	/// zeroed and the start item is reactivated.
	/// </summary>
	public override void reset() {
		base.reset();
		this.setupBackgrounds();
		this.clearBackgroundParticles();

		if(startItemAutumn != null) {
			GameObject startGO = startItemAutumn.gameObject;
			startGO.Activate();
		}

		ignoreKillTriggers = false;
	}

	public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject) {
		return !ignoreKillTriggers;
	}
	
	/// <summary>
	/// Color-switch collectibles on the obstacle layer within radius 1 of the ball are despawned
	/// and stop auto-spawning; a left-pivot item also disables switchers within ball size plus 0.5.
	/// </summary>
	private void clearNearestSwitcher(LevelItem fromItem) {
		Vector3 ballPos = activeBall.getPosition();
		Vector2 origin = new Vector2(ballPos.x, ballPos.y);
		float radius = 1f;
		
		int maskIn = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
		
		int hitCnt = Physics2D.OverlapCircleNonAlloc( origin, radius, hitCastResults, maskIn );
		if(hitCnt > 0) {
			
			for(int i = 0; i < hitCnt; i++) {
				Collider2D hit = hitCastResults[i];
				CollectibleTrigger trigger = hit.GetComponent<CollectibleTrigger>();
				if(trigger != null) {
					Collectible col = trigger.parent;
					if(col.type == Collectible.Type.ColorSwitch) {
						col.despawnItem();
						col.autoSpawn = false;
					}
				}
			}
		}
		
		//Disable the switchers of the given obstacle that are near the ball
		if(fromItem != null) {
			float nearDist = 0.5f;
			if(fromItem is LevelItemLeftPivot) {
				((LevelItemLeftPivot) fromItem).disableSwitcherNear( activeBall.getPosition(), activeBall.getSize() + nearDist);
			}
		}
	}
	
	/// <summary>
	/// Walks manager.getNextItem from the given item until it finds a LevelItemLeftPivot or
	/// LevelItemEnd; it returns null when the list ends or no manager exists.
	/// </summary>
	private LevelItem findNextItem(LevelItem fromItem) {
		LevelItem nextItem = null;
		ILevelItemManager manager = null;
		if(LevelLayoutModel.Instance != null) {
			manager = LevelLayoutModel.Instance;
		} else if(LevelEditorOrganizer.Instance != null) {
			manager = LevelEditorOrganizer.Instance;
		}
		if(manager != null) {
			//Keep searching until we either reach the end or some new pivot
			LevelItem next = fromItem;
			do {
				next = manager.getNextItem(next);
				if(next == null) {
					break;
				}
				
				if(next is LevelItemLeftPivot || next is LevelItemEnd) {
					nextItem = next;
				}
				
			} while (nextItem == null);
			
			if(nextItem != null) {
				return nextItem;
			}
		}

		return null;
	}

	/// <summary>
	/// The custom width is set before updateBoundaries; tracking then follows a ray from the ball,
	/// or from the origin when there is no ball.
	/// </summary>
	public override void assignCamera(ColorSwitchCamera cam) {
		base.assignCamera(cam);
		
		gameCamera.enableBoundary(false);
		gameCamera.enableKill();
		gameCamera.setCustomWidth(cameraFieldWidth);
		gameCamera.updateBoundaries();
		gameCamera.rayOffsets = new Vector3(cameraOffsets.x, cameraOffsets.y, 0);
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);
		if(activeBall != null) {
			gameCamera.setTrackingRay(activeBall.getPosition(), cameraDir);
		} else {
			gameCamera.setTrackingRay(Vector3.zero, cameraDir);
		}
	}

	private void viewTutorial() {
		if(modeTutorialPrefab != null) {
			// The tutorial spawns when forced, when checkCheckpoint returns false for Autumn, or
			// on the first level.
			if(forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Autumn, true) || this.firstLevel) {
				this.tutorialParent = (GameObject) GameObject.Instantiate(modeTutorialPrefab);
			}
		}
	}

	private void setDefaultCamera() {
		// Uses lastCameraOffset as the ray origin in place of the ball position.
		gameCamera.setTrackingRay( lastCameraOffset, cameraDir);
	}

	public override void trackBall(bool firstBall) {
		base.trackBall(firstBall);
		
        activeBall.setResting();
        activeBall.enableModeTrail(true);
	}

	public void ballEnteredCameraTracking(ColorBall ball, TriggerCameraTracking trigger) {
		// The trigger's direction replaces cameraDir, and the ray is re-anchored at the ball.
		cameraDir = trigger.getDirection();
		gameCamera.setTrackingRay( ball.getPosition(), cameraDir);
	}

	public void ballExitedCameraTracking(ColorBall ball, TriggerCameraTracking trigger) {
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		//Depending on collectable, check if it should update our current save values or not
		switch(item.type) {
			case Collectible.Type.Star:
				break;
			case Collectible.Type.ColorSwitch:
				if(item.itemParent != null) {
					lastCollectedItem = item.itemParent;
				} else {
					lastCollectedItem = item;
				}

				lastSafePos = new Vector3(lastCollectedItem.transform.position.x + (lastCollectedItem.size / 2f), lastCollectedItem.transform.position.y, lastCollectedItem.transform.position.z);
				lastSafeColor = activeBall.colorType;
				break;
		}
	}

	/// <summary>
	/// Order matters: the ball rejoins the active list, switchers near the safe item are cleared
	/// before the teleport, the ball is restored, then the camera snaps and backgrounds are relaid
	/// around it.
	/// </summary>
	public override void continueGame(LevelItem hitObstacle) {
		LevelItem.resetAllOnContinue();
		if(!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}

		//Check last safe obstacle first
		LevelItem search = lastCollectedItem;
		// Without a collected switch, the obstacle that was hit is searched instead.
		if(search == null) {
			search = hitObstacle;
		}

		this.clearNearestSwitcher(search);

        activeBall.setColor(lastSafeColor);
        activeBall.teleport (lastSafePos);
        activeBall.setResting ();
        activeBall.enableModeTrail(true);
        activeBall.startSimulation();

		this.clearBackgroundParticles();

		this.updateBackgrounds();

		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.mTransform.position);
		if(activeBall != null) {
			gameCamera.setTrackingRay(activeBall.getPosition(), cameraDir);
		} else {
			gameCamera.setTrackingRay(Vector3.zero, cameraDir);
		}

		this.resetBackgroundPositionToCamera(gameCamera);
		
	}
	
	/// <summary>
	/// Thrust lasts while the drag is held; setting fadeInBGFX stops any running fade-out loop on
	/// its next frame.
	/// </summary>
	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		if(activeBall != null) {
			activeBall.setThrustActive(true);

            this.spawnTapFX(activeBall);

			activeBall.startSimulation();
		}

		this.fadeInBGFX = true;
		StartCoroutine(this.backgroundFadeIn());
		
		return true;
	}
	
	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		return true;
	}
	
	/// <summary>
	/// Clearing fadeInBGFX ends any fade-in loop and starts the fade-out.
	/// </summary>
	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		if(activeBall != null) {
			activeBall.setThrustActive(false);
		}

		this.fadeInBGFX = false;
		StartCoroutine(this.backgroundFadeOut());
		
		return true;
	}

	/// <summary>
	/// Each frame raises alpha and assigns a plain white gradient with that uniform alpha to every
	/// trail under the FX parent.
	/// </summary>
	private IEnumerator backgroundFadeIn() {
		ParticleSystem[] pss = backgroundFXParent.GetComponentsInChildren<ParticleSystem>();
		Gradient grad = new Gradient();
		
		while(this.fadeInBGFX && bgFXAlpha < this.backgroundMaxAlpha) {
			bgFXAlpha += this.backgroundFadeRate;
			grad.SetKeys(new GradientColorKey[] { 
				new GradientColorKey(Color.white, 0.0f), 
				new GradientColorKey(Color.white, 1.0f) 
			}, 
				new GradientAlphaKey[] { 
				new GradientAlphaKey(bgFXAlpha, 0.0f), 
				new GradientAlphaKey(bgFXAlpha, 1.0f) 
			});
			foreach(ParticleSystem ps in pss) {
				ParticleSystem.TrailModule trail = ps.trails;
				trail.colorOverTrail = grad;
			}

			yield return null;
		}
	}
	
	/// <summary>
	/// Stops once alpha is at or below zero, so it can pass it: 0.5 minus 0.08 six times is 0.02,
	/// and the seventh step gives -0.06.
	/// </summary>
	private IEnumerator backgroundFadeOut() {
		ParticleSystem[] pss = backgroundFXParent.GetComponentsInChildren<ParticleSystem>();
		Gradient grad = new Gradient();
		
		while(!this.fadeInBGFX && bgFXAlpha > 0) {
			bgFXAlpha -= this.backgroundFadeRate;
			grad.SetKeys(new GradientColorKey[] { 
				new GradientColorKey(Color.white, 0.0f), 
				new GradientColorKey(Color.white, 1.0f) 
			}, 
				new GradientAlphaKey[] { 
				new GradientAlphaKey(bgFXAlpha, 0.0f), 
				new GradientAlphaKey(bgFXAlpha, 1.0f) 
			});
			foreach(ParticleSystem ps in pss) {
				ParticleSystem.TrailModule trail = ps.trails;
				trail.colorOverTrail = grad;
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Sets alpha to zero at once, so the next fade-in starts from nothing.
	/// </summary>
	private void clearBackgroundParticles() {
		ParticleSystem[] pss = backgroundFXParent.GetComponentsInChildren<ParticleSystem>();
		Gradient grad = new Gradient();
		
		this.bgFXAlpha = 0f;
		grad.SetKeys(new GradientColorKey[] { 
			new GradientColorKey(Color.white, 0.0f), 
			new GradientColorKey(Color.white, 1.0f) 
		}, 
			new GradientAlphaKey[] { 
			new GradientAlphaKey(bgFXAlpha, 0.0f), 
			new GradientAlphaKey(bgFXAlpha, 1.0f) 
		});
		foreach(ParticleSystem ps in pss) {
			ParticleSystem.TrailModule trail = ps.trails;
			trail.colorOverTrail = grad;
		}
	}

	private void OnEnable() {
        // Registers for ManagedUpdate while enabled and unregisters on disable.
        ManagedUpdateController.registerUpdate(this);

    }

    private void OnDisable() {
        ManagedUpdateController.unregisterUpdate(this);
    }

    public void ManagedUpdate() {
        this.updateBackgrounds();
        this.updateBackgroundFX();
    }


    private void updateBackgroundFX() {
		if(backgroundFXParent == null) return;
		
		// The FX parent follows the ball's x plus the camera x offset, with y fixed at the y
		// offset.
		backgroundFXParent.transform.position = new Vector3( activeBall.getPosition().x + cameraOffsets.x, cameraOffsets.y, 0);
	}

	/// <summary>
	/// Kill is disabled and ball velocity zeroed, then thrust alternates half a second on with
	/// fade-in and half a second off with fade-out while autoTapActive holds; the loop ends if ball
	/// is null.
	/// </summary>
	public override IEnumerator autoTapRepeat(ColorBall ball){
        float autoTapRepeatTime = 0.5f;
        WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);
        autoTapActive = true;
        if(gameCamera!=null)
            gameCamera.disableKill();
        if(ball!=null)
            ball.mRB.velocity = Vector3.zero;
        while(autoTapActive){
            //glide
            if(ball!=null){
                activeBall.setThrustActive(true);

                this.spawnTapFX(activeBall);

                activeBall.startSimulation();
                this.fadeInBGFX = true;
                StartCoroutine(this.backgroundFadeIn());
                yield return tapWait;
                activeBall.setThrustActive(false);
                this.fadeInBGFX = false;
                StartCoroutine(this.backgroundFadeOut());
                yield return tapWait;
            }
            else{
                break;
            }
        }
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item) {
        // Spawning uses the standard handling unchanged.
        itemSpawningStandard(game, item);
    }
}
