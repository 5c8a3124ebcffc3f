// Something on an obstacle that wants to know when the ball bounces off it.
public interface IDirectTriggerDelegate {
	void directBallTrigger(ColorBall ball);
}
