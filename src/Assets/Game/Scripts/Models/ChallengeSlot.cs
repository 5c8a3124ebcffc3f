using System;

// One of the day's challenges (daily level, streak, endless, event): done or not today, and its reward.
public class ChallengeSlot {
	public string slotId;
	public Func<RewardDef> getReward;
	public bool levelChallenge;

	public ChallengeSlot(string id, Func<RewardDef> reward, bool isLevel) {
		slotId = id;
		getReward = reward;
		levelChallenge = isLevel;
	}

	public bool hasCompleted() {
		return SettingsModel.getCheckpointTime(slotId + "-done").Date == ChallengeModel.getReferenceTime().Date;
	}

	public void setCompleted(bool completed) {
		if (completed) {
			SettingsModel.markCheckpoint(slotId + "-done");
		}
		else {
			SettingsModel.unmarkCheckpoint(slotId + "-done");
		}
	}
}
