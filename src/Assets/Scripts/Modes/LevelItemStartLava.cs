using UnityEngine;
using Tether;

// The start of a lava level: how fast the level's lava creeps up.
public class LevelItemStartLava : LevelItemStart {
	public float lavaCreepSpeed = 0.3f;
}
