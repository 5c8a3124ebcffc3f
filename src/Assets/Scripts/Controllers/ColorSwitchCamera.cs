using UnityEngine;

// The game camera: follows the tracked ball up the level (never back down), or along a ray, or
// stays on a fixed frame. When kills are on, a tracked ball that falls out of the bottom of the
// view dies; with the boundary on, the view keeps the level's width in frame.
public class ColorSwitchCamera : MonoBehaviour {

	public enum TrackingStyle {
		Up,
		Fixed,
		Absolute,
		AlongRay,
		AlongVector,
		Platformer,
		Tower,
	}

	public static ColorSwitchCamera instance;

	public Camera cam;
	[Tooltip("Where the tracked object is kept, from the middle of the view")]
	public Vector3 fixedOffset = Vector3.zero;
	public float smoothTime = 0.1f;
	[Tooltip("AlongRay: where the view stays from the point on the ray")]
	public Vector3 rayOffsets = Vector3.zero;
	[Tooltip("Tower and Absolute: how far the target may get from the middle of the view before the view follows")]
	public float moveThreshold = 0.5f;
	[Tooltip("How fast the view turns to its target angle")]
	public float smoothTimeAng = 0.5f;
	[Tooltip("Platformer: where the view sits from the target")]
	public Vector3 platformerOffsets = Vector3.zero;
	[Tooltip("The world width the view keeps in frame while the boundary is on")]
	public float fixedFrameWidth = 8f;
	[Tooltip("The world height a fixed frame shows")]
	public float fixedFrameHeight = 0f;

	private TrackingStyle trackingStyle = TrackingStyle.Up;
	private GameObject trackTarget;
	private ColorBall trackBall;
	private Vector3 startPos;
	private Vector3 velocity;
	private bool killEnabled;
	private bool boundaryEnabled = true;
	private Vector3 rayOrigin;
	private Vector3 rayDir = Vector3.up;
	private Vector3 moveDir = Vector3.up;
	private bool allowBackOnce;
	private System.Collections.Generic.List<Transform> secondaryTargets = new System.Collections.Generic.List<Transform>();
	private float shakeTime;
	private Vector3 shakeOffset;
	private float targetAngle;
	private float angle;
	private float angleVelocity;
	public float shakeSize = 0.1f;
	private Vector2 extraMargins;
	// Platformer: the jump-axis smoothing (slowest, fastest), the box the target moves in before the view
	// follows (where it starts, where it is fastest), and the limits on each axis (0: none)
	private Vector2 jumpAxisSmooth = new Vector2(1f, 0.01f);
	private Vector2 boundingBox = new Vector2(1f, 3f);
	private Vector2 moveAxisRange;
	private Vector2 jumpAxisRange;
	[HideInInspector]
	public bool spriteLighting;

