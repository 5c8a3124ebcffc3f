using System;

namespace Tether {
	// Shows an unlocked achievement; calls onComplete when the player has seen it.
	public delegate void AchievementPresenter<T>(T entry, Action<bool> onComplete);
}
