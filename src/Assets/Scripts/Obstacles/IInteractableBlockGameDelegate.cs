using UnityEngine;

// Told when the ball hits a platformer block, and when a block breaks.
public interface IInteractableBlockGameDelegate {
	void ballHitBlock(ColorBall ball, LevelItemPlatformerBlock item, Collision2D collision);
	void blockBroke(LevelItemPlatformerBlock item);
}
