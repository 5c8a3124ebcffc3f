using UnityEngine;

// The frame rate: kept low while nothing moves to spare the battery, raised while the player plays.
public class DeviceMonitor {
	public static int targetFPS = 30;
	public static int activeFPS = 60;

	public static void highFPS() {
		Application.targetFrameRate = activeFPS;
	}

	public static void restoreTargetFPS() {
		Application.targetFrameRate = targetFPS;
	}
}
