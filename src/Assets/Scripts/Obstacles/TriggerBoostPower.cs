/*
 * Every enabled trigger is listed, so setAllDelegates reaches them all, and triggers enabled later
 * pick up the delegate in OnEnable; setGameDelegate overrides it for one trigger until either
 * happens again.
 */
using System.Collections.Generic;
using UnityEngine;

// A boost in a level: the ball that passes it gets a boosted next jump; used once until reset.
public class TriggerBoostPower : MonoBehaviour {
	static List<TriggerBoostPower> active = new List<TriggerBoostPower>();
	static IBoostGameDelegate allDelegate;

	private IBoostGameDelegate gameDelegate;
	private bool used;

	public static void setAllDelegates(IBoostGameDelegate newDel) {
		allDelegate = newDel;
		foreach (TriggerBoostPower t in active) {
			t.gameDelegate = newDel;
		}
	}

	public void setGameDelegate(IBoostGameDelegate newDel) {
		gameDelegate = newDel;
	}

	public void resetBoost() {
		used = false;
	}

	void OnEnable() {
		// Enabling the trigger again does not clear used; only resetBoost rearms it.
		active.Add(this);
		gameDelegate = allDelegate;
	}

	void OnDisable() {
		active.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball == null || used) {
			return;
		}
		used = true;
		ball.addBoost();
		if (gameDelegate != null) {
			gameDelegate.ballEnteredBoost(ball, gameObject);
		}
	}
}
