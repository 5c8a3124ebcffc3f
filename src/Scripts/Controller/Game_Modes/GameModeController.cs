using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

// The base of every game mode: the mode's ball, camera, layout and rules for taps, items and deaths.
// The game scene's controller activates the one mode that supports AppModel.ActiveMode.
public class GameModeController : MonoBehaviour, IModeEventGameDelegate
{
	/// <summary>
	/// Set by activate, so the mode activated last is the one held here.
	/// </summary>
	public static GameModeController activeGameMode;

	[Header("Modes")]
	public AppModel.Mode[] supportedModes;

	[Header("Ball")]
	public GameObject ballPrefab;
	public ColorBall activeBall;
	public List<ColorBall> activeBalls = new List<ColorBall>();

	[Header("Paddle")]
	public GameObject paddlePrefab;
	public ColorPaddle activePaddle;

	[Header("Level")]
	public LevelLayoutStyle layoutStyle = LevelLayoutStyle.StackVertical;
	public bool useCullingGroupRangeChecks;
	[Tooltip("Stars dropped by the mode, and how likely each is")]
	public StarScheduleEntry[] starSchedule = new StarScheduleEntry[0];

	[Header("Titles and tutorial")]
	public ModeTitleView modeTitleStart;
	public ModeTitleView modeTitleEnd;
	protected bool showTitleStart = true;
	protected bool showTitleEnd = true;
	public GameObject levelTitlePrefab;
	public GameObject endlessTitlePrefab;
	public GameObject modeTutorialPrefab;
	public bool forceTutorial;
	protected GameObject tutorialParent;
	public Transform UIParent;
	public GameObject[] fxPrefabs;

	[Header("Continue, when score and progress reach these")]
	public int endlessContinueMinScore = 5;
	[Tooltip("% of the top score")]
	public float endlessContinueScoreTarget = 50f;
	public int levelContinueMinScore = 1;
	[Tooltip("% of the level")]
	public float levelContinueScoreTarget = 50f;

	protected IGameControllerDelegate gameDelegate;
	protected ColorSwitchCamera gameCamera;
	protected LevelLayoutDelegate layoutDelegate;
	protected LevelCompositionDelegate compositionDelegate;
	protected PrefabPool prefabPool;

	protected LevelItemStart startItem;
	protected LevelItemEnd endItem;
	protected ColorModel.Preset startColor = ColorModel.Preset.None;

	// where and in which colour the ball was last safe, to continue from
	protected LevelItem lastCollectedItem;
	protected Vector3 lastSafePos;
	protected ColorModel.Preset lastSafeColor;

	[HideInInspector]
	public bool gameDone;
	protected bool gameActive;
	protected bool gameStarted;
	protected bool autoTapActive;
	private Coroutine autoTapRoutine;

	public bool supportsMode(AppModel.Mode whichMode)
	{
		// With no supportedModes set, the controller supports no mode.
		return supportedModes != null && System.Array.IndexOf(supportedModes, whichMode) >= 0;
	}

