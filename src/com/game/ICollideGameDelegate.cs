using UnityEngine;

// What paddles, bricks and rockets tell a brick-breaking mode, and ask of it.
public interface ICollideGameDelegate {
	int getPaddleSizeStep(int step);
	float getPaddleWidth(int step);
	Vector3 getMoveLimits();
	bool canRecolorBall(ColorPaddle pad, ColorBall ball);
	void ballHitPaddle(ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel);
	void ballHitBrick(ColorBall ball, LevelItemBrick item);
	/// <summary>
	/// Boundaries also arrive as a LevelItemBrick, the same item type as bricks.
	/// </summary>
	void ballHitBoundary(ColorBall ball, LevelItemBrick item);
	void brickDamaged(LevelItemBrick item, ObstacleDamageModel dmg);
	void rocketExploded(ColorRocket rocket);
}
