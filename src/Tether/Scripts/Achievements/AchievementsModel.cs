/*
 * Keeps the catalogue of achievements, each pairing its ids and texts with a boolean evaluator
 * that reads stats, progress, inventory or ball ownership, and drives their unlocking. The lazily
 * built singleton fills the catalogue in init and registers itself with AchieveStats and
 * AppSession. After statsUpdated raises the dirty flag, the next presentNewAchievements call runs
 * evaluate, but only while game services are available and signed in, and queues each passing
 * definition. presentNext then hands the queued definitions one at a time to a presenter, marking
 * each complete in AchieveProgress before it is shown and asking for a save once the queue is
 * empty. syncAchievementComplete marks local progress from a platform-side native id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tether
{
	/// <summary>
	/// Implements IAchievementEvaluationDelegate so AchieveStats and AppSession can hold it once
	/// init registers it; statsUpdated is the member here that raises the dirty flag again.
	/// </summary>
	public class AchievementsModel: IAchievementEvaluationDelegate
	{
		private static AchievementsModel _instance;

		/// <summary>
		/// One achievement definition: the internal id keys the catalogue and AchieveProgress, and
		/// the android id is what nativeId hands to the platform.
		/// </summary>
		public class Def
		{
			/// <summary>
			/// Sets every field except iconId, which stays null unless set elsewhere; plat defaults
			/// to AchievementPlatform.Any.
			/// </summary>
			public Def(string achId, string android, string name, string descr, Evaluator ev, AchievementPlatform plat=AchievementPlatform.Any)
			{
				id = achId;
				displayName = name;
				desc = descr;
				evaluator = ev;
				androidId = android;
				platform = plat;
			}
			
			public string id;
			public string androidId;
			public string displayName;
			public string desc;
			/// <summary>
			/// Not set by the constructor or by anything in init.
			/// </summary>
			public string iconId;
			public Evaluator evaluator;
			public AchievementPlatform platform;
			
			public override string ToString()
			{
				return string.Format("[{0}] {1}", this.id, this.displayName);
			}

			/// <summary>
			/// Returns androidId unchanged, even when it is empty; it only logs in that case. The
			/// getter logs on every read, so checkUniqueIds and syncAchievementComplete each log
			/// once per read of a def with no android id.
			/// </summary>
			public string nativeId
			{
				get 
				{ 

					if (string.IsNullOrEmpty(androidId)) {
						Debug.LogFormat("Need android ID for achievement {0}", this.id);
					}

					return this.androidId;
				}

			}
		}


		/// <summary>
		/// Lazy singleton: the first read builds the model and runs init, which fills the catalogue
		/// and registers with the stats and session singletons. Later reads return the same object.
		/// </summary>
		public static AchievementsModel Instance {
			get {
				if (_instance == null) {
					_instance = new AchievementsModel ();
					_instance.init ();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Creates the catalogue and the presentation queue before any add call, since add writes
		/// into defs. The checks and registrations run only after every definition is in place.
		/// </summary>
		protected void init ()
		{
			defs = new Dictionary<string, Def> ();
			forPresentation = new Queue<Def> ();
			
			// Evaluators come in three forms: method groups wrapped in Evaluator, factory calls
			// such as evalLevelComplete that return a closure over their argument, and lambdas
			// over checkDirect.
			add (new Def ("win_streak_10", "PLAY_GAMES_ID_WIN_STREAK_10", "On A Roll", "Complete 10 challenge levels in a row", new Evaluator(evalWinStreak10)));
			add (new Def ("level_complete_1", "PLAY_GAMES_ID_LEVEL_COMPLETE_1", "First Win", "Complete one challenge level", evalLevelComplete (1)));
			add (new Def ("level_complete_100", "PLAY_GAMES_ID_LEVEL_COMPLETE_100", "Century Club", "Complete 100 challenge levels", evalLevelComplete (100)));
			// These three pass once the named direct flag in AchieveStats is true; nothing in this
			// class sets those flags.
			add (new Def ("review_prompt_1", "PLAY_GAMES_ID_REVIEW_PROMPT_1", "The Critic", "Offer your feedback", () => { return this.checkDirect("reviewPrompt"); }));
			add (new Def ("visit_merch_1", "PLAY_GAMES_ID_VISIT_MERCH_1", "Window Shopping", "Visit the merchandise store", () => { return this.checkDirect("visitMerch"); }));
			add (new Def ("visit_social_1", "PLAY_GAMES_ID_VISIT_SOCIAL_1", "Social Butterfly", "Visit our social media presence", () => { return this.checkDirect("visitSocial"); }));

			add (new Def ("ball_buy_1", "PLAY_GAMES_ID_BALL_BUY_1", "Inaugural Ball", "Buy your first ball", new Evaluator (evalBallBuy1)));
			add (new Def ("unlock_ad_1", "PLAY_GAMES_ID_UNLOCK_AD_1", "Unlocked", "Unlock a level by watching an ad", new Evaluator (evalUnlockAd1)));
			add (new Def ("bonus_ad_1", "PLAY_GAMES_ID_BONUS_AD_1", "Easy Stars", "Watch a bonus star ad", new Evaluator (evalBonusAd1)));
			add (new Def ("continue_ad_1", "PLAY_GAMES_ID_CONTINUE_AD_1", "I Got This", "Watch a Continue ad", new Evaluator (evalContinueAd1)));
			add (new Def ("skip_ad_1", "PLAY_GAMES_ID_SKIP_AD_1", "Nope!", "Skip a level by watching an ad", new Evaluator (evalSkipAd1)));

			add (new Def ("challenge_daily_1", "PLAY_GAMES_ID_CHALLENGE_DAILY_1", "Pass the Test", "Complete a Daily Challenge", new Evaluator (evalChallengeDaily1)));
			add (new Def ("prize_win_1", "PLAY_GAMES_ID_PRIZE_WIN_1", "Do You Feel Lucky?", "Win a prize", new Evaluator (evalPrizeWin1)));
			add (new Def ("prize_extra_1", "PLAY_GAMES_ID_PRIZE_EXTRA_1", "Second Time's The Charm", "Watch an ad to win another Prize", new Evaluator (evalPrizeExtra1)));
			
			add (new Def ("collect_star_10000", "PLAY_GAMES_ID_COLLECT_STAR_10000", "Big Bang", "Collect 10000 stars", new Evaluator (evalCollectStar10000)));

			add (new Def ("die_1000", "PLAY_GAMES_ID_DIE_1000", "Accident Prone", "Die 1000 times", new Evaluator (evalDie1000)));
			add (new Def ("continue_1000", "PLAY_GAMES_ID_CONTINUE_1000", "Genius is Patience", "Continue 1000 times", new Evaluator (evalContinue1000)));

			add (new Def ("ball_standard_100", "PLAY_GAMES_ID_BALL_STANDARD_100", "The Connoisseur", "Purchase 100 balls", new Evaluator (evalBall100)));
			add (new Def ("ball_special_10", "PLAY_GAMES_ID_BALL_SPECIAL_10", "Ooh Shiny", "Purchase 10 special balls", new Evaluator (evalBallSpecial10)));
			add (new Def ("ball_prize_10", "PLAY_GAMES_ID_BALL_PRIZE_10", "Lucky Duck", "Unlock 10 Prize balls", new Evaluator (evalBallPrize10)));
			add (new Def ("spend_star_10000", "PLAY_GAMES_ID_SPEND_STAR_10000", "Big Spender", "Spend 10000 stars", new Evaluator (evalSpendStar10000)));

			add (new Def ("challenge_daily_100", "PLAY_GAMES_ID_CHALLENGE_DAILY_100", "Going the Distance", "Complete 100 Daily Challenges", new Evaluator (evalChallengeDaily100)));
			add (new Def ("tap_10000", "PLAY_GAMES_ID_TAP_10000", "Iron Finger", "Tap 10000 times", new Evaluator (evalTap10000)));
			add (new Def ("continue_level_5", "PLAY_GAMES_ID_CONTINUE_LEVEL_5", "Never Give Up", "Continue 5 times on the same level", new Evaluator (evalContinueLevel5)));

			// Each mode achievement checks the completion flag that AchieveStats holds for one
			// AppModel.Mode. Several ids differ from the mode name, e.g. ocean maps to Summer,
			// goal to WorldCup, led to LiteBrite and run to Easter.
			add (new Def ("mode_complete_autumn", "PLAY_GAMES_ID_MODE_COMPLETE_AUTUMN", "Autumn Master", "Complete Autumn Mode.", evalModeComplete (AppModel.Mode.Autumn)));
			add (new Def ("mode_complete_blackwhite", "PLAY_GAMES_ID_MODE_COMPLETE_BLACKWHITE", "Black & White Master", "Complete Black & White Mode.", evalModeComplete (AppModel.Mode.BlackWhite)));
			add (new Def ("mode_complete_brick", "PLAY_GAMES_ID_MODE_COMPLETE_BRICK", "Brick Master", "Complete Brick Mode.", evalModeComplete (AppModel.Mode.Brick)));
			add (new Def ("mode_complete_classic", "PLAY_GAMES_ID_MODE_COMPLETE_CLASSIC", "Classic Master", "Complete Classic Mode.", evalModeComplete (AppModel.Mode.ClassicChallenge)));
			add (new Def ("mode_complete_escape", "PLAY_GAMES_ID_MODE_COMPLETE_ESCAPE", "Escape Master", "Complete Escape Mode.", evalModeComplete (AppModel.Mode.Escape)));
			add (new Def ("mode_complete_control", "PLAY_GAMES_ID_MODE_COMPLETE_CONTROL", "Control Master", "Complete Control Mode.", evalModeComplete (AppModel.Mode.Control)));
			add (new Def ("mode_complete_fireworks", "PLAY_GAMES_ID_MODE_COMPLETE_FIREWORKS", "Fireworks Master", "Complete Fireworks Mode.", evalModeComplete (AppModel.Mode.Fireworks)));
			add (new Def ("mode_complete_gravity", "PLAY_GAMES_ID_MODE_COMPLETE_GRAVITY", "Gravity Master", "Complete Gravity Mode.", evalModeComplete (AppModel.Mode.Gravity)));
			add (new Def ("mode_complete_goal", "PLAY_GAMES_ID_MODE_COMPLETE_GOAL", "Goal Master", "Complete Goal Mode.", evalModeComplete (AppModel.Mode.WorldCup)));
			add (new Def ("mode_complete_launch", "PLAY_GAMES_ID_MODE_COMPLETE_LAUNCH", "Launch Master", "Complete Launch Mode.", evalModeComplete (AppModel.Mode.Launch)));
			add (new Def ("mode_complete_halloween", "PLAY_GAMES_ID_MODE_COMPLETE_HALLOWEEN", "Halloween Master", "Complete Halloween Mode.", evalModeComplete (AppModel.Mode.Halloween)));
			add (new Def ("mode_complete_lava", "PLAY_GAMES_ID_MODE_COMPLETE_LAVA", "Lava Master", "Complete Lava Mode.", evalModeComplete (AppModel.Mode.Lava)));
			add (new Def ("mode_complete_led", "PLAY_GAMES_ID_MODE_COMPLETE_LED", "LED Master", "Complete LED Mode.", evalModeComplete (AppModel.Mode.LiteBrite)));
			add (new Def ("mode_complete_line", "PLAY_GAMES_ID_MODE_COMPLETE_LINE", "Line Master", "Complete Line Mode.", evalModeComplete (AppModel.Mode.Line)));
			add (new Def ("mode_complete_ocean", "PLAY_GAMES_ID_MODE_COMPLETE_OCEAN", "Ocean Master", "Complete Ocean Mode.", evalModeComplete (AppModel.Mode.Summer)));
			add (new Def ("mode_complete_phoenix", "PLAY_GAMES_ID_MODE_COMPLETE_PHOENIX", "Phoenix Master", "Complete Phoenix Mode.", evalModeComplete (AppModel.Mode.Phoenix)));
			add (new Def ("mode_complete_rebound", "PLAY_GAMES_ID_MODE_COMPLETE_REBOUND", "Rebound Master", "Complete Rebound Mode.", evalModeComplete (AppModel.Mode.Rebound)));
			add (new Def ("mode_complete_star", "PLAY_GAMES_ID_MODE_COMPLETE_STAR", "Star Master", "Complete Star Mode.", evalModeComplete (AppModel.Mode.Star)));
			add (new Def ("mode_complete_tower", "PLAY_GAMES_ID_MODE_COMPLETE_TOWER", "Tower Master", "Complete Tower Mode.", evalModeComplete (AppModel.Mode.Tower)));
			// The streak pair shares one counter with different thresholds, 7 for one week and 28
			// for four.
			add (new Def ("challenge_streak_1", "PLAY_GAMES_ID_CHALLENGE_STREAK_1", "Challenge Champion", "Complete Daily Challenges every day one week in a row", new Evaluator (evalChallengeStreak1)));
			add (new Def ("challenge_streak_4", "PLAY_GAMES_ID_CHALLENGE_STREAK_4", "Challenge Grand Champion", "Complete Daily Challenges every day one month / 4 weeks in a row", new Evaluator (evalChallengeStreak4)));
			add (new Def ("secret_unlock_star", "PLAY_GAMES_ID_SECRET_UNLOCK_STAR", "Mystery of the Stars", "Unlock Star Mode secret level", new Evaluator (evalSecretUnlockStar)));
			add (new Def ("secret_unlock_tower", "PLAY_GAMES_ID_SECRET_UNLOCK_TOWER", "Mystery of the Tower", "Unlock Tower Mode secret level", new Evaluator (evalSecretUnlockTower)));
			add (new Def ("win_streak_10_hard", "PLAY_GAMES_ID_WIN_STREAK_10_HARD", "Untouchable", "Beat 10 unique *hard* levels in a row without dying", new Evaluator (evalWinStreak10Hard)));

			add (new Def ("mode_complete_ice", "PLAY_GAMES_ID_MODE_COMPLETE_ICE", "Ice Master", "Complete Ice Mode.", evalModeComplete (AppModel.Mode.Ice)));
			add (new Def ("mode_complete_holiday", "PLAY_GAMES_ID_MODE_COMPLETE_HOLIDAY", "Holiday Master", "Complete Holiday Mode.", evalModeComplete (AppModel.Mode.Holiday)));
			add (new Def ("mode_complete_brick2", "PLAY_GAMES_ID_MODE_COMPLETE_BRICK2", "Brick 2 Master", "Complete Brick 2 Mode.", evalModeComplete (AppModel.Mode.Brick2)));

			add (new Def ("mode_complete_updown", "PLAY_GAMES_ID_MODE_COMPLETE_UPDOWN", "Up & Down Master", "Complete Up & Down Mode.", evalModeComplete (AppModel.Mode.UpDown)));
			add (new Def ("secret_unlock_updown", "PLAY_GAMES_ID_SECRET_UNLOCK_UPDOWN", "Mystery of Up & Down", "Unlock Up & Down Mode secret level", new Evaluator (evalSecretUnlockUpDown)));

			add (new Def ("mode_complete_freedom", "PLAY_GAMES_ID_MODE_COMPLETE_FREEDOM", "Freedom Master", "Complete Freedom Mode.", evalModeComplete (AppModel.Mode.Freedom)));

			add (new Def ("mode_complete_lucky", "PLAY_GAMES_ID_MODE_COMPLETE_LUCKY", "Lucky Master", "Complete Lucky Mode.", evalModeComplete (AppModel.Mode.Lucky)));

			add (new Def ("mode_complete_deepocean", "PLAY_GAMES_ID_MODE_COMPLETE_DEEPOCEAN", "Deep Ocean Master", "Complete Deep Ocean Mode.", evalModeComplete (AppModel.Mode.DeepOcean)));

			add (new Def ("mode_complete_run", "PLAY_GAMES_ID_MODE_COMPLETE_RUN", "Run Master", "Complete Run Mode.", evalModeComplete (AppModel.Mode.Easter)));
			add (new Def ("secret_unlock_run", "PLAY_GAMES_ID_SECRET_UNLOCK_RUN", "Mystery of the Run", "Unlock Run Mode secret level", new Evaluator (evalSecretUnlockRun)));

			// Uses the same evalLevelComplete factory as the 1 and 100 level achievements, with a
			// threshold of 1000 on countDoneAll.
			add (new Def ("level_complete_1000", "PLAY_GAMES_ID_LEVEL_COMPLETE_1000", "Millenium Club", "Complete 1000 unique levels", evalLevelComplete (1000)));
			// These four count challenge modes marked complete; with 12 complete, the 5 and 10
			// tiers pass and the 25 and 50 tiers do not.
			add (new Def ("mode_complete_5", "PLAY_GAMES_ID_MODE_COMPLETE_5", "Color Switch Novice", "Complete 5 modes", evalModeCompleteCount (5)));
			add (new Def ("mode_complete_10", "PLAY_GAMES_ID_MODE_COMPLETE_10", "Color Switch Expert", "Complete 10 modes", evalModeCompleteCount (10)));
			add (new Def ("mode_complete_25", "PLAY_GAMES_ID_MODE_COMPLETE_25", "Color Switch Veteran", "Complete 25 modes", evalModeCompleteCount (25)));
			add (new Def ("mode_complete_50", "PLAY_GAMES_ID_MODE_COMPLETE_50", "Color Switch Master", "Complete 50 modes", evalModeCompleteCount (50)));

			// Each endless achievement compares one mode's top score with 20, so a top score of 19
			// fails and 20 passes.
			add (new Def ("score_endless_20_autumn", "PLAY_GAMES_ID_SCORE_ENDLESS_20_AUTUMN", "Autumn Endless Master", "Score 20 points in Autumn Endless Mode.", evalModeEndless (20, AppModel.Mode.AutumnEndless)));
			add (new Def ("score_endless_20_blackwhite", "PLAY_GAMES_ID_SCORE_ENDLESS_20_BLACKWHITE", "Black & White Endless Master", "Score 20 points in Black & White Endless Mode.", evalModeEndless (20, AppModel.Mode.BlackWhiteEndless)));
			add (new Def ("score_endless_20_classic", "PLAY_GAMES_ID_SCORE_ENDLESS_20_CLASSIC", "Classic Endless Master", "Score 20 points in Classic Endless Mode.", evalModeEndless (20, AppModel.Mode.ClassicEndless)));
			add (new Def ("score_endless_20_escape", "PLAY_GAMES_ID_SCORE_ENDLESS_20_ESCAPE", "Escape Endless Master", "Score 20 points in Escape Endless Mode.", evalModeEndless (20, AppModel.Mode.EscapeEndless)));
			add (new Def ("score_endless_20_control", "PLAY_GAMES_ID_SCORE_ENDLESS_20_CONTROL", "Control Endless Master", "Score 20 points in Control Endless Mode.", evalModeEndless (20, AppModel.Mode.ControlEndless)));
			add (new Def ("score_endless_20_fireworks", "PLAY_GAMES_ID_SCORE_ENDLESS_20_FIREWORKS", "Fireworks Endless Master", "Score 20 points in Fireworks Endless Mode.", evalModeEndless (20, AppModel.Mode.FireworksEndless)));
			add (new Def ("score_endless_20_gravity", "PLAY_GAMES_ID_SCORE_ENDLESS_20_GRAVITY", "Gravity Endless Master", "Score 20 points in Gravity Endless Mode.", evalModeEndless (20, AppModel.Mode.GravityEndless)));
			add (new Def ("score_endless_20_launch", "PLAY_GAMES_ID_SCORE_ENDLESS_20_LAUNCH", "Launch Endless Master", "Score 20 points in Launch Endless Mode.", evalModeEndless (20, AppModel.Mode.LaunchEndless)));
			add (new Def ("score_endless_20_halloween", "PLAY_GAMES_ID_SCORE_ENDLESS_20_HALLOWEEN", "Halloween Endless Master", "Score 20 points in Halloween Endless Mode.", evalModeEndless (20, AppModel.Mode.HalloweenEndless)));
			add (new Def ("score_endless_20_lava", "PLAY_GAMES_ID_SCORE_ENDLESS_20_LAVA", "Lava Endless Master", "Score 20 points in Lava Endless Mode.", evalModeEndless (20, AppModel.Mode.LavaEndless)));
			add (new Def ("score_endless_20_led", "PLAY_GAMES_ID_SCORE_ENDLESS_20_LED", "LED Endless Master", "Score 20 points in LED Endless Mode.", evalModeEndless (20, AppModel.Mode.LiteBriteEndless)));
			add (new Def ("score_endless_20_ocean", "PLAY_GAMES_ID_SCORE_ENDLESS_20_OCEAN", "Ocean Endless Master", "Score 20 points in Ocean Endless Mode.", evalModeEndless (20, AppModel.Mode.SummerEndless)));
			add (new Def ("score_endless_20_phoenix", "PLAY_GAMES_ID_SCORE_ENDLESS_20_PHOENIX", "Phoenix Endless Master", "Score 20 points in Phoenix Endless Mode.", evalModeEndless (20, AppModel.Mode.PhoenixEndless)));
			add (new Def ("score_endless_20_star", "PLAY_GAMES_ID_SCORE_ENDLESS_20_STAR", "Star Endless Master", "Score 20 points in Star Endless Mode.", evalModeEndless (20, AppModel.Mode.StarEndless)));
			add (new Def ("score_endless_20_tower", "PLAY_GAMES_ID_SCORE_ENDLESS_20_TOWER", "Tower Endless Master", "Score 20 points in Tower Endless Mode.", evalModeEndless (20, AppModel.Mode.TowerEndless)));
			add (new Def ("score_endless_20_ice", "PLAY_GAMES_ID_SCORE_ENDLESS_20_ICE", "Ice Endless Master", "Score 20 points in Ice Endless Mode.", evalModeEndless (20, AppModel.Mode.IceEndless)));
			add (new Def ("score_endless_20_holiday", "PLAY_GAMES_ID_SCORE_ENDLESS_20_HOLIDAY", "Holiday Endless Master", "Score 20 points in Holiday Endless Mode.", evalModeEndless (20, AppModel.Mode.HolidayEndless)));
			add (new Def ("score_endless_20_updown", "PLAY_GAMES_ID_SCORE_ENDLESS_20_UPDOWN", "Up & Down Endless Master", "Score 20 points in Up & Down Endless Mode.", evalModeEndless (20, AppModel.Mode.UpDownEndless)));
			add (new Def ("score_endless_20_freedom", "PLAY_GAMES_ID_SCORE_ENDLESS_20_FREEDOM", "Freedom Endless Master", "Score 20 points in Freedom Endless Mode.", evalModeEndless (20, AppModel.Mode.FreedomEndless)));
			add (new Def ("score_endless_20_lucky", "PLAY_GAMES_ID_SCORE_ENDLESS_20_LUCKY", "Lucky Endless Master", "Score 20 points in Lucky Endless Mode.", evalModeEndless (20, AppModel.Mode.LuckyEndless)));
			add (new Def ("score_endless_20_deepocean", "PLAY_GAMES_ID_SCORE_ENDLESS_20_DEEPOCEAN", "Deep Ocean Endless Master", "Score 20 points in Deep Ocean Endless Mode.", evalModeEndless (20, AppModel.Mode.DeepOceanEndless)));
			add (new Def ("score_endless_20_run", "PLAY_GAMES_ID_SCORE_ENDLESS_20_RUN", "Run Endless Master", "Score 20 points in Run Endless Mode.", evalModeEndless (20, AppModel.Mode.EasterEndless)));


			// Runs after all adds so it sees the full catalogue; it only logs and never removes a
			// definition.
			checkUniqueIds ();
			
			// Starting dirty makes the first presentNewAchievements call evaluate everything, even
			// before any stats change is reported.
			statsDirty = true;
			// Registration comes last, so the stats and session objects only receive this model
			// after its catalogue is complete.
			AchieveStats.Instance.registerEvaluator(this);
			AppSession.Instance.registerEvaluator(this);
		}

		/// <summary>
		/// Reads a boolean flag straight from AchieveStats by string key.
		/// </summary>
		private bool checkDirect(string key) {
			return AchieveStats.Instance.getDirect (key);
		}

		/// <summary>
		/// The first definition added under an id wins; a later one with the same id is logged and
		/// dropped rather than overwriting it.
		/// </summary>
		private void add(Def d) {
			if (defs.ContainsKey(d.id)) {
				Debug.LogWarningFormat("Duplicate Achievement ID {0}", d.id);
				return;
			}
			defs[d.id] = d;
		}

		/// <summary>
		/// Copies the argument into a local captured by the returned delegate, so each call yields
		/// its own evaluator bound to one mode.
		/// </summary>
		private Evaluator evalModeComplete(AppModel.Mode whichMode) {
			AppModel.Mode localMode = whichMode;
			return delegate { return AchieveStats.Instance.getModeComplete(localMode); };
		}

		/// <summary>
		/// Captures the mode and threshold; the delegate asks ProgressModel for the mode's top
		/// score each time it runs, so the result follows the latest score.
		/// </summary>
		private Evaluator evalModeEndless(int score, AppModel.Mode whichMode) {
			AppModel.Mode localMode = whichMode;
			int localScore = score;
			return delegate {
				return ProgressModel.Instance.getTopScore(localMode) >= localScore; 
			};
		}

		/// <summary>
		/// Counts every mode from allChallengeModes whose completion flag is set; with no challenge
		/// modes the count is 0, which passes only for a target of 0 or less.
		/// </summary>
		private bool completedChallengeModes(int targetCount) {
			int count = 0;
			foreach (AppModel.Mode mode in ProgressModel.Instance.allChallengeModes()) {
				if (AchieveStats.Instance.getModeComplete(mode)) {
					count += 1;
				}
			}
			return count >= targetCount;
		}

		/// <summary>
		/// Wraps completedChallengeModes in a delegate that keeps its own copy of the target count.
		/// </summary>
		private Evaluator evalModeCompleteCount(int count) {
			int localCount = count;
			return delegate { return completedChallengeModes(localCount); };
		}

		/// <summary>
		/// Returns true at the first endless mode whose top score reaches the target and false when
		/// none does, or when there are no endless modes.
		/// </summary>
		private bool scoreAnyEndless(int targetScore) {
			foreach (AppModel.Mode mode in ProgressModel.Instance.allEndlessModes()) {
				if (ProgressModel.Instance.getTopScore(mode) >= targetScore) {
					return true;
				}
			}
			return false;
		}
		
		
		
		/// <summary>
		/// Like evalModeCompleteCount, this returns a delegate over scoreAnyEndless with its own
		/// copy of the target score.
		/// </summary>
		private Evaluator evalScoreEndlessAny(int score) {
			int localScore = score;
			return delegate { return scoreAnyEndless(localScore); };
		}
		

		/// <summary>
		/// The four secret evaluators ask GameModeModel whether a mode's secrets are unlocked; the
		/// Run one queries AppModel.Mode.Easter.
		/// </summary>
		private bool evalSecretUnlockStar() {
			return GameModeModel.Instance.AreSecretsUnlocked(AppModel.Mode.Star);
		}
		private bool evalSecretUnlockTower() {
			return GameModeModel.Instance.AreSecretsUnlocked(AppModel.Mode.Tower);
		}
		private bool evalSecretUnlockUpDown() {
			return GameModeModel.Instance.AreSecretsUnlocked(AppModel.Mode.UpDown);
		}
		private bool evalSecretUnlockRun() {
			return GameModeModel.Instance.AreSecretsUnlocked(AppModel.Mode.Easter);
		}

		/// <summary>
		/// Takes the store balls with shuffles included, keeps the owned ones and passes once two
		/// or more are owned.
		/// </summary>
		private bool evalBallBuy1() {
			var balls = CustomBallModel.Instance.getBalls(Availability.Store, useShuffles: true).Where(CustomBallModel.Instance.isOwned);
			return balls.Count() >= 2;
		}
		/// <summary>
		/// Owning either the UnlockLevels item or the NoAds item passes at once, without any ad
		/// watched; otherwise the ad unlock counter must be at least 1.
		/// </summary>
		private bool evalUnlockAd1() {
			if (Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString())) {
				return true;
			}
			if (Inventory.Instance.checkItemOwned(IAPItem.NoAds.ToString())) {
				return true;
			}
			int unlocks = AchieveStats.Instance.getInt(AchieveStatsKey.UnlockLevelByAd);
			return unlocks >= 1;
		}
		/// <summary>
		/// The single-event ad and prize evaluators below pass once their AchieveStats counter
		/// reaches 1.
		/// </summary>
		private bool evalBonusAd1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.EarnStarsByAd) >= 1;
		}
		private bool evalContinueAd1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.ContinueByAd) >= 1;
		}
		/// <summary>
		/// Same item checks as evalUnlockAd1; the fallback counter is read with an explicit default
		/// of 0.
		/// </summary>
		private bool evalSkipAd1() {
			if (Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString())) {
				return true;
			}
			if (Inventory.Instance.checkItemOwned (IAPItem.NoAds.ToString ())) {
				return true;
			}
			return AchieveStats.Instance.getInt(AchieveStatsKey.SkipByAd, 0) >= 1;
		}


		private bool evalChallengeDaily1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.CompleteDailyChallenge) >= 1;
		}

		/// <summary>
		/// Passes at 7 consecutive daily challenges; a counter of 6 fails.
		/// </summary>
		private bool evalChallengeStreak1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.CompleteConsecutiveDailyChallenge) >= 7;
		}

		private bool evalChallengeStreak4() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.CompleteConsecutiveDailyChallenge) >= 28;
		}

		private bool evalPrizeExtra1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.ExtraSpinPrizeWheel) >= 1;
		}
		private bool evalPrizeWin1() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.SpinPrizeWheel) >= 1;
		}

		/// <summary>
		/// Compares the stars earned total, not the stars spent total that evalSpendStar10000
		/// reads.
		/// </summary>
		private bool evalCollectStar10000() {
			return AchieveStats.Instance.getStarsEarned() >= 10000;
		}

		private bool evalDie1000() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.Die) >= 1000;
		}
		
		private bool evalContinue1000() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.ContinueAny) >= 1000;
		}

		/// <summary>
		/// Same owned store ball filter as evalBallBuy1, with the threshold raised to 100.
		/// </summary>
		private bool evalBall100() {
			var balls = CustomBallModel.Instance.getBalls(Availability.Store, useShuffles: true).Where(CustomBallModel.Instance.isOwned);
			return balls.Count() >= 100;
		}
		
		/// <summary>
		/// Counts the owned store balls whose isSpecial is set; owned balls that are not special do
		/// not count toward the 10.
		/// </summary>
		private bool evalBallSpecial10() {
			var balls = CustomBallModel.Instance.getBalls(Availability.Store, useShuffles: true).Where(CustomBallModel.Instance.isOwned);
			int count = balls.Where(b => b.isSpecial).Count();
			return count >= 10;
		}

		/// <summary>
		/// Draws from the prize pool instead of the store pool, then counts the owned ones.
		/// </summary>
		private bool evalBallPrize10() {
			var balls = CustomBallModel.Instance.getBalls(Availability.Prize, useShuffles: true).Where(CustomBallModel.Instance.isOwned);
			int count = balls.Count();
			return count >= 10;
		}

		private bool evalSpendStar10000() {
			return AchieveStats.Instance.getStarsSpent() >= 10000;
		}

		private bool evalChallengeDaily100() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.CompleteDailyChallenge) >= 100;
		}

		private bool evalTap10000() {
			return AchieveStats.Instance.getInt(AchieveStatsKey.Tap) >= 10000;
		}
		
		
		/// <summary>
		/// Unlike the other continue achievements, this one reads a direct flag instead of a
		/// counter; whatever sets continueLevel5 lies outside this class.
		/// </summary>
		private bool evalContinueLevel5() {
			return AchieveStats.Instance.getDirect("continueLevel5");
		}

		/// <summary>
		/// Latches like evalWinStreak10: a best hard streak of 10 or more sets the flag, and the
		/// result is read back from the flag, so it stays true while the flag stays set even if the
		/// streak reads lower later.
		/// </summary>
		private bool evalWinStreak10Hard() {
			bool isWon = AppSession.Instance.getBestHardWinStreak() >= 10;
			if (isWon) {
				AchieveStats.Instance.setDirect("winStreak10Hard", true);
			}
			return AchieveStats.Instance.getDirect("winStreak10Hard");
		}
		
		/// <summary>
		/// Passes when ProgressModel's countDoneAll reaches the captured count; with 99 done, the
		/// 100 tier fails and the 1 tier passes.
		/// </summary>
		private Evaluator evalLevelComplete(int count) {
			int localCount = count;
			return delegate { return ProgressModel.Instance.countDoneAll() >= localCount; };
		}
		
		/// <summary>
		/// Copies a reached streak into the winStreak10 flag before returning the flag, so the
		/// result depends on the stored flag rather than the current streak alone.
		/// </summary>
		private bool evalWinStreak10() {
			bool isWon = AppSession.Instance.getBestWinStreak() >= 10;
			if (isWon) {
				AchieveStats.Instance.setDirect("winStreak10", true);
			}
			return AchieveStats.Instance.getDirect("winStreak10");
		}
		
		
		/// <summary>
		/// Logs every id and every native id that repeats; native ids are only tracked when they
		/// differ from the internal id.
		/// </summary>
		private void checkUniqueIds() {
			int dupes = 0;
			HashSet<string> ids = new HashSet<string>();
			HashSet<string> natives = new HashSet<string>();
			foreach (KeyValuePair<string, Def> item in defs) {
				if (ids.Contains(item.Value.id)) {
					Debug.LogWarningFormat("Duplicate internal ID '{0}' for {1}", item.Value.id, item.Value.displayName);
					dupes += 1;
				}
				ids.Add(item.Value.id);
				// Each read of nativeId can log again when the android id is empty.
				if (item.Value.nativeId != item.Value.id) {
					if (natives.Contains(item.Value.nativeId)) {
						Debug.LogWarningFormat("Duplicate internal ID '{0}' for {1}", item.Value.nativeId, item.Value.displayName);
						dupes += 1;
					}
					natives.Add(item.Value.nativeId);
				}
			}
			if (dupes > 0) {
				Debug.LogWarning("There were duplicate achievement IDs!");
			}
		}

		/// <summary>
		/// Keyed by Def.id; getAll, evaluate and syncAchievementComplete all enumerate it.
		/// </summary>
		private Dictionary<string, Def> defs;

		/* This flag is an optimization to limit checks to changes in relevant values. */
		private bool statsDirty;
		/// <summary>
		/// Holds definitions that passed evaluation but have not yet been handed to a presenter;
		/// presentNext drains it in FIFO order.
		/// </summary>
		private Queue<Def> forPresentation;

		/// <summary>
		/// Returns the dictionary's live value collection, not a copy.
		/// </summary>
		public IEnumerable<Def> getAll()
		{
			return defs.Values;
		}

		/// <summary>
		/// Runs each definition's evaluator and returns those that pass, in the order the
		/// dictionary enumerates. With skipComplete true, definitions already complete in
		/// AchieveProgress are skipped; with false they are evaluated again and can be returned
		/// again.
		/// </summary>
		public List<Def> evaluate(bool skipComplete=true)
		{
			HashSet<string> keySkips = new HashSet<string>();
			HashSet<string> keysUnlocked = new HashSet<string>();

			DateTime pre = DateTime.UtcNow;
			List<Def> now = new List<Def> ();
			foreach (KeyValuePair<string, Def> entry in defs) {
				// A completed definition is still evaluated when skipComplete is false, since the
				// continue is the only step that skips it.
				if (AchieveProgress.Instance.isComplete(entry.Key)) {
					keySkips.Add(entry.Key);
					if(skipComplete) continue;
				}
	
				// Evaluators run here, so their side effects, such as the win streak flags being
				// set, happen during evaluate.
				if (entry.Value.evaluator()) {
					keysUnlocked.Add(entry.Key);
					now.Add(entry.Value);
				}
			}
			// Empty when nothing passes; callers enqueue the result as is.
			return now;
		}

		/// <summary>
		/// Only raises the flag; evaluation waits until the next presentNewAchievements call.
		/// </summary>
		public void statsUpdated() {
			statsDirty = true;
		}

		/// <summary>
		/// Uses the built-in presenter, which forwards each unlock to GameServicesModel.
		/// </summary>
		public void evalAchievements()
		{
			presentNewAchievements(presentAchievementUnlocked);
		}

		/// <summary>
		/// Passes onComplete on to unlockAchievement; the queue only advances when that callback is
		/// invoked.
		/// </summary>
		void presentAchievementUnlocked(Def entry, Action<bool> onComplete)
		{
			UnityEngine.Debug.LogFormat("achievement unlocked! {0}: {1}", entry.id, entry.displayName);
			GameServicesModel.Instance.unlockAchievement(entry, onComplete);
		}

		/// <summary>
		/// Does nothing unless game services are both available and signed in, so stats changes
		/// made while signed out stay pending under the dirty flag.
		/// </summary>
		public void presentNewAchievements(AchievementPresenter<AchievementsModel.Def> onAchievementUnlocked) {
			if (GameServicesModel.Instance.isAvailable() && GameServicesModel.Instance.isSignedIn()) {
				// Evaluation runs at most once per dirty period; calls while clean only drain the
				// queue.
				if (statsDirty) {
					bool skipSaved = false;
					// Passes false, so every definition, completed or not, is evaluated, and each
					// one that still passes is queued again for presentation.
					List<AchievementsModel.Def> unlocked = evaluate(skipSaved);
					foreach (AchievementsModel.Def entry in unlocked) {
						forPresentation.Enqueue(entry);
					}
					// Cleared only after the results are queued, so a statsUpdated arriving later
					// raises it again for the next call.
					statsDirty = false;
				}

				// A null presenter leaves queued entries in place for a later call with a
				// presenter.
				if (forPresentation.Count > 0 && onAchievementUnlocked != null) {
					presentNext(onAchievementUnlocked);
				}
			}
		}

		/* Presents the next Achievement for unlock view, applying the modal token from
		 * the presentation delegate (onAchievementUnlocked), and resuming with the recursive
		 * call once complete.
		 */
		private void presentNext(AchievementPresenter<AchievementsModel.Def> onAchievementUnlocked) {
			// When the queue is empty on the first call, this goes straight to requestSave.
			if (forPresentation.Count > 0) {
				Def next = forPresentation.Dequeue();
				// Marks the definition complete before the presenter runs, so it counts as
				// complete whether or not the presenter reports success.
				AchieveProgress.Instance.setComplete(next.id);
				// The success flag is ignored, and the next entry is presented only when the
				// presenter invokes this callback; one that never calls back stalls the queue and
				// the final save.
				onAchievementUnlocked (next, delegate(bool success) {
					presentNext (onAchievementUnlocked);
				});
			} else {
				// Saving waits until the last queued entry has called back, so one save covers the
				// whole batch.
				AchieveProgress.Instance.requestSave();
			}
		}

		/// <summary>
		/// Marks every definition whose nativeId equals the argument, so two entries sharing an
		/// android id would both be marked; an unknown id marks nothing. It does not save.
		/// </summary>
		public void syncAchievementComplete(string nativeId) {
			foreach (KeyValuePair<string, Def> item in defs) {
				if (item.Value.nativeId == nativeId) {
					AchieveProgress.Instance.setComplete(item.Value.id);
				}
			}
		}
		
		/// <summary>
		/// Has no body; calling it through Instance only has the effect of the getter's lazy
		/// creation and init.
		/// </summary>
		public void touch() { }
	}
}
