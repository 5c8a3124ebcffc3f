/*
 * Holds app-wide state in static fields that any scene reads and writes: the active mode,
 * difficulty, level and environment. BaseMode maps an Endless or Challenge mode to its base by
 * trimming the suffix from the enum name. GameSceneForMode and ModeName build their strings from
 * that base. The rest are fixed scene names and link builders.
 */
using UnityEngine;

// The app's state across scenes: the mode, difficulty and level being played, the environment,
// the scene names and the addresses the home screen opens.
public class AppModel {
	public enum Mode {
		Classic,
		ClassicEndless,
		ClassicChallenge,
		Star,
		StarEndless,
		Tower,
		TowerEndless,
		Dungeon,
		BlackWhite,
		BlackWhiteEndless,
		Control,
		ControlEndless,
		Halloween,
		HalloweenEndless,
		Lucky,
		LuckyEndless,
		Retro,
		RetroEndless,
		Spring,
		SpringEndless,
		Paper,
		PaperEndless,
		LiteBrite,
		LiteBriteEndless,
		Holiday,
		HolidayEndless,
		Firefly,
		FireflyEndless,
		Fireworks,
		FireworksEndless,
		Phoenix,
		PhoenixEndless,
		Autumn,
		AutumnEndless,
		Ice,
		IceEndless,
		UpDown,
		UpDownEndless,
		Easter,
		EasterEndless,
		Escape,
		EscapeEndless,
		Brick,
		Brick2,
		Rebound,
		Ricochet,
		RicochetEndless,
		Lava,
		LavaEndless,
		Valentines,
		WorldCup,
		Launch,
		LaunchEndless,
		Gravity,
		GravityEndless,
		Summer,
		SummerEndless,
		DeepOcean,
		DeepOceanEndless,
		Ghost,
		GhostEndless,
		Line,
		Cave,
		CaveEndless,
		Freedom,
		FreedomEndless,
	}

	public enum Environment {
		Development,
		Production,
		Mike,
	}

	// the short names the older code uses for the environments
	public static class Env {
		public const Environment Dev = Environment.Development;
		public const Environment Production = Environment.Production;
	}

	public static Environment ActiveEnv = Environment.Production;
	public static int BuildVersion = 1;

	/// <summary>
	/// These are the defaults until a screen sets them: ClassicEndless, Easy, level 0.
	/// </summary>
	public static Mode ActiveMode = Mode.ClassicEndless;
	public static GameModeModel.LevelDifficulty ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
	public static int ActiveLevel;
	public static int ActiveDisplayLevel;

	public const string HomeScene = "Home";
	public const string ModeSelectScene = "ModeSelect";
	public const string EndlessModeSelectScene = "EndlessModeSelect";
	public const string StoreScene = "Store";
	public const string StatsScene = "Stats";
	public const string ChallengeScene = "Challenge";
	public const string PrizeWheelScene = "PrizeWheel";
	public const string PhysicsTestScene = "PhysicsTest";

	// the mode a mode's endless or challenge twin is played as
	public static Mode BaseMode(Mode mode) {
		// Works on enum names: ClassicEndless and ClassicChallenge both give Classic, and Brick2
		// comes back unchanged. A new suffixed member with no base member would make Enum.Parse
		// throw.
		string name = mode.ToString();
		foreach (string suffix in new[] { "Endless", "Challenge" }) {
			if (name.EndsWith(suffix)) {
				return (Mode)System.Enum.Parse(typeof(Mode), name.Substring(0, name.Length - suffix.Length));
			}
		}
		return mode;
	}

	// each mode family plays in a game scene of its own
	public static string GameSceneForMode(Mode mode) {
		// SummerEndless and Summer both play in the scene GameSummer.
		return "Game" + BaseMode(mode);
	}

	public static string ModeName(Mode mode) {
		// ClassicChallenge shows as CLASSIC.
		return BaseMode(mode).ToString().ToUpper();
	}

	const string site = "https://www.colorswitch.example";

	/// <summary>
	/// The web links share the one site constant. The Instagram and Facebook app links do not use
	/// it.
	/// </summary>
	public static string AppTrackingLink() { return site + "/app"; }
	public static string MerchUrl() { return site + "/merch"; }
	/// <summary>
	/// The coupon code is appended as it is, with no URL escaping.
	/// </summary>
	public static string MerchUrl(string couponCode) { return MerchUrl() + "?code=" + couponCode; }
	public static string InstagramUrl() { return "instagram://user?username=colorswitch"; }
	public static string FacebookNativeUrl() { return "fb://page/colorswitch"; }
	public static string FacebookHttpUrl() { return site + "/facebook"; }
	public static string SupportUrl() { return site + "/support"; }
}
