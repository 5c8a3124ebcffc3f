/*
 * Chooses and tracks the daily, streak, endless and event challenges. A lazily created singleton
 * builds two whitelists on first access. From them it picks the day's daily level and endless
 * mode, seeded by a SHA-256 hash of the reference date's short date string, so the same date
 * string and whitelists give the same pick. Streak and endless counters live in PlayerPrefs and
 * are zeroed when their checkpoint date differs from the reference date, so simply reading
 * progress rolls it over to a new day. Four ChallengeSlot objects hold completion state and a
 * reward callback, and the activate methods copy a chosen challenge into AppModel's active mode,
 * difficulty and level fields.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Tether;
using UnityEngine;

public class ChallengeModel
{
	/// <summary>
	/// Each entry is a mode with an inclusive level range; pickDailyChallenge expands every
	/// accepted entry into one candidate per level, in array order.
	/// </summary>
	private ChallengeWhiteListEntry[] dailyChallengeWhiteList = null;
	/// <summary>
	/// Order matters: a mode's position modulo endlessRepeatDateModulus decides which days it can
	/// be picked on.
	/// </summary>
	private AppModel.Mode[] endlessChallengeWhiteList = null;

	private ChallengeLevel currentDailyChallenge;
	private AppModel.Mode currentEndlessChallenge;

    /// <summary>
    /// Progress reads clamp to these totals, and a slot is marked completed once progress reaches
    /// them.
    /// </summary>
    public int streakProgressTotal = 5;
    public int endlessProgressTotal = 20;

	// Once this is set to true, it should stay that way forever
	private bool readyForProduction = true;

    /// <summary>
    /// Candidates are split into this many groups by position, and only the group matching the day
    /// code is eligible, so each candidate can come up on roughly one day in fourteen.
    /// </summary>
    private int repeatDateModulus = 14;
	private int endlessRepeatDateModulus = 6;

    public ChallengeSlot dailySlot;
    public ChallengeSlot streakSlot;
    public ChallengeSlot endlessSlot;
    public ChallengeSlot eventSlot;

	/// <summary>
	/// Number of days added to the current UTC time by getReferenceTime; at 0 the reference day is
	/// the real UTC day.
	/// </summary>
	private float TESTshiftDay = 0.0f;

	/// <summary>
	/// Private, so instances come only from Instance. Each slot is handed its reward method as a
	/// delegate, so the reward is whatever that method returns when the slot calls it.
	/// </summary>
	ChallengeModel()
	{
        dailySlot = new ChallengeSlot("daily-challenge", getCurrentDailyChallengeReward, true);
        streakSlot = new ChallengeSlot("streak-challenge", getCurrentStreakChallengeReward, false);
        endlessSlot = new ChallengeSlot("endless-challenge", getCurrentEndlessChallengeReward, false);
        eventSlot = new ChallengeSlot("event-challenge", getCurrentEventChallengeReward, false);
	}

    // Singleton
    private static ChallengeModel _instance = null;
    /// <summary>
    /// Not locked, so first access is expected from one thread. _instance is assigned before init
    /// runs, which matters because init reaches getReferenceTime, and that reads Instance again;
    /// otherwise it would construct a second model.
    /// </summary>
    public static ChallengeModel Instance 
    {
        get 
        {
            if (_instance == null) 
            {
                _instance = new ChallengeModel();
                _instance.init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Both whitelists must be filled before updateChallenge, since the pick methods iterate them.
    /// </summary>
    protected void init()
    {
		// A range like 15-34 yields 20 candidate levels; an entry is skipped at pick time when its
		// max level is not below the mode's level count.
		dailyChallengeWhiteList = new ChallengeWhiteListEntry[] {
			new ChallengeWhiteListEntry(AppModel.Mode.ClassicChallenge, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Phoenix, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Launch, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Gravity, 10, 29),
			new ChallengeWhiteListEntry(AppModel.Mode.Star, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.LiteBrite, 14, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Summer, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.WorldCup, 14, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Lava, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Fireworks, 10, 29),
			new ChallengeWhiteListEntry(AppModel.Mode.BlackWhite, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Line, 10, 29),
			new ChallengeWhiteListEntry(AppModel.Mode.Control, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Brick, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Rebound, 10, 29),
			new ChallengeWhiteListEntry(AppModel.Mode.Escape, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Autumn, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Ice, 15, 34),
			new ChallengeWhiteListEntry(AppModel.Mode.Holiday, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Brick2, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.UpDown, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Freedom, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.Lucky, 20, 39),
			new ChallengeWhiteListEntry(AppModel.Mode.DeepOcean, 15, 34),
		};

		// Been wondering about a programmatic way to do this but endless mode
		// seems glued to the array concept, so adjusting this list will always
		// be required to update endless mode challenge whitelist entries.
		endlessChallengeWhiteList = new AppModel.Mode[] {
			AppModel.Mode.ClassicEndless,
			AppModel.Mode.StarEndless,
			AppModel.Mode.PhoenixEndless,
			AppModel.Mode.LaunchEndless,
			AppModel.Mode.GravityEndless,
			AppModel.Mode.SummerEndless,
			AppModel.Mode.LavaEndless,
			AppModel.Mode.FireworksEndless,
			AppModel.Mode.BlackWhiteEndless,
			AppModel.Mode.LiteBriteEndless,
			AppModel.Mode.TowerEndless,
			AppModel.Mode.ControlEndless,
			AppModel.Mode.HalloweenEndless,
			AppModel.Mode.EscapeEndless,
			AppModel.Mode.IceEndless,
			AppModel.Mode.AutumnEndless,
			AppModel.Mode.HolidayEndless,
			AppModel.Mode.UpDownEndless,
			AppModel.Mode.FreedomEndless,
			AppModel.Mode.LuckyEndless,
		};

		// Picks are computed once here; call updateChallenge again to get a new day's picks.
		updateChallenge();
    }

	/// <summary>
	/// All day comparisons and picks use this UTC-based time, so changing TESTshiftDay moves them
	/// all together.
	/// </summary>
	public static DateTime getReferenceTime()
	{
		return DateTime.UtcNow.AddDays(Instance.TESTshiftDay);
	}

	/// <summary>
	/// Re-picks both challenges from the reference time and then refreshes the advent model.
	/// </summary>
	public void updateChallenge()
	{
		Debug.Log("TODAY'S CHALLENGE");
		pickChallenges();
        AdventModel.Instance.updateAdvent();
	}

	private void pickChallenges()
	{
		currentDailyChallenge = pickDailyChallenge(getReferenceTime());
		currentEndlessChallenge = pickEndlessChallenge(getReferenceTime());
	}

	// Based off of https://stackoverflow.com/questions/2546552/getting-hashcode-on-a-string
	private uint getDateSeed(DateTime challengeDate)
	{
		// Only the date text is hashed, so time of day does not change the seed, but the text
		// follows the current culture's short date format. The first four bytes of the SHA-256
		// digest become the seed, read in BitConverter's platform byte order.
		byte[] hash = System.Text.Encoding.UTF8.GetBytes(challengeDate.ToShortDateString());
		using (SHA256Managed sha = new SHA256Managed())
		{
		   hash = sha.ComputeHash(hash);
		}
		uint hashCode = BitConverter.ToUInt32(hash, 0);

		return hashCode;
	}

	private AppModel.Mode pickEndlessChallenge(DateTime challengeDate)
	{
		var startTime = DateTime.Now;
		uint seed = getDateSeed(challengeDate);

		// Consecutive days within a year step the code by one. If Year*366+DayOfYear leaves
		// remainder 2, the eligible modes are those at positions 2, 8 and 14.
		int dayCode = (challengeDate.Year * 366 + challengeDate.DayOfYear) % endlessRepeatDateModulus;

        List<AppModel.Mode> viableCandidates = new List<AppModel.Mode>();
		// With 20 modes and modulus 6, day codes 0 and 1 each get four candidates (0,6,12,18 and
		// 1,7,13,19), and codes 2 to 5 get three each.
		for (int i = 0; i < endlessChallengeWhiteList.Length; i++)
		{
			if (i % endlessRepeatDateModulus == dayCode)
			{
				viableCandidates.Add(endlessChallengeWhiteList[i]);
			}
		}

		// This can only happen if the whitelist has fewer entries than the modulus.
		if (viableCandidates.Count == 0)
		{
			Debug.LogWarningFormat("No viable challenge endless mode candidates? That's not right...");
			return AppModel.Mode.ClassicEndless;
		}

		// The seed picks within the day's group; for example, seed 10 with 4 candidates gives
		// index 2.
		uint index = seed % (uint)viableCandidates.Count;

		Debug.LogFormat("Picked endless challenge {0}", viableCandidates[(int)index].ToString());

		return viableCandidates[(int)index];
	}

    private ChallengeLevel pickDailyChallenge(DateTime challengeDate)
    {
        var startTime = DateTime.Now;
		uint seed = getDateSeed(challengeDate);

        // Same day-code scheme as the endless pick, over a 14-day cycle.
        int dayCode = (challengeDate.Year * 366 + challengeDate.DayOfYear) % repeatDateModulus;

        List<ChallengeLevel> viableCandidates = new List<ChallengeLevel>();
		// Counts levels across all accepted entries in order, so skipped entries use up no
		// positions, and any edit to the list reshuffles which levels fall in each group.
		int index = 0;
        foreach (ChallengeWhiteListEntry entry in dailyChallengeWhiteList)
		{
			// The range's max must be below the mode's level count, so a 15-34 range needs at
			// least 35 levels.
			var modeCount = GameModeModel.Instance.countLevels(entry.challengeMode, false);
			if (entry.challengeMaxLevel >= modeCount)
			{
				Debug.LogWarningFormat("ChallengeModel.pickCurrentChallenge: whitelist entry {0} {1}-{2} but mode has {3} levels", entry.challengeMode.ToString(), entry.challengeMinLevel, entry.challengeMaxLevel, modeCount);
				continue;
			}

            // Inclusive on both ends, so every level in the range gets a position.
            for (int level = entry.challengeMinLevel; level <= entry.challengeMaxLevel; level++)
            {
				if (index % repeatDateModulus == dayCode)
				{
	                int dl;
	                // Converts the whitelist level into a tier and the out value, which are stored
	                // with the mode and level so activation need not recompute them.
	                var tier = GameModeModel.Instance.getTierLevel(entry.challengeMode, level, out dl);

	                viableCandidates.Add(new ChallengeLevel(entry.challengeMode, tier, dl, level));
					
				}

				index++;
            }
        }

		if (viableCandidates.Count == 0)
		{
			Debug.LogWarningFormat("No viable challenge level candidates? That's not right...");
			// Fallback pick used when every entry was skipped or no position matched the day code.
			return new ChallengeLevel(AppModel.Mode.ClassicChallenge, GameModeModel.LevelDifficulty.Easy, 0, 0);
		}

		uint mpc = (uint)viableCandidates.Count;
		// Unsigned modulo keeps the index in range whatever the hash value is, even when the top
		// bit of the seed is set.
		int idx = (int)(seed % mpc);

		var duration = DateTime.Now - startTime;
		Debug.LogFormat("Picked challenge {0}, took {1} ms", viableCandidates[idx].ToString(), duration.TotalMilliseconds);

        return viableCandidates[idx];
    }
		
	public ChallengeLevel getCurrentDailyChallenge()
	{
		return currentDailyChallenge;
	}

	public ChallengeLevel getEventChallenge()
	{
        return new ChallengeLevel(AppModel.Mode.Easter, GameModeModel.LevelDifficulty.Secret, 0, 60); // I think this is the best we can do since Level 60 is a different name.
	}

	public AppModel.Mode getCurrentEndlessChallenge()
	{
		return currentEndlessChallenge;
	}

	/// <summary>
	/// Always true outside Production; in Production it depends on readyForProduction.
	/// </summary>
	public bool challengesAvailable()
	{
		return AppModel.ActiveEnv != AppModel.Environment.Production || readyForProduction;
	}

	/// <summary>
	/// Reading has a side effect: on a new reference day the stored count is zeroed and the
	/// checkpoint moved to now. A stored 23 reads back as 20.
	/// </summary>
	public int getEndlessProgress()
	{
        if (SettingsModel.getCheckpointTime("endless-challenge-active").Date == getReferenceTime().Date)
        {
            int challengeCount = PlayerPrefs.GetInt("endless-challenge-count", 0);

            if (challengeCount > endlessProgressTotal)
            {
                challengeCount = endlessProgressTotal;
            }


            return challengeCount;

        }

		PlayerPrefs.SetInt("endless-challenge-count", 0);
		SettingsModel.markCheckpoint("endless-challenge-active");
		return 0;
	}

    public int getEndlessTotal()
    {
        return endlessProgressTotal;
    }

    public bool hasEndlessChallengeCompleted()
    {
        return getEndlessProgress() >= endlessProgressTotal;
    }

    /// <summary>
    /// Only raises the count; a lower or equal value is ignored. The read first may reset the
    /// counter for a new day, and the stored value is not clamped.
    /// </summary>
    public void setEndlessProgress(int newProgress)
    {
        int count = getEndlessProgress();

		if (count < newProgress)
		{
			PlayerPrefs.SetInt("endless-challenge-count", newProgress);
		}

		if (hasEndlessChallengeCompleted())
        {
            endlessSlot.setCompleted(true);
        }
    }

    /// <summary>
    /// Adds to the clamped current value: at 18, adding 5 stores 23, which reads back as 20 and
    /// completes the slot.
    /// </summary>
    public void incrementEndlessProgress(int newProgress)
    {
        PlayerPrefs.SetInt("endless-challenge-count", getEndlessProgress() + newProgress);

        if (hasEndlessChallengeCompleted())
        {
            endlessSlot.setCompleted(true);
        }
    }

    /// <summary>
    /// Moving the checkpoint to now keeps the next read from treating the zeroed count as stale.
    /// </summary>
    public void resetEndlessProgress()
    {
        PlayerPrefs.SetInt("endless-challenge-count", 0);
        SettingsModel.markCheckpoint("endless-challenge-active");
    }

    public void resetEventProgress()
    {
        PlayerPrefs.SetInt("event-challenge-count", 0);
        SettingsModel.markCheckpoint("event-challenge-active");
    }

	/// <summary>
	/// Same day rollover and clamping as getEndlessProgress, on the streak keys.
	/// </summary>
	public int getStreakProgress()
	{
        if (SettingsModel.getCheckpointTime("streak-challenge-active").Date == getReferenceTime().Date)
        {

            int challengeCount = PlayerPrefs.GetInt("streak-challenge-count", 0);

            if (challengeCount > streakProgressTotal)
            {
                challengeCount = streakProgressTotal;
            }

            return challengeCount;

        }


        PlayerPrefs.SetInt("streak-challenge-count", 0);
		SettingsModel.markCheckpoint("streak-challenge-active");
		return 0;
	}

	public bool hasStreakChallengeCompleted()
    {
        return getStreakProgress() >= streakProgressTotal;
    }

	/// <summary>
	/// Each call adds one; the fifth in a day reaches streakProgressTotal and completes the slot.
	/// </summary>
	public void incrementStreakProgress()
	{
		PlayerPrefs.SetInt("streak-challenge-count", getStreakProgress() + 1);

        if (hasStreakChallengeCompleted())
        {
            streakSlot.setCompleted(true);
        }
    }

    /// <summary>
    /// Raises only, then checks completion, mirroring setEndlessProgress.
    /// </summary>
    public void setStreakProgress(int newProgress)
    {
        int count = getStreakProgress();

		if (count < newProgress)
		{
			PlayerPrefs.SetInt("streak-challenge-count", newProgress);
		}

		if (hasStreakChallengeCompleted())
        {
            streakSlot.setCompleted(true);
        }
    }

    public int getStreakTotal()
    {
        return streakProgressTotal;
    }
		
	public void resetStreakProgress()
	{
        PlayerPrefs.SetInt("streak-challenge-count", 0);
		SettingsModel.markCheckpoint("streak-challenge-active");
	}

	// Live Ops said "end before the 8th"
	public bool eventChallengeLive()
	{
		// Uses local DateTime.Now, not getReferenceTime, so TESTshiftDay has no effect here. One
		// environment also treats the second half of March (from the 16th) as live.
		if (AppModel.ActiveEnv == AppModel.Environment.Mike)
		{
			if (DateTime.Now.Month == 3)
			{
				if (DateTime.Now.Day > 15)
				{
					return true;
				}
			}
		}
		if (DateTime.Now.Month == 4)
		{
			if (DateTime.Now.Day < 8)
			{
				return true;
			}
		}
		return false;
	}

	public bool isDailyChallengeActive()
	{
		return (challengesAvailable() && !dailySlot.hasCompleted());
	}

	public bool isEventChallengeActive()
	{
		// Also requires the date window, unlike the other active checks.
		return (challengesAvailable() && eventChallengeLive() && !eventSlot.hasCompleted());
	}

    public bool isChallengeActive(ChallengeSlot slot)
    {
        return (challengesAvailable() && !slot.hasCompleted());
    }

	/// <summary>
	/// Looks at the daily, streak and endless slots only; the event slot does not count.
	/// </summary>
	public bool isAnyChallengeActive()
	{
		if (!challengesAvailable())
		{
			return false;
		}

		if (!dailySlot.hasCompleted())
		{
			return true;
		}

		if (!streakSlot.hasCompleted())
		{
			return true;
		}

        if (!endlessSlot.hasCompleted())
        {
            return true;
        }

		return false;
	}

	public void touch()
	{
		
	}

	public bool isChallengeLevelActive()
	{
		// True only when mode, tier and level all match the current daily pick.
		return (
			currentDailyChallenge.challengeMode == AppModel.ActiveMode
			&& currentDailyChallenge.challengeTier == AppModel.ActiveDifficulty
			&& currentDailyChallenge.challengeLevel == AppModel.ActiveLevel
		);
	}

	public bool isEventChallengeLevelActive()
	{
		var eventLevel = getEventChallenge();
		// Same three-field match as isChallengeLevelActive, against the fixed event level.
		return (
			eventLevel.challengeMode == AppModel.ActiveMode
			&& eventLevel.challengeTier == AppModel.ActiveDifficulty
			&& eventLevel.challengeLevel == AppModel.ActiveLevel
		);
	}

	public bool isChallengeLevel(AppModel.Mode mode, GameModeModel.LevelDifficulty tier, int level)
	{
		return (
			currentDailyChallenge.challengeMode == mode
			&& currentDailyChallenge.challengeTier == tier
			&& currentDailyChallenge.challengeLevel == level
		);
	}

	/// <summary>
	/// The display level comes from the stored pick; a disagreement with GameModeModel is only
	/// logged, and the stored value still wins.
	/// </summary>
	public void activateDailyChallengeLevel()
	{
		AppModel.ActiveMode = currentDailyChallenge.challengeMode;
        AppModel.ActiveDifficulty = currentDailyChallenge.challengeTier;
        AppModel.ActiveLevel = currentDailyChallenge.challengeLevel;

        int displayLevelCheck = GameModeModel.Instance.getDisplayLevel(AppModel.ActiveMode, currentDailyChallenge.challengeTier, currentDailyChallenge.challengeLevel);
        if (displayLevelCheck != currentDailyChallenge.challengeDisplayLevel)
        {
            Debug.LogWarningFormat("GMM and Challenge Model disagree on display level: {0} vs {1}", displayLevelCheck, currentDailyChallenge.challengeDisplayLevel);
        }

        AppModel.ActiveDisplayLevel = currentDailyChallenge.challengeDisplayLevel;
    }

	public void activateEventChallengeLevel()
	{
		// Each call builds a new, identical ChallengeLevel, so all four fields match.
		AppModel.ActiveMode = getEventChallenge().challengeMode;
		AppModel.ActiveDifficulty = getEventChallenge().challengeTier;
		AppModel.ActiveLevel = getEventChallenge().challengeLevel;
		AppModel.ActiveDisplayLevel = getEventChallenge().challengeDisplayLevel;
	}

	public void activateEndlessChallenge()
	{
		// Endless challenges always start from Easy, level 0.
		AppModel.ActiveMode = currentEndlessChallenge;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		AppModel.ActiveDisplayLevel = 0;
	}

	public Color badgeColor(Color modeColor)
	{
		var darkHomeGameButton = new Color(0.271f, 0.365f, 0.737f);
		var badgeTweak = Color.white;

		// Rec. 709 luminance weights: white gives 1.0 and returns the dark blue, and pure green
		// gives 0.7152, which returns white.
		float luminance = (0.2126f * modeColor.r) + (0.7152f * modeColor.g) + (0.0722f * modeColor.b);

		if (luminance > 0.8f)
		{
			return darkHomeGameButton;
		}
		else
		{
			return badgeTweak;
		}
	}

	public RewardDef getCurrentDailyChallengeReward()
	{
        // During an advent day (not -1) its reward replaces the default 50 stars.
        int advDay = AdventModel.Instance.getAdventDay();
        if (advDay != -1)
        {
            return AdventModel.Instance.getAdventReward(advDay);
        }

        return new RewardDef(Inventory.Currency.Stars, 50);
    }

    public RewardDef getCurrentStreakChallengeReward()
    {
        return new RewardDef(Inventory.Currency.Stars, 100);
    }

    public RewardDef getCurrentEndlessChallengeReward()
    {
        return new RewardDef(Inventory.Currency.Stars, 75);
    }

    public RewardDef getCurrentEventChallengeReward()
    {
		string skin_code = "ball197";
		// The item is awarded once; once the player owns it, the reward becomes 100 stars.
		if (Inventory.Instance.checkItemOwned(skin_code))
		{
			return new RewardDef(Inventory.Currency.Stars, 100);
		}
		else
		{
			return new RewardDef(skin_code);
		}
    }

}
