using Tether;
using UnityEngine;

// A row of the level select's grid: its level slots, each shown when a level is put in it.
public class LevelSelectLevelRow : MonoBehaviour {
	public LevelSelectLevelView[] slots;

	public void clear() {
		foreach (var slot in slots) {
			slot.hide();
		}
	}

	public LevelSelectLevelView activateSlot(int index) {
		if (index < 0 || index >= slots.Length) {
			return null;
		}
		slots[index].gameObject.Activate();
		return slots[index];
	}
}
