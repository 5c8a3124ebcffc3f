// Told when a ball changes its movement state.
public interface IBallStateDelegate {
	void ballChangedState(ColorBall ball, ColorBall.BallState fromState, ColorBall.BallState toState);
}
