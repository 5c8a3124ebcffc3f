using System.Collections.Generic;
using Tether;

// How a mode lays its level out: where each next item goes, and when endless needs more.
public interface LevelLayoutDelegate {
	void init(bool isEditMode);
	void setStartPosition(float newStart);
	bool usesBottomPivot(LevelItem forItem);
	bool usesLeftPivot(LevelItem forItem);
	bool shouldSortItemsByHeight();
	bool shouldSortItemsInverted();
	bool checkOutOfRangeObstacles();
	bool autoSpawnSwitcher();
	bool autoSpawnGaps();
	bool autoSpawnStar();
	void updateStartPos();
	void resetToStart();
	bool forceSavePos();
	bool updateInRangeEndless();
	void placeNextItem(LevelItem item, List<LevelItem> activeItems, int index, int total);
	bool readyForNewEndlessItem(ColorSwitchCamera cam);
	bool controlEndlessRemove();
	int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items, ILevelLayoutGameDelegate gameDelegate);
}
