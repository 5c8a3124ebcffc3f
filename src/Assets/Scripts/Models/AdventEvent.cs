/*
 * Describes one advent event and its daily reward schedule. Every window is made of whole days
 * counted from startDate. Outside Production the start moves earlier by sandboxAdvanceDays. The
 * live window lasts one day per reward plus graceDays, and the teaser window covers the
 * teaserAdvanceDays before the start.
 */
using System;

using UnityEngine;
using Tether;

public class AdventEvent {
	public string adventId;
	public DateTime startDate;
	public int teaserAdvanceDays;
	public int sandboxAdvanceDays;
	public RewardDef[] rewardSchedule;
	public int graceDays;

	public AdventEvent(string id, DateTime start, RewardDef[] schedule, int teaserAdvance = 10, int sandboxAdvance = 10) {
		adventId = id;
		startDate = start;
		teaserAdvanceDays = teaserAdvance;
		sandboxAdvanceDays = sandboxAdvance;
		graceDays = 1;
		rewardSchedule = schedule;
	}

	public int getRewardCount() {
		return rewardSchedule.Length;
	}

	public string adventKey(int adventDay) {
		return string.Format ("advent.{0}.{1}", adventId, adventDay);
	}

	//outside production the event starts early so it can be tested
	private DateTime actualStartDate() {
		double offsetDays = 0d;
		if (AppModel.ActiveEnv != AppModel.Environment.Production) {
			offsetDays = -sandboxAdvanceDays;
		}
		return startDate.Date.AddDays (offsetDays).Date;
	}

	private DateTime actualEndDate() {
		// With 24 rewards and one grace day, the event ends 25 days after the actual start; the
		// end day itself is excluded.
		return actualStartDate ().AddDays ((double)rewardSchedule.Length + graceDays).Date;
	}

	private DateTime teaserStartDate() {
		return actualStartDate ().AddDays (-teaserAdvanceDays).Date;
	}

	public bool isTeaser(DateTime referenceTime) {
		return referenceTime >= teaserStartDate () && referenceTime < actualStartDate ();
	}

	public int getAdventDay(DateTime referenceTime) {
		if (!isCurrent (referenceTime)) {
			return -1;
		}
		// Counts whole days since the actual start. On the grace day this equals the reward count,
		// so getReward returns its fallback reward.
		return (referenceTime - actualStartDate ()).Days;
	}

	public bool isCurrent(DateTime referenceTime) {
		return referenceTime >= actualStartDate () && referenceTime < actualEndDate ();
	}

	public RewardDef getReward(int adventDay) {
		if (adventDay < 0 || adventDay >= rewardSchedule.Length) {
			Debug.LogWarningFormat ("wait what? adventDay {0} out of range", adventDay);
			return new RewardDef (Inventory.Currency.Stars, 50);
		}
		return rewardSchedule [adventDay];
	}
}
