using UnityEngine;

// Guides a ball moving to a point: where it is safe to go, and when it got there.
public interface IBallMoveDelegate {
	bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos);
	void moveComplete(ColorBall ball);
}
