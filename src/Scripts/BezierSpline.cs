using UnityEngine;

// A path of cubic Bezier curves through its points (each curve: an end point, two handles, the next end point).
public class BezierSpline : MonoBehaviour {
	public Vector3[] points = { Vector3.zero, Vector3.right, Vector3.right * 2f, Vector3.right * 3f };
	private const int samplesPerCurve = 16;

	int curveCount {
		get { return Mathf.Max(1, (points.Length - 1) / 3); }
	}

	// the point at t (0..1) along the path; uniform: t is a share of the length rather than of the curves
	public Vector3 GetPoint(float t, bool uniform, bool local) {
		if (uniform) {
			t = distanceToT(Mathf.Clamp01(t) * getLength());
		}
		Vector3 p = pointAt(t);
		return local ? p : transform.TransformPoint(p);
	}

	public float getLength() {
		float length = 0f;
		Vector3 last = pointAt(0f);
		int steps = curveCount * samplesPerCurve;
		for (int i = 1; i <= steps; i++) {
			Vector3 next = pointAt((float)i / steps);
			length += (next - last).magnitude;
			last = next;
		}
		return length;
	}

	Vector3 pointAt(float t) {
		t = Mathf.Clamp01(t) * curveCount;
		int i = Mathf.Min(Mathf.FloorToInt(t), curveCount - 1);
		t -= i;
		i *= 3;
		return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t);
	}

	float distanceToT(float distance) {
		int steps = curveCount * samplesPerCurve;
		Vector3 last = pointAt(0f);
		for (int i = 1; i <= steps; i++) {
			Vector3 next = pointAt((float)i / steps);
			float step = (next - last).magnitude;
			if (distance <= step && step > 0f) {
				return ((i - 1) + distance / step) / steps;
			}
			distance -= step;
			last = next;
		}
		return 1f;
	}
}
