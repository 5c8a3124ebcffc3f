// The auto test, as the mode select reaches it: the persistent AutoTestController (it tests a mode's
// levels when the AutoTest setting is on and the mode is opened), and the indicator and report it
// loads from Resources into the game scene's Smart Canvas; the report's Close button dismisses it.
using Tether;
using UnityEngine;

public static partial class Scenes
{
	static void AddAutoTest()
	{
		SceneKit.Add<AutoTestController>(SceneKit.Make("AutoTest"));
		var indicator = GameObject.CreatePrefab("autotest-indicator");
		SceneKit.Label("Testing", indicator.transform, "AUTO TEST");
		Resources.Assets["autotest-indicator"] = indicator;
		var report = GameObject.CreatePrefab("autotest-report");
		SceneKit.Label("Report", report.transform);
		SceneKit.Button("Close", report.transform, () => Object.Destroy(GameObject.Find("autotest-report")));
		Resources.Assets["autotest-report"] = report;
	}
}
