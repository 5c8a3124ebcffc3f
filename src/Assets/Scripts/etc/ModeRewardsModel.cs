using System.Collections.Generic;

namespace Tether {
	// The balls won by playing the modes' levels: each given once, when every level of its mode's tier is done.
	public class ModeRewardsModel {
		public static ModeRewardsModel Instance = new ModeRewardsModel();

		readonly List<ModeRewardEntry> entries = new List<ModeRewardEntry> {
			new ModeRewardEntry(AppModel.Mode.Star, Cfg.LevelTier.Easy, new RewardDef("ball_mode_star")),
			new ModeRewardEntry(AppModel.Mode.ClassicChallenge, Cfg.LevelTier.Easy, new RewardDef("ball_trophy")),
		};

		public void touch() { }

		public ModeRewardEntry findEntryByItemId(string itemId) {
			return entries.Find(e => e.reward.rewardId == itemId);
		}

		bool tierDone(ModeRewardEntry entry) {
			var difficulty = (GameModeModel.LevelDifficulty)entry.levelTier;
			int levels = GameModeModel.Instance.getLevelsForGroup(entry.gameMode, difficulty);
			var mode = ProgressModel.Instance.findMode(entry.gameMode);
			if (levels == 0 || mode == null) {
				return false;
			}
			for (int i = 0; i < levels; ++i) {
				if (!mode.getDone(difficulty, i)) {
					return false;
				}
			}
			return true;
		}

		// the mode's reward earned and not given yet, marked given now (null if none): the caller shows it
		public ModeRewardEntry claimEarnedReward(AppModel.Mode mode) {
			foreach (var entry in entries) {
				string given = "mode-reward-" + entry.reward.rewardId;
				if (entry.gameMode == mode && !SettingsModel.checkCheckpoint(given) && tierDone(entry)) {
					SettingsModel.markCheckpoint(given);
					return entry;
				}
			}
			return null;
		}
	}
}
