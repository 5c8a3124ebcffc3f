/*
 * Each test starts a game through GameScene.Play and drives it with Program.Run script lines
 * ("tap", "wait N"). It then checks the game-mode state, the score, the "Stars" label and the
 * stored progress. FirstBar and TapUntilDone are the shared helpers. All tests read process-wide
 * singletons such as ProgressModel.Instance and SchemeModel.Instance, so one test's writes stay
 * visible to the next.
 */
using System.Linq;
using System.Reflection;
using Tether;
using UnityEngine;
using Xunit;

public class GameTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode, int level = 0) => GameScene.Play(mode, level);

	/// <summary>
	/// The lowest child of the level layout whose name starts with "bar", ordered by world y; First
	/// throws if the level has no such child.
	/// </summary>
	static LevelItem FirstBar() =>
		LevelLayoutModel.Instance.GetComponentsInChildren<LevelItem>().Where(i => i.name.StartsWith("bar")).OrderBy(i => i.transform.position.y).First();

	static void TapUntilDone(GameControllerColorSwitch game, int taps)
	{
		// taps is an upper bound, and the loop stops as soon as gameDone is set, so no input
		// arrives after the end; 10 taps allow at most 3 seconds of play.
		for (int i = 0; i < taps && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
	}

	[Fact]
	public void EndlessEndsWhenTheBallTouchesAnotherColour()
	{
		// The old top score is read before playing, so the last assert can expect the stored top
		// to be the larger of it and this run's score.
		float best = ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless);
		var game = Play(AppModel.Mode.ClassicEndless);
		var ball = game.gameMode.activeBall;
		var bar = FirstBar();
		// The ball gets a colour the first bar never forces: if the bar forces Blue the ball turns
		// Pink, otherwise Blue, so the ball cannot match on contact.
		ball.setColor(bar.endlessForceSwitch == ColorModel.Preset.Blue ? ColorModel.Preset.Pink : ColorModel.Preset.Blue);

		TapUntilDone(game, 10);

		Assert.True(game.gameMode.gameDone);
		// The ball must have stopped between 1 unit below and 0.5 above the bar's centre, that is,
		// at the bar and not somewhere else.
		Assert.InRange(ball.transform.position.y, bar.transform.position.y - 1f, bar.transform.position.y + 0.5f);
		Assert.Equal(Mathf.Max(best, game.game.score), ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless));
	}

	[Fact]
	public void TheActiveSchemeColoursTheBallAndBars()
	{
		var pastel = SchemeModel.Instance.getItem("Pastel");
		SchemeModel.Instance.setActiveScheme(pastel);
		var game = Play(AppModel.Mode.ClassicEndless);
		// Classic is restored right after the scene is built, so later tests start from it, while
		// this scene keeps the Pastel colours checked below.
		SchemeModel.Instance.setActiveScheme(SchemeModel.Instance.getItem("Classic"));

		var colours = new[] { pastel.blueColor, pastel.pinkColor, pastel.purpleColor, pastel.goldColor };
		Assert.Contains(game.gameMode.activeBall.sprite.color, colours);
		Assert.All(FirstBar().GetComponentsInChildren<SpriteRenderer>(), s => Assert.Contains(s.color, colours));
	}

	[Fact]
	public void TheRightColourPassesStarsScoreAndSwitchersRecolourTheBall()
	{
		var game = Play(AppModel.Mode.ClassicEndless);
		var ball = game.gameMode.activeBall;
		var firstBar = FirstBar();
		// At the start the ball already has the colour the first bar forces.
		Assert.Equal(firstBar.endlessForceSwitch, ball.colorType);

		// Eight taps 0.3 s apart give about 2.4 s of climbing, enough in this level to pass two
		// stars.
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}

		Assert.False(game.gameMode.gameDone);
		Assert.True(ball.transform.position.y > firstBar.transform.position.y);
		Assert.Equal(2, game.game.score);
		Assert.Equal("2", GameObject.Find("Stars").GetComponent<UnityEngine.UI.Text>().text);
		// The next bar is the lowest one above where the ball is now; the switcher it passed
		// should have recoloured the ball to that bar's forced colour.
		var nextBar = LevelLayoutModel.Instance.GetComponentsInChildren<LevelItem>()
			.Where(i => i.name.StartsWith("bar") && i.transform.position.y > ball.transform.position.y).OrderBy(i => i.transform.position.y).First();
		Assert.Equal(nextBar.endlessForceSwitch, ball.colorType);
	}

	[Fact]
	public void AStarScoresItsCollectCount()
	{
		var game = Play(AppModel.Mode.ClassicEndless);
		var star = LevelLayoutModel.Instance.GetComponentsInChildren<Collectible>().First(c => c.type == Collectible.Type.Star);
		// The test expects the second call to add nothing: two collects with a count of 3 must
		// leave the score at 3, not 6.
		star.collectCount = 3;

		game.collectItem(star, game.gameMode.activeBall, null);
		game.collectItem(star, game.gameMode.activeBall, null);

		Assert.Equal(3, game.game.score);
	}

	[Fact]
	public void FallingOffTheBottomEndsTheGame()
	{
		var game = Play(AppModel.Mode.ClassicEndless);

		Program.Run("tap");
		// One tap and then 3 s with no input lets the ball drop below the view.
		Program.Run("wait 3");

		Assert.True(game.gameMode.gameDone);
		// The ball's y is compared with the x component of the camera's visible bounds.
		Assert.True(game.gameMode.activeBall.transform.position.y < ColorSwitchCamera.instance.getVisibleBounds().x);
	}

	[Fact]
	public void ReachingTheEndCompletesTheLevelAndASecondRunStillHasTheNextOneOpen()
	{
		var game = Play(AppModel.Mode.ClassicChallenge, 0);

		TapUntilDone(game, 20);

		Assert.True(game.gameMode.gameDone);
		// Nulls the private static _instance, so the checks below go through
		// ProgressModel.Instance again instead of the object the run just wrote to.
		typeof(ProgressModel).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		var easy = GameModeModel.LevelDifficulty.Easy;
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.ClassicChallenge, easy, 0));
		// Finishing level 0 opens level 1 but must not open level 2.
		Assert.True(ProgressModel.Instance.getLevelOpen(AppModel.Mode.ClassicChallenge, easy, 1));
		Assert.False(ProgressModel.Instance.getLevelOpen(AppModel.Mode.ClassicChallenge, easy, 2));
	}
}
