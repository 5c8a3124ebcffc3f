using UnityEngine;

// Guides a ball moving to a point: where it is safe to go, and when it got there.
public interface IBallMoveDelegate {
	bool updateSafeDistance(ColorBall ball, out Vector3 safePos);
	void moveComplete(ColorBall ball);
}
