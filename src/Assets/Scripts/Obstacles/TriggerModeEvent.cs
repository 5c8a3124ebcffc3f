using System.Collections.Generic;
using UnityEngine;
using Tether;

// A zone of a level that sends its named event (with a value and a vector) to the mode when the ball
// enters or leaves it, e.g. "tower-gravity-flip".
public class TriggerModeEvent : MonoBehaviour {
	static List<TriggerModeEvent> active = new List<TriggerModeEvent>();
	static IModeEventGameDelegate allDelegate;

	public string eventName;
	public float eventValue;
	public Vector3 eventVector;
	[HideInInspector]
	public LevelItem itemParent;

	private IModeEventGameDelegate gameDelegate;
	private bool fired;

	public static void setAllDelegates(IModeEventGameDelegate newDel) {
		allDelegate = newDel;
		foreach (TriggerModeEvent t in active) {
			t.gameDelegate = newDel;
		}
	}

	public void setGameDelegate(IModeEventGameDelegate newDel) {
		gameDelegate = newDel;
	}

	// this zone may fire again
	public void reset() {
		fired = false;
	}

	// every zone may fire again
	public static void resetAll() {
		foreach (TriggerModeEvent t in active) {
			t.fired = false;
		}
	}

	void OnEnable() {
		active.Add(this);
		gameDelegate = allDelegate;
		if (itemParent == null) {
			itemParent = GetComponentInParent<LevelItem>();
		}
	}

	void OnDisable() {
		active.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null && !fired) {
			fired = true;
			gameDelegate.ballEnteredModeTrigger(ball, this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballExitedModeTrigger(ball, this);
		}
	}
}
