using UnityEngine;
using Tether;

// Told when a powerup the ball carries runs out.
public interface IPowerupGameDelegate {
	void powerupTimedOut(ColorBall ball, Collectible.Type type, GameObject obj);
}
