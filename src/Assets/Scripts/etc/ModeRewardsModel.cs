namespace Tether {
	// The balls won by playing the modes' levels.
	public class ModeRewardsModel {
		public static ModeRewardsModel Instance = new ModeRewardsModel();

		// the ball each mode gives for playing its levels
		readonly ModeRewardEntry[] entries = {
			new ModeRewardEntry { gameMode = AppModel.Mode.Classic, reward = new RewardDef("ball_trophy") },
		};

		public void touch() { }

		public ModeRewardEntry findEntryByItemId(string itemId) {
			return System.Array.Find(entries, e => e.reward.rewardId == itemId);
		}
	}
}
