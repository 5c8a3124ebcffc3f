/*
 * Holds a mode's named level item prefabs in obstacles, plus fixed prefab fields for the pieces
 * the layout places itself. findPrefab resolves a level file's item name by a linear search, and
 * the find methods for the fixed pieces return their fields unchanged. The count methods all scan
 * the same obstacles array.
 */
using System;
using UnityEngine;
using Tether;

// A mode's set of level item prefabs, by the names level files use, and the ones the layout
// spawns by itself (start, end, star, high score line and the switchers of each colour).
public class ObstacleCatalog : MonoBehaviour {
	[Serializable]
	public class Entry {
		public string name;
		public GameObject prefab;
	}

	/// <summary>
	/// Defaults to an empty array, so with nothing assigned the counts return 0 and findPrefab
	/// returns null.
	/// </summary>
	public Entry[] obstacles = new Entry[0];

	[Header("Spawned by the layout")]
	public GameObject prefabStart;
	public GameObject prefabEnd;
	public GameObject prefabCollectStar;
	public GameObject prefabHighScore;
	public GameObject prefabSwitch4;
	public GameObject prefabSwitch3;
	public GameObject prefabSwitchBlue;
	public GameObject prefabSwitchGold;
	public GameObject prefabSwitchPink;
	public GameObject prefabSwitchPurple;
	public GameObject prefabSwitchBlueGold;
	public GameObject prefabSwitchBluePink;
	public GameObject prefabSwitchBluePurple;
	public GameObject prefabSwitchGoldPurple;
	public GameObject prefabSwitchPinkGold;
	public GameObject prefabSwitchPinkPurple;

	/// <summary>
	/// Compares names exactly, including case. With duplicate names the first entry wins, and an
	/// unknown name returns null.
	/// </summary>
	public GameObject findPrefab(string name) {
		foreach (Entry entry in obstacles) {
			if (entry.name == name) {
				return entry.prefab;
			}
		}
		return null;
	}

	public GameObject findPrefabStart() { return prefabStart; }
	public GameObject findPrefabEnd() { return prefabEnd; }
	public GameObject findPrefabCollectStar() { return prefabCollectStar; }
	public GameObject findPrefabHighScore() { return prefabHighScore; }
	public GameObject findPrefabSwitch4() { return prefabSwitch4; }
	public GameObject findPrefabSwitch3() { return prefabSwitch3; }
	public GameObject findPrefabSwitchBlue() { return prefabSwitchBlue; }
	public GameObject findPrefabSwitchGold() { return prefabSwitchGold; }
	public GameObject findPrefabSwitchPink() { return prefabSwitchPink; }
	public GameObject findPrefabSwitchPurple() { return prefabSwitchPurple; }
	public GameObject findPrefabSwitchBlueGold() { return prefabSwitchBlueGold; }
	public GameObject findPrefabSwitchBluePink() { return prefabSwitchBluePink; }
	public GameObject findPrefabSwitchBluePurple() { return prefabSwitchBluePurple; }
	public GameObject findPrefabSwitchGoldPurple() { return prefabSwitchGoldPurple; }
	public GameObject findPrefabSwitchPinkGold() { return prefabSwitchPinkGold; }
	public GameObject findPrefabSwitchPinkPurple() { return prefabSwitchPinkPurple; }

	/// <summary>
	/// Counts every entry, including gaps, collectibles and entries with no prefab.
	/// </summary>
	public int countObstacles() {
		return obstacles.Length;
	}

	public int countCollectibles() {
		// Entries with a null prefab are skipped. An entry counts when its prefab's root object
		// has a Collectible component.
		return Array.FindAll(obstacles, e => e.prefab != null && e.prefab.GetComponent<Collectible>() != null).Length;
	}

	// gaps are the empty spacers, named "gap..."
	public int countGaps() {
		// Entries with a null name are skipped, and the prefix match is case-sensitive: "gapWide"
		// counts, "Gap" does not.
		return Array.FindAll(obstacles, e => e.name != null && e.name.StartsWith("gap")).Length;
	}
}
