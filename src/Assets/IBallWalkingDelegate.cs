// Told when a walking ball jumps.
public interface IBallWalkingDelegate {
	void ballDidJump(ColorBall ball);
}
