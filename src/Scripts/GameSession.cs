// The state of this run of the app.
public class GameSession {
	public static bool appInForeground = true;
}
