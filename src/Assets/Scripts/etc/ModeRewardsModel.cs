namespace Tether {
	// The balls won by playing the modes' levels.
	public class ModeRewardsModel {
		public static ModeRewardsModel Instance = new ModeRewardsModel();

		public void touch() { }
	}
}
