namespace Tether.ColorSwitch {
	// GameModeControllerLaunch imports Tether.ColorSwitch and calls nothing in it; this keeps the namespace.
	static class ColorSwitchNamespace { }
}
