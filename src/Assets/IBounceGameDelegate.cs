// Told when a bouncing ball bounces.
public interface IBounceGameDelegate {
	void ballBounced(ColorBall ball);
}
