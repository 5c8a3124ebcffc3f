// The level editor scene: camera, tap input, the obstacle and level catalogs of the game scene, the
// level holder (LevelEditorOrganizer with LevelEditorController) whose children are the level's items,
// the editor's buttons, and the test run (TestControllerColorSwitch), off until "Test" is pressed.
using System;
using System.Linq;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	public const string LevelEditorScene = "LevelEditor";

	static void BuildEditor()
	{
		// the editor's mode (LevelEditorController.targetMode), before its catalog is made, as a game scene's is
		AppModel.ActiveMode = AppModel.Mode.ClassicChallenge;
		var (camera, gameCamera, input, catalog) = EditorBasics();
		SceneKit.Add<ModeLevelCatalog>(SceneKit.Make("Classic Levels"), c =>
		{
			c.supportedModes = Family(AppModel.Mode.Classic);
			c.easyLevels = LevelFiles(AppModel.Mode.Classic, "easy");
			c.medLevels = LevelFiles(AppModel.Mode.Classic, "medium");
			c.hardLevels = LevelFiles(AppModel.Mode.Classic, "hard");
			c.secretLevels = new TextAsset[0];
		});
		var holder = SceneKit.Make("Level Editor");
		var organizer = SceneKit.Add<LevelEditorOrganizer>(holder, o =>
		{
			o.catalogs = new[] { catalog };
			o.allModes = new[] { EditorModePrefab(Family(AppModel.Mode.Classic)) };
		});
		var editor = SceneKit.Add<LevelEditorController>(holder);

		var test = SceneKit.Make("Test Run", null, false);
		SceneKit.Add<TestControllerColorSwitch>(test, t => { t.gameCamera = gameCamera; t.tapInput = input; t.levelEditor = organizer; });

		var ui = SceneKit.Make("Editor UI");
		foreach (var d in new[] { GameModeModel.LevelDifficulty.Easy, GameModeModel.LevelDifficulty.Medium, GameModeModel.LevelDifficulty.Hard })
		{
			SceneKit.Button(d.ToString(), ui.transform, () => editor.loadFirstLevel((int)d));
		}
		SceneKit.Button("Prev", ui.transform, () => editor.loadPrevLevel());
		SceneKit.Button("Next", ui.transform, () => editor.loadNextLevel());
		SceneKit.Button("Load", ui.transform, () => editor.loadLevelLayout());
		SceneKit.Button("Save", ui.transform, () => editor.saveLevelLayout(false));
		SceneKit.Button("SaveNew", ui.transform, () => editor.saveLevelLayout(true));
		SceneKit.Button("Clear", ui.transform, () => editor.clearLayout(false));
		SceneKit.Button("Validate", ui.transform, () => LevelValidationModel.Instance.ValidateAll(ValidationMode.Report));
		SceneKit.Button("Test", ui.transform, () => test.SetActive(true));
	}

	// what the editor and the physics test share with the game scene: its camera, tap input and obstacle catalog
	static (Camera, ColorSwitchCamera, TapInputController, ObstacleCatalog) EditorBasics()
	{
		var camGo = SceneKit.Make("Main Camera");
		camGo.tag = "MainCamera";
		var camera = camGo.AddComponent<Camera>();
		var gameCamera = SceneKit.Add<ColorSwitchCamera>(camGo, c => c.cam = camera);
		var input = SceneKit.Add<TapInputController>(SceneKit.Make("Input"), c => c.mainCam = camera);
		var catalog = SceneKit.Add<ObstacleCatalog>(SceneKit.Make("Obstacle Catalog"), c => FillCatalog(c));
		return (camera, gameCamera, input, catalog);
	}

	// the Classic game mode prefab, as the game scene makes it, for the given modes
	static GameModeController EditorModePrefab(AppModel.Mode[] modes)
	{
		var modePrefab = GameObject.CreatePrefab("GameModeClassic");
		var modeAudio = SceneKit.Add<ModeAudioModelClassic>(modePrefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		return SceneKit.Add<GameModeControllerClassic>(modePrefab, m =>
		{
			m.supportedModes = modes;
			m.ballPrefab = BallPrefab();
			m.audioModel = modeAudio;
		});
	}
}
