using UnityEngine;

// The finish line of a level: the ball that enters it completes the level.
public class TriggerEndGoal : MonoBehaviour {
	public float summaryDelayTime = 1.3f;

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && GameController.activeGameController != null) {
			GameController.activeGameController.levelComplete(ball, summaryDelayTime, this);
		}
	}
}
