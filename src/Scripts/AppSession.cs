using Tether;

// This run of the app: the streaks of levels won in a row, best of the run, which some achievements ask for.
public class AppSession {
	public static AppSession Instance = new AppSession();

	IAchievementEvaluationDelegate evalDelegate;
	int winStreak, hardWinStreak, bestWinStreak, bestHardWinStreak;

	public void registerEvaluator(IAchievementEvaluationDelegate del) {
		evalDelegate = del;
	}

	public int getBestWinStreak() {
		return bestWinStreak;
	}

	public int getBestHardWinStreak() {
		return bestHardWinStreak;
	}

	// a level won: the streaks grow (the hard one only for a hard level)
	public void levelWon(bool hard) {
		winStreak++;
		bestWinStreak = System.Math.Max(bestWinStreak, winStreak);
		if (hard) {
			hardWinStreak++;
			bestHardWinStreak = System.Math.Max(bestHardWinStreak, hardWinStreak);
		}
		if (evalDelegate != null) evalDelegate.statsUpdated();
	}

	// a death ends both streaks
	public void levelLost() {
		winStreak = 0;
		hardWinStreak = 0;
	}
}
