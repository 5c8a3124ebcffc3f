using System.Collections.Generic;
using UnityEngine;

// A zone of a level that turns the way the camera follows the ball (its direction, turned with the zone).
public class TriggerCameraTracking : MonoBehaviour {
	public static List<TriggerCameraTracking> ActiveTriggers = new List<TriggerCameraTracking>();

	public Vector2 direction = Vector2.right;

	private ICameraTrackingGameDelegate gameDelegate;

	void OnEnable() {
		ActiveTriggers.Add(this);
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	public void setDelegate(ICameraTrackingGameDelegate newDel) {
		gameDelegate = newDel;
	}

	public Vector2 getDirection() {
		return transform.TransformDirection(direction);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballEnteredCameraTracking(ball, this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballExitedCameraTracking(ball, this);
		}
	}
}
