using UnityEngine;
using Tether;

// The laser powerup: breaks the bricks in its row, its column, or both.
public class ColorLaser : MonoBehaviour {
	public bool horizontal = true;
	public bool vertical;
	public float halfWidth = 0.3f;
	public int damage = 1;

	public void explode(GameModeControllerBrick game) {
		Vector3 at = transform.position;
		foreach (LevelItemBrick brick in FindObjectsOfType<LevelItemBrick>()) {
			Vector3 pos = brick.getBrickPosition();
			if ((horizontal && Mathf.Abs(pos.y - at.y) <= halfWidth) || (vertical && Mathf.Abs(pos.x - at.x) <= halfWidth)) {
				game.brickDamagedDirectly(brick, damage, true);
			}
		}
		gameObject.Deactivate();
	}
}
