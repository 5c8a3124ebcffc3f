namespace Helpers {
	// GameModeControllerLaunch imports Helpers and calls nothing in it; this keeps the namespace.
	static class HelpersNamespace { }
}
