using Tether;

// The start of a World Cup level: how its shots are aimed, and whether the ball sticks where it lands.
public class LevelItemStartWorldCup : LevelItemStart {
	public GameModeControllerWorldCup.ControlMode controlMode = GameModeControllerWorldCup.ControlMode.TapHold;
	public bool stickToObstacles;
}
