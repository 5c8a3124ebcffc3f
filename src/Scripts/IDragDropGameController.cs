using UnityEngine;

// What the drag input asks of the game: is dragging on, and the start, moves and end of a drag.
public interface IDragDropGameController {
	bool isDragInputActive();
	bool allowInputResume();
	bool startDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D);
	bool updateDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D);
	void stopDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D);
}
