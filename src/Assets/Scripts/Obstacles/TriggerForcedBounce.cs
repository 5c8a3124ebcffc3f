using System.Collections.Generic;
using UnityEngine;

// A bouncer in a level: the ball that enters it is thrown along the bouncer's up axis (turned by
// bounceAxisAdjustment) at bounceSpeed.
public class TriggerForcedBounce : MonoBehaviour {
	static List<TriggerForcedBounce> active = new List<TriggerForcedBounce>();
	static IBoostGameDelegate allDelegate;

	public float bounceSpeed = 12f;
	public Vector3 bounceAxisAdjustment;

	private IBoostGameDelegate gameDelegate;

	public static void setAllDelegates(IBoostGameDelegate newDel) {
		allDelegate = newDel;
		foreach (TriggerForcedBounce t in active) {
			t.gameDelegate = newDel;
		}
	}

	public void setGameDelegate(IBoostGameDelegate newDel) {
		gameDelegate = newDel;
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
		if (ball == null) {
			return;
		}
		Vector3 axis = transform.rotation * Quaternion.Euler(bounceAxisAdjustment) * Vector3.up;
		ball.mRB.velocity = (Vector2)axis * bounceSpeed;
		if (gameDelegate != null) {
			gameDelegate.ballEnteredBoost(ball, gameObject);
		}
	}
}
