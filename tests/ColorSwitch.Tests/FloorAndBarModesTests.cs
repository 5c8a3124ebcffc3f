/*
 * Covers the modes that play differently from the classic one. It taps or touches through their
 * first level and reads the score, progress and ball state, and it drives two endless composers
 * directly to see where their scheduled items land. Star counts two per star, BlackWhite swaps
 * colours and background, Control moves its obstacles only after a tap, Tower and Dungeon walk
 * floors and jump hurdles, and Lucky follows the finger. Taps stops early once the game is done;
 * WalkTheFloors, after its first tap, taps again only when the ball is on the ground near a fixed
 * x.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class FloorAndBarModesTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode, int level = 0) => GameScene.Play(mode, level);

	/// <summary>
	/// Finds layout items of type T whose names start with prefix, sorted from bottom to top by
	/// height.
	/// </summary>
	static T[] Items<T>(string prefix) where T : Component =>
		LevelLayoutModel.Instance.GetComponentsInChildren<T>().Where(i => i.name.StartsWith(prefix)).OrderBy(i => i.transform.position.y).ToArray();

	static void Taps(GameControllerColorSwitch game, int taps, float gap = 0.3f)
	{
		for (int i = 0; i < taps && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			// Invariant culture keeps a dot as the decimal mark in the wait command, whatever the
			// machine's locale.
			Program.Run("wait " + gap.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	[Fact]
	public void StarLevelStarsCountTwoEachAndTheLevelCompletes()
	{
		var game = Play(AppModel.Mode.Star);

		Taps(game, 20);

		Assert.True(game.gameMode.gameDone);
		// Score 4 at two per star, and the level is recorded as done.
		Assert.Equal(4, game.game.score);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Star, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void StarEndlessBringsTheBigStarAfterEveryFifthStar()
	{
		var composer = new LevelCompositionDelegateStar();
		// Activator with nonPublic set to true can also call a constructor that is not public.
		var entry = (EndlessStarScheduleEntry)System.Activator.CreateInstance(typeof(EndlessStarScheduleEntry), true);
		entry.starModulus = 5;
		entry.prefab = new GameObject("big");
		entry.repeats = 1;
		composer.setSchedule(new[] { entry });
		composer.init(null, false);

		// With modulus 5 and one repeat, a first argument of 4 gets nothing and 5 gets the prefab.
		// Asking at 5 again, or at 10, gets nothing because the one repeat is used, until
		// resetToStart lets 10 bring it again.
		Assert.Null(composer.getEndlessCompositionItem(4, 6, 0));
		Assert.Same(entry.prefab, composer.getEndlessCompositionItem(5, 7, 0));
		Assert.Null(composer.getEndlessCompositionItem(5, 8, 0));
		Assert.Null(composer.getEndlessCompositionItem(10, 12, 0));
		composer.resetToStart();
		Assert.Same(entry.prefab, composer.getEndlessCompositionItem(10, 12, 0));
	}

	[Fact]
	public void BlackWhiteSwapsItsColoursEveryOtherBarTheBackgroundFollowsTheBallAndItsStarsScore()
	{
		var game = Play(AppModel.Mode.BlackWhite);
		var bars = Items<LevelItemBlackWhite>("bw-bar");
		// The three bars alternate Blue, Gold, Blue, and the camera starts on Blue.
		Assert.Equal(new[] { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Blue }, bars.Select(b => b.endlessForceSwitch));
		var cam = ColorSwitchCamera.instance.getCamera();
		Assert.Equal(ColorModel.getColor(ColorModel.Preset.Blue), cam.backgroundColor);
		((GameModeControllerBlackWhite)game.gameMode).colorFadeTimeMax = 0.2f;

		while (!game.gameMode.gameDone && game.gameMode.activeBall.colorType == ColorModel.Preset.Blue) Taps(game, 1);
		// Taps go on while the ball stays Blue. One more tap waits 0.3, longer than the 0.2 fade,
		// so the background has reached Gold.
		Taps(game, 1);

		Assert.Equal(ColorModel.Preset.Gold, game.gameMode.activeBall.colorType);
		Assert.Equal(ColorModel.getColor(ColorModel.Preset.Gold), cam.backgroundColor);
		Taps(game, 20);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.BlackWhite, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.Equal(4, game.game.score);
	}

	[Fact]
	public void ControlObstaclesMoveOnlyForTheFramesAfterATapWhileTheBallRisesByItself()
	{
		var game = Play(AppModel.Mode.Control);
		var ball = game.gameMode.activeBall;
		// The first ObstacleAnimMove in the layout is watched; with no tap it stays still for a
		// whole second.
		var mover = LevelLayoutModel.Instance.GetComponentsInChildren<ObstacleAnimMove>()[0].transform;
		var still = mover.localPosition;

		Program.Run("wait 1");
		Assert.Equal(still, mover.localPosition);

		Program.Run("tap");
		Program.Run("wait 1");
		var moved = mover.localPosition;
		Assert.NotEqual(still, moved);
		float y = ball.transform.position.y;
		Program.Run("wait 0.5");
		// Half a second later it has stopped again, while the ball has risen more than a unit by
		// itself.
		Assert.Equal(moved, mover.localPosition);
		Assert.True(ball.transform.position.y > y + 1f);
		Assert.False(game.gameMode.gameDone);
	}

	[Fact]
	public void ControlBarsMeetTheBallInItsColourAfterTheFirstTapAndNotAfterAnother()
	{
		var game = Play(AppModel.Mode.Control);
		// Two taps half a second apart end the game with the level undone; a single tap lets it
		// finish.
		Taps(game, 2, 0.5f);
		Program.Run("wait 3");
		Assert.True(game.gameMode.gameDone);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Control, GameModeModel.LevelDifficulty.Easy, 0));

		game = Play(AppModel.Mode.Control);
		Taps(game, 1);
		Program.Run("wait 4");
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Control, GameModeModel.LevelDifficulty.Easy, 0));
	}

	// walks the floors, jumping each hurdle; the colours the ball takes on the way
	static ColorModel.Preset[] WalkTheFloors(GameControllerColorSwitch game, bool jump = true)
	{
		var ball = game.gameMode.activeBall;
		var colours = new System.Collections.Generic.List<ColorModel.Preset> { ball.colorType };
		Program.Run("tap");
		// At most 600 steps of one frame each. A step taps instead when the ball is on the ground
		// with x between -0.9 and -0.7, where a hurdle is met.
		for (int f = 0; f < 600 && !game.gameMode.gameDone; f++)
		{
			float x = ball.transform.position.x;
			if (jump && x > -0.9f && x < -0.7f && ball.getWalkingOnGround()) Program.Run("tap");
			else Host.Frame();
			// Only changes are added, so the array is the order of distinct colours, starting
			// colour first.
			if (ball.colorType != colours[colours.Count - 1]) colours.Add(ball.colorType);
		}
		return colours.ToArray();
	}

	[Fact]
	public void TowerBallWalksJumpsHurdlesAndIsTeleportedFloorToFloorInEachFloorsColour()
	{
		var game = Play(AppModel.Mode.Tower);

		var colours = WalkTheFloors(game);

		Assert.Equal(new[] { ColorModel.Preset.Blue, ColorModel.Preset.Pink }, colours.Take(2));
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Tower, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.Equal(2, game.game.score);
	}

	[Fact]
	public void TowerEndlessIsFloorAfterFloorOfItsOwn()
	{
		var game = Play(AppModel.Mode.TowerEndless);
		// Every item after the first that is not a collectible must be a tower item.
		Assert.All(LevelLayoutModel.Instance.GetComponentsInChildren<LevelItem>().Skip(1).Where(i => !(i is Collectible)), i => Assert.IsType<LevelItemTower>(i));

		var colours = WalkTheFloors(game);

		// At least four colours in turn, the starting one included.
		Assert.True(colours.Length >= 4);
	}

	static T Zone<T>(Vector3 at) where T : Component
	{
		// A trigger zone at the given point that carries the component under test.
		var go = new GameObject(typeof(T).Name);
		go.transform.position = at;
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		return go.AddComponent<T>();
	}

	[Fact]
	public void TowerBouncerThrowsTheWalkingBallUpAndABoostPowersItsNextJumpOnce()
	{
		var game = Play(AppModel.Mode.Tower);
		var ball = game.gameMode.activeBall;
		Program.Run("tap");
		Program.Run("wait 0.1");

		Zone<TriggerBoostPower>(ball.transform.position);
		Host.Frame();
		// A boost zone on the ball turns boost on, and clearBoost turns it off by the next frame.
		Assert.True(ball.isBoostActive());
		ball.clearBoost();
		Host.Frame();
		Assert.False(ball.isBoostActive());

		// A bounce zone 0.3 ahead of the walking ball, after two frames, stops its sideways motion
		// and throws it up faster than 10.
		Zone<TriggerForcedBounce>(ball.transform.position + Vector3.right * 0.3f);
		Host.Frame();
		Host.Frame();
		Assert.Equal(0f, ball.mRB.velocity.x);
		Assert.True(ball.mRB.velocity.y > 10f);
	}

	[Fact]
	public void TowerHurdleOfAnotherColourKillsTheWalkingBall()
	{
		// progress is process-wide: another test may have won this level already
		ProgressModel.Instance.deleteAllData();
		var game = Play(AppModel.Mode.Tower);

		// With no jumps, the ball dies at the first hurdle, between x -0.8 and 0, and the level
		// stays undone.
		WalkTheFloors(game, false);

		Assert.True(game.gameMode.gameDone);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Tower, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.InRange(game.gameMode.activeBall.transform.position.x, -0.8f, 0f);
	}

	[Fact]
	public void DungeonGoesDownItsFloorsInTheDarkWhoseSightShrinksAndStarsWiden()
	{
		var game = Play(AppModel.Mode.Dungeon);
		var dungeon = (GameModeControllerDungeon)game.gameMode;
		var overlay = dungeon.backgroundOverlay.transform;
		float start = game.gameMode.activeBall.transform.position.y;

		var colours = WalkTheFloors(game);

		Assert.Equal(new[] { ColorModel.Preset.Blue, ColorModel.Preset.Pink }, colours.Take(2));
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Dungeon, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.Equal(2, game.game.score);
		// The ball ends more than 5 below its start. The sight overlay is centred on it, and both
		// sight and darkness are above their minimum and starting values. After 3 more seconds the
		// sight is back at its minimum.
		Assert.True(game.gameMode.activeBall.transform.position.y < start - 5f);
		Assert.Equal((Vector2)game.gameMode.activeBall.transform.position, (Vector2)overlay.position);
		Assert.True(overlay.localScale.x > dungeon.minMaxSightRadius.x);
		Assert.True(overlay.GetComponent<SpriteRenderer>().color.a > dungeon.caveDarknessPercentageStart);
		Program.Run("wait 3");
		Assert.Equal(dungeon.minMaxSightRadius.x, overlay.localScale.x);
	}

	// a touch where the world point x (at the ball's height) shows on screen
	static void TouchAt(float x)
	{
		var cam = ColorSwitchCamera.instance.getCamera();
		// Takes the screen point of x at the camera's height, then taps there with
		// invariant-culture numbers.
		var p = cam.WorldToScreenPoint(new Vector3(x, ColorSwitchCamera.instance.transform.position.y, 0f));
		Program.Run($"tap {p.x.ToString(System.Globalization.CultureInfo.InvariantCulture)} {p.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
	}

	[Fact]
	public void LuckyBallRisesByItselfFollowsTheFingerThroughTheGapAndKeepsItsLeaf()
	{
		var game = Play(AppModel.Mode.Lucky);
		var ball = game.gameMode.activeBall;
		float barY = Items<LevelItemLucky>("lucky-bar")[0].transform.position.y;

		// A touch at -3 steers left, and by the bar's height the ball is within half a unit of -3.
		// A touch at 0 then brings it back through the gap.
		TouchAt(-3f);
		while (ball.transform.position.y < barY) Host.Frame();
		Assert.InRange(ball.transform.position.x, -3.5f, -2.5f);
		Program.Run("wait 0.15");
		TouchAt(0f);
		Program.Run("wait 3");

		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Lucky, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.Equal(1, game.game.score);
		// The level's leaf is kept as marker clover0 set to 1.
		Assert.Equal(1, ProgressModel.Instance.getLevelMarker(AppModel.Mode.Lucky, "clover0"));
	}

	[Fact]
	public void LuckyBallThatIsntSteeredHitsTheBar()
	{
		var game = Play(AppModel.Mode.Lucky);
		float barY = Items<LevelItemLucky>("lucky-bar")[0].transform.position.y;

		TouchAt(0f);
		Program.Run("wait 3");

		Assert.True(game.gameMode.gameDone);
		// With no steering, the ball stops within half a unit below the bar.
		Assert.InRange(game.gameMode.activeBall.transform.position.y, barY - 0.5f, barY);
	}

	[Fact]
	public void LuckyEndlessBringsLeavesOnScheduleAndTheFullCloverAfterFour()
	{
		var leaf = new GameObject("leaf");
		var clover = new GameObject("clover");
		var composer = new LevelCompositionDelegateLucky();
		composer.setSchedule(new[] { new EndlessObstacleScheduleEntry { itemModulus = 3, prefab = leaf, repeats = 5 } });
		composer.setFullClover(clover);
		composer.init(null, false);

		// With modulus 3, a second argument of 2 gets nothing and 3 gets a leaf.
		Assert.Null(composer.getEndlessCompositionItem(0, 2, 0));
		Assert.Same(leaf, composer.getEndlessCompositionItem(0, 3, 0));
		for (int i = 0; i < 3; i++) composer.collectCloverLeaf();
		// After three leaves, slot 4 gets nothing. The fourth leaf makes slot 5 the full clover,
		// and slot 6, a multiple of 3, brings a leaf again.
		Assert.Null(composer.getEndlessCompositionItem(0, 4, 0));
		composer.collectCloverLeaf();
		Assert.Same(clover, composer.getEndlessCompositionItem(0, 5, 0));
		Assert.Same(leaf, composer.getEndlessCompositionItem(0, 6, 0));
	}
}
