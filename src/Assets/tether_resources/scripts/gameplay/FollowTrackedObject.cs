using UnityEngine;

// An effect that follows a moving body (the ball it was spawned on), turned the way the body was going.
public class FollowTrackedObject : MonoBehaviour {
	private Rigidbody2D target;

	public void setParent(Rigidbody2D newTarget, Vector2 velocity) {
		target = newTarget;
		transform.position = target.position;
		transform.eulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.up, velocity));
	}

	void LateUpdate() {
		if (target != null) {
			transform.position = target.position;
		}
	}
}
