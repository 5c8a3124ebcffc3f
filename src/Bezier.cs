/*
 * Evaluates quadratic and cubic Bézier curves and their first derivatives (tangent vectors) from
 * three or four control points, using the Bernstein polynomial forms.
 */
using UnityEngine;

public static class Bezier
{
	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		// t is clamped to 0..1, so t 1.5 returns p2.
		t = Mathf.Clamp01(t);
		float t1 = 1f - t;
		return
		t1 * t1 * p0 +
		2f * t1 * t * p1 +
		t * t * p2;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		// At t 0 this gives 2(p1 - p0), the start direction. t is not clamped here.
		return
		2f * (1f - t) * (p1 - p0) +
		2f * t * (p2 - p1);
	}

	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float t2 = 1f - t;
		return
		t2 * t2 * t2 * p0 +
		3f * t2 * t2 * t * p1 +
		3f * t2 * t * t * p2 +
		t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		// The cubic derivative clamps t the same way its point evaluation does. At t 0 it gives
		// 3(p1 - p0).
		t = Mathf.Clamp01(t);
		float t2 = 1f - t;
		return
		3f * t2 * t2 * (p1 - p0) +
		6f * t2 * t * (p2 - p1) +
		3f * t * t * (p3 - p2);
	}
}
