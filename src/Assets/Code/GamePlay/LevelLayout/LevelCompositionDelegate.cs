using UnityEngine;
using Tether;

// A mode's own say in which items an endless level is made of.
public interface LevelCompositionDelegate {
	void init(LevelLayoutDelegate layout, bool isEditMode);
	bool checkEndlessItemFilter(LevelItem item);
	GameObject getEndlessCompositionItem(int spawnedStars, int spawnedItems, int highScore);
	void resetToStart();
}
