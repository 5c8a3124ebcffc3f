// The scene builders, by scene name, as the Unity project's scenes would lay them out, and the Resources the game reads.
using System;
using System.IO;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Fills Host.Scenes, which maps a scene name to the method that builds it. Every game mode's
	/// scene name from AppModel.GameSceneForMode maps to BuildGame for that mode. Because C# gives
	/// each foreach iteration its own loop variable, each lambda builds its own mode rather than
	/// the last one in the array.
	/// </summary>
	public static void RegisterAll()
	{
		Host.Scenes[AppModel.GameSceneForMode(AppModel.Mode.Classic)] = () => BuildGame(AppModel.Mode.Classic);
		foreach (var mode in new[] { AppModel.Mode.Star, AppModel.Mode.Tower, AppModel.Mode.Dungeon, AppModel.Mode.BlackWhite, AppModel.Mode.Control, AppModel.Mode.Lucky })
			Host.Scenes[AppModel.GameSceneForMode(mode)] = () => BuildGame(mode);
		foreach (var m in new[] { AppModel.Mode.Autumn, AppModel.Mode.Ice, AppModel.Mode.UpDown, AppModel.Mode.Easter, AppModel.Mode.Escape }) Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		foreach (var mode in new[] { AppModel.Mode.Brick, AppModel.Mode.Brick2, AppModel.Mode.Ricochet, AppModel.Mode.Rebound })
			Host.Scenes[AppModel.GameSceneForMode(mode)] = () => BuildGame(mode);
		foreach (var m in new[] { AppModel.Mode.Launch, AppModel.Mode.Lava, AppModel.Mode.Valentines, AppModel.Mode.WorldCup }) Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		foreach (var m in new[] { AppModel.Mode.Gravity, AppModel.Mode.Ghost, AppModel.Mode.DeepOcean, AppModel.Mode.Summer }) Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		foreach (var m in new[] { AppModel.Mode.Halloween, AppModel.Mode.Retro, AppModel.Mode.Spring, AppModel.Mode.Paper, AppModel.Mode.LiteBrite, AppModel.Mode.Holiday, AppModel.Mode.Firefly, AppModel.Mode.Phoenix })
			Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		// Scenes that need no argument are registered as method groups.
		Host.Scenes[AppModel.HomeScene] = BuildHome;
		Host.Scenes[AppModel.PrizeWheelScene] = BuildPrizeWheel;
		Host.Scenes[AppModel.StoreScene] = BuildStore;
		Host.Scenes[AppModel.ChallengeScene] = BuildChallenge;
		Host.Scenes[AppModel.ModeSelectScene] = BuildModeSelect;
		Host.Scenes[AppModel.EndlessModeSelectScene] = BuildEndlessSelect;
		Host.Scenes[AppModel.StatsScene] = BuildStats;
		// The editor scene's name comes from Scenes, not from AppModel.
		Host.Scenes[LevelEditorScene] = BuildEditor;
		Host.Scenes[AppModel.PhysicsTestScene] = BuildPhysicsTest;
		// the goal tables Achievements reads from Resources: the goals panel lists them, a game's end evaluates them
		foreach (string name in new[] { "achieveSession", "achieveLifetime" })
		{
			// Reads each table as an embedded resource of this assembly and stores its text under
			// the same name. If a resource name is absent, GetManifestResourceStream returns null
			// and the StreamReader constructor throws ArgumentNullException.
			using var reader = new StreamReader(typeof(Scenes).Assembly.GetManifestResourceStream(name));
			Resources.Assets[name] = new TextAsset(reader.ReadToEnd());
		}
	}
}
