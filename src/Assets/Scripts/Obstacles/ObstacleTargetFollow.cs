using UnityEngine;

// Follows a target object while chasing (Firefly's darkness follows the camera, a dropped star
// homes in on the ball); z stays its own.
public class ObstacleTargetFollow : MonoBehaviour {
	public GameObject targetObject;
	public float smoothTime = 0.1f;
	private bool chasing;
	private Vector3 velocity;

	public void setChasing(bool chase) {
		chasing = chase;
		velocity = Vector3.zero;
	}

	// back on the target at once (after the camera or ball jumped)
	public void reset() {
		velocity = Vector3.zero;
		if (targetObject != null) {
			transform.position = targetPosition();
		}
	}

	void LateUpdate() {
		if (chasing && targetObject != null) {
			transform.position = Vector3.SmoothDamp(transform.position, targetPosition(), ref velocity, smoothTime);
		}
	}

	private Vector3 targetPosition() {
		Vector3 pos = targetObject.transform.position;
		pos.z = transform.position.z;
		return pos;
	}
}
