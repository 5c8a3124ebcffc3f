using Tether;
using UnityEngine;

// One game of Color Switch; the session goals are reached by it.
public class GameSessionColorSwitch : GameSession, IGoalSessionInterface {
	// the level was completed
	public bool solved;
	// the taps counted before this game
	int tapsBefore = AchieveStats.Instance.getMovesTotal();

	public bool isSolved() { return solved; }
	public float getTime() { return Time.timeSinceLevelLoad; }
	public int getScore() { return score; }
	// the taps of this game
	public int getMoves() { return AchieveStats.Instance.getMovesTotal() - tapsBefore; }
}