	#region Setup
	public virtual void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		// Subclass overrides run in this order: init, camera, layout, composition. The delegates
		// reach LevelLayoutModel only when it exists.
		activeGameMode = this;
		gameDelegate = newDel;
		gameDone = false;
		init();
		assignCamera(cam);
		setupLayoutDelegate();
		setupCompositionDelegate();
		if (LevelLayoutModel.Instance != null)
		{
			LevelLayoutModel.Instance.setLayoutDelegate(layoutDelegate);
			LevelLayoutModel.Instance.setCompositionDelegate(compositionDelegate);
		}
	}

	protected virtual void init()
	{
		// The pool is created once and kept across activations.
		if (prefabPool == null)
		{
			prefabPool = new PrefabPool(transform);
		}
	}

	public virtual void assignCamera(ColorSwitchCamera cam)
	{
		gameCamera = cam;
		gameCamera.enableKill();
	}

	public virtual void setupLayoutDelegate()
	{
		layoutDelegate = new LevelLayoutDelegateStackVert();
	}

	public virtual void setupCompositionDelegate()
	{
	}

	protected virtual void warmupPrefabs()
	{
		if (ballPrefab != null)
		{
			prefabPool.warmup(ballPrefab, 1);
		}
	}

	// finds the level's start (and end) among the spawned items
	public virtual void setupStartItem(GameObject obstacleParent)
	{
		// When no start item is found, startColor keeps its previous value.
		startItem = obstacleParent.GetComponentInChildren<LevelItemStart>();
		endItem = obstacleParent.GetComponentInChildren<LevelItemEnd>();
		if (startItem != null)
		{
			startColor = startItem.endlessForceSwitch;
		}
	}

	public virtual Vector3 getBallStartPosition()
	{
		if (startItem != null)
		{
			// ballOffset is local to the start item and is converted to world space.
			return startItem.transform.TransformPoint(startItem.ballOffset);
		}
		return Vector3.zero;
	}

	protected ColorBall spawnNewBall()
	{
		GameObject obj = prefabPool.getInstance(ballPrefab);
		ColorBall ball = obj.GetComponent<ColorBall>();
		ball.customize(CustomBallModel.Instance.getActiveBall());
		ball.Activate();
		// Every spawned ball is added to activeBalls.
		activeBalls.Add(ball);
		return ball;
	}

	// the first colour: the start item's, else the next item's forced switch
	protected virtual ColorModel.Preset getStartColorWithLookAhead()
	{
		// The result is stored in startColor, so the look-ahead runs at most once until startColor
		// is None again.
		if (startColor == ColorModel.Preset.None && LevelLayoutModel.Instance != null && startItem != null)
		{
			startColor = LevelLayoutModel.Instance.getNextColor(startItem);
		}
		return getStartColorNoLookAhead();
	}

	protected virtual ColorModel.Preset getStartColorNoLookAhead()
	{
		return ColorModel.instance.getRandomType(startColor == ColorModel.Preset.None ? ColorModel.Preset.Random : startColor, null, ColorModel.Preset.None);
	}
	#endregion

	#region Game flow
	public virtual void trackBall(bool firstBall)
	{
		// The ball is reused across games; the Contains check keeps activeBalls free of
		// duplicates.
		if (activeBall == null)
		{
			activeBall = spawnNewBall();
		}
		else
		{
			activeBall.Activate();
			if (!activeBalls.Contains(activeBall))
			{
				activeBalls.Add(activeBall);
			}
		}

		// Only the first ball resets the safe state; otherwise the ball keeps its place and
		// colour.
		if (firstBall)
		{
			lastCollectedItem = null;
			lastSafeColor = getStartColorWithLookAhead();
			activeBall.setColor(lastSafeColor);
			activeBall.teleport(getBallStartPosition());
			// Read after the teleport, so it is the real start position.
			lastSafePos = activeBall.getPosition();
		}

		activeBall.setResting();
		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.getPosition());
	}

	public virtual void beginGame()
	{
		// The ball is placed before the flags mark the game as running.
		trackBall(true);
		gameDone = false;
		gameActive = true;
		gameStarted = true;
	}

	// the ball jumps; false when the game takes no taps
	public virtual bool tapStart(Vector2 inputPos)
	{
		if (gameDone || activeBall == null)
		{
			return false;
		}
		if (activeBall.addForce())
		{
			// The effect plays only when addForce accepts the tap.
			spawnTapFX(activeBall);
			return true;
		}
		return false;
	}

	// the ball's tap effect, where the ball is, in its colour
	protected void spawnTapFX(ColorBall ball)
	{
		if (ball.tapFx == null)
		{
			return;
		}
		GameObject fx = prefabPool.getInstance(ball.tapFx);
		fx.transform.position = ball.getPosition();
		ball.recolorCustomBallTapFX(fx);
	}

	public virtual void endGame()
	{
		gameDone = true;
		gameActive = false;
		foreach (ColorBall ball in activeBalls)
		{
			ball.pause(true);
		}
	}

	public virtual void reset()
	{
		gameDone = false;
		// Stopping auto taps here keeps a finished level from tapping into the next game.
		stopAutoTap();
		// a freshly spawned level needs no reset, only one played before
		if (gameStarted && LevelLayoutModel.Instance != null)
		{
			LevelLayoutModel.Instance.Reset();
		}
	}

	public virtual void pause()
	{
		foreach (ColorBall ball in activeBalls)
		{
			ball.pause();
		}
	}

	public virtual void unpause()
	{
		foreach (ColorBall ball in activeBalls)
		{
			ball.unpause();
		}
	}

	public virtual void levelFailed()
	{
		endGame();
	}

	// the mode's part at the end of a level, before the game ends (it may still score)
	public virtual void levelComplete()
	{
	}

	// after the end of a level the ball jumps by itself
	public virtual void autoTapBall()
	{
		// Stopping first ensures only one auto-tap routine runs.
		stopAutoTap();
		autoTapRoutine = StartCoroutine(autoTapRepeat(activeBall));
	}

	public virtual IEnumerator autoTapRepeat(ColorBall ball)
	{
		WaitForSeconds tapWait = new WaitForSeconds(0.3f);
		autoTapActive = true;
		// The loop ends when stopAutoTap clears the flag or the ball is gone.
		while (autoTapActive && ball != null)
		{
			ball.addForce();
			yield return tapWait;
		}
	}

	protected void stopAutoTap()
	{
		autoTapActive = false;
		if (autoTapRoutine != null)
		{
			StopCoroutine(autoTapRoutine);
			autoTapRoutine = null;
		}
	}

	// the ball leaves play; true once no ball is left
	public virtual bool unTrackBall(ColorBall ball)
	{
		activeBalls.Remove(ball);
		ball.pause(true);
		// Removing a ball that is not in the list changes nothing.
		return activeBalls.Count == 0;
	}

	// does moving from oldPos to newPos count as progress up the level
	public virtual bool isNewPositionFurther(Vector3 oldPos, Vector3 newPos)
	{
		return newPos.y > oldPos.y;
	}
	#endregion

	#region Continue
	// endless: enough score, near the top score; a level: enough score, far enough up the level
	public virtual bool shouldContinue(GameSession game, LevelItem fromObstacle)
	{
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
			// For example, with a top score of 40 and a target of 50, a score of 20 is needed, and
			// never less than endlessContinueMinScore.
			return game.score >= endlessContinueMinScore && game.score >= topScore * endlessContinueScoreTarget * 0.01f;
		}
		LevelItem reached = lastCollectedItem != null ? lastCollectedItem : fromObstacle;
		// Progress is a fraction compared with the percent times 0.01, so a target of 50 needs
		// 0.5. With no item reached, progress is 0.
		float progress = reached != null ? LevelLayoutModel.Instance.calculateItemProgress(reached) : 0f;
		return game.score >= levelContinueMinScore && progress >= levelContinueScoreTarget * 0.01f;
	}

	public virtual Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		return LevelLayoutModel.Instance.getSafeLocation(lastSafePos, hitObstacle);
	}

	// back to the last safe place in the last safe colour
	public virtual void continueGame(LevelItem hitObstacle)
	{
		LevelItem.resetAllOnContinue();
		if (!activeBalls.Contains(activeBall))
		{
			activeBalls.Add(activeBall);
		}
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(getSafeLocation(hitObstacle));
		activeBall.setResting();
		// The camera snaps after the teleport so it does not sweep across the level.
		gameCamera.trackObject(activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.getPosition());
	}

	// play resumes; the effect shown for it, if any
	public virtual GameObject gameContinued(bool backgroundContinue)
	{
		gameDone = false;
		return null;
	}

	public virtual bool ballActiveFromContinue()
	{
		return false;
	}
	#endregion

	#region Paddle and timer
	public virtual void spawnPaddle()
	{
	}

	public virtual Vector3 getPaddleStartPosition()
	{
		return Vector3.zero;
	}

	public virtual void prepareTimer(GameTimerView newTimerView)
	{
	}
	#endregion

	#region Mode events
	public virtual void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger)
	{
	}

	public virtual void ballExitedModeTrigger(ColorBall ball, TriggerModeEvent trigger)
	{
	}
	#endregion

	#region Drag input
	public virtual bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return false;
	}

	public virtual bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return false;
	}

	public virtual bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return false;
	}
	#endregion

	#region Mode looks and sounds
	public virtual LevelLayoutStyle getLayoutStyle()
	{
		return LevelLayoutStyle.StackVertical;
	}

	public virtual bool backgroundInverted()
	{
		return false;
	}

	public virtual void spawnFXPrefabs()
	{
		if (fxPrefabs != null)
		{
			foreach (GameObject prefab in fxPrefabs)
			{
				// Passing false to SetParent keeps each effect's local transform under this
				// controller.
				Instantiate(prefab).transform.SetParent(transform, false);
			}
		}
	}

	// the mode's titles: its name and level at the start, and again at the end of a level
	public virtual void updateModeTitles()
	{
		string title = AppModel.ModeName(AppModel.ActiveMode);
		if (modeTitleStart != null && showTitleStart)
		{
			modeTitleStart.show(title, AppModel.ActiveDisplayLevel);
			if (startItem != null)
			{
				startItem.hideTitle();
				modeTitleStart.transform.position = startItem.getTitlePosition();
			}
		}
		if (modeTitleEnd != null && showTitleEnd && endItem != null)
		{
			modeTitleEnd.show(title, AppModel.ActiveDisplayLevel);
			modeTitleEnd.transform.position = endItem.getTitlePosition();
		}
	}

	protected Transform getUIParent(bool forceSearch = false)
	{
		// The tag search result is cached. If the search finds nothing, the previous value,
		// possibly null, is returned.
		if (UIParent == null || forceSearch)
		{
			GameObject found = GameObject.FindGameObjectWithTag("UI Parent");
			if (found != null)
			{
				UIParent = found.transform;
			}
		}
		return UIParent;
	}

	// the star prefab the schedule picks by its odds; without a pick, none if allowed, else the first
	protected GameObject applyStarSchedule(bool allowNone)
	{
		// Entries are tried in order and the first roll that passes wins, so earlier entries lower
		// a later entry's real chance.
		foreach (StarScheduleEntry entry in starSchedule)
		{
			if (RandomModel.Value() * 100f < entry.dropChancePct)
			{
				return entry.prefab;
			}
		}
		// An empty schedule always gives null, so starSchedule[0] is never read.
		if (allowNone || starSchedule.Length == 0)
		{
			return null;
		}
		return starSchedule[0].prefab;
	}

	public virtual AudioSource getModeMusic()
	{
		return null;
	}

	public virtual AudioSource getModeFinishSound(AudioSource defaultSound)
	{
		return defaultSound;
	}

	public virtual AudioSource getModeHitObstacleSound(AudioSource defaultSound)
	{
		return defaultSound;
	}
	#endregion

	#region Deaths
	public virtual bool shouldObstacleKill(ColorBall ball, LevelItem obstacle)
	{
		return !gameDone && !ball.isInvincible();
	}

	public virtual bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
	{
		return !gameDone && !ball.isInvincible();
	}
	#endregion

	#region Items
	// once the game is done, only what a won level's end collects (a paddle mode's stars still falling)
	public virtual bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		return (!gameDone || game.solved) && item.isAvailable();
	}

	// the mode's own part of a collect; false stops the standard part
	public virtual bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		return true;
	}

	public virtual void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		// The base marks a safe spot only on a colour switch touched by a ball, using that ball's
		// colour.
		if (item.type == Collectible.Type.ColorSwitch && withBall != null)
		{
			lastCollectedItem = item;
			lastSafeColor = withBall.colorType;
			lastSafePos = item.transform.position;
		}
	}

	public virtual int getCollectibleCount(Collectible item)
	{
		return item.getCollectCount();
	}

	public virtual void itemSpawning(GameSessionColorSwitch game, Collectible item)
	{
	}

	// stars shown and counting, switchers of the colours the item allows
	protected void itemSpawningStandard(GameSessionColorSwitch game, Collectible item)
	{
		// A star left at 0 is raised to 1 so collecting it counts.
		if (item.type == Collectible.Type.Star && item.collectCount == 0)
		{
			item.collectCount = 1;
		}
		item.enableColliders(true, null);
		item.enableRenderers(true, null);
	}

	public virtual void endlessItemSpawned(LevelItem item)
	{
	}

	public virtual void endlessItemDespawned(LevelItem item)
	{
	}

	public virtual void endlessLevelReset()
	{
	}
	#endregion
}
