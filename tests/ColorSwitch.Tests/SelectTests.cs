/*
 * Each test opens a select screen through Tether's clicks and checks which scene, mode, difficulty
 * and level the click leaves in AppModel's statics. OpenLevelSelect resets the host, registers the
 * scenes, loads mode select and runs one frame before its click, so progress or environment must
 * be set before it is called.
 */
using Tether;
using UnityEngine;
using Xunit;

public class SelectTests
{
	static void OpenLevelSelect(string mode)
	{
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.ModeSelectScene);
		Host.Frame();
		Assert.True(Program.Click(mode));
	}

	[Fact]
	public void ALevelPickedStartsThatLevel()
	{
		// Level index 1 is the button labelled Level#2, because the labels count from one; that is
		// why ActiveLevel 1 is expected below.
		ProgressModel.Instance.setLevelOpen(AppModel.Mode.ClassicChallenge, GameModeModel.LevelDifficulty.Easy, 1);
		OpenLevelSelect("CLASSIC");

		Assert.True(Program.Click("Level#2"));
		Program.Run("wait 1");

		Assert.Equal(AppModel.GameSceneForMode(AppModel.Mode.Classic), Host.ActiveScene);
		Assert.Equal(AppModel.Mode.ClassicChallenge, AppModel.ActiveMode);
		Assert.Equal(GameModeModel.LevelDifficulty.Easy, AppModel.ActiveDifficulty);
		Assert.Equal(1, AppModel.ActiveLevel);
	}

	[Fact]
	public void ALockedLevelIsRefused()
	{
		OpenLevelSelect("CLASSIC");
		// -1 marks that no click has written a level; it staying -1, with the scene still on mode
		// select, shows the click was turned away.
		AppModel.ActiveLevel = -1;

		Assert.True(Program.Click("Level#4"));
		Program.Run("wait 1");

		Assert.Equal(AppModel.ModeSelectScene, Host.ActiveScene);
		Assert.Equal(-1, AppModel.ActiveLevel);
	}

	[Fact]
	public void EndlessSelectShowsTheBestScoreAndStartsTheEndlessGame()
	{
		ProgressModel.Instance.setTopScore(AppModel.Mode.ClassicEndless, 12);
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.EndlessModeSelectScene);
		Host.Frame();
		Assert.Contains("Best \"12\"", Program.Show());

		Assert.True(Program.Click("CLASSIC"));
		Program.Run("wait 1");

		Assert.Equal(AppModel.Mode.ClassicEndless, AppModel.ActiveMode);
		Assert.Equal(AppModel.GameSceneForMode(AppModel.Mode.Classic), Host.ActiveScene);
	}

	[Fact]
	public void ADevelopmentBuildOffersTheDebugModesAndPlaysThem()
	{
		OpenLevelSelect("CLASSIC");
		Assert.False(Program.Click("VALENTINES"));
		// Environment and settings are statics, so finally restores Production and reloads
		// settings for the tests that run after this one.
		try
		{
			AppModel.ActiveEnv = AppModel.Environment.Development;
			SettingsModel.reload();
			OpenLevelSelect("VALENTINES");
			Assert.True(Program.Click("Level#1"));
			Program.Run("wait 1");
			var game = GameControllerColorSwitch.instance;
			for (int i = 0; i < 2; i++)
			{
				Program.Run("tap");
				Program.Run("wait 1.5");
			}

			Assert.IsType<GameModeControllerValentines>(game.gameMode);
			Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Valentines, GameModeModel.LevelDifficulty.Easy, 0));
		}
		finally
		{
			AppModel.ActiveEnv = AppModel.Environment.Production;
			SettingsModel.reload();
		}
	}
}
