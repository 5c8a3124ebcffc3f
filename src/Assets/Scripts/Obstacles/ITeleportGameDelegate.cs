using UnityEngine;

// Told when the ball goes through a teleporter.
public interface ITeleportGameDelegate {
	void ballEnteredTeleport(ColorBall ball, GameObject obj);
}
