using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

// The game scene's controller: creates the game mode for AppModel.ActiveMode, spawns its level,
// passes taps to it, and keeps the score, the progress and the end of the game.
public class GameControllerColorSwitch : GameController, ITapGameController, IDragDropGameController, ICollectibleDelegate, ILevelLayoutGameDelegate
{
	public static GameControllerColorSwitch instance;

	[Header("Scene")]
	public ColorSwitchCamera gameCamera;
	public TapInputController tapInput;
	public DragDropInputController dragInput;
	[Tooltip("The game mode prefabs; the one that supports the active mode is created")]
	public GameModeController[] gameModes;
	public GameTimerView timerView;
	public ColorSwitchAudioModel audioModel;

	[Header("End of a game")]
	public GameContinueViewColorSwitch continueView;
	[Tooltip("Stars an instant continue costs")]
	public int continueCost = 25;
	public GameSummaryViewColorSwitch summaryView;
	public GameModeOutroView outroView;
	public GameModeOutroDialog outroDialog;
	public AchievementEarnedView achievementView;
	public ModeRewardsController modeRewards;

	public GameModeController gameMode;
	public GameSessionColorSwitch game;
	// the achievements earned before this game and not yet presented
	List<AchievementsModel.Def> earnedBefore;


	void OnEnable()
	{
		instance = this;
	}

	void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Start()
	{
		setupAudio();
		game = new GameSessionColorSwitch();
		earnedBefore = AchievementsModel.Instance.evaluate();
		// ready for a continue by video
		AdModel.Instance.loadRewardVideo();

		foreach (GameModeController prefab in gameModes)
		{
			if (prefab != null && prefab.supportsMode(AppModel.ActiveMode))
			{
				gameMode = Instantiate(prefab);
				break;
			}
		}
		if (gameMode == null)
		{
			Debug.LogErrorFormat("No game mode for {0}", AppModel.ActiveMode);
			return;
		}

		LevelLayoutModel layout = LevelLayoutModel.Instance;
		layout.setGameDelegate(this);
		gameMode.activate(this, gameCamera);
		if (timerView != null)
		{
			timerView.reset();
			gameMode.prepareTimer(timerView);
		}
		if (!GameModeModel.isEndless(AppModel.ActiveMode))
		{
			foreach (ModeLevelCatalog catalog in layout.allLevelCatalogs)
			{
				if (catalog.supportsMode(AppModel.ActiveMode))
				{
					layout.setLevelCatalog(catalog);
				}
			}
		}
		layout.spawnLevel();
		if (tapInput != null)
		{
			tapInput.setDelegate(this);
		}
		if (dragInput != null)
		{
			dragInput.setDelegate(this);
		}
		StartCoroutine(beginWhenSpawned());
	}

	// the endless layout spawns its first items on its next frame
	IEnumerator beginWhenSpawned()
	{
		yield return null;
		// the mode's effects and its start item, then the mode's own set-up for a new game
		// (its spawners, and the level's items take it as their delegate; the layout is not reset before a game starts)
		gameMode.spawnFXPrefabs();
		gameMode.setupStartItem(LevelLayoutModel.Instance.gameObject);
		gameMode.reset();
		gameMode.beginGame();
		if (gameMode.activeBall != null)
		{
			gameCamera.trackObject(gameMode.activeBall.gameObject);
		}
		gameMode.updateModeTitles();
		inputStart();
	}

	#region Input
	public bool isTapInputActive()
	{
		return isInputActive();
	}

	public bool allowInputResume()
	{
		return isInputActive();
	}

	public bool tapStart(Vector2 inputPos)
	{
		if (gameMode == null)
		{
			return false;
		}
		return gameMode.tapStart(inputPos);
	}

	public bool tapStart(GameObject obj, Vector3 tapPos, Vector2 tapPos2D)
	{
		return tapStart(tapPos2D);
	}

	// holds and drags go to the mode (those that steer by holding take them)
	public bool isDragInputActive()
	{
		return isInputActive() && gameMode != null;
	}

