using System.Collections;
using UnityEngine;

// A zone in a level item: when the ball enters it, the obstacles and animators of its table start,
// each after its offset. Resetting the item puts them back to wait.
public class ObstacleAnimTrigger : MonoBehaviour {
	public TriggerTableEntry[] table = new TriggerTableEntry[0];
	private bool triggered;

	void OnTriggerEnter2D(Collider2D other) {
		if (triggered || other.GetComponent<ColorBall>() == null) {
			return;
		}
		triggered = true;
		foreach (TriggerTableEntry entry in table) {
			StartCoroutine(fire(entry));
		}
	}

	IEnumerator fire(TriggerTableEntry entry) {
		if (entry.offset > 0) {
			yield return new WaitForSeconds(entry.offset);
		}
		if (entry.obstacle != null) {
			entry.obstacle.doTrigger();
		}
		if (entry.animator != null) {
			entry.animator.Play(entry.triggerState);
		}
	}

	public void reset() {
		triggered = false;
		StopAllCoroutines();
		foreach (TriggerTableEntry entry in table) {
			if (entry.animator != null && !string.IsNullOrEmpty(entry.idleState)) {
				entry.animator.Play(entry.idleState);
			}
		}
	}

	public void resetFromContinue() {
		reset();
	}
}
