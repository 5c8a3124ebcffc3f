using UnityEngine;
using Tether;

// A floor of the tower: where the ball comes in when teleported up to it, how high it may keep
// its height on the way in, and whether the floor sends the ball walking the other way.
public class LevelItemTower : LevelItem {
	public Vector3 ballStartPosition = new Vector3(-3.75f, 0.25f, 0f);
	public float ballHeightTransferLimit = 0.25f;
	public bool reverseBallDirection;
}
