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
}