	void Awake() {
		// The last camera to wake becomes instance. OnDestroy clears it only if it is still this
		// camera, so a newer camera is not unset.
		instance = this;
		if (cam == null) {
			cam = GetComponent<Camera>();
		}
		startPos = transform.position;
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	public Camera getCamera() {
		return cam;
	}

	// the dark modes (Dungeon, Firefly) are seen lit by their SpriteLightSources only
	public void enableSpriteLighting(bool enable) {
		spriteLighting = enable;
	}

	public void setTrackingStyle(TrackingStyle style) {
		trackingStyle = style;
	}

	// AlongRay: the view moves only along the ray, to where the target is across it
	public void setTrackingRay(Vector3 origin, Vector3 dir) {
		rayOrigin = origin;
		// Normalised because the projection in LateUpdate needs a unit direction. A zero dir stays
		// zero and pins the view to rayOrigin plus the offsets.
		rayDir = dir.normalized;
	}

	public void trackObject(GameObject target) {
		trackTarget = target;
		trackBall = target != null ? target.GetComponent<ColorBall>() : null;
	}

	// other things the view keeps in frame with the tracked object (it looks between them)
	public void addSecondaryTarget(Transform target) {
		secondaryTargets.Add(target);
	}

	public void clearSecondaryTargets() {
		secondaryTargets.Clear();
	}

	// the way the view moves on (up for most modes); it doesn't come back
	public void setMoveDirection(Vector3 dir) {
		// Normalised because ahead and the kill test measure distances along it.
		moveDir = dir.normalized;
	}

	// the view turns (round its middle) to this angle
	public void setTargetAngle(float newAngle) {
		targetAngle = newAngle;
	}

	// lets the view go back once, to a continued ball
	public void temporarilyAllowDownwardTrack() {
		allowBackOnce = true;
	}

	// a short shake; hard for a bigger one
	public void startShake(bool hard) {
		// This replaces any running shake rather than adding to it: 0.5 s when hard, 0.25 s
		// otherwise.
		shakeTime = hard ? 0.5f : 0.25f;
	}

	// straight to between the two (an item and the ball)
	public void snapToPosition(Vector3 pos, Vector3 trackPos) {
		snapToPosition((pos + trackPos) * 0.5f);
	}

	public void snapToPosition(Vector3 pos) {
		Vector3 p = transform.position;
		// Only y moves. Zeroing velocity stops SmoothDamp from carrying the old speed past the
		// snap.
		p.y = pos.y + fixedOffset.y;
		transform.position = p;
		velocity = Vector3.zero;
	}

	public void moveToStart() {
		transform.position = startPos;
		velocity = Vector3.zero;
	}

	// straight to a start of the mode's own
	public void moveToStart(Vector3 pos) {
		transform.position = new Vector3(pos.x, pos.y, transform.position.z) + fixedOffset;
		velocity = Vector3.zero;
	}

	public void enableKill() {
		killEnabled = true;
	}

	public void disableKill() {
		killEnabled = false;
	}

	public void enableBoundary(bool enable) {
		boundaryEnabled = enable;
		requestBoundaryUpdate();
	}

	public void disableBoundary() {
		enableBoundary(false);
	}

	public void updateBoundaries() {
		requestBoundaryUpdate();
	}

	public void setCustomWidth(float width) {
		fixedFrameWidth = width;
		requestBoundaryUpdate();
	}

	public void setSmoothTimeOnJumpAxisRange(Vector2 range) {
		jumpAxisSmooth = range;
	}

	public void setBoundingBoxRange(Vector2 range) {
		boundingBox = range;
	}

	public void setCameraMoveAxisRange(Vector2 range) {
		moveAxisRange = range;
	}

	public void setCameraJumpAxisRange(Vector2 range) {
		jumpAxisRange = range;
	}

	static float limit(float v, Vector2 range) {
		// 0 means "no bound" at either end, so a bound of exactly 0 cannot be set. Example: with
		// range (0, 5), 7 becomes 5 and -3 stays -3.
		if (range.x != 0f) {
			v = Mathf.Max(v, range.x);
		}
		if (range.y != 0f) {
			v = Mathf.Min(v, range.y);
		}
		return v;
	}

	// room kept in view beyond the frame on each side
	public void setExtraBoundaryMargins(Vector2 margins) {
		extraMargins = margins;
		requestBoundaryUpdate();
	}

	public void setCustomHeight(float height) {
		fixedFrameHeight = height;
		requestBoundaryUpdate();
	}

	// sizes the view to the frame: the level's width with the boundary on, else a fixed frame's height
	public void requestBoundaryUpdate() {
		if (boundaryEnabled) {
			// orthographicSize is half the view height, and half the width is size × aspect.
			// Example: width 8, margin 0, aspect 0.5 gives a size of 8.
			cam.orthographicSize = (fixedFrameWidth * 0.5f + extraMargins.x) / cam.aspect;
		} else if (fixedFrameHeight > 0) {
			// The view shows at least the frame height but never less than the frame width.
			// Example: height 10, width 8, aspect 0.5 gives max(5, 8) = 8.
			cam.orthographicSize = Mathf.Max(fixedFrameHeight * 0.5f, fixedFrameWidth * 0.5f / cam.aspect);
		}
		if (trackingStyle == TrackingStyle.Fixed) {
			transform.position = new Vector3(fixedOffset.x, fixedOffset.y, transform.position.z);
		}
	}

	// the bottom and top of the view in world units
	public Vector2 getVisibleBounds() {
		float y = transform.position.y;
		return new Vector2(y - cam.orthographicSize, y + cam.orthographicSize);
	}

	// the left and right of the view in world units
	public Vector2 getVisibleBoundsHorizontal() {
		float x = transform.position.x;
		float half = cam.orthographicSize * cam.aspect;
		return new Vector2(x - half, x + half);
	}

	// the radius of a circle round the whole view
	public float getVisibleRadius() {
		return new Vector2(cam.orthographicSize * cam.aspect, cam.orthographicSize).magnitude;
	}

	public Vector3 worldPos(Vector2 screenPos) {
		Vector3 w = cam.ScreenToWorldPoint(screenPos);
		w.z = 0;
		return w;
	}

	void LateUpdate() {
		if (trackingStyle == TrackingStyle.Fixed) {
			// Fixed frames check for lost balls even when nothing is tracked.
			killBallsBelowFrame();
		}
		if (trackTarget == null || !trackTarget.activeInHierarchy) {
			return;
		}
		Vector3 target = trackTarget.transform.position;
		Vector3 ballPos = target;
		if (secondaryTargets.Count > 0) {
			Vector3 others = Vector3.zero;
			foreach (Transform t in secondaryTargets) {
				others += t.position;
			}
			// The view aims halfway between the tracked object and the mean of the other targets.
			// Example: ball at y 0 and one target at y 4 give y 2.
			target = (target + others / secondaryTargets.Count) * 0.5f;
		}
		// Last frame's shake is taken out first, so shakes never add up in the position.
		Vector3 pos = transform.position - shakeOffset;
		switch (trackingStyle) {
		case TrackingStyle.Up:
		case TrackingStyle.Absolute:
			Vector3 want = target + fixedOffset;
			float ahead = Vector3.Dot(want - pos, moveDir);
			// For Absolute, a change in y smaller than moveThreshold leaves the view still.
			if (trackingStyle == TrackingStyle.Absolute && Mathf.Abs(want.y - pos.y) < moveThreshold) {
				break;
			}
			// Up moves only forward along moveDir, unless a one-time backward move is allowed.
			if (ahead > 0 || allowBackOnce || trackingStyle == TrackingStyle.Absolute) {
				Vector3 step = moveDir * ahead;
				if (allowBackOnce || trackingStyle == TrackingStyle.Absolute) {
					// When going back, or for Absolute, the step is on y alone and ignores
					// moveDir.
					step = new Vector3(0f, want.y - pos.y, 0f);
				}
				pos = Vector3.SmoothDamp(pos, pos + new Vector3(step.x, step.y, 0f), ref velocity, smoothTime);
				// The one-time backward allowance ends once the view is within 0.01 of the target
				// along moveDir.
				if (Mathf.Abs(ahead) < 0.01f) {
					allowBackOnce = false;
				}
			}
			break;
		case TrackingStyle.AlongRay:
		case TrackingStyle.AlongVector:
			Vector3 onRay = rayOrigin + rayDir * Vector3.Dot(target - rayOrigin, rayDir) + fixedOffset + rayOffsets;
			pos = Vector3.SmoothDamp(pos, new Vector3(onRay.x, onRay.y, pos.z), ref velocity, smoothTime);
			break;
		case TrackingStyle.Platformer:
			// it keeps up along the way; up and down it waits while the target is inside the box, then
			// follows the faster the further out it is
			Vector3 wantP = target + platformerOffsets;
			float py = pos.y;
			float dy = wantP.y - pos.y;
			float outside = Mathf.Abs(dy) - boundingBox.x;
			if (outside > 0f) {
				// t runs from 0 at the inner box edge to 1 at boundingBox.y, moving the smooth
				// time from slow to fast. Max guards against a box whose outer edge is not beyond
				// its inner edge. Example: box (1, 3) and dy 2 give t 0.5 and a smooth time of
				// 0.505.
				float t = Mathf.Clamp01(outside / Mathf.Max(boundingBox.y - boundingBox.x, 0.01f));
				// The view aims at the box edge, not at the target, so the target ends up on the
				// edge.
				py = Mathf.SmoothDamp(pos.y, wantP.y - Mathf.Sign(dy) * boundingBox.x, ref velocity.y, Mathf.Lerp(jumpAxisSmooth.x, jumpAxisSmooth.y, t));
			}
			// x follows the target directly, without smoothing.
			pos = new Vector3(limit(wantP.x, moveAxisRange), limit(py, jumpAxisRange), pos.z);
			break;
		case TrackingStyle.Tower:
			float towerY = target.y + fixedOffset.y;
			if (Mathf.Abs(towerY - pos.y) > moveThreshold) {
				pos = Vector3.SmoothDamp(pos, new Vector3(pos.x, towerY, pos.z), ref velocity, smoothTime);
			}
			break;
		}
		shakeOffset = Vector3.zero;
		if (shakeTime > 0f) {
			shakeTime -= Time.deltaTime;
			shakeOffset = (Vector3)(Random.insideUnitCircle * shakeSize);
		}
		transform.position = pos + shakeOffset;
		if (angle != targetAngle) {
			// DeltaAngle takes the short way round: from 350 to 10 the view turns 20 degrees, not
			// 340.
			angle = Mathf.SmoothDamp(angle, angle + Mathf.DeltaAngle(angle, targetAngle), ref angleVelocity, smoothTimeAng);
			transform.eulerAngles = new Vector3(0f, 0f, angle);
		}
		if (killEnabled && trackBall != null && GameController.activeGameController != null) {
			Vector3 killDir = trackingStyle == TrackingStyle.Platformer ? Vector3.up : moveDir;
			// The ball dies once its far edge is more than half a view height behind the centre
			// along the kill direction. Example: size 5, ball size 0.5, and the ball 6 below gives
			// -5.5 < -5.
			if (Vector3.Dot(ballPos - pos, killDir) + trackBall.getSize() < -cam.orthographicSize) {
				GameController.activeGameController.hitKill(trackBall, gameObject);
			}
		}
	}

	// a fixed frame (the paddle modes) loses each of the mode's balls that falls out of its bottom
	void killBallsBelowFrame() {
		if (!killEnabled || GameModeController.activeGameMode == null || GameController.activeGameController == null) {
			return;
		}
		// This loops over a copy, so the loop is unaffected if the list changes as balls are
		// killed.
		foreach (ColorBall ball in GameModeController.activeGameMode.activeBalls.ToArray()) {
			if (ball.getPosition().y + ball.getSize() < transform.position.y - cam.orthographicSize) {
				GameController.activeGameController.hitKill(ball, gameObject);
			}
		}
	}

	// the colour behind everything: what faded sprites blend into
	public static Color getBackgroundColor() {
		// Falls back to black when there is no camera.
		return instance != null && instance.cam != null ? instance.cam.backgroundColor : Color.black;
	}

	// where a world point shows on the screen
	public Vector3 WorldToScreen(Vector3 pos) {
		return cam.WorldToScreenPoint(pos);
	}
}
