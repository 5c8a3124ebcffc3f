/*
 * Runs a vertically stacked mode with no gaps between items. At the start of a game, color
 * switches above the ball are respawned and the first item's switcher is hidden. A coroutine
 * started in Start spawns background projectiles at random intervals and skips them while the game
 * is paused. A continue teleports the ball to the layout's safe location from the last safe color
 * switch, restores that color, respawns the switchers above the ball and despawns any color switch
 * overlapping it. isNewPositionFurther always returns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class GameModeControllerHalloween : GameModeController {
	[Header("Audio")]
	public ModeAudioModelClassic audioModel;
	
	
	[Header("Background Prefabs")]
	public ProjectileSpawner backgroundObjectSpawner;
	public bool useBackgroundObjectSpawner = false;
	/// <summary>
	/// Stops Start from launching a second spawn coroutine; the loop keeps running while this is
	/// true.
	/// </summary>
	private bool spawningObjects = false;
	private Collider2D[] hitCastResults = null;
	/// <summary>
	/// Toggled by pause and unpause; the coroutine keeps waiting but skips spawning while this is
	/// true.
	/// </summary>
	private bool isPaused = false;
	


	// MARK: - Touch
	public override bool tapStart(Vector2 inputPos) {
		if (base.tapStart(inputPos)) {
			audioModel.Play(audioModel.tapBall);
			return true;
		}
		return false;
	}

	// MARK: - Setup
	public override void activate (IGameControllerDelegate newDel, ColorSwitchCamera cam) {
		base.activate (newDel, cam);
		warmupPrefabs();
		if (hitCastResults == null) {
			hitCastResults = new Collider2D[8];
		}
	}
	public override void pause() {
		base.pause ();
		isPaused = true;
	}
	public override void unpause() {
		base.unpause ();
		isPaused = false;
	}
	public override void setupLayoutDelegate() {
		layoutDelegate = new LevelLayoutDelegateStackVertNoGap();
	}
	public override void beginGame() {
		base.beginGame();
		enableItemSwitchers();
		hideFirstSwitcher();
	}
	private void Start() {
		if (useBackgroundObjectSpawner && backgroundObjectSpawner != null && !spawningObjects) {
			spawningObjects = true;
			// A zero firingTime falls back to a delay range of 5 to 10 seconds.
			StartCoroutine(spawnBackgroundObjects(backgroundObjectSpawner.firingTime != Vector2.zero ? backgroundObjectSpawner.firingTime : new Vector2(5f, 10f)));
		}
	}
	private IEnumerator spawnBackgroundObjects(Vector2 delayTimes) {
		while (spawningObjects) {
			// A new delay is drawn for each spawn.
			float delayTime = RandomModel.Range(delayTimes.x, delayTimes.y);
			yield return new WaitForSeconds(delayTime);
			if (!isPaused) {
				backgroundObjectSpawner.spawnFromScreen(FireAngle.Random);
			}
		}
	}
	private void hideFirstSwitcher() {
		ILevelItemManager fromManager = null;
		if (LevelLayoutModel.Instance != null) {
			fromManager = LevelLayoutModel.Instance;
		} else if (LevelEditorOrganizer.Instance != null) {
			fromManager = LevelEditorOrganizer.Instance;
		}
		if (fromManager != null) {
			// Only the item directly after the start item has its switcher hidden.
			LevelItem firstAfter = fromManager.getNextItem(startItem);
			if (firstAfter != null) {
				firstAfter.hideSwitcher();
			}
		}
	}
	

	// MARK: - Gameplay Events
	public override void itemSpawning(GameSessionColorSwitch game, Collectible item) {
		itemSpawningStandard(game, item);
	}
	public override void continueGame(LevelItem hitObstacle) {
		
		//endless reset all pairs on continue
		LevelItem.resetAllOnContinue();
		if (!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}
		// Based on the position and item of the last safe color switch.
		Vector3 safePos = LevelLayoutModel.Instance.getSafeLocation(lastSafePos, lastCollectedItem);
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(safePos);
		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.mTransform.position);
		//enable all switchers past collected star
		enableItemSwitchers();
		//remove nearest obstacle switcher from initial hit
		clearNearestSwitcher(lastCollectedItem);
	}
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
		case Collectible.Type.Star:
			audioModel.Play(audioModel.collectStar);
			break;
		case Collectible.Type.ColorSwitch:
			// Only safe switches become the continue point and color.
			if (item.isSafe) {
				lastCollectedItem = item;
				lastSafeColor = activeBall.colorType;
				lastSafePos = item.transform.position;
			}
			break;
		default:
			//others are just ignored and despawned
			break;
		}
	}
	private void enableItemSwitchers() {
		Vector3 currentBallPos = activeBall.getPosition();
		foreach (Collectible switcher in Collectible.ActiveSpawners) {
			if (switcher.type == Collectible.Type.ColorSwitch) {
				// Only switchers whose collect point lies above the ball respawn; those below stay
				// as they are.
				if (switcher.getCollectPosition().y > currentBallPos.y) {
					switcher.spawnItem(false);
				}
			}
		}
	}
	private void clearNearestSwitcher(LevelItem fromItem) {
		Vector3 ballPos = activeBall.getPosition();
		Vector2 doublePos = new Vector2(ballPos.x, ballPos.y);
		// The overlap radius equals the ball's size, and the fromItem argument is not used.
		float circleRad = activeBall.getSize();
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
	}

	//MARK: - Endless
	public override bool isNewPositionFurther(Vector3 oldPos, Vector3 newPos) {
		return false; //up is all that matters
	}
	
}
