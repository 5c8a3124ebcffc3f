// The speed steps a sliding ball may take.
public interface IBallSpeedDelegate {
	int limitSpeedSteps(int step);
	float getSpeedForStep(int step);
}
