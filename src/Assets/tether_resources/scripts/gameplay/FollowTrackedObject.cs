using UnityEngine;

// An effect that follows a moving body (the ball it was spawned on), turned the way the body was going.
public class FollowTrackedObject : MonoBehaviour {
	private Rigidbody2D target;
	private Vector2 offset;

	public void setParent(Rigidbody2D newTarget, Vector2 velocity, Vector2 newOffset = default(Vector2)) {
		target = newTarget;
		offset = newOffset;
		transform.position = target.position + offset;
		transform.eulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.up, velocity));
	}

	void LateUpdate() {
		if (target != null) {
			transform.position = target.position + offset;
		}
	}
}
