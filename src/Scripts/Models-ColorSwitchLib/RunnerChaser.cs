using System;
using UnityEngine;

// How a ghost of the Ghost mode moves along the level's line: when it sets off, how far behind the ball
// it starts, and its speed (fixed, or faster the further it is from the ball).
[Serializable]
public class RunnerChaser {
	public float delay = 0.5f;
	public float continueDelay = 1f;
	public float startOffset = -2f;
	public float continueOffset = 2f;
	public float speed = 3f;
	public bool useDynamicMovementSpeed = false;
	[Tooltip("Distance to the ball: x where the runner turns back, y where it turns ahead again")]
	public Vector2 boundingRangeStartMax = new Vector2(1f, 3f);
	public Vector2 smoothSpeedRange = new Vector2(1f, 5f);
}
