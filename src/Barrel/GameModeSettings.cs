/*
 * Holds the level counts for each game mode in two tables, one for published modes and one for
 * debug-only modes, both filled once by init when the object is built. getRules looks in the debug
 * table first when SettingsModel allows debug features, then in the published table, and returns
 * null if neither has the mode. The validation and completion queries read the same two tables.
 * ModeRules carries the per-tier counts, and endless modes keep every count at zero.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GameModeSettings {	

	private Dictionary<AppModel.Mode, ModeRules> modes;
	/// <summary>
	/// Read by getRules only while debug features are allowed; if a mode were in both tables, the
	/// debug entry would win there.
	/// </summary>
	private Dictionary<AppModel.Mode, ModeRules> debugModes;
    /// <summary>
    /// Checked only by newMode, and a count over it logs an error rather than being rejected.
    /// </summary>
    public static int MaxLevelsInTier = 100;

    /// <summary>
    /// Set by init before the tables are filled, so a second init call returns at once and keeps
    /// the existing tables.
    /// </summary>
    private bool isLoaded = false;

    /// <summary>
    /// Fixed at declaration and read only through GetUpdateNumber; nothing shown here changes it,
    /// nor newestMode below.
    /// </summary>
    private int newestBuildNumber = 66;
    private AppModel.Mode newestMode = AppModel.Mode.Easter;


    public GameModeSettings() {

        init();
    }

    /// <summary>
    /// For example, Firefly exists only in debugModes, so it returns its 20/20/20 rules when debug
    /// features are on and null when they are off; callers must handle null.
    /// </summary>
    public ModeRules getRules(AppModel.Mode whichMode) {

        //try to get the rules for a debug mode first
        if(SettingsModel.Instance.debugFeaturesAllowed() && debugModes.ContainsKey(whichMode)) {

            return debugModes[whichMode];
        }

        if(modes.ContainsKey(whichMode)) {

            return modes[whichMode];
        }

        return null;
    }


    /// <summary>
    /// Endless rules always give false, because the flag check comes first. Challenge rules need
    /// more than one level counting secrets: Retro (1,0,0) gives 1 and is excluded, while Star
    /// (20,20,20,1) gives 61 and is included.
    /// </summary>
    private bool isChallengeModeInDevelopment(ModeRules rules) {

        //all modes except for endless are currently in development
        //so the boolean logic is weird, might need to be changed later
        return !rules.endless && rules.countLevels(true) > 1;
    }

    /// <summary>
    /// Only the published table counts, so debug-only modes give false whatever the debug setting.
    /// </summary>
    public bool isProductionMode(AppModel.Mode whichMode) {

        return modes.ContainsKey(whichMode);
    }

    /// <summary>
    /// Both tables are scanned whatever the debug setting, so debug challenge modes are included
    /// even in builds where getRules would not return them.
    /// </summary>
    public AppModel.Mode[] getModesForValidation() {

        var includedModes = new List<AppModel.Mode>();

        //get any challenge modes
        foreach (var item in modes) {

            var newMode = item.Key;
            var rules = item.Value;

            if (isChallengeModeInDevelopment(rules)) {

                includedModes.Add(newMode);
            }
        }

        //get any debug challenge modes
        foreach (var item in debugModes) {

            var newMode = item.Key;
            var rules = item.Value;

            if (isChallengeModeInDevelopment(rules)) {

                includedModes.Add(newMode);
            }
        }

        // Distinct drops a mode that appears in both tables; published entries come before debug
        // ones in the result.
        return includedModes.Distinct().ToArray();
    }

    public bool isModeCompletable(AppModel.Mode mode) {

        // The enum's underlying value is checked before the table, so a published mode with a
        // value above 65 still gives false, and debug-only modes give false at any value.
        if((int)mode > 65) //65 is the last completable mode (excluding debug & cheat modes)
            return false;

        if(modes.ContainsKey(mode))
            return true;

        return false;
    }

	//rules for each tier
	public class ModeRules {
		public bool endless;

		public int easyLevels;
		public int mediumLevels;
		public int hardLevels;
		public int secretLevels;

		/// <summary>
		/// The counts are stored even when the limit check below fails, so an oversized mode is
		/// still returned and used.
		/// </summary>
		public static ModeRules newMode(int easy, Int32 medium, int hard, int secret = 0) {
			
			ModeRules mode = new ModeRules();
			mode.endless = false;
			mode.easyLevels = easy;
			mode.mediumLevels = medium;
			mode.hardLevels = hard;
			mode.secretLevels = secret;

            // The check is strictly greater, so a tier of exactly 100 levels passes without an
            // error.
            if(easy > MaxLevelsInTier || medium > MaxLevelsInTier || hard > MaxLevelsInTier || secret > MaxLevelsInTier) {
                Debug.LogError("Mode has too many levels in a tier! Check MaxLevelsInTier against GMS");
            }

			return mode;

		}

		/// <summary>
		/// Zero counts make countLevels return 0, so the endless flag is what tells these rules
		/// apart.
		/// </summary>
		public static ModeRules newEndlessMode() {

			ModeRules mode = new ModeRules();
			mode.endless = true;
			mode.easyLevels = 0;
			mode.mediumLevels = 0;
			mode.hardLevels = 0;
			mode.secretLevels = 0;
			
			return mode;
		}

		/// <summary>
		/// For example, Tower (24,32,44,1) gives 100 without secrets and 101 with them.
		/// </summary>
		public int countLevels(bool includeSecret = false) {

			return easyLevels + mediumLevels + hardLevels + (includeSecret ? secretLevels : 0);
		}

		/// <summary>
		/// Defaults to false, and neither factory method sets it.
		/// </summary>
		public bool forceSecrets = false;
	}


    /// <summary>
    /// Entries are assigned through the indexer, so a repeated key would silently replace the
    /// earlier rules instead of throwing.
    /// </summary>
    public void init() {
        if(isLoaded)
            return;

        isLoaded = true;
        modes = new Dictionary<AppModel.Mode, ModeRules>();
        debugModes = new Dictionary<AppModel.Mode, ModeRules>();

		//remember to update SmokeTests.cs


		//published

		modes[AppModel.Mode.ClassicChallenge] = ModeRules.newMode(32, 40, 28);

        modes[AppModel.Mode.Phoenix] = ModeRules.newMode(24, 24, 32);
        modes[AppModel.Mode.Launch] = ModeRules.newMode(24, 32, 24);
        modes[AppModel.Mode.Brick] = ModeRules.newMode(24, 36, 40);
        modes[AppModel.Mode.Rebound] = ModeRules.newMode(24, 36, 40);
        modes[AppModel.Mode.Star] = ModeRules.newMode(20, 20, 20, 1);
        modes[AppModel.Mode.Gravity] = ModeRules.newMode(24, 36, 40);
        modes[AppModel.Mode.Summer] = ModeRules.newMode(24, 36, 20);
        modes[AppModel.Mode.WorldCup] = ModeRules.newMode(24, 24, 22);
        modes[AppModel.Mode.Lava] = ModeRules.newMode(24, 24, 32);

        modes[AppModel.Mode.Fireworks] = ModeRules.newMode(24, 28, 28);
        modes[AppModel.Mode.BlackWhite] = ModeRules.newMode(24, 32, 44);
        modes[AppModel.Mode.LiteBrite] = ModeRules.newMode(24, 24, 32);
        modes[AppModel.Mode.Line] = ModeRules.newMode(24, 32, 44);
        modes[AppModel.Mode.Tower] = ModeRules.newMode(24, 32, 44, 1);
        modes[AppModel.Mode.Control] = ModeRules.newMode(24, 24, 32);

        modes[AppModel.Mode.Halloween] = ModeRules.newMode(20, 20, 20);
		modes[AppModel.Mode.Escape] = ModeRules.newMode(20, 20, 20);
		modes[AppModel.Mode.Autumn] = ModeRules.newMode(20, 20, 20);

		modes[AppModel.Mode.Ice] = ModeRules.newMode(20, 20, 20);
		modes[AppModel.Mode.Holiday] = ModeRules.newMode(20, 20, 30);
		modes[AppModel.Mode.Brick2] = ModeRules.newMode(20, 20, 20);
        modes[AppModel.Mode.UpDown] = ModeRules.newMode(24, 24, 32, 1);
        modes[AppModel.Mode.Freedom] = ModeRules.newMode(20, 20, 20);
        modes[AppModel.Mode.Lucky] = ModeRules.newMode(24, 24, 32);

        modes[AppModel.Mode.DeepOcean] = ModeRules.newMode(20, 20, 20);

        modes[AppModel.Mode.Easter] = ModeRules.newMode(24, 32, 44, 1);


		modes[AppModel.Mode.ClassicEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.PhoenixEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.LaunchEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.StarEndless] = ModeRules.newEndlessMode();

		modes[AppModel.Mode.GravityEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.SummerEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.LavaEndless] = ModeRules.newEndlessMode();
        modes[AppModel.Mode.FireworksEndless] = ModeRules.newEndlessMode();
        modes[AppModel.Mode.BlackWhiteEndless] = ModeRules.newEndlessMode();


		modes[AppModel.Mode.LiteBriteEndless] = ModeRules.newEndlessMode();	
		modes[AppModel.Mode.TowerEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.ControlEndless] = ModeRules.newEndlessMode();


		modes[AppModel.Mode.HalloweenEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.EscapeEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.AutumnEndless] = ModeRules.newEndlessMode();
				
		modes[AppModel.Mode.IceEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.HolidayEndless] = ModeRules.newEndlessMode();

        modes[AppModel.Mode.UpDownEndless] = ModeRules.newEndlessMode();
        modes[AppModel.Mode.FreedomEndless] = ModeRules.newEndlessMode();
        modes[AppModel.Mode.LuckyEndless] = ModeRules.newEndlessMode();

        modes[AppModel.Mode.EasterEndless] = ModeRules.newEndlessMode();

        //debug

        debugModes[AppModel.Mode.RetroEndless] = ModeRules.newEndlessMode();
        debugModes[AppModel.Mode.SpringEndless] = ModeRules.newEndlessMode();
        debugModes[AppModel.Mode.PaperEndless] = ModeRules.newEndlessMode();
        debugModes[AppModel.Mode.RicochetEndless] = ModeRules.newEndlessMode();

        debugModes[AppModel.Mode.FireflyEndless] = ModeRules.newEndlessMode();
        debugModes[AppModel.Mode.DeepOceanEndless] = ModeRules.newEndlessMode();

        debugModes[AppModel.Mode.CaveEndless] = ModeRules.newEndlessMode();
        debugModes[AppModel.Mode.GhostEndless] = ModeRules.newEndlessMode();

        debugModes[AppModel.Mode.Firefly] = ModeRules.newMode(20, 20, 20);

        // A total of one level keeps Dungeon, like Ricochet, Retro and Spring, out of
        // getModesForValidation.
        debugModes[AppModel.Mode.Dungeon] = ModeRules.newMode(0, 0, 1);
        debugModes[AppModel.Mode.Ghost] = ModeRules.newMode(20, 10, 0);


        debugModes[AppModel.Mode.Retro] = ModeRules.newMode(1, 0, 0);

        debugModes[AppModel.Mode.Spring] = ModeRules.newMode(1, 0, 0);


        debugModes[AppModel.Mode.Paper] = ModeRules.newMode(19, 0, 7);

        debugModes[AppModel.Mode.Ricochet] = ModeRules.newMode(0, 0, 1);

        debugModes[AppModel.Mode.Valentines] = ModeRules.newMode(16, 16, 18);

        // All three tiers are zero, so getRules returns rules for Cave while countLevels gives 0
        // and validation skips it.
        debugModes[AppModel.Mode.Cave] = ModeRules.newMode(0, 0, 0);
    }

    /// <summary>
    /// Returns the value set at declaration, as GetNewMode does for newestMode.
    /// </summary>
    public int GetUpdateNumber()
    {
        return newestBuildNumber;
    }

    public AppModel.Mode GetNewMode()
    {
        return newestMode;
    }
}
