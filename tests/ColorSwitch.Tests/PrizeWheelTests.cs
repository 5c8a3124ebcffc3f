/*
 * Tests for the prize wheel scene and the mode rewards. OpenWheel resets the host and sets the
 * spun flag and the spinsWithoutBall pref before it loads the scene, then returns the wheel
 * controller. Host.Run(12) gives a spin time to stop. Stars and PrizeBalls read the inventory
 * before and after, so each test checks what was delivered against the slot the wheel stopped on
 * or against the stat counters.
 */
using System;
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class PrizeWheelTests
{
	static int Stars => Inventory.Instance.getCurrency(Inventory.Currency.Stars);
	/// <summary>
	/// Counts the prize-availability balls that the inventory shows as owned.
	/// </summary>
	static int PrizeBalls => CustomBallModel.Instance.getBalls(Availability.Prize).Count(b => Inventory.Instance.checkItemOwned(b.itemID));

	static PrizeWheelController OpenWheel(bool canSpin, int spinsWithoutBall = 0)
	{
		Host.Reset();
		// canSpin true marks the wheel as not yet spun.
		PrizeWheelModel.Instance.setSpun(!canSpin);
		PlayerPrefs.SetInt("prizewheel.spinsWithoutBall", spinsWithoutBall);
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.PrizeWheelScene);
		Host.Frame();
		return UnityEngine.Object.FindObjectOfType<PrizeWheelController>();
	}

	[Fact]
	public void ASpinDeliversThePrizeOfTheSlotItStopsOn()
	{
		var wheel = OpenWheel(true);
		int before = Stars, balls = PrizeBalls;
		Program.Click("Spin");
		Host.Run(12);

		// slot i is drawn at -45i degrees: the wheel stops turned by 45i (+-22.5) to bring it under the ticker
		float z = (wheel.wheelParent.localEulerAngles.z % 360 + 360) % 360;
		var entry = PrizeWheelModel.Instance.getCurrentWheel().entries[(int)Math.Floor((z + 22.5f) / 45f) % 8];
		if (entry.isBall())
			Assert.True(PrizeBalls == balls + 1 || Stars == before + 50);  // a ball, or stars once every ball is owned
		else
			Assert.Equal(before + entry.starCount, Stars);
		Assert.False(PrizeWheelModel.Instance.canSpinWheel());
	}

	[Fact]
	public void AfterARunWithoutABallTheSpinGivesAPrizeBall()
	{
		// The counter starts at mercySpins, so this spin is the one that must give a ball.
		OpenWheel(true, PrizeWheelModel.Instance.mercySpins);
		int owned = PrizeBalls;
		Program.Click("Spin");
		Host.Run(12);
		Assert.Equal(owned + 1, PrizeBalls);
		// A further second lets the Claim button appear before it is clicked.
		Host.Run(1);
		Assert.True(Program.Click("Claim"));
	}

	[Fact]
	public void AnEarlySpinIsRefusedAndTheExtraSpinGoesThroughTheVideo()
	{
		// The reward video is loaded before the scene opens, ahead of the ExtraSpin click.
		AdModel.Instance.loadRewardVideo();
		OpenWheel(false);
		int before = Stars, spins = AchieveStats.Instance.getInt(AchieveStatsKey.SpinPrizeWheel);
		Program.Click("Spin");
		Host.Run(12);
		Assert.Equal(before, Stars);
		// The refused spin leaves both the stars and the spin counter unchanged.
		Assert.Equal(spins, AchieveStats.Instance.getInt(AchieveStatsKey.SpinPrizeWheel));

		Assert.True(Program.Click("ExtraSpin"));
		Host.Run(14);
		Assert.Equal(1, AchieveStats.Instance.getInt(AchieveStatsKey.ExtraSpinPrizeWheel));
		// The extra spin counts once as an extra spin and once as a normal spin.
		Assert.Equal(spins + 1, AchieveStats.Instance.getInt(AchieveStatsKey.SpinPrizeWheel));
	}

	[Fact]
	public void AModeRewardIsDeliveredOnceItsTierIsDone()
	{
		Host.Reset();
		// The reward panel is built under a new Canvas object.
		var rewards = Scenes.BuildModeRewards(new GameObject("Canvas").transform);
		Assert.Null(ModeRewardsModel.Instance.claimEarnedReward(AppModel.Mode.Star));

		// Marking every Easy level of Star mode done completes its tier.
		int levels = GameModeModel.Instance.getLevelsForGroup(AppModel.Mode.Star, GameModeModel.LevelDifficulty.Easy);
		for (int i = 0; i < levels; ++i)
			ProgressModel.Instance.setLevelFlag(AppModel.Mode.Star, GameModeModel.LevelDifficulty.Easy, i, ProgressModel.LevelStatus.Done);
		var entry = ModeRewardsModel.Instance.claimEarnedReward(AppModel.Mode.Star);
		rewards.show(entry);
		Host.Run(1);

		Assert.True(Inventory.Instance.checkItemOwned("ball_mode_star"));
		Assert.Equal("STAR MODE BALL UNLOCKED", rewards.headerText.text);
		Assert.True(Program.Click("ClaimReward"));
		// A second claim returns null, so the reward is given only once.
		Assert.Null(ModeRewardsModel.Instance.claimEarnedReward(AppModel.Mode.Star));
	}
}
