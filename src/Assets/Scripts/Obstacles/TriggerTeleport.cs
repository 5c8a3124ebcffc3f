using System.Collections.Generic;
using UnityEngine;

// A teleporter: the ball that enters it comes out at its exit, heading the exit's way at its own speed,
// and the mode is told.
public class TriggerTeleport : MonoBehaviour {
	static List<TriggerTeleport> active = new List<TriggerTeleport>();
	static ITeleportGameDelegate allDelegate;

	public Transform exitTransform;

	private ITeleportGameDelegate gameDelegate;

	public static void setAllDelegates(ITeleportGameDelegate newDel) {
		allDelegate = newDel;
		foreach (TriggerTeleport t in active) {
			t.gameDelegate = newDel;
		}
	}

	void OnEnable() {
		active.Add(this);
		gameDelegate = allDelegate;
	}

	void OnDisable() {
		active.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball == null || exitTransform == null || !ball.canEnterTeleporter()) {
			return;
		}
		ball.teleportAndContinue(exitTransform.position, exitTransform.up);
		if (gameDelegate != null) {
			gameDelegate.ballEnteredTeleport(ball, gameObject);
		}
	}
}
