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
}
