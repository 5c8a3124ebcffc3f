// The challenge scene: a card for each of the day's challenges (title, reward, done check, play) and an
// advent calendar layout for each advent event, whose doors the model opens.
using System;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Four challenge cards, of which only Streak gets no play button, then two advent calendars of
	/// 15 and 12 days, all under one canvas.
	/// </summary>
	static void BuildChallenge()
	{
		var canvas = SceneKit.Make("Canvas").transform;
		ChallengeCard("Daily", "daily-challenge", canvas, true);
		ChallengeCard("Streak", "streak-challenge", canvas, false);
		ChallengeCard("Endless", "endless-challenge", canvas, true);
		ChallengeCard("Event", "event-challenge", canvas, true);
		AdventCalendar("lny2019", 15, canvas);
		AdventCalendar("switchmas2019", 12, canvas);
		SceneKit.Button("Back", canvas, () => TransitionView.LoadScene(AppModel.HomeScene));
	}

	static ChallengeRewardView ChallengeCard(string name, string slotId, Transform parent, bool playable)
	{
		var card = SceneKit.Make(name, parent);
		if (playable)
		{
			// The view is looked up at click time because it is added to the card only after this
			// button is made.
			SceneKit.Button("Play" + name, card.transform, () => card.GetComponent<ChallengeRewardView>().play());
		}
		return SceneKit.Add<ChallengeRewardView>(card, v =>
		{
			v.slotId = slotId;
			v.titleLabel = SceneKit.Label("Title", card.transform);
			v.rewardLabel = SceneKit.Label("Reward", card.transform);
			v.doneCheck = SceneKit.Label("Done", card.transform, "DONE").gameObject;
		});
	}

	static void AdventCalendar(string adventId, int days, Transform parent)
	{
		var layout = SceneKit.Make("Advent-" + adventId, parent, false);
		// Day i is named Day(i+1) with door Door(i+1); for 15 days that gives Day1 to Day15.
		for (int i = 0; i < days; i++)
		{
			var day = SceneKit.Make("Day" + (i + 1), layout.transform);
			var reward = SceneKit.Make("DayReward", day.transform);
			// Each day's reward view gets only its reward label; no slot id is set on it.
			var rewardView = SceneKit.Add<ChallengeRewardView>(reward, v => v.rewardLabel = SceneKit.Label("Reward", reward.transform));
			// Like the card's play button, the door finds its AdventRewardView at click time,
			// since that component is added just after.
			var door = SceneKit.Button("Door" + (i + 1), day.transform, () => day.GetComponent<AdventRewardView>().open()).gameObject;
			SceneKit.Add<AdventRewardView>(day, v =>
			{
				v.dayLabel = SceneKit.Label("DayNumber", day.transform);
				v.reward = rewardView;
				v.door = door;
			});
		}
		var controllerObject = SceneKit.Make("AdventController-" + adventId, parent);
		SceneKit.Add<AdventController>(controllerObject, c =>
		{
			c.adventId = adventId;
			c.layoutParent = layout;
			var teaser = SceneKit.Make("ComingSoon", controllerObject.transform, false);
			teaser.AddComponent<Text>().text = "ADVENT COMING SOON";
			c.teaserFeatures = new[] { teaser };
			// adventFeatures is given an empty array rather than left null.
			c.adventFeatures = new GameObject[0];
		});
	}
}
