// A mode whose levels from min to max (display numbers) may be picked as the daily challenge.
public class ChallengeWhiteListEntry {
	public AppModel.Mode challengeMode;
	public int challengeMinLevel;
	public int challengeMaxLevel;

	public ChallengeWhiteListEntry(AppModel.Mode mode, int minLevel, int maxLevel) {
		challengeMode = mode;
		challengeMinLevel = minLevel;
		challengeMaxLevel = maxLevel;
	}
}
