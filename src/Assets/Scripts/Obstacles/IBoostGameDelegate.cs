using UnityEngine;

// Told when the ball passes a boost (a TriggerBoostPower or a TriggerForcedBounce).
public interface IBoostGameDelegate {
	void ballEnteredBoost(ColorBall ball, GameObject obj);
}
