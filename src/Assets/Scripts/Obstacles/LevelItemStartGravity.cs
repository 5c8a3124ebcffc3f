using UnityEngine;
using Tether;

// The start of a gravity level: the gravity and slide the ball begins with.
public class LevelItemStartGravity : LevelItemStart {
	public Vector2 gravityDirection = Vector2.down;
	public float gravityScale = 1f;
	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 1f;
	[Tooltip("How many obstacles after the start keep their switchers hidden")]
	public int disableFirstObstacleSwitchers = 1;
}
