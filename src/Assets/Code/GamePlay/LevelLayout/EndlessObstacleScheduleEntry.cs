using UnityEngine;

// One line of an endless mode's schedule: after every itemModulus items spawned, the prefab comes
// next, up to repeats times until refreshed.
[System.Serializable]
public class EndlessObstacleScheduleEntry
{
	public int itemModulus;
	public GameObject prefab;

	public int repeats;
	private int remaining;

	public void refresh()
	{
		remaining = repeats;
	}

	public bool canSpawn()
	{
		if (remaining < 1) {
			return false;
		}
		remaining--;
		return true;
	}
}
