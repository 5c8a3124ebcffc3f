using Tether;

// What the level layout tells the game as it spawns and clears items.
public interface ILevelLayoutGameDelegate {
	void levelItemSpawned(LevelItem item);
	void endlessItemSpawned(LevelItem item);
	void endlessItemDespawned(LevelItem item);
	void endlessLevelReset();
}
