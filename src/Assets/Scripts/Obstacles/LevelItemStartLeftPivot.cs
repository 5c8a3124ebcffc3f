using UnityEngine;
using Tether;

// The start of a sideways level: like LevelItemLeftPivot it starts at its left edge and runs size to the right.
public class LevelItemStartLeftPivot : LevelItemStart {
	public override Vector3 getPositionStart(Vector3 layoutDir) {
		return mTransform.position;
	}

	public override Vector3 getPositionEnd(Vector3 layoutDir) {
		return mTransform.position + mTransform.right * size;
	}

	// endless starts over from here: the start's switcher comes back and its colours follow the scheme again
	public void colorCorrection() {
		resetSwitcher();
		updateColors();
	}
}
