using UnityEngine;

// The game modes' rules: their level groups by difficulty, which are endless, and their colours.
public class GameModeModel {
	public enum LevelDifficulty {
		None = -1,
		Easy = 0,
		Medium,
		Hard,
		Secret,
		Endless,
		BeyondLast,
	}

	public static GameModeModel Instance = new GameModeModel();
	public static GameModeSettings Settings = new GameModeSettings();

	// the level groups of a mode played by levels, in order
	public static readonly LevelDifficulty[] ChallengeDifficulties = {
		LevelDifficulty.Easy,
		LevelDifficulty.Medium,
		LevelDifficulty.Hard,
		LevelDifficulty.Secret,
	};

	public static bool isProduction(AppModel.Mode mode) {
		return Settings.isProductionMode(mode);
	}

	public int getLevelsForGroup(AppModel.Mode mode, LevelDifficulty difficulty) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		if (rules == null) return 0;
		switch (difficulty) {
			case LevelDifficulty.Easy: return rules.easyLevels;
			case LevelDifficulty.Medium: return rules.mediumLevels;
			case LevelDifficulty.Hard: return rules.hardLevels;
			case LevelDifficulty.Secret: return rules.secretLevels;
			default: return 0;
		}
	}

	public int countLevels(AppModel.Mode mode, bool includeSecret) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		return rules == null ? 0 : rules.countLevels(includeSecret);
	}

	// a mode's secret levels open once a secret key of the mode is found (or the rules force them)
	public bool AreSecretsUnlocked(AppModel.Mode mode) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		return rules != null && rules.secretLevels > 0 && (rules.forceSecrets || Tether.ProgressModel.Instance.countKey(mode) > 0);
	}

	// the group of the mode's level counted over all groups, and the level within that group
	public LevelDifficulty getTierLevel(AppModel.Mode mode, int level, out int tierLevel) {
		tierLevel = level;
		foreach (var tier in ChallengeDifficulties) {
			int count = getLevelsForGroup(mode, tier);
			if (tierLevel < count) {
				return tier;
			}
			tierLevel -= count;
		}
		return LevelDifficulty.BeyondLast;
	}

	// the level's number counted over all groups
	public int getDisplayLevel(AppModel.Mode mode, LevelDifficulty tier, int level) {
		foreach (var t in ChallengeDifficulties) {
			if (t == tier) {
				break;
			}
			level += getLevelsForGroup(mode, t);
		}
		return level;
	}

	// a mode's colours: its banner takes one of the game's four colours, its text is white
	public Color getBgColor(AppModel.Mode mode) {
		Color[] colors = { Tether.Colors.switchBlue(), Tether.Colors.switchPink(), Tether.Colors.switchPurple(), Tether.Colors.switchGold() };
		return colors[(int)AppModel.BaseMode(mode) % colors.Length];
	}

	public Color getFgColor(AppModel.Mode mode) {
		return Tether.Colors.white();
	}

	public Color getShadedBgColor(AppModel.Mode mode) {
		Color c = getBgColor(mode);
		return new Color(c.r * 0.7f, c.g * 0.7f, c.b * 0.7f, c.a);
	}

	// the groups of levels the mode shows (the secret one once it is open)
	public int countGroups(AppModel.Mode mode) {
		int groups = 0;
		foreach (var tier in ChallengeDifficulties) {
			if (getLevelsForGroup(mode, tier) > 0 && (tier != LevelDifficulty.Secret || AreSecretsUnlocked(mode))) {
				groups++;
			}
		}
		return groups;
	}

	public LevelDifficulty getDifficultyForLevel(AppModel.Mode mode, int level) {
		int tierLevel;
		return getTierLevel(mode, level, out tierLevel);
	}

	// the secret levels, once open, are revealed with a show the first time
	public bool ShouldRevealSecret(AppModel.Mode mode) {
		return AreSecretsUnlocked(mode) && !SettingsModel.checkCheckpoint(mode, "secret-revealed");
	}

	public void MarkRevealedSecret(AppModel.Mode mode) {
		SettingsModel.checkCheckpoint(mode, "secret-revealed", true);
	}

	// every mode counts its stars on screen
	public bool ShowScore(AppModel.Mode mode) {
		return true;
	}

	public static bool isEndless(AppModel.Mode mode) {
		return mode.ToString().EndsWith("Endless");
	}
}
