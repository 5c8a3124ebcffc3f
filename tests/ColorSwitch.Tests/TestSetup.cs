using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, as Unity's scripts do: tests run one at a time, in a data folder of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	/// <summary>
	/// Runs once, before any test in the assembly. A folder named by a new GUID means saved data
	/// from earlier runs can't leak in.
	/// </summary>
	[ModuleInitializer]
	internal static void FreshDataFolder()
	{
		// "N" gives 32 hex digits with no hyphens.
		string dir = Path.Combine(Path.GetTempPath(), "colorswitch-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("COLORSWITCH_DATA", dir);
	}
}

// a level of a mode in its game scene as the player builds it, after a fresh start
static class GameScene
{
	public static GameControllerColorSwitch Play(AppModel.Mode mode, int level = 0, GameModeModel.LevelDifficulty difficulty = GameModeModel.LevelDifficulty.Easy, int frames = 2)
	{
		// The Active values are set before loading, since the scene reads them while it is built.
		UnityEngine.Host.Reset();
		AppModel.ActiveMode = mode;
		AppModel.ActiveDifficulty = difficulty;
		AppModel.ActiveLevel = level;
		AppModel.ActiveDisplayLevel = level;
		Scenes.RegisterAll();
		UnityEngine.Host.LoadNow(AppModel.GameSceneForMode(mode));
		for (int i = 0; i < frames; i++) UnityEngine.Host.Frame();
		return GameControllerColorSwitch.instance;
	}
}
