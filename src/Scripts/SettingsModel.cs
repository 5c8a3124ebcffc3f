using System;
using UnityEngine;

// The player's and tester's settings, and the checkpoints (tutorials, dialogs and events seen), kept between runs.
public class SettingsModel {
	public enum InvincibleLevel {
		Off = 0,
		On = 1,
	}

	public static SettingsModel Instance = new SettingsModel();

	public InvincibleLevel invincLevel;
	public bool showFpsCounter;
	public bool screenshotMode;
	public bool adTestMode;
	public bool autoTest;
	public bool debugConsoleEnabled;
	bool debugFeatures;

	SettingsModel() {
		invincLevel = (InvincibleLevel)PlayerPrefs.GetInt("settings.invincible", 0);
		showFpsCounter = PlayerPrefs.GetInt("settings.fps", 0) == 1;
		screenshotMode = PlayerPrefs.GetInt("settings.screenshot", 0) == 1;
		adTestMode = PlayerPrefs.GetInt("settings.adtest", 0) == 1;
		autoTest = PlayerPrefs.GetInt("settings.autotest", 0) == 1;
		debugConsoleEnabled = PlayerPrefs.GetInt("settings.console", 0) == 1;
		debugFeatures = AppModel.ActiveEnv != AppModel.Environment.Production;
	}

	// forget what is in memory and read the settings again (a new start)
	public static void reload() {
		Instance = new SettingsModel();
	}

	public bool debugFeaturesAllowed() {
		return debugFeatures;
	}

	// shows the debug or the production parents, as the debug features are allowed; says which
	public bool enableDebugFeatures(GameObject[] debugParents, GameObject[] productionParents) {
		foreach (var g in debugParents ?? new GameObject[0]) {
			g.SetActive(debugFeatures);
		}
		foreach (var g in productionParents ?? new GameObject[0]) {
			g.SetActive(!debugFeatures);
		}
		return debugFeatures;
	}

	public void setInvincibleLevel(InvincibleLevel level) {
		invincLevel = level;
		PlayerPrefs.SetInt("settings.invincible", (int)level);
	}

	public void setFpsCounter(bool on) {
		showFpsCounter = on;
		PlayerPrefs.SetInt("settings.fps", on ? 1 : 0);
	}

	public void setScreenshotMode(bool on) {
		screenshotMode = on;
		PlayerPrefs.SetInt("settings.screenshot", on ? 1 : 0);
	}

	public void toggleAdTesting() {
		adTestMode = !adTestMode;
		PlayerPrefs.SetInt("settings.adtest", adTestMode ? 1 : 0);
	}

	public void toggleAutoTest() {
		autoTest = !autoTest;
		PlayerPrefs.SetInt("settings.autotest", autoTest ? 1 : 0);
	}

	public void toggleDebugConsole() {
		debugConsoleEnabled = !debugConsoleEnabled;
		PlayerPrefs.SetInt("settings.console", debugConsoleEnabled ? 1 : 0);
	}

	// a player on the day of the first start (the start is marked the first time this is asked)
	public static bool newbie() {
		checkCheckpoint("first-start", true);
		return getCheckpointTime("first-start").Date == DateTime.Now.Date;
	}

	static string key(string checkpoint) {
		return "checkpoint." + checkpoint;
	}

	public static bool checkCheckpoint(string checkpoint) {
		return PlayerPrefs.HasKey(key(checkpoint));
	}

	// whether the checkpoint was passed before; mark: pass it now
	public static bool checkCheckpoint(string checkpoint, bool mark) {
		bool seen = checkCheckpoint(checkpoint);
		if (mark && !seen) {
			markCheckpoint(checkpoint);
		}
		return seen;
	}

	public static bool checkCheckpoint(AppModel.Mode mode, bool mark = false) {
		return checkCheckpoint("mode-" + mode, mark);
	}

	public static bool checkCheckpoint(AppModel.Mode mode, string name, bool mark = false) {
		return checkCheckpoint("mode-" + mode + "-" + name, mark);
	}

	public static void markCheckpoint(string checkpoint) {
		PlayerPrefs.SetString(key(checkpoint), DateTime.Now.ToString("o"));
	}

	public static void unmarkCheckpoint(string checkpoint) {
		PlayerPrefs.DeleteKey(key(checkpoint));
	}

	// when the checkpoint was passed; DateTime.MinValue if never
	public static DateTime getCheckpointTime(string checkpoint) {
		DateTime t;
		return DateTime.TryParse(PlayerPrefs.GetString(key(checkpoint), ""), null, System.Globalization.DateTimeStyles.RoundtripKind, out t) ? t : DateTime.MinValue;
	}

	// whether the checkpoint was passed in this version or a later one
	public static bool checkCheckpointVersion(string checkpoint, int version) {
		return PlayerPrefs.GetInt(key(checkpoint) + ".version", -1) >= version;
	}

	public static void markCheckpointVersion(string checkpoint, int version) {
		PlayerPrefs.SetInt(key(checkpoint) + ".version", version);
	}
}
