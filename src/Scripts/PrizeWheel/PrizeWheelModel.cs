using System;
using System.Linq;
using Tether;
using UnityEngine;

// The prize wheel: one free spin every few hours, a few extra spins a day (for a video or stars; free in a sandbox),
// and the ball slot for sure after a run of spins without a ball.
public class PrizeWheelModel {
	public static PrizeWheelModel Instance = new PrizeWheelModel();

	public int resetHours = 8;
	public int extraSpinPrice = 25;
	public int extraSpinsPerDay = 3;
	public int mercySpins = 5;

	const string spunKey = "prize-wheel-spun";
	const string noBallKey = "prizewheel.spinsWithoutBall";
	const string extraDayKey = "prizewheel.extraSpinDay";
	const string extraCountKey = "prizewheel.extraSpins";

	readonly PrizeWheelSetup wheel = new PrizeWheelSetup {
		entries = new[] {
			new PrizeWheelEntry(PrizeSlotType.StarOdd, 30, 10),
			new PrizeWheelEntry(PrizeSlotType.StarEven, 25, 20),
			new PrizeWheelEntry(PrizeSlotType.RandomItem, 8),
			new PrizeWheelEntry(PrizeSlotType.StarOdd, 25, 15),
			new PrizeWheelEntry(PrizeSlotType.StarEven, 8, 50),
			new PrizeWheelEntry(PrizeSlotType.StarOdd, 2, 150),
			new PrizeWheelEntry(PrizeSlotType.StarEven, 15, 30),
			new PrizeWheelEntry(PrizeSlotType.RandomItem, 8),
		},
		mercyBall = 2,
	};

	public bool canSpinWheel() {
		return DateTime.Now - SettingsModel.getCheckpointTime(spunKey) >= TimeSpan.FromHours(resetHours);
	}

	public TimeSpan getTimeToGo() {
		TimeSpan toGo = SettingsModel.getCheckpointTime(spunKey).AddHours(resetHours) - DateTime.Now;
		return toGo < TimeSpan.Zero ? TimeSpan.Zero : toGo;
	}

	public PrizeWheelSetup getCurrentWheel() {
		return wheel;
	}

	// the free spin is used (its clock starts again), or given back
	public void setSpun(bool spun) {
		if (spun) {
			SettingsModel.markCheckpoint(spunKey);
		}
		else {
			SettingsModel.unmarkCheckpoint(spunKey);
		}
	}

	public void gotBall(bool ball) {
		PlayerPrefs.SetInt(noBallKey, ball ? 0 : PlayerPrefs.GetInt(noBallKey, 0) + 1);
	}

	// long enough without a ball, and a ball left to win
	public bool haveMercy() {
		return PlayerPrefs.GetInt(noBallKey, 0) >= mercySpins && getAvailableBalls().Length > 0;
	}

	int extraSpinsToday() {
		return PlayerPrefs.GetInt(extraDayKey, -1) == Extensions.ScalarDay() ? PlayerPrefs.GetInt(extraCountKey, 0) : 0;
	}

	// what an extra spin costs: 0 in a sandbox (a debug spin), -1 when today's extra spins are used up
	public int extraSpinCost() {
		if (AppModel.ActiveEnv != AppModel.Environment.Production) {
			return 0;
		}
		return extraSpinsToday() >= extraSpinsPerDay ? -1 : extraSpinPrice;
	}

	public void markExtraSpin() {
		PlayerPrefs.SetInt(extraCountKey, extraSpinsToday() + 1);
		PlayerPrefs.SetInt(extraDayKey, Extensions.ScalarDay());
		AchieveStats.Instance.increment(AchieveStatsKey.ExtraSpinPrizeWheel, 1);
	}

	// the prize balls not owned yet
	public CustomBallModel.BallItem[] getAvailableBalls() {
		return CustomBallModel.Instance.getBalls(Availability.Prize).Where(b => !Inventory.Instance.checkItemOwned(b.itemID)).ToArray();
	}

	// stars given for a ball slot once every prize ball is owned
	public PrizeWheelEntry getBallReplacement() {
		return new PrizeWheelEntry(PrizeSlotType.StarEven, 0, 50);
	}
}
