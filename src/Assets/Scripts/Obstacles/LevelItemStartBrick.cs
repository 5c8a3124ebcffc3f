using UnityEngine;
using Tether;

// The start of a brick level: where the paddle sits, and the level's own powerup odds if it has them.
public class LevelItemStartBrick : LevelItemStart {
	public Vector3 paddleOffset = Vector3.zero;
	public bool overrideRandomPowerups;
	public Collectible.Type[] randomPowerups;
	public float[] randomWeights;
}
