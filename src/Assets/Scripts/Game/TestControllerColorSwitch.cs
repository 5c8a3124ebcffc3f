// The level editor's test run of a level: plays it as the game scene does.
public class TestControllerColorSwitch : GameControllerColorSwitch {
	public static new TestControllerColorSwitch instance {
		get { return GameControllerColorSwitch.instance as TestControllerColorSwitch; }
	}
}
