namespace Tether {
	// A mode's reward: the ball given for playing that mode's levels.
	public class ModeRewardEntry {
		public AppModel.Mode gameMode;
		public RewardDef reward;
	}
}
