using UnityEngine;
using Tether;

// A stretch of an UpDown level: how tall its shaft is, whether it leaves by the bottom, and where
// (and with which gravity) a continued ball comes back in it.
public class LevelItemUpDown : LevelItemLeftPivot {
	[Header("UpDown Game Mode Settings")]
	public float obstacleHeight;
	public bool bottomExit = false;
	public GameObject spawnPoint;
	public bool canSpawnStandardGravity = true;
	public bool canSpawnReverseGravity;
}
