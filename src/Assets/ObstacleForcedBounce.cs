using UnityEngine;

// An obstacle wall that sends a bouncing ball off in its own direction instead of a mirror bounce.
public class ObstacleForcedBounce : MonoBehaviour {
	[Tooltip("The bounce direction in the obstacle's own space")]
	public Vector2 bounceDir = Vector2.up;

	public Vector3 getBounceDir(Vector2 moveDir) {
		return transform.TransformDirection(bounceDir).normalized;
	}
}
