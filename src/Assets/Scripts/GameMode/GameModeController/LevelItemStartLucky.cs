using UnityEngine;
using Tether;

// The start of a Lucky level: how fast the ball (and with it the level's obstacles) moves up.
public class LevelItemStartLucky : LevelItemStart {
	/// <summary>
	/// Divided by the controller's ballSpeedBase to get the obstacle factor, so 4 over 4 gives 1.
	/// </summary>
	public float ballSpeed = 4f;
}
