using UnityEngine;

// Told by a BallisticSpawner of each item it throws.
public interface IBallisticSpawnerDelegate {
	void itemSpawned(BallisticSpawner which, GameObject item);
}
