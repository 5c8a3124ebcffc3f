using UnityEngine;
using Tether;

// The start of a Phoenix level: how many fireballs the ball collects to become the phoenix.
public class LevelItemStartPhoenix : LevelItemStart {
	/// <summary>
	/// With the default of 1, the first fireball is enough.
	/// </summary>
	public int fireballsToPhoenix = 1;
}
