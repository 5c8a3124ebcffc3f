namespace Tether {
	// Told when the stats change, so that the achievements are evaluated again.
	public interface IAchievementEvaluationDelegate {
		void statsUpdated();
	}
}
