using System.Collections;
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

	public GameModeController gameMode;
	public GameSessionColorSwitch game;


	// one set of JSON settings for the game, which the level loader adds its own to
	static readonly Newtonsoft.Json.JsonSerializerSettings jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
	static GameControllerColorSwitch()
	{
		Newtonsoft.Json.JsonConvert.DefaultSettings = () => jsonSettings;
	}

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
		gameMode.setupStartItem(LevelLayoutModel.Instance.gameObject);
		gameMode.spawnFXPrefabs();
		if (!GameModeModel.isEndless(AppModel.ActiveMode))
		{
			gameMode.reset(); // the mode sets up the level's items for a new game (endless items are set up as they spawn)
		}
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
		return isInputActive();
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
		// the mode sees the item as it was collected (an override type or item is cleared on consuming)
		bool standard = gameMode.collectItem(game, item, withBall, withPaddle);
		item.consumeItem();
		if (standard)
		{
			switch (item.type)
			{
			case Collectible.Type.Star:
				collectStar(item, gameMode.getCollectibleCount(item), false);
				break;
			case Collectible.Type.ColorSwitch:
				if (withBall != null)
				{
					switchBallColor(item, withBall);
				}
				break;
			}
		}
		gameMode.itemCollected(item, withBall, withPaddle);
	}

	// the switcher gives the colour the obstacles ahead need, or another of its colours
	void switchBallColor(Collectible item, ColorBall ball)
	{
		ColorModel.Preset kind = LevelLayoutModel.Instance.getNextColor(item);
		if (kind == ColorModel.Preset.None)
		{
			kind = ColorModel.Preset.Random;
		}
		ball.switchColor(ColorModel.instance.getRandomType(kind, item.colorTypes, ball.colorType));
		play(audioModel != null ? audioModel.collectSwitch : null);
		ballSwitchedColor(ball);
	}

	public void collectStar(Collectible item, int count, bool fromMode)
	{
		game.score += count;
		AchieveStats.Instance.increment(AchieveStatsKey.StarsEarned, count);
		play(audioModel != null ? audioModel.collectStar : null);
		if (timerView != null)
		{
			timerView.setScore(game.score, true);
		}
	}
	#endregion

	#region Game end
	public override void hitObstacle(ColorBall ball, LevelItem obstacle)
	{
		if (gameMode == null || !gameMode.shouldObstacleKill(ball, obstacle))
		{
			return;
		}
		Debug.LogFormat("Hit {0}", obstacle != null ? obstacle.name : "an obstacle");
		play(audioModel != null ? audioModel.hitObstacle : null);
		gameOver();
	}

	public override void hitKill(ColorBall ball, GameObject killObject)
	{
		if (gameMode == null || !gameMode.shouldKillTriggerDeath(ball, killObject))
		{
			return;
		}
		// the game goes on while the mode has balls left
		if (!gameMode.unTrackBall(ball))
		{
			return;
		}
		Debug.Log("Fell off");
		gameOver();
	}

	public override void levelFailed()
	{
		gameOver();
	}

	// no summary view yet: the result is logged, and restartGame / exitGame / nextLevel go on from here
	void gameOver()
	{
		gameMode.endGame();
		inputPause();
		play(audioModel != null ? audioModel.gameDoneFailed : null);
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			bool best = ProgressModel.Instance.setTopScore(AppModel.ActiveMode, game.score);
			ProgressModel.Instance.save();
			Debug.LogFormat("Game over: score {0}{1}", game.score, best ? " (best)" : "");
		}
		else
		{
			Debug.LogFormat("Level {0} failed", AppModel.ActiveLevel + 1);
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
		play(audioModel != null ? audioModel.gameDoneComplete : null);
		ProgressModel.Instance.setLevelDone(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);
		ProgressModel.Instance.save();
		Debug.LogFormat("Level {0} complete: score {1}", AppModel.ActiveLevel + 1, game.score);
	}

	public override void restartGame()
	{
		TransitionView.LoadScene(AppModel.GameSceneForMode(AppModel.ActiveMode));
	}

	public override void nextLevel()
	{
		AppModel.ActiveLevel += 1;
		if (AppModel.ActiveLevel >= GameModeModel.Instance.getLevelsForGroup(AppModel.ActiveMode, AppModel.ActiveDifficulty))
		{
			AppModel.ActiveLevel = 0;
			AppModel.ActiveDifficulty += 1;
		}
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
