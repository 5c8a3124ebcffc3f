/*
 * Picks Lucky's next endless item. A full clover comes first when enough leaves are pending.
 * Otherwise it takes the first schedule entry whose modulus divides the spawned-item count and
 * that can spawn, or returns null if none does. The leaf count lasts across calls until
 * resetToStart, which init also runs.
 */
using UnityEngine;
using Tether;

// Lucky endless: the schedule's clover-leaf items come after every itemModulus items; once four
// leaves are collected, the full clover comes next.
public class LevelCompositionDelegateLucky : LevelCompositionDelegate {
	const int leavesPerClover = 4;

	private EndlessObstacleScheduleEntry[] schedule = new EndlessObstacleScheduleEntry[0];
	private GameObject fullClover;
	private int leavesCollected;

	public void setSchedule(EndlessObstacleScheduleEntry[] newSchedule) {
		// A null schedule becomes empty, so the loops below need no null check.
		schedule = newSchedule ?? new EndlessObstacleScheduleEntry[0];
	}

	public void setFullClover(GameObject newClover) {
		fullClover = newClover;
	}

	public void collectCloverLeaf() {
		leavesCollected += 1;
	}

	public void init(LevelLayoutDelegate layout, bool isEditMode) {
		resetToStart();
	}

	public bool checkEndlessItemFilter(LevelItem item) {
		return true;
	}

	public GameObject getEndlessCompositionItem(int spawnedStars, int spawnedItems, int highScore) {
		if (leavesCollected >= leavesPerClover && fullClover != null) {
			// Only one clover's worth of leaves is spent: six leaves give a clover and keep two.
			leavesCollected -= leavesPerClover;
			return fullClover;
		}
		foreach (EndlessObstacleScheduleEntry entry in schedule) {
			// spawnedItems > 0 stops item 0 matching every modulus, since 0 % n is 0; modulus 5
			// matches items 5, 10 and 15.
			if (entry.itemModulus > 0 && spawnedItems > 0 && spawnedItems % entry.itemModulus == 0 && entry.canSpawn()) {
				return entry.prefab;
			}
		}
		return null;
	}

	public void resetToStart() {
		leavesCollected = 0;
		foreach (EndlessObstacleScheduleEntry entry in schedule) {
			entry.refresh();
		}
	}
}
