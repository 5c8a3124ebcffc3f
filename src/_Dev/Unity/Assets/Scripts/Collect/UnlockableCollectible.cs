using System.Collections.Generic;
using UnityEngine;
using Tether;

// A piece of a collectible that unlocks something once collected; knows the collectible it belongs to.
// Its sprites (e.g. a clover's four leaves) show which parts are already found.
public class UnlockableCollectible : MonoBehaviour {
	public static List<UnlockableCollectible> unlockables = new List<UnlockableCollectible>();

	public GameObject[] sprites = new GameObject[0];
	[HideInInspector]
	public Collectible parent;
	[HideInInspector]
	public int originalCollectCount;

	void OnEnable() {
		unlockables.Add(this);
	}

	void OnDisable() {
		unlockables.Remove(this);
	}

	// every part shows
	public void collectibleActivation() {
		foreach (GameObject sprite in sprites) {
			sprite.SetActive(true);
		}
	}

	public void changeSpriteActive(int index, bool active) {
		if (index < sprites.Length) {
			sprites[index].SetActive(active);
		}
	}
}
