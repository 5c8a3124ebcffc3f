using UnityEngine;
using Tether;

// Star endless: each time the stars spawned reach a multiple of an entry's starModulus, that entry's
// prefab comes next (up to its repeats).
public class LevelCompositionDelegateStar : LevelCompositionDelegate
{
	private EndlessStarScheduleEntry[] schedule = new EndlessStarScheduleEntry[0];
	private int lastStars;

	public void setSchedule(EndlessStarScheduleEntry[] newSchedule)
	{
		schedule = newSchedule ?? new EndlessStarScheduleEntry[0];
	}

	public void init(LevelLayoutDelegate layout, bool isEditMode)
	{
		resetToStart();
	}

	public bool checkEndlessItemFilter(LevelItem item)
	{
		return true;
	}

	public GameObject getEndlessCompositionItem(int spawnedStars, int spawnedItems, int highScore)
	{
		if (spawnedStars == lastStars) {
			return null;
		}
		lastStars = spawnedStars;
		foreach (EndlessStarScheduleEntry entry in schedule)
		{
			if (entry.starModulus > 0 && spawnedStars % entry.starModulus == 0 && entry.canSpawn()) {
				return entry.prefab;
			}
		}
		return null;
	}

	public void resetToStart()
	{
		lastStars = 0;
		foreach (EndlessStarScheduleEntry entry in schedule)
		{
			entry.refresh();
		}
	}
}
