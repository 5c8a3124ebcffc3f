using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tether {
	// Moves between scenes: saves what needs saving, then loads the next scene. While a scene loads,
	// a blocker keeps taps off the screen until the new scene hides it.
	public class TransitionView : MonoBehaviour {
		public static bool blockerShown;
		public static Color flashColor;

		public static void LoadScene(string sceneName) {
			saveIfNeeded();
			blockerShown = true;
			Debug.Log("[transition] " + sceneName);
			SceneManager.LoadScene(sceneName);
		}

		// the older form: whether the blocker keeps taps off while loading, and what to run once the load is asked for
		public static void LoadScene(string sceneName, bool showBlocker, System.Action onLoading = null) {
			LoadScene(sceneName);
			blockerShown = showBlocker;
			if (onLoading != null) onLoading();
		}

		public static void saveIfNeeded() {
			PlayerPrefs.Save();
			ProgressModel.Instance.save();
			AchieveStats.Instance.save();
		}

		public static void HideBlocker() {
			blockerShown = false;
		}

		public static void showFlash(Color color) {
			flashColor = color;
		}

		// a rewarded video: completed once watched to the end, skipped if it fails or is closed early
		public static void ShowRewardVideo(string placementName, System.Action completedListener, System.Action skipListener = null) {
			AdModel.Instance.showRewardVideo(placementName, (currency, amount) => completedListener(), () => {
				if (skipListener != null) skipListener();
			});
		}
	}
}
