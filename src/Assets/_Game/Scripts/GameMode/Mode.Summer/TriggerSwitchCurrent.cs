using System.Collections.Generic;
using UnityEngine;

// A current in the water: the ball in it drifts the way it flows (turned with the zone); disableOnExit: the
// drift stops when the ball leaves it.
public class TriggerSwitchCurrent : MonoBehaviour {
	public static List<TriggerSwitchCurrent> ActiveTriggers = new List<TriggerSwitchCurrent>();

	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 1f;
	public bool disableOnExit = true;

	private ICurrentFlowGameDelegate gameDelegate;

	void OnEnable() {
		ActiveTriggers.Add(this);
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	public void setDelegate(ICurrentFlowGameDelegate newDel) {
		gameDelegate = newDel;
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballEnteredCurrentFlow(ball, this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballExitedCurrentFlow(ball, this);
		}
	}
}
