// The slots of a prize wheel, in order round the wheel, and the ball slot a long run without a ball lands on (-1: none).
public class PrizeWheelSetup {
	public PrizeWheelEntry[] entries;
	public int mercyBall = -1;
}
