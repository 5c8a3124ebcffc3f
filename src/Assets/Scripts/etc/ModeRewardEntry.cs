namespace Tether {
	// A mode's reward: the ball given once every level of one of the mode's tiers is done.
	public class ModeRewardEntry {
		public AppModel.Mode gameMode;
		public Cfg.LevelTier levelTier;
		public RewardDef reward;

		public ModeRewardEntry(AppModel.Mode gameMode, Cfg.LevelTier levelTier, RewardDef reward) {
			this.gameMode = gameMode;
			this.levelTier = levelTier;
			this.reward = reward;
		}
	}
}
