using UnityEngine;

// An effect that follows a body (the ball's bubbles, its jump puff): it keeps at the body's position plus an
// offset, turned the way the body was going when it was attached.
public class FollowTrackedObject : MonoBehaviour {
	private Rigidbody2D target;
	private Vector2 offset;

	public void setParent(Rigidbody2D newTarget, Vector2 vel, Vector2 newOffset = default(Vector2)) {
		target = newTarget;
		offset = newOffset;
		transform.eulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.up, vel));
		LateUpdate();
	}

	void LateUpdate() {
		if (target != null) {
			transform.position = target.position + offset;
		}
	}
}
