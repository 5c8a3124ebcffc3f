// The physics test scene: the ball on a start item under a level holder, played by the test run
// (TestControllerColorSwitch) in whatever mode is active, and the ball test's labels of its forces
// and of its last jump (time, frames, height), with buttons that change the forces.
using System;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void BuildPhysicsTest()
	{
		var (camera, gameCamera, input, catalog) = EditorBasics();
		var organizer = SceneKit.Add<LevelEditorOrganizer>(SceneKit.Make("Level"), o =>
		{
			o.catalogs = new[] { catalog };
			o.allModes = new[] { EditorModePrefab(Enum.GetValues(typeof(AppModel.Mode)).Cast<AppModel.Mode>().ToArray()) };
		});
		UnityEngine.Object.Instantiate(catalog.prefabStart, organizer.transform);

		var ui = SceneKit.Make("Ball Test");
		var ballTest = SceneKit.Add<BallTestController>(ui, b =>
		{
			b.gameCam = camera;
			b.gravityUpLabel = SceneKit.Label("GravityUp", ui.transform);
			b.gravityDownLabel = SceneKit.Label("GravityDown", ui.transform);
			b.tapForceLabel = SceneKit.Label("TapForce", ui.transform);
			b.tapForceFirstLabel = SceneKit.Label("TapForceFirst", ui.transform);
			b.jumpTimeLabel = SceneKit.Label("JumpTime", ui.transform);
			b.jumpDistLabel = SceneKit.Label("JumpDist", ui.transform);
			b.boostTimeLabel = SceneKit.Label("BoostTime", ui.transform);
			b.boostDistLabel = SceneKit.Label("BoostDist", ui.transform);
		});
		SceneKit.Button("GravityUp+", ui.transform, () => ballTest.alterGravityUp(0.1f));
		SceneKit.Button("GravityDown+", ui.transform, () => ballTest.alterGravityDown(0.1f));
		SceneKit.Button("TapForce+", ui.transform, () => ballTest.alterTapForce(0.1f));
		SceneKit.Button("TapForceFirst+", ui.transform, () => ballTest.alterFirstTapForce(0.1f));

		SceneKit.Add<TestControllerColorSwitch>(SceneKit.Make("Test Run"), t =>
		{
			t.gameCamera = gameCamera;
			t.tapInput = input;
			t.levelEditor = organizer;
			t.ballTest = ballTest;
		});
	}
}
