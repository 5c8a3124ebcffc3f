using UnityEngine;
using Tether;

// The start of a Summer level: the gravity, the current and the camera's direction the ball begins with.
public class LevelItemStartSummer : LevelItemStart {
	public Vector2 gravityDirection = Vector2.down;
	public float gravityScale = 1f;
	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 0f;
	public Vector2 cameraDirection = Vector2.up;
	public Vector3 cameraOffset = Vector3.zero;

	// where the camera's ray starts
	public Vector2 getCameraStart() {
		return transform.TransformPoint(cameraOffset);
	}
}
