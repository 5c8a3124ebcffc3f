/*
 * Start makes a fresh session and a copy of the organizer's mode prefab, lays the level out, hooks
 * the active collectibles and the tap input to this controller, then begins the game and opens
 * input. Taps, pickups and hits are put to the mode first, and this controller acts on what the
 * mode returns. Every way the run ends goes through endTest.
 */
using UnityEngine;
using Tether;

// The level editor's test run: plays the level laid out under the editor's organizer with the organizer's
// mode for AppModel.ActiveMode, and hands the ball and its taps to the ball test where there is one.
// It keeps the score of the run and logs how it ends; it saves no progress.
public class TestControllerColorSwitch : GameController, ITapGameController, ICollectibleDelegate
{
	/// <summary>
	/// Cleared on disable only while it still points here, so an older instance going away leaves a
	/// newer one in place.
	/// </summary>
	public static TestControllerColorSwitch instance;

	public ColorSwitchCamera gameCamera;
	public TapInputController tapInput;
	public LevelEditorOrganizer levelEditor;
	public BallTestController ballTest;

	public GameModeController gameMode;
	public GameSessionColorSwitch game;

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
		game = new GameSessionColorSwitch();
		// With no mode, Start stops here and gameMode stays null; the null checks in the tap, item
		// and hit handlers then make them do nothing.
		GameModeController prefab = levelEditor.getMode(AppModel.ActiveMode);
		if (prefab == null)
		{
			Debug.LogErrorFormat("No game mode for {0}", AppModel.ActiveMode);
			return;
		}
		gameMode = Instantiate(prefab);
		gameMode.activate(this, gameCamera);
		levelEditor.reflowLevel();
		// Runs after reflowLevel, so each collectible laid out then gets this controller as its
		// delegate and goes through the mode's itemSpawning with this session.
		foreach (Collectible item in levelEditor.GetComponentsInChildren<Collectible>())
		{
			item.gameDelegate = this;
			itemSpawning(item);
		}
		if (tapInput != null)
		{
			tapInput.setDelegate(this);
		}
		gameMode.setupStartItem(levelEditor.gameObject);
		gameMode.beginGame();
		if (ballTest != null)
		{
			ballTest.setBall(gameMode.activeBall);
		}
		Debug.LogFormat("Test run of {0}", AppModel.ActiveMode);
		inputStart();
	}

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
		if (gameMode == null || !gameMode.tapStart(inputPos))
		{
			return false;
		}
		if (ballTest != null)
		{
			ballTest.tapBall(gameMode.activeBall);
		}
		return true;
	}

	public bool tapStart(GameObject obj, Vector3 tapPos, Vector2 tapPos2D)
	{
		return tapStart(tapPos2D);
	}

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
		item.consumeItem();
		// The score and colour switch happen only when the mode's collectItem accepts the item,
		// but itemCollected below runs for every item that passed canCollectItem.
		if (gameMode.collectItem(game, item, withBall, withPaddle))
		{
			if (item.type == Collectible.Type.Star)
			{
				collectStar(item, gameMode.getCollectibleCount(item), false);
			}
			else if (item.type == Collectible.Type.ColorSwitch && withBall != null)
			{
				withBall.switchColor(ColorModel.instance.getRandomType(nextColor(item), item.colorTypes, withBall.colorType));
				ballSwitchedColor(withBall);
			}
		}
		gameMode.itemCollected(item, withBall, withPaddle);
	}

	// the colour the next obstacle of the level forces, as the game's layout gives it
	ColorModel.Preset nextColor(LevelItem after)
	{
		// Walks forward from the item and skips collectibles: with A (None), a star, then B (Blue)
		// after it, the answer is Blue; with nothing set ahead it is Random.
		for (LevelItem next = levelEditor.getNextItem(after); next != null; next = levelEditor.getNextItem(next))
		{
			if (!(next is Collectible) && next.endlessForceSwitch != ColorModel.Preset.None)
			{
				return next.endlessForceSwitch;
			}
		}
		return ColorModel.Preset.Random;
	}

	public void collectStar(Collectible item, int count, bool fromMode)
	{
		// The score grows by what the mode counts for this star, not by one.
		game.score += count;
		Debug.LogFormat("Test star: score {0}", game.score);
	}

	public override void hitObstacle(ColorBall ball, LevelItem obstacle)
	{
		if (gameMode == null || !gameMode.shouldObstacleKill(ball, obstacle))
		{
			return;
		}
		Debug.LogFormat("Test hit {0}", obstacle != null ? obstacle.name : "an obstacle");
		endTest();
	}

	public override void hitKill(ColorBall ball, GameObject killObject)
	{
		if (gameMode == null || !gameMode.shouldKillTriggerDeath(ball, killObject))
		{
			return;
		}
		Debug.Log("Test fell off");
		endTest();
	}

	public override void levelFailed()
	{
		endTest();
	}

	public override void levelComplete(ColorBall ball, float summaryDelayTime, TriggerEndGoal trigger)
	{
		// A completion that arrives after the mode's game is done is ignored.
		if (gameMode == null || gameMode.gameDone)
		{
			return;
		}
		gameMode.levelComplete();
		Debug.LogFormat("Test level complete: score {0}", game.score);
		endTest();
	}

	void endTest()
	{
		gameMode.endGame();
		inputPause();
	}
}
