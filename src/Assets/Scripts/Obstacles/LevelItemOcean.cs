using UnityEngine;
using Tether;

// A piece of an ocean level (DeepOcean, Summer): its switchers can be hidden near where the ball comes back.
public class LevelItemOcean : LevelItem {
	public void disableSwitcherNear(Vector3 pos, float dist) {
		foreach (Collectible item in GetComponentsInChildren<Collectible>()) {
			if (item.type == Collectible.Type.Switch && (item.mTransform.position - pos).sqrMagnitude <= dist * dist) {
				item.despawnItem();
				item.autoSpawn = false;
			}
		}
	}
}
