using UnityEngine;

// The mode select screen; another screen may ask it to open at a mode's level.
public class GameModeSelectController : MonoBehaviour {
	public static GameModeSelectController instance;

	public static AppModel.Mode? jumpMode;
	public static int jumpLevel;

	void Awake() {
		instance = this;
	}

	public static void requestJumpTo(AppModel.Mode mode, int level) {
		jumpMode = mode;
		jumpLevel = level;
	}
}
