/*
 * Checks the stats scene and the achievement models. At and TextAt look up nodes by path under the
 * StatsCanvas root, and Rows collects the active LifetimeRow entries of the achievements list.
 * CountOneGame puts the stores into the state one finished game leaves. The tests read what the
 * screen shows, click Reset and its confirm, cross one achievement's threshold, and save then
 * reload the stats.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tether;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StatsTests
{
	static void OpenStats()
	{
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.StatsScene);
		Host.Frame();
	}

	static Transform At(string path) => Host.Roots().First(r => r.name == "StatsCanvas").transform.Find(path);
	static string TextAt(string path) => At(path).GetComponent<Text>().text;
	/// <summary>
	/// Only active children named LifetimeRow count, so inactive entries of the list are left out.
	/// </summary>
	static List<Transform> Rows() => At("AchievementsPanel/Achievements/LifetimeList").Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name == "LifetimeRow").ToList();
	static Transform Row(string title) => Rows().First(r => r.Find("Title").GetComponent<Text>().text == title);

	// no goal done yet, and what a game counts into the stats, as the game's code counts it
	static void CountOneGame()
	{
		AchieveProgress.Instance.deleteAllData();
		// The progress data is deleted before the singleton field is cleared, so the object whose
		// data was just wiped is not kept around.
		typeof(AchieveProgress).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		AchieveStats.Instance.deleteAllData();
		AchieveStats.Instance.increment(AchieveStatsKey.GamePlayed, 1);
		AchieveStats.Instance.increment(AchieveStatsKey.StarsEarned, 3);
		AchieveStats.Instance.increment(AchieveStatsKey.TimePlayed, 75f);
	}

	[Fact]
	public void StatsScreenShowsWhatAPlayedGameCounted()
	{
		ProgressModel.Instance.deleteAllData();
		AchieveStats.Instance.deleteAllData();
		Host.Reset();
		AppModel.ActiveMode = AppModel.Mode.ClassicEndless;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.GameSceneForMode(AppModel.Mode.ClassicEndless));
		Host.Frame();
		// Eight taps 0.3 seconds apart, then three more seconds before the stats screen opens; it
		// must then show 2 stars earned and 2 endless points.
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Program.Run("wait 3");

		OpenStats();
		Assert.Equal("2", TextAt("Entries/StarsEarned/Value"));
		Assert.Equal("2", TextAt("Entries/EndlessPoints/Value"));
		// Progress is cleared again afterwards, as statics carry over to the tests that run next.
		ProgressModel.Instance.deleteAllData();
	}

	[Fact]
	public void AchievementsListShowsDoneOnesWithTheirAwardAndUnmetOnesWithTheirProgress()
	{
		CountOneGame();
		OpenStats();
		Program.Click("AchievementsList");

		var first = Row("First Game");
		Assert.True(first.Find("Award").gameObject.activeSelf);
		var regular = Row("Regular");
		Assert.False(regular.Find("Award").gameObject.activeSelf);
		// With the single game counted by CountOneGame, Regular's slider reads 0.1, checked to
		// three decimals.
		Assert.Equal(0.1f, regular.Find("Progress").GetComponent<Slider>().value, 3);
	}

	[Fact]
	public void ResetAsksFirstThenClearsTheStats()
	{
		CountOneGame();
		OpenStats();
		Program.Click("AchievementsList");

		// The first click only opens the dialog and leaves the count at 1; ResetAchievements
		// confirms, closes it and zeroes the stats.
		Program.Click("Reset");
		Assert.True(At("AchievementsPanel/DeleteDialog").gameObject.activeSelf);
		Assert.Equal(1, AchieveStats.Instance.getGamesPlayed());

		Program.Click("ResetAchievements");
		Assert.False(At("AchievementsPanel/DeleteDialog").gameObject.activeSelf);
		Assert.Equal(0, AchieveStats.Instance.getGamesPlayed());
		Assert.False(Row("First Game").Find("Award").gameObject.activeSelf);
	}

	[Fact]
	public void AnAchievementIsEarnedOnceItsGoalIsMetAndNotBefore()
	{
		AchieveStats.Instance.deleteAllData();
		var shown = new List<string>();
		// The presenter records each id and accepts it at once by calling done(true).
		AchievementPresenter<AchievementsModel.Def> present = (def, done) => { shown.Add(def.id); done(true); };

		// 999 is one short of die_1000, so nothing is presented; one more death reaches 1000 and
		// it is.
		AchieveStats.Instance.setValue(AchieveStatsKey.Die, 999);
		AchievementsModel.Instance.presentNewAchievements(present);
		Assert.DoesNotContain("die_1000", shown);
		Assert.False(AchieveProgress.Instance.isComplete("die_1000"));

		AchieveStats.Instance.increment(AchieveStatsKey.Die, 1);
		AchievementsModel.Instance.presentNewAchievements(present);
		Assert.Contains("die_1000", shown);
		Assert.True(AchieveProgress.Instance.isComplete("die_1000"));
	}

	[Fact]
	public void SavedStatsLoadBackInANewRun()
	{
		CountOneGame();
		TransitionView.saveIfNeeded();

		// a new run: new stats, and a new achievements model that follows them
		typeof(AchieveStats).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Both singletons are dropped after saveIfNeeded, so the counts read below have to come
		// back through what was stored.
		typeof(AchievementsModel).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

		Assert.Equal(1, AchieveStats.Instance.getGamesPlayed());
		Assert.Equal(3, AchieveStats.Instance.getStarsEarned());
	}
}
