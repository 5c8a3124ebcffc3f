// Told when the ball enters or leaves a mode's event zone.
public interface IModeEventGameDelegate {
	void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger);
	void ballExitedModeTrigger(ColorBall ball, TriggerModeEvent trigger);
}
