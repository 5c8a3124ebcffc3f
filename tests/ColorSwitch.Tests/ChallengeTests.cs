/*
 * Loads the challenge scene on fixed days to check the daily challenge and the advent calendars.
 * It checks which level is picked, that a win pays its reward once per day, even across a saved
 * and reloaded run, and that only the current advent door opens a level. LoadChallenge resets the
 * host, registers the scenes, pins the date and then loads the scene, so each check starts from
 * the same clock.
 */
using System;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChallengeTests
{
	/// <summary>
	/// Searches every root and all children, inactive ones included; First throws if no object has
	/// the name, so a missing view fails the test at once.
	/// </summary>
	static GameObject Find(string name) =>
		Host.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;

	static void LoadChallenge(DateTime day)
	{
		Host.Reset();
		Scenes.RegisterAll();
		Program.SetDate(day);
		// The date is pinned before the load, so the scene picks that day's challenge when it
		// builds its views.
		Host.LoadNow(AppModel.ChallengeScene);
		Host.Frame();
	}

	[Fact]
	public void WinningTheDailyChallengeDeliversItsRewardOnceADay()
	{
		LoadChallenge(new DateTime(2020, 6, 15));
		var daily = ChallengeModel.Instance.getCurrentDailyChallenge();
		Assert.Equal("Control Medium 13 (37)", daily.ToString());   // the day's pick is the same in every run
		Assert.Equal($"{AppModel.ModeName(daily.challengeMode)} LEVEL {daily.challengeDisplayLevel + 1}", Find("Daily").GetComponent<ChallengeRewardView>().titleLabel.text);
		Assert.False(Find("Done").activeSelf);

		Program.Click("PlayDaily");
		Assert.True(ChallengeModel.Instance.isChallengeLevelActive());

		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
		ChallengeModel.Instance.dailySlot.setCompleted(true);   // the game's win, twice
		ChallengeModel.Instance.dailySlot.setCompleted(true);
		// Two wins on the same day pay 50 stars once, not 100.
		Assert.Equal(stars + 50, Inventory.Instance.getCurrency(Inventory.Currency.Stars));

		PlayerPrefs.Save();
		PlayerPrefs.Reload();   // a new run: still done today
		LoadChallenge(new DateTime(2020, 6, 15));
		// The reloaded prefs still hold today's win, so the view shows it as done.
		Assert.True(Find("Done").activeSelf);

		Program.SetDate(new DateTime(2020, 6, 16));   // the next day's challenge pays again
		ChallengeModel.Instance.dailySlot.setCompleted(true);
		// One win on the next day brings the total to 100 above the starting balance, so the first
		// day's payment was kept and the new day paid its own 50.
		Assert.Equal(stars + 100, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
	}

	[Fact]
	public void TodaysAdventDoorOpensOnTheDailyWinALaterOneIsRefused()
	{
		LoadChallenge(new DateTime(2019, 12, 16));   // switchmas2019's third day
		Assert.True(Find("Advent-switchmas2019").activeSelf);
		Assert.False(Find("Advent-lny2019").activeSelf);
		Assert.Equal("ball174", Find("Daily").GetComponent<ChallengeRewardView>().rewardLabel.text);

		// Setting -1 first shows whether clicking the later door started a level; it stays -1, so
		// Door4 is refused.
		AppModel.ActiveLevel = -1;
		Program.Click("Door4");
		Assert.Equal(-1, AppModel.ActiveLevel);
		Program.Click("Door3");
		Assert.True(ChallengeModel.Instance.isChallengeLevelActive());

		ChallengeModel.Instance.dailySlot.setCompleted(true);
		Assert.True(Inventory.Instance.checkItemOwned("ball174"));

		LoadChallenge(new DateTime(2019, 12, 16));
		var calendar = Find("Advent-switchmas2019").transform;
		// After the win, today's door is gone and its reward shows in its place, while the next
		// day's door is still shut.
		Assert.False(calendar.Find("Day3/Door3").gameObject.activeSelf);
		Assert.True(calendar.Find("Day3/DayReward").gameObject.activeSelf);
		Assert.True(calendar.Find("Day4/Door4").gameObject.activeSelf);
	}
}
