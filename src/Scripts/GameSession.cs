// The state of this run of the app.
public class GameSession {
	public static bool appInForeground = true;

	// the stars scored in this game
	public int score;
}
