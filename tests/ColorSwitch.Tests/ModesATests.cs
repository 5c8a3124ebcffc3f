using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class ModesATests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode, int level = 0)
	{
		Host.Reset();
		AppModel.ActiveMode = mode;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = level;
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.GameSceneForMode(mode));
		Host.Frame();
		Host.Frame();
		return GameControllerColorSwitch.instance;
	}

	static T[] Items<T>(string prefix) where T : Component =>
		LevelLayoutModel.Instance.GetComponentsInChildren<T>().Where(i => i.name.StartsWith(prefix)).OrderBy(i => i.transform.position.y).ToArray();

	static void Taps(GameControllerColorSwitch game, int taps, float gap = 0.3f)
	{
		for (int i = 0; i < taps && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait " + gap.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	[Fact]
	public void StarLevelStarsCountTwoEachAndTheLevelCompletes()
	{
		var game = Play(AppModel.Mode.Star);

		Taps(game, 20);

		Assert.True(game.gameMode.gameDone);
		Assert.Equal(4, game.game.score);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Star, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void StarEndlessBringsTheBigStarAfterEveryFifthStar()
	{
		var composer = new LevelCompositionDelegateStar();
		var entry = (EndlessStarScheduleEntry)System.Activator.CreateInstance(typeof(EndlessStarScheduleEntry), true);
		entry.starModulus = 5;
		entry.prefab = new GameObject("big");
		entry.repeats = 1;
		composer.setSchedule(new[] { entry });
		composer.init(null, false);

		Assert.Null(composer.getEndlessCompositionItem(4, 6, 0));
		Assert.Same(entry.prefab, composer.getEndlessCompositionItem(5, 7, 0));
		Assert.Null(composer.getEndlessCompositionItem(5, 8, 0));
		Assert.Null(composer.getEndlessCompositionItem(10, 12, 0));
		composer.resetToStart();
		Assert.Same(entry.prefab, composer.getEndlessCompositionItem(10, 12, 0));
	}

	[Fact]
	public void BlackWhiteSwapsItsColoursEveryOtherBarTheBackgroundFollowsTheBallAndStarsDontScore()
	{
		var game = Play(AppModel.Mode.BlackWhite);
		var bars = Items<LevelItemBlackWhite>("bw-bar");
		Assert.Equal(new[] { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Blue }, bars.Select(b => b.endlessForceSwitch));
		var cam = ColorSwitchCamera.instance.getCamera();
		Assert.Equal(ColorModel.getColor(ColorModel.Preset.Blue), cam.backgroundColor);
		((GameModeControllerBlackWhite)game.gameMode).colorFadeTimeMax = 0.2f;

		while (!game.gameMode.gameDone && game.gameMode.activeBall.colorType == ColorModel.Preset.Blue) Taps(game, 1);
		Taps(game, 1);

		Assert.Equal(ColorModel.Preset.Gold, game.gameMode.activeBall.colorType);
		Assert.Equal(ColorModel.getColor(ColorModel.Preset.Gold), cam.backgroundColor);
		Taps(game, 20);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.BlackWhite, GameModeModel.LevelDifficulty.Easy, 0));
		Assert.Equal(0, game.game.score);
	}

	[Fact]
	public void ControlObstaclesMoveOnlyForTheFramesAfterATapWhileTheBallRisesByItself()
	{
		var game = Play(AppModel.Mode.Control);
		var ball = game.gameMode.activeBall;
		var mover = LevelLayoutModel.Instance.GetComponentsInChildren<ObstacleAnimScale>()[0].transform;
		var still = mover.localScale;

		Program.Run("wait 1");
		Assert.Equal(still, mover.localScale);

		Program.Run("tap");
		Program.Run("wait 1");
		var moved = mover.localScale;
		Assert.NotEqual(still, moved);
		float y = ball.transform.position.y;
		Program.Run("wait 0.5");
		Assert.Equal(moved, mover.localScale);
		Assert.True(ball.transform.position.y > y + 1f);
		Assert.False(game.gameMode.gameDone);
	}
}
