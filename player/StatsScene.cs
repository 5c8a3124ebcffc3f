// The stats scene: meters of levels done, balls owned and achievements, the counted stats, and the
// achievements panel (the in-game list that stands beside the platform's own achievements screen).
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the title, the container for the wheels, the list of entries, the not-signed-in
	/// dialog and the achievements panel, then adds StatsController to the canvas itself. The
	/// dialog, its text and the panel exist before the controller's wiring, so they can be handed
	/// in before its Awake.
	/// </summary>
	static void BuildStats()
	{
		var canvas = SceneKit.Make("StatsCanvas");
		SceneKit.Label("Title", canvas.transform, "STATS");
		// Made with a RectTransform directly because the wiring casts wheels.transform to
		// RectTransform. An object from SceneKit.Make would have a plain Transform, and that cast
		// would throw.
		var wheels = new GameObject("Wheels", typeof(RectTransform));
		wheels.transform.SetParent(canvas.transform, false);
		var entries = SceneKit.Make("Entries", canvas.transform).transform;
		var notSignedIn = StatsDialog("NotSignedIn", canvas.transform);
		var notSignedInText = SceneKit.Label("Message", notSignedIn.transform);
		SceneKit.Button("Close", notSignedIn.transform, () => notSignedIn.hide());
		var panel = AchievementsPanel(canvas.transform);
		var stats = SceneKit.Add<StatsController>(canvas, c =>
		{
			c.wheelsParent = (RectTransform)wheels.transform;
			c.challengesView = StatsWheel("LevelsWheel", wheels.transform);
			c.ballsView = StatsWheel("BallsWheel", wheels.transform);
			// The achievements wheel is nested under a button whose click calls
			// c.showAchievements. The lambda only runs later, once c is fully wired.
			c.achievementsView = StatsWheel("AchievementsWheel", SceneKit.Button("Achievements", wheels.transform, () => c.showAchievements()).transform);
			c.challengesPlayed = StatsEntry("LevelsPlayed", entries);
			c.totalStarsEarned = StatsEntry("StarsEarned", entries);
			c.totalStarsSpent = StatsEntry("StarsSpent", entries);
			c.totalPlayTime = StatsEntry("PlayTime", entries);
			c.totalPointScore = StatsEntry("EndlessPoints", entries);
			c.fakeAchievementsPanel = panel;
			c.notSignedIn = notSignedIn;
			c.notSignedInText = notSignedInText;
		});
		// This button opens the panel directly, without going through the controller.
		SceneKit.Button("AchievementsList", canvas.transform, () => panel.show());
		SceneKit.Button("Back", canvas.transform, () => stats.exit());
	}

	/// <summary>
	/// Creates the named object first, so the view's label, wheel image, percentage and fraction
	/// can be children of that same object.
	/// </summary>
	static StatsWheelView StatsWheel(string name, Transform parent)
	{
		var g = SceneKit.Make(name, parent);
		return SceneKit.Add<StatsWheelView>(g, w =>
		{
			w.label = SceneKit.Label("Label", g.transform);
			w.wheel = SceneKit.Image("Wheel", g.transform);
			w.percentage = SceneKit.Label("Percentage", g.transform);
			w.fraction = SceneKit.Label("Fraction", g.transform);
		});
	}

	/// <summary>
	/// Same pattern as StatsWheel: a key and value label and three icon images under the entry's
	/// own object.
	/// </summary>
	static StatsEntryView StatsEntry(string name, Transform parent)
	{
		var g = SceneKit.Make(name, parent);
		return SceneKit.Add<StatsEntryView>(g, e =>
		{
			e.statKey = SceneKit.Label("Key", g.transform);
			e.statValue = SceneKit.Label("Value", g.transform);
			e.iconImage1 = SceneKit.Image("Icon1", g.transform);
			e.iconImage2 = SceneKit.Image("Icon2", g.transform);
			e.iconImage3 = SceneKit.Image("Icon3", g.transform);
		});
	}
}
