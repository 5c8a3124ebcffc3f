using Tether;

// What holds a level's items (the game's level layout, or the editor's organizer): the items in order.
public interface ILevelItemManager {
	LevelItem getNextItem(LevelItem after);
	LevelItem getPrevItem(LevelItem after);
	bool layoutBottomPivot(LevelItem forItem);
}
