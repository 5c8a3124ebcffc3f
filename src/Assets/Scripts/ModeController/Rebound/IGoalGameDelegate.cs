using UnityEngine;

// Told when a ball or a physical obstacle enters a goal: goalPlayer when it scores for the player, goalAI for the opponent.
public interface IGoalGameDelegate
{
    void ballEnteredGoal(ColorBall ball, GameObject goal, bool goalPlayer, bool goalAI);
    void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal);
}
