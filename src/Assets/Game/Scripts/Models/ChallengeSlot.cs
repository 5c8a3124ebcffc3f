using System;
using Tether;
using UnityEngine;

// One of the day's challenges (daily level, streak, endless, event): done or not today, and its reward,
// delivered once, when it is done.
public class ChallengeSlot {
	public string slotId;
	public Func<RewardDef> getReward;
	public bool levelChallenge;

	public ChallengeSlot(string id, Func<RewardDef> reward, bool isLevel) {
		slotId = id;
		getReward = reward;
		levelChallenge = isLevel;
	}

	// the challenge's day, as the challenges count days (ChallengeModel's reference time)
	static string today() {
		return ChallengeModel.getReferenceTime().Date.ToString("yyyy-MM-dd");
	}

	public bool hasCompleted() {
		return PlayerPrefs.GetString(slotId + "-done", "") == today();
	}

	public void setCompleted(bool completed) {
		if (!completed) {
			PlayerPrefs.DeleteKey(slotId + "-done");
			return;
		}
		if (hasCompleted()) {
			return;
		}
		PlayerPrefs.SetString(slotId + "-done", today());

		RewardDef reward = getReward();
		if (reward.rewardKind == RewardKind.Currency) {
			Inventory.Instance.earn(reward.currency, reward.amount);
		}
		else {
			Inventory.Instance.grantItem(CustomBallModel.Instance.getItem(reward.rewardId));
		}

		// the daily level's reward is, while an advent is on, the advent day's: it opens that day's door
		if (levelChallenge) {
			AchieveStats.Instance.increment(AchieveStatsKey.CompleteDailyChallenge, 1);
			int adventDay = AdventModel.Instance.getAdventDay();
			if (adventDay != -1) {
				AdventModel.Instance.setAdventCompleted(adventDay);
			}
		}
		PlayerPrefs.Save();
	}
}
