using System;
using UnityEngine;
using Tether;

// The mode select screen: a button for each mode opens the level select at that mode (with the row of
// the mode's endless twin); another screen may ask it to open at a mode's level.
public class GameModeSelectController : MonoBehaviour {
	public static GameModeSelectController instance;

	public static AppModel.Mode? jumpMode;
	public static int jumpLevel;

	public GameModeLevelSelectController levelSelect;
	public GameModeEndlessSelectView[] endlessRows;

	void Awake() {
		instance = this;
	}

	void Start() {
		TransitionView.HideBlocker();
		if (jumpMode != null) {
			AppModel.Mode mode = jumpMode.Value;
			jumpMode = null;
			GameModeLevelSelectController.jumpToLevel = jumpLevel;
			showMode(mode);
		}
	}

	public static void requestJumpTo(AppModel.Mode mode, int level) {
		jumpMode = mode;
		jumpLevel = level;
	}

	public void showMode(AppModel.Mode mode) {
		MasterAudioModel.playButtonTap();
		GameModeEndlessSelectView endlessRow = Array.Find(endlessRows, row => AppModel.BaseMode(row.mode) == AppModel.BaseMode(mode));
		gameObject.Deactivate();
		levelSelect.gameObject.Activate();
		levelSelect.show(mode, AppModel.ModeName(mode), GameModeModel.Instance.getBgColor(mode), endlessRow != null ? endlessRow.gameObject : null, false);
		if (AutoTestController.Instance != null) {
			AutoTestController.Instance.enterMode(mode);
		}
	}

	public void exit() {
		MasterAudioModel.playButtonTap();
		TransitionView.LoadScene(AppModel.HomeScene, true, null);
	}
}
