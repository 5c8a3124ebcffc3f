using System;

// The level select's offer to open a locked level by watching a video: the level opens once it was watched.
public class GameUnlockViewColorSwitch : AlertDialog {
	Action onWatched;

	public void show(Action watched) {
		onWatched = watched;
		show(true);
	}

	public void watchVideo() {
		Action watched = onWatched;
		onWatched = null;
		hide(true);
		if (watched != null) {
			watched();
		}
	}

	public void cancel() {
		onWatched = null;
		hide(false);
	}
}
