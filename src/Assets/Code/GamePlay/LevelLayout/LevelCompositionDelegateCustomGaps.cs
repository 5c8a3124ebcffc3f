using UnityEngine;
using Tether;

// An endless level with the mode's own gaps: by its schedule, every so many items one of its pieces
// (a gap) comes next, each time by the given chance.
public class LevelCompositionDelegateCustomGaps : LevelCompositionDelegate {
	private float chanceToSpawn = 1f;
	private EndlessObstacleScheduleEntry[] schedule = new EndlessObstacleScheduleEntry[0];
	private int lastItemCount = -1;

	public void setPercentageChanceToSpawn(float chance) {
		chanceToSpawn = chance;
	}

	public void setSchedule(EndlessObstacleScheduleEntry[] newSchedule) {
		schedule = newSchedule != null ? newSchedule : new EndlessObstacleScheduleEntry[0];
		resetToStart();
	}

	public void init(LevelLayoutDelegate layout, bool isEditMode) {
		resetToStart();
	}

	public bool checkEndlessItemFilter(LevelItem item) {
		return true;
	}

	public GameObject getEndlessCompositionItem(int spawnedStars, int spawnedItems, int highScore) {
		if (spawnedItems == lastItemCount) {
			return null;
		}
		lastItemCount = spawnedItems;
		foreach (EndlessObstacleScheduleEntry entry in schedule) {
			if (spawnedItems > 0 && entry.itemModulus > 0 && spawnedItems % entry.itemModulus == 0
				&& RandomModel.Value() <= chanceToSpawn && entry.canSpawn()) {
				return entry.prefab;
			}
		}
		return null;
	}

	public void resetToStart() {
		lastItemCount = -1;
		foreach (EndlessObstacleScheduleEntry entry in schedule) {
			entry.refresh();
		}
	}
}
