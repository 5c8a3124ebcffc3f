using UnityEngine;

// The game modes' rules: their level groups by difficulty, which are endless, and their colours.
public class GameModeModel {
	public enum LevelDifficulty {
		None = -1,
		Easy = 0,
		Medium,
		Hard,
		Secret,
		Endless,
		BeyondLast,
	}

	public static GameModeModel Instance = new GameModeModel();

	public static bool isEndless(AppModel.Mode mode) {
		return mode.ToString().EndsWith("Endless");
	}
}
