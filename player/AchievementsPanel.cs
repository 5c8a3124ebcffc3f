// The achievements panel (AchievementController's list of lifetime and session goals, with its reset dialog),
// as a dialog any scene's builder can place.
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the panel and its reset dialog under parent and returns the panel's AlertDialog; the
	/// Close button hides it again.
	/// </summary>
	public static AlertDialog AchievementsPanel(Transform parent)
	{
		var panel = StatsDialog("AchievementsPanel", parent);
		var view = SceneKit.Make("Achievements", panel.transform);
		SceneKit.Button("Close", panel.transform, () => panel.hide());
		Text done = SceneKit.Label("Done", view.transform), total = SceneKit.Label("Total", view.transform);
		Transform life = SceneKit.Make("LifetimeList", view.transform).transform, session = SceneKit.Make("SessionList", view.transform).transform;
		// The reset dialog is a child of the panel, so it sits inside the panel's hierarchy rather
		// than beside it.
		var deleteDialog = StatsDialog("DeleteDialog", panel.transform);
		SceneKit.Label("Message", deleteDialog.transform, "Reset your progress or achievements? This can't be undone.");
		// Stays null until the configure callback below assigns it; every button that uses it
		// reads it only when clicked, not while the panel is being built.
		AchievementController controller = null;
		SceneKit.Add<AchievementController>(view, c =>
		{
			controller = c;
			// Each AchievementRow call builds its own prefab, so lifetime and session rows share a
			// layout but are separate templates.
			c.prefabLifetime = AchievementRow("LifetimeRow");
			c.prefabSession = AchievementRow("SessionRow");
			c.lifeTimeParent = life;
			c.sessionParent = session;
			c.doneCounter = done;
			c.totalCounter = total;
			// One spacer per list, made under the lifetime list and the session list respectively.
			c.endSpacers = new[] { SceneKit.Make("Spacer", life).transform, SceneKit.Make("Spacer", session).transform };
			c.lifetimeBtn = SceneKit.Button("Lifetime", view.transform, () => controller.showLifetime());
			c.sessionBtn = SceneKit.Button("Session", view.transform, () => controller.showSession());
			c.deleteDialog = deleteDialog;
		});
		// Reset calls requestResetProgress; the three confirm buttons on the delete dialog each
		// call their own confirm method, and Cancel only hides that dialog.
		SceneKit.Button("Reset", view.transform, () => controller.requestResetProgress());
		SceneKit.Button("ResetProgress", deleteDialog.transform, () => controller.confirmResetProgress());
		SceneKit.Button("ResetAchievements", deleteDialog.transform, () => controller.confirmResetAchievements());
		SceneKit.Button("ResetAll", deleteDialog.transform, () => controller.confirmResetAll());
		SceneKit.Button("Cancel", deleteDialog.transform, () => deleteDialog.hide());
		return panel;
	}

	/// <summary>A row of the list: title, goal, progress bar and the award shown once done.</summary>
	static GameObject AchievementRow(string name)
	{
		var row = GameObject.CreatePrefab(name);
		// The slider is made before the view is added so the callback can hand it over and place
		// the Fill image under it.
		var slider = SceneKit.Make("Progress", row.transform).AddComponent<Slider>();
		SceneKit.Add<AchievementDoneView>(row, v =>
		{
			// The background Image goes on the row object itself, not on a child.
			v.background = row.AddComponent<Image>();
			v.icon = SceneKit.Image("Icon", row.transform);
			v.title = SceneKit.Label("Title", row.transform);
			v.desc = SceneKit.Label("Goal", row.transform);
			v.target = SceneKit.Label("Target", row.transform);
			v.current = SceneKit.Label("Current", row.transform);
			v.progressSlider = slider;
			v.slideFG = SceneKit.Image("Fill", slider.transform);
			v.colorDone = Color.green;
			v.colorNotDone = Color.white;
			v.iconDone = SceneKit.Make("Award", row.transform);
		});
		return row;
	}

	/// <summary>A dialog, hidden until shown; its canvas group is what fades it in.</summary>
	static AlertDialog StatsDialog(string name, Transform parent)
	{
		// The CanvasGroup is added before the AlertDialog, so it is already on the object when the
		// AlertDialog component is attached.
		var g = SceneKit.Make(name, parent, false);
		g.AddComponent<CanvasGroup>();
		return SceneKit.Add<AlertDialog>(g);
	}
}
