using UnityEngine;

// What the tap input asks of the game: is tapping on, may a held touch resume, and a tap
// anywhere (at a screen point) or on an object.
public interface ITapGameController {
	bool isTapInputActive();
	bool allowInputResume();
	bool tapStart(Vector2 inputPos);
	bool tapStart(GameObject obj, Vector3 tapPos, Vector2 tapPos2D);
}
