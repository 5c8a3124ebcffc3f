// Told when the ball enters or leaves a current that carries it (Summer).
public interface ICurrentFlowGameDelegate {
	void ballEnteredCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow);
	void ballExitedCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow);
}
