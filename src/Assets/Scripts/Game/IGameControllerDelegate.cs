using UnityEngine;
using Tether;

// What a game mode and the end-of-game views ask of the game scene's controller.
public interface IGameControllerDelegate {
	void levelComplete(ColorBall ball, float summaryDelayTime, TriggerEndGoal trigger = null);
	void hitObstacle(ColorBall ball, LevelItem obstacle);
	void hitKill(ColorBall ball, GameObject killObject);
	void levelFailed();
	void exitGame(bool returnToLevels);
	void restartGame();
	void newGame();
	void newSolvableGame();
	void saveGame();
}
