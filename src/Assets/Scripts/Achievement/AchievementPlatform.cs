namespace Tether {
	// The platforms an achievement is offered on.
	public enum AchievementPlatform {
		Any,
	}
}
