using UnityEngine;
using Tether;

// A piece of a collectible that unlocks something once collected; knows the collectible it belongs to.
public class UnlockableCollectible : MonoBehaviour {
	[HideInInspector]
	public Collectible parent;
	[HideInInspector]
	public int originalCollectCount;
}
