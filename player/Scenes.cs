// The scene builders, by scene name, as the Unity project's scenes would lay them out.
using System;
using UnityEngine;

public static partial class Scenes
{
	public static void RegisterAll()
	{
		Host.Scenes[AppModel.GameSceneForMode(AppModel.Mode.Classic)] = () => BuildGame(AppModel.Mode.Classic);
		foreach (var m in new[] { AppModel.Mode.Autumn, AppModel.Mode.Ice, AppModel.Mode.UpDown }) Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		foreach (var m in new[] { AppModel.Mode.Gravity, AppModel.Mode.Ghost, AppModel.Mode.DeepOcean, AppModel.Mode.Summer }) Host.Scenes[AppModel.GameSceneForMode(m)] = () => BuildGame(m);
		Host.Scenes[AppModel.HomeScene] = BuildHome;
		Host.Scenes[AppModel.PrizeWheelScene] = BuildPrizeWheel;
		Host.Scenes[AppModel.StoreScene] = BuildStore;
		Host.Scenes[AppModel.ChallengeScene] = BuildChallenge;
		Host.Scenes[AppModel.ModeSelectScene] = BuildModeSelect;
		Host.Scenes[AppModel.EndlessModeSelectScene] = BuildEndlessSelect;
	}
}
