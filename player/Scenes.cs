// The scene builders, by scene name, as the Unity project's scenes would lay them out.
using System;
using UnityEngine;

public static partial class Scenes
{
	public static void RegisterAll()
	{
		Host.Scenes[AppModel.GameSceneForMode(AppModel.Mode.Classic)] = () => BuildGame(AppModel.Mode.Classic);
		Host.Scenes[AppModel.HomeScene] = BuildHome;
		Host.Scenes[AppModel.PrizeWheelScene] = BuildPrizeWheel;
		Host.Scenes[AppModel.StoreScene] = BuildStore;
		Host.Scenes[AppModel.ChallengeScene] = BuildChallenge;
		Host.Scenes[AppModel.ModeSelectScene] = BuildModeSelect;
		Host.Scenes[AppModel.EndlessModeSelectScene] = BuildEndlessSelect;
		Host.Scenes[AppModel.StatsScene] = BuildStats;
		Host.Scenes[LevelEditorScene] = BuildEditor;
		Host.Scenes[AppModel.PhysicsTestScene] = BuildPhysicsTest;
	}
}
