using UnityEngine;
using Tether;

// An item laid out sideways: it starts at its left edge and runs size to the right.
public class LevelItemLeftPivot : LevelItem {
	public override Vector3 getPositionStart(Vector3 layoutDir) {
		return mTransform.position;
	}

	public override Vector3 getPositionEnd(Vector3 layoutDir) {
		return mTransform.position + mTransform.right * size;
	}

	// the item's switchers near the ball stay gone (the ball comes back there after a continue)
	public void disableSwitcherNear(Vector3 pos, float dist) {
		float distSqr = dist * dist;
		foreach (Collectible c in GetComponentsInChildren<Collectible>()) {
			if (c.type == Collectible.Type.ColorSwitch && (c.transform.position - pos).sqrMagnitude <= distSqr) {
				c.despawnItem();
				c.autoSpawn = false;
			}
		}
	}
}
