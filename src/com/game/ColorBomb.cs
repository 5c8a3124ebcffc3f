using UnityEngine;
using Tether;

// The bomb powerup: breaks the bricks within its radius.
public class ColorBomb : MonoBehaviour {
	public float radius = 2f;
	public int damage = 1;

	public void explode(GameModeControllerBrick game) {
		foreach (LevelItemBrick brick in FindObjectsOfType<LevelItemBrick>()) {
			if ((brick.getBrickPosition() - transform.position).magnitude <= radius) {
				game.brickDamagedDirectly(brick, damage, true);
			}
		}
		gameObject.Deactivate();
	}
}
