/*
 * Every enabled goal is kept in a static list; setAllDelegates gives them all one delegate and
 * keeps it for goals enabled later, which pick it up in OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;

// A goal zone: a ball or a physical obstacle that enters it is reported to the mode, with whom the goal scores for.
public class TriggerScoreGoal : MonoBehaviour
{
    static List<TriggerScoreGoal> active = new List<TriggerScoreGoal>();
    static IGoalGameDelegate allDelegate;

    public bool goalPlayer;
    public bool goalAI;

    private IGoalGameDelegate gameDelegate;

    public static void setAllDelegates(IGoalGameDelegate newDel)
    {
        allDelegate = newDel;
        foreach (TriggerScoreGoal t in active)
        {
            t.gameDelegate = newDel;
        }
    }

    void OnEnable()
    {
        active.Add(this);
        gameDelegate = allDelegate;
    }

    void OnDisable()
    {
        active.Remove(this);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (gameDelegate == null)
        {
            return;
        }
        // A ball is checked first, so an object that is both a ball and a physical obstacle is
        // reported only as a ball; with no delegate nothing is reported.
        ColorBall ball = other.GetComponent<ColorBall>();
        if (ball != null)
        {
            gameDelegate.ballEnteredGoal(ball, gameObject, goalPlayer, goalAI);
            return;
        }
        PhysicalObstacle ob = other.GetComponent<PhysicalObstacle>();
        if (ob != null)
        {
            gameDelegate.obstacleEnteredGoal(ob, gameObject);
        }
    }
}
