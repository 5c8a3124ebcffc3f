// A level set as a challenge: the mode, its tier, the level in the tier and the number shown for it.
public class ChallengeLevel {
	public AppModel.Mode challengeMode;
	public GameModeModel.LevelDifficulty challengeTier;
	public int challengeLevel;
	public int challengeDisplayLevel;

	public ChallengeLevel(AppModel.Mode mode, GameModeModel.LevelDifficulty tier, int level, int displayLevel) {
		challengeMode = mode;
		challengeTier = tier;
		challengeLevel = level;
		challengeDisplayLevel = displayLevel;
	}

	public override string ToString() {
		return string.Format("{0} {1} {2} ({3})", challengeMode, challengeTier, challengeLevel, challengeDisplayLevel);
	}
}
