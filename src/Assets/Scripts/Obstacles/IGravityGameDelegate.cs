// Told when the ball enters a gravity switch.
public interface IGravityGameDelegate {
	void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav);
}
