/*
 * Plays the endless and level modes to their end. A death shows the continue offer or the summary.
 * A continue, paid with stars or a video, puts the ball back in play. A finished level shows its
 * outro and then its summary. Next moves on to the following level group or returns home.
 * Achievement banners and session goals cover only what the current game earned. Each test points
 * COLORSWITCH_DATA at a new subfolder and clears the ProgressModel and AchieveProgress singletons;
 * Dispose restores the folder and clears them again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tether;
using UnityEngine;
using Xunit;

// Each test keeps its best scores in a data folder of its own, and leaves the other tests' as they were.
public class EndGameTests : IDisposable
{
	/// <summary>
	/// The folder as it was when this test object was built; the constructor nests a new folder
	/// under it, and Dispose sets it back.
	/// </summary>
	readonly string dataFolder = Environment.GetEnvironmentVariable("COLORSWITCH_DATA");

	public EndGameTests()
	{
		// The "N" format gives 32 hex digits with no dashes, a folder name that belongs to this
		// test alone.
		Environment.SetEnvironmentVariable("COLORSWITCH_DATA", Path.Combine(dataFolder, Guid.NewGuid().ToString("N")));
		NewRun();
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("COLORSWITCH_DATA", dataFolder);
		NewRun();
	}

	static void NewRun()
	{
		// Dropping both private singletons, then reloading PlayerPrefs, makes later Instance calls
		// start over with the data folder that is now set, as a fresh start of the game would.
		typeof(ProgressModel).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(AchieveProgress).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		PlayerPrefs.Reload();
	}

	static GameControllerColorSwitch Play(AppModel.Mode mode, int topScore)
	{
		// The best score is saved before the new run, so the summary's high score has to come back
		// from storage rather than from memory.
		ProgressModel.Instance.setTopScore(mode, topScore);
		ProgressModel.Instance.save();
		// a new run: the best score comes back from the saved progress
		NewRun();
		Host.Reset();
		// Mode, Easy difficulty and level 0 are set before loading, and the scene to load is
		// chosen from the mode.
		AppModel.ActiveMode = mode;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.GameSceneForMode(mode));
		Program.Run("wait 0.1");
		return GameControllerColorSwitch.instance;
	}

	// enough stars for the continue offer, then the ball falls off
	static GameControllerColorSwitch DieWithContinueOffer(int score = 6)
	{
		// The score (6 by default) is set directly. A single tap with none after lets the ball
		// fall, and 3 seconds later the offer must be showing.
		var game = Play(AppModel.Mode.ClassicEndless, 0);
		game.game.score = score;
		Program.Run("tap");
		Program.Run("wait 3");
		Assert.True(game.continueView.gameObject.activeSelf);
		return game;
	}

	[Fact]
	public void ADeathShowsTheSummaryWithTheScoreAndTheBestOfEarlierRuns()
	{
		var game = Play(AppModel.Mode.ClassicEndless, 40);
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Program.Run("wait 3");

		// Eight taps reach a score of 2 before the fall. No continue is offered, and the summary
		// shows 40, the best from the saved run, rather than 2.
		Assert.False(game.continueView.gameObject.activeSelf);
		Assert.True(game.summaryView.gameObject.activeSelf);
		Assert.Equal("2", game.summaryView.scoreLabel.text);
		Assert.Equal("40", game.summaryView.highScoreLabel.text);
		Assert.True(Program.Click("Replay"));
		Program.Run("wait 0.1");
		// Replay loads a new scene, so the controller instance is a different one.
		Assert.NotSame(game, GameControllerColorSwitch.instance);
	}

	[Fact]
	public void DecliningTheContinueShowsTheSummaryAndContinuingPutsTheBallBackInPlay()
	{
		var game = DieWithContinueOffer();
		Assert.True(Program.Click("NoThanks"));
		Assert.True(game.summaryView.gameObject.activeSelf);
		// Declining records 6 as the best, since the saved best was 0.
		Assert.Equal("6", game.summaryView.highScoreLabel.text);

		game = DieWithContinueOffer();
		Assert.True(Program.Click("ContinueVideo"));
		Program.Run("wait 0.1");

		Assert.False(game.gameMode.gameDone);
		Assert.False(game.summaryView.gameObject.activeSelf);
		float y = game.gameMode.activeBall.transform.position.y;
		Program.Run("tap");
		Program.Run("wait 0.2");
		// A tap after the continue lifts the ball again, so it is back in play.
		Assert.True(game.gameMode.activeBall.transform.position.y > y);
	}

	[Fact]
	public void AContinueSetsTheBallDownAtTheLastSwitcherAndPlayGoesOnPastTheBarItHit()
	{
		var game = Play(AppModel.Mode.ClassicEndless, 0);
		game.game.score = 6;
		// Stars for one continue are earned first, so ContinueStars can pay.
		Inventory.Instance.earn(Inventory.Currency.Stars, game.continueCost);
		var ball = game.gameMode.activeBall;
		// through the first bar and its switcher, then back down into the bar in the new colour
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Program.Run("wait 1.5");
		Assert.True(game.continueView.gameObject.activeSelf);
		var colour = ball.colorType;
		// The bar that was hit is taken to be the lowest bar in the layout.
		float hitBar = LevelLayoutModel.Instance.GetComponentsInChildren<LevelItem>().Where(i => i.name.StartsWith("bar-")).Min(i => i.transform.position.y);

		Assert.True(Program.Click("ContinueStars"));
		Program.Run("wait 0.1");
		// The ball keeps its colour and is set down more than a unit above the bar it hit.
		Assert.Equal(colour, ball.colorType);
		Assert.True(ball.transform.position.y > hitBar + 1f);
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}

		Assert.False(game.gameMode.gameDone);
		// Eight more taps carry it over 7 units above that bar with no second death.
		Assert.True(ball.transform.position.y > hitBar + 7f);
	}

	[Fact]
	public void AContinueWithTooFewStarsIsRefusedAndTheOfferStays()
	{
		var game = DieWithContinueOffer();
		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
		// A cost one star above the balance is too dear: nothing is taken, the game stays ended,
		// the offer stays up and the summary stays hidden.
		game.continueCost = stars + 1;

		Assert.True(Program.Click("ContinueStars"));
		Program.Run("wait 0.1");

		Assert.Equal(stars, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
		Assert.True(game.gameMode.gameDone);
		Assert.True(game.continueView.gameObject.activeSelf);
		Assert.False(game.summaryView.gameObject.activeSelf);
	}

	[Fact]
	public void ALevelsEndShowsItsOutroThenTheSummaryWhichOffersStarsForAVideo()
	{
		// no rewarded video in the last games (another test may have watched one)
		typeof(AdModel).GetField("gamesSinceReward", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 4);
		var game = Play(AppModel.Mode.ClassicChallenge, 0);
		// Up to 20 taps finish the level. 2 seconds later the outro shows while the summary is
		// still hidden; after 4 more, the summary reads COMPLETED.
		for (int i = 0; i < 20 && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Program.Run("wait 2");
		Assert.True(game.outroView.displayParent.activeInHierarchy);
		Assert.False(game.summaryView.gameObject.activeSelf);

		Program.Run("wait 4");
		Assert.True(game.summaryView.gameObject.activeSelf);
		Assert.Equal("COMPLETED", game.summaryView.didWinLabel.text);

		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
		Assert.True(Program.Click("EarnStars"));
		Program.Run("wait 1");
		// The video offered for stars pays 30.
		Assert.Equal(stars + 30, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
	}

	[Fact]
	public void OneFallEndsTheGameOnce()
	{
		var game = GameScene.Play(AppModel.Mode.Autumn);
		int played = AchieveStats.Instance.getInt(AchieveStatsKey.GamePlayed);
		Program.Run("tap");
		Program.Run("wait 4");

		Assert.True(game.gameMode.gameDone);
		// One fall adds exactly one game played, though several seconds pass after the game ends.
		Assert.Equal(played + 1, AchieveStats.Instance.getInt(AchieveStatsKey.GamePlayed));
	}

	[Fact]
	public void NoHitAfterTheGamesEnd()
	{
		var game = GameScene.Play(AppModel.Mode.Lava);
		int deaths = AchieveStats.Instance.getInt(AchieveStatsKey.Die);
		Program.Run("tap");
		Program.Run("wait 8");

		Assert.Equal("COMPLETED", game.summaryView.didWinLabel.text);
		// One tap and 8 seconds win the Lava level, and the death count is unchanged, so no hit is
		// counted once the game has ended.
		Assert.Equal(deaths, AchieveStats.Instance.getInt(AchieveStatsKey.Die));
	}

	[Fact]
	public void NextPlaysTheNextLevelUnderItsDisplayNumber()
	{
		// Starts on the last Easy level. Next must go to Medium level 0, while the display number
		// carries on from the Easy count. For example, with 20 easy levels, Easy 19 leads to
		// Medium 0 shown as 20.
		int easy = GameModeModel.Instance.getLevelsForGroup(AppModel.Mode.ClassicChallenge, GameModeModel.LevelDifficulty.Easy);
		var game = GameScene.Play(AppModel.Mode.ClassicChallenge, easy - 1);
		game.nextLevel();
		Program.Run("wait 0.1");

		Assert.Equal(GameModeModel.LevelDifficulty.Medium, AppModel.ActiveDifficulty);
		Assert.Equal(0, AppModel.ActiveLevel);
		Assert.Equal(easy, AppModel.ActiveDisplayLevel);
	}

	[Fact]
	public void NextSkipsAGroupWithoutLevelsAndStartsNoneAfterTheModesLast()
	{
		try
		{
			// Development settings are reloaded for this test; finally restores Production, so the
			// tests that follow see the usual settings.
			AppModel.ActiveEnv = AppModel.Environment.Development;
			SettingsModel.reload();
			// Paper: 19 easy levels, no medium ones, 7 hard ones
			var game = GameScene.Play(AppModel.Mode.Paper);
			// Level 18 is the last of the 19 easy ones. With no medium group, Next goes to Hard 0,
			// and the display number is 19 (18 + 1).
			AppModel.ActiveLevel = 18;
			game.nextLevel();
			Assert.Equal(GameModeModel.LevelDifficulty.Hard, AppModel.ActiveDifficulty);
			Assert.Equal(0, AppModel.ActiveLevel);
			Assert.Equal(19, AppModel.ActiveDisplayLevel);

			// Level 6 is the last of the 7 hard ones, so Next goes back to the home scene instead
			// of starting a level.
			AppModel.ActiveLevel = 6;
			game.nextLevel();
			Program.Run("wait 1");
			Assert.Equal(AppModel.HomeScene, Host.ActiveScene);

			// Star's last hard level: its secret group stays shut without a key
			game = GameScene.Play(AppModel.Mode.Star, 19, GameModeModel.LevelDifficulty.Hard);
			Assert.False(GameModeModel.Instance.AreSecretsUnlocked(AppModel.Mode.Star));
			game.nextLevel();
			Program.Run("wait 1");
			Assert.Equal(AppModel.HomeScene, Host.ActiveScene);
		}
		finally
		{
			AppModel.ActiveEnv = AppModel.Environment.Production;
			SettingsModel.reload();
		}
	}

	[Fact]
	public void ABannerLeftUpIsShownByNoLaterSummary()
	{
		// Clearing all stats lets this game's win earn FIRST WIN again.
		AchieveStats.Instance.deleteAllData();
		var game = GameScene.Play(AppModel.Mode.ClassicChallenge);
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Program.Run("wait 2");
		Assert.True(Program.Click("ContinueVideo"));
		// the level won: FIRST WIN shows, I GOT THIS waits behind it
		for (int i = 0; i < 60 && !game.achievementView.gameObject.activeSelf; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
		Assert.Equal("FIRST WIN", game.achievementView.title.text);

		// A later game, ended with nothing new earned, must not bring up the banner left waiting;
		// it is watched for 8 seconds.
		game = DieWithContinueOffer();
		Assert.True(Program.Click("NoThanks"));
		for (int i = 0; i < 8; i++)
		{
			Assert.False(game.achievementView.gameObject.activeSelf);
			Program.Run("wait 1");
		}
	}

	[Fact]
	public void TheAchievementBannerLeavesOutWhatEarlierGamesEarned()
	{
		AchieveStats.Instance.deleteAllData();
		// The first game after the stats are cleared earns a banner after NoThanks, and the loop
		// waits for it to close.
		var game = DieWithContinueOffer();
		Program.Click("ContinueVideo");
		Program.Run("tap");
		Program.Run("wait 3");
		Assert.True(Program.Click("NoThanks"));
		Assert.True(game.achievementView.gameObject.activeSelf);
		while (game.achievementView.gameObject.activeSelf) Program.Run("wait 1");

		game = DieWithContinueOffer();
		Assert.True(Program.Click("NoThanks"));
		// The same game played again earns nothing new, so no banner shows.
		Assert.False(game.achievementView.gameObject.activeSelf);
	}

	[Fact]
	public void ASessionGoalIsEarnedAndPaidOnce()
	{
		AchieveStats.Instance.deleteAllData();
		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
		DieWithContinueOffer(10);
		Program.Click("NoThanks");
		Assert.True(AchieveProgress.Instance.isComplete("101"));
		// High Scorer's 10 stars, and First Game's 5
		Assert.Equal(stars + 15, Inventory.Instance.getCurrency(Inventory.Currency.Stars));

		// Playing the same game again pays nothing more: goal 101 and First Game pay only once.
		DieWithContinueOffer(10);
		Program.Click("NoThanks");
		Assert.Equal(stars + 15, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
	}
}
