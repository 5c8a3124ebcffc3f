// The endless select scene: a row for each endless mode GameModeSettings lists (its name and best score,
// a button that starts it), the way home, and the debug reset buttons with their dialog.
using Tether;
using UnityEngine;

public static partial class Scenes
{
	static void BuildEndlessSelect()
	{
		var ui = UiCanvas();
		var modes = SceneKit.Make("Modes", ui);
		var debug = SceneKit.Make("DebugFeatures", ui);
		var dialog = HomeDialog("DeleteDialog", ui, "RESET?");
		var select = SceneKit.Add<GameModeEndlessSelectController>(SceneKit.Make("EndlessSelect", ui), c =>
		{
			c.gameModeParent = modes.transform;
			c.deleteDialog = dialog;
			c.endSpacers = new Transform[0];
			c.debugFeatureParents = new[] { debug };
		});
		SceneKit.Label("Title", select.transform, "ENDLESS");
		foreach (var mode in ModesListed(true))
			EndlessRow(AppModel.ModeName(mode), modes.transform, mode, row => select.requestMode(row.mode));
		SceneKit.Button("Home", select.transform, () => select.exit());
		SceneKit.Button("ResetProgress", debug.transform, () => select.requestResetProgress());
		SceneKit.Button("ConfirmResetProgress", dialog.transform, () => select.confirmResetProgress());
		SceneKit.Button("ConfirmResetAchievements", dialog.transform, () => select.confirmResetAchievements());
		SceneKit.Button("ConfirmResetAll", dialog.transform, () => select.confirmResetAll());
		SceneKit.Button("CloseDelete", dialog.transform, () => dialog.hide(true));
	}
}
