// Told when the ball enters or leaves a zone that turns the camera's tracking direction.
public interface ICameraTrackingGameDelegate {
	void ballEnteredCameraTracking(ColorBall ball, TriggerCameraTracking trigger);
	void ballExitedCameraTracking(ColorBall ball, TriggerCameraTracking trigger);
}