	public bool startDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return gameMode != null && gameMode.dragStart(obj, dragPos, dragPos2D);
	}

	public bool updateDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return gameMode != null && gameMode.dragUpdate(obj, dragPos, dragPos2D);
	}

	public void stopDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		if (gameMode != null)
		{
			gameMode.dragEnd(obj, dragPos, dragPos2D);
		}
	}
	#endregion

	#region Level layout
	public void levelItemSpawned(LevelItem item)
	{
		foreach (Collectible c in item.GetComponentsInChildren<Collectible>())
		{
			gameMode.itemSpawning(game, c);
		}
	}

	public void endlessItemSpawned(LevelItem item)
	{
		levelItemSpawned(item);
		gameMode.endlessItemSpawned(item);
	}

	public void endlessItemDespawned(LevelItem item)
	{
		gameMode.endlessItemDespawned(item);
	}

	public void endlessLevelReset()
	{
		gameMode.endlessLevelReset();
	}
	#endregion

	#region Collectibles
	public void itemSpawning(Collectible item)
	{
		if (gameMode != null)
		{
			gameMode.itemSpawning(game, item);
		}
	}

	public void collectItem(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		if (gameMode == null || !gameMode.canCollectItem(game, item, withBall, withPaddle))
		{
			return;
		}
		// the mode sees the item as it was collected (an override type or item is cleared on consuming);
		// false: the mode plays the item's effects itself (BlackWhite's stars, Launch's bonus stars and silent switchers)
		bool standard = gameMode.collectItem(game, item, withBall, withPaddle);
		item.consumeItem();
		switch (item.type)
		{
		case Collectible.Type.Star:
			collectStar(item, gameMode.getCollectibleCount(item), !standard);
			break;
		case Collectible.Type.ColorSwitch:
			if (withBall != null)
			{
				switchBallColor(item, withBall, standard);
			}
			break;
		}
		gameMode.itemCollected(item, withBall, withPaddle);
	}

	// the switcher gives the colour the obstacles ahead need, or another of its colours
	void switchBallColor(Collectible item, ColorBall ball, bool withSound)
	{
		ColorModel.Preset kind = LevelLayoutModel.Instance.getNextColor(item);
		if (kind == ColorModel.Preset.None)
		{
			kind = ColorModel.Preset.Random;
		}
		ball.switchColor(ColorModel.instance.getRandomType(kind, item.colorTypes, ball.colorType));
		play(audioModel != null && withSound ? audioModel.collectSwitch : null);
		ballSwitchedColor(ball);
	}

	public void collectStar(Collectible item, int count, bool fromMode)
	{
		game.score += count;
		AchieveStats.Instance.increment(AchieveStatsKey.StarsEarned, count);
		Inventory.Instance.earn(Inventory.Currency.Stars, Inventory.Instance.starMultiplier(count));
		// a star the mode collects has its own sound
		play(audioModel != null && !fromMode ? audioModel.collectStar : null);
		if (timerView != null)
		{
			timerView.setScore(game.score, true);
		}
	}
	#endregion

	#region Game end
	public override void hitObstacle(ColorBall ball, LevelItem obstacle)
	{
		if (gameMode == null || gameMode.gameDone || !gameMode.shouldObstacleKill(ball, obstacle))
		{
			return;
		}
		Debug.LogFormat("Hit {0}", obstacle != null ? obstacle.name : "an obstacle");
		play(audioModel != null ? gameMode.getModeHitObstacleSound(audioModel.hitObstacle) : null);
		gameOver(obstacle);
	}

	public override void hitKill(ColorBall ball, GameObject killObject)
	{
		if (gameMode == null || gameMode.gameDone || !gameMode.shouldKillTriggerDeath(ball, killObject))
		{
			return;
		}
		// the game goes on while the mode has balls left
		if (!gameMode.unTrackBall(ball))
		{
			return;
		}
		Debug.Log("Fell off");
		gameOver(null);
	}

	public override void levelFailed()
	{
		gameOver(null);
	}

	// a death: the continue offer when the mode allows one, else the game is lost
	void gameOver(LevelItem obstacle)
	{
		AchieveStats.Instance.increment(AchieveStatsKey.Die, 1);
		gameMode.endGame();
		inputPause();
		play(audioModel != null ? audioModel.gameDoneFailed : null);
		if (continueView != null && gameMode.shouldContinue(game, obstacle))
		{
			offerContinue(obstacle);
		}
		else
		{
			gameLost();
		}
	}

	void offerContinue(LevelItem obstacle)
	{
		continueView.show(() => continueByVideo(obstacle), gameLost, () => continueByStars(obstacle), continueCost);
	}

	void continueByVideo(LevelItem obstacle)
	{
		TransitionView.ShowRewardVideo("Continue", () =>
		{
			AdModel.Instance.loadRewardVideo();
			AchieveStats.Instance.increment(AchieveStatsKey.ContinueByAd, 1);
			resumeGame(obstacle);
		}, gameLost);
	}

	// too few stars: nothing is paid and the offer stays
	void continueByStars(LevelItem obstacle)
	{
		Inventory.InventoryItem item = new Inventory.InventoryItem();
		item.itemID = "continue";
		item.cost = continueCost;
		if (!Inventory.Instance.buyItem(item, Inventory.Currency.Stars, "convenience", false))
		{
			Debug.LogFormat("Continue refused: {0} stars needed", continueCost);
			StartCoroutine(offerContinueAgain(obstacle));
			return;
		}
		resumeGame(obstacle);
	}

	// once the view has closed itself
	IEnumerator offerContinueAgain(LevelItem obstacle)
	{
		yield return null;
		offerContinue(obstacle);
	}

	// the ball back at its last safe place, in play again
	void resumeGame(LevelItem obstacle)
	{
		AchieveStats.Instance.increment(AchieveStatsKey.ContinueAny, 1);
		gameMode.continueGame(obstacle);
		gameMode.gameContinued(false);
		inputStart();
	}

	// what a played game adds to the stats: games, points, best score, time played; and the goals it reached, done and paid
	void countGame()
	{
		AchieveStats stats = AchieveStats.Instance;
		stats.increment(AchieveStatsKey.GamePlayed, 1);
		stats.increment(AchieveStatsKey.TotalPoints, game.score);
		stats.increment(GameModeModel.isEndless(AppModel.ActiveMode) ? AchieveStatsKey.TotalPointsEndless : AchieveStatsKey.TotalPointsChallenge, game.score);
		stats.setValue(AchieveStatsKey.HighScore, Mathf.Max(stats.getInt(AchieveStatsKey.HighScore), game.score));
		stats.increment(AchieveStatsKey.TimePlayed, Time.timeSinceLevelLoad);
		foreach (List<Achievements.Entry> reached in new[] { Achievements.Instance.evaluateSession(game), Achievements.Instance.evaluateLifetime() })
		{
			foreach (Achievements.Entry goal in reached ?? new List<Achievements.Entry>())
			{
				Debug.LogFormat("Goal reached: {0} ({1} stars)", goal.groupName, goal.earnStars);
				AchieveProgress.Instance.setComplete(goal.id + "", true);
				Inventory.Instance.earn(Inventory.Currency.Stars, goal.earnStars);
			}
		}
	}

	void gameLost()
	{
		countGame();
		AppSession.Instance.levelLost();
		int stars = Inventory.Instance.starMultiplier(game.score);
		showSummary();
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			bool best = ProgressModel.Instance.setTopScore(AppModel.ActiveMode, game.score);
			ProgressModel.Instance.save();
			if (AppModel.ActiveMode == ChallengeModel.Instance.getCurrentEndlessChallenge())
			{
				ChallengeModel.Instance.setEndlessProgress(game.score);
			}
			Debug.LogFormat("Game over: score {0}{1}", game.score, best ? " (best)" : "");
			summaryView.showEndless(this, stars, game.score, (int)ProgressModel.Instance.getTopScore(AppModel.ActiveMode));
		}
		else
		{
			Debug.LogFormat("Level {0} failed", AppModel.ActiveLevel + 1);
			summaryView.showLevel(this, stars, false);
		}
	}

	public override void levelComplete(ColorBall ball, float summaryDelayTime, TriggerEndGoal trigger)
	{
		if (gameMode == null || gameMode.gameDone)
		{
			return;
		}
		gameMode.levelComplete();
		gameMode.endGame();
		inputPause();
		play(audioModel != null ? gameMode.getModeFinishSound(audioModel.gameDoneComplete) : null);
		ProgressModel.Instance.setLevelDone(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);
		ProgressModel.Instance.save();
		game.solved = true;
		countGame();
		AchieveStats.Instance.increment(AchieveStatsKey.LevelCompleted, 1);
		AppSession.Instance.levelWon(AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Hard);
		if (ChallengeModel.Instance.isChallengeLevelActive())
		{
			ChallengeModel.Instance.dailySlot.setCompleted(true);
		}
		if (ChallengeModel.Instance.isEventChallengeLevelActive())
		{
			ChallengeModel.Instance.eventSlot.setCompleted(true);
		}
		ChallengeModel.Instance.incrementStreakProgress();
		Debug.LogFormat("Level {0} complete: score {1}", AppModel.ActiveLevel + 1, game.score);
		StartCoroutine(showOutro(summaryDelayTime));
	}

	// the level's outro, then the mode's reward if one was earned, and the summary
	IEnumerator showOutro(float delay)
	{
		yield return new WaitForSeconds(delay);
		int stars = Inventory.Instance.starMultiplier(game.score);
		bool isLast = AppModel.ActiveLevel >= GameModeModel.Instance.getLevelsForGroup(AppModel.ActiveMode, AppModel.ActiveDifficulty) - 1;
		outroView.gameObject.Activate();
		outroView.show(true, isLast, () =>
		{
			if (isLast)
			{
				outroDialog.show(true, true, stars, string.Format("{0} {1} LEVELS COMPLETE", AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDifficulty.ToString().ToUpper()));
			}
			var reward = ModeRewardsModel.Instance.claimEarnedReward(AppModel.ActiveMode);
			if (reward != null)
			{
				modeRewards.show(reward);
			}
			showSummary();
			summaryView.showLevel(this, stars, true);
		});
	}

	void showSummary()
	{
		if (timerView != null)
		{
			timerView.hide();
		}
		summaryView.gameObject.Activate();
		// the model hands over every achievement earned so far (and what an earlier summary left queued); the banner shows each this game earned, once
		List<AchievementsModel.Def> earned = AchievementsModel.Instance.evaluate();
		earned.RemoveAll(earnedBefore.Contains);
		AchievementsModel.Instance.presentNewAchievements((entry, onComplete) => StartCoroutine(showAchievement(entry, earned.Remove(entry), onComplete)));
	}

	// the banner of a new achievement, a few seconds each, one after another
	IEnumerator showAchievement(AchievementsModel.Def entry, bool isNew, System.Action<bool> onComplete)
	{
		if (isNew)
		{
			achievementView.updateView(entry);
			achievementView.gameObject.Activate();
			yield return new WaitForSeconds(3f);
			achievementView.gameObject.Deactivate();
		}
		onComplete(true);
	}

	// the summary's next: the level after this one
	public override void newGame()
	{
		nextLevel();
	}

	public override void restartGame()
	{
		TransitionView.LoadScene(AppModel.GameSceneForMode(AppModel.ActiveMode));
	}

	// the mode's next level counted over its groups; after its last (or at its shut secret group), back out of the game
	public override void nextLevel()
	{
		int next = GameModeModel.Instance.getDisplayLevel(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel) + 1;
		GameModeModel.LevelDifficulty tier = GameModeModel.Instance.getTierLevel(AppModel.ActiveMode, next, out int level);
		if (tier == GameModeModel.LevelDifficulty.BeyondLast || (tier == GameModeModel.LevelDifficulty.Secret && !GameModeModel.Instance.AreSecretsUnlocked(AppModel.ActiveMode)))
		{
			exitGame(true);
			return;
		}
		AppModel.ActiveDifficulty = tier;
		AppModel.ActiveLevel = level;
		AppModel.ActiveDisplayLevel = next;
		restartGame();
	}
	#endregion

	void play(AudioSource sound)
	{
		if (sound != null)
		{
			audioModel.Play(sound);
		}
	}
}
