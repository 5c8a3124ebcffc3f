using System.Collections.Generic;
using UnityEngine;

// A part of a level's intro that goes away at the ball's first jump.
public class JumpTrigger : MonoBehaviour {
	static List<JumpTrigger> active = new List<JumpTrigger>();

	void OnEnable() {
		active.Add(this);
	}

	void OnDisable() {
		active.Remove(this);
	}

	public static void triggerAll() {
		foreach (JumpTrigger t in active.ToArray()) {
			t.gameObject.SetActive(false);
		}
	}
}
