using System.Collections.Generic;
using UnityEngine;
using Tether;

// A zone that turns the ball's gravity (and its sideways slide) the way it points, once per run.
public class TriggerSwitchGravity : MonoBehaviour {
	public static List<TriggerSwitchGravity> ActiveTriggers = new List<TriggerSwitchGravity>();

	public Vector2 gravityDirection = Vector2.down;
	public float gravityScale = 1f;
	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 1f;

	[HideInInspector]
	public LevelItem itemParent;
	[HideInInspector]
	public int timesUsed;

	private IGravityGameDelegate gameDelegate;

	void OnEnable() {
		ActiveTriggers.Add(this);
		// a pad spawned during an endless run takes the running mode
		if (gameDelegate == null && GameControllerColorSwitch.instance != null) {
			gameDelegate = GameControllerColorSwitch.instance.gameMode as IGravityGameDelegate;
		}
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	public void setDelegate(IGravityGameDelegate newDel) {
		gameDelegate = newDel;
	}

	public void resetUses() {
		timesUsed = 0;
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (ball != null && gameDelegate != null) {
			gameDelegate.ballEnteredGravity(ball, this);
			timesUsed += 1;
		}
	}
}
