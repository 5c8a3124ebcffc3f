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

		// animated: the scene fades (nothing is drawn here); done runs once the load is asked for
		public static void LoadScene(string sceneName, bool animated, System.Action done = null) {
			LoadScene(sceneName);
			if (done != null) {
				done();
			}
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
