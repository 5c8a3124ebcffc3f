using UnityEngine;

// Told when a physical obstacle (the soccer ball) is kicked by the ball or reaches a goal.
public interface IPhysicalObstacleDelegate {
	void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal);
	void ballHitPhysicalObstacle(ColorBall ball, PhysicalObstacle ob);
}
