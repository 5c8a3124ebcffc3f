using UnityEngine;

// Moves a ball along the lines of a level: the new position after going delta further.
public interface IBallLineMovementDelegate {
	Vector3 walkTheLine(float delta, ref float fromLinePos, ref ILevelItemLineDelegate lineItem, bool savePos);
}
