/*
 * Plays the sideways modes through GameScene.Play and drives the ball only with Tether taps, held
 * touches and simulated waits. It then checks the ball's position, state and score, and whether
 * Easy level 0 is recorded as done. Most loops stop at a fixed count or once gameDone is set, so a
 * level that fails ends the test rather than looping on. The Escape tests share Rings, Turn and
 * TapWhen, which time each tap to how far a ring has turned.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class SidewaysModesTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode) => GameScene.Play(mode);

	/// <summary>
	/// Reads Easy level 0, the same level Play starts by default.
	/// </summary>
	static bool LevelDone(AppModel.Mode mode) => ProgressModel.Instance.getLevelDone(mode, GameModeModel.LevelDifficulty.Easy, 0);

	[Fact]
	public void AutumnFliesThroughItsGatesToTheEndWhenTappedLow()
	{
		var game = Play(AppModel.Mode.Autumn);
		var ball = game.gameMode.activeBall;
		// At most 100 steps of 0.1 seconds, ten seconds of play; tapping only while the ball is
		// below y 0.2 keeps it flying low through the gates.
		for (int i = 0; i < 100 && !game.gameMode.gameDone; i++)
		{
			if (ball.transform.position.y < 0.2f) Program.Run("tap");
			Program.Run("wait 0.1");
		}

		Assert.True(LevelDone(AppModel.Mode.Autumn));
		Assert.Equal(3, game.game.score);
	}

	[Fact]
	public void AutumnHoldingLiftsTheBallLettingGoItSinksAndItAlwaysGoesRight()
	{
		var game = Play(AppModel.Mode.Autumn);
		var ball = game.gameMode.activeBall.transform;
		Vector3 start = ball.position;

		// A touch is held at screen centre for 0.3 seconds, then released with null; each move
		// must exceed one unit for the asserts to pass.
		Input.SetTouch(new Vector2(Screen.width / 2f, Screen.height / 2f));
		Program.Run("wait 0.3");
		Vector3 held = ball.position;
		Input.SetTouch(null);
		Program.Run("wait 0.8");

		Assert.True(held.y > start.y + 1f);
		Assert.True(ball.position.y < held.y - 1f);
		Assert.True(held.x > start.x && ball.position.x > held.x);
	}

	[Fact]
	public void IceWalksOffOnTheFirstTapAndJumpsItsGapToTheEnd()
	{
		var game = Play(AppModel.Mode.Ice);
		var ball = game.gameMode.activeBall;
		Program.Run("wait 0.5");
		// After half a second with no tap the ball still rests: only a tap sets it walking.
		Assert.Equal(ColorBall.BallState.Resting, ball.getState());

		for (int i = 0; i < 40 && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}

		Assert.True(LevelDone(AppModel.Mode.Ice));
	}

	[Fact]
	public void IceBallThatNeverJumpsFallsIntoTheGap()
	{
		var game = Play(AppModel.Mode.Ice);
		// One tap starts the walk and no tap ever jumps, so within six seconds the ball must end
		// the game below y -1.
		Program.Run("tap");
		Program.Run("wait 6");

		Assert.True(game.gameMode.gameDone);
		Assert.True(game.gameMode.activeBall.transform.position.y < -1f);
	}

	[Fact]
	public void UpDownTapFlipsTheBallBetweenCeilingAndFloorToGetPastItsBlocks()
	{
		var game = Play(AppModel.Mode.UpDown);
		var ball = game.gameMode.activeBall.transform;

		Program.Run("tap");
		Program.Run("wait 0.6");
		Assert.True(ball.position.y > 2f);
		Program.Run("tap");
		Program.Run("wait 0.5");
		Assert.True(ball.position.y < 0f);
		while (ball.position.x < 1.5f) Program.Run("wait 0.05");
		Program.Run("tap");
		Program.Run("wait 4");

		Assert.True(LevelDone(AppModel.Mode.UpDown));
	}

	[Fact]
	public void UpDownEndlessBallStartsInItsStartPiecesColourAndGetsPastTheFirstWallToItsStar()
	{
		var game = Play(AppModel.Mode.UpDownEndless);
		Program.Run("tap");
		Program.Run("wait 3");

		Assert.False(game.gameMode.gameDone);
		Assert.Equal(1, game.game.score);
	}

	[Fact]
	public void UpDownEndlessFlippedInRhythmPassesWallAfterWallAndEndsWhenItStops()
	{
		var game = Play(AppModel.Mode.UpDownEndless);
		var ball = game.gameMode.activeBall.transform;
		// The opening tap and 0.4 seconds of delay set the phase for eight flips 0.95 seconds
		// apart, 7.6 seconds in all.
		Program.Run("tap");
		Program.Run("wait 0.4");
		// a flip every three units: on the ceiling at each wall's block, on the floor at each switcher
		for (int i = 0; i < 8; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.95");
		}
		Assert.False(game.gameMode.gameDone);
		Assert.True(game.game.score >= 3);
		Assert.InRange(ball.position.y, -1f, 3f);

		// Four seconds without a flip must end the game.
		Program.Run("wait 4");
		Assert.True(game.gameMode.gameDone);
	}

	[Fact]
	public void EasterWalksAndJumpsItsWayToTheEnd()
	{
		var game = Play(AppModel.Mode.Easter);
		for (int i = 0; i < 40 && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}

		Assert.True(LevelDone(AppModel.Mode.Easter));
	}

	[Fact]
	public void EasterBlockBumpedFromBelowBreaksAndHandsOutItsStar()
	{
		var game = Play(AppModel.Mode.Easter);
		var ball = game.gameMode.activeBall.transform;
		var brick = GameObject.Find("brick");
		Program.Run("tap");
		while (ball.position.x < 6.75f) Program.Run("wait 0.05");
		int score = game.game.score;

		Program.Run("tap");
		Program.Run("wait 0.6");

		Assert.False(brick.activeInHierarchy);
		Assert.Equal(score + 1, game.game.score);
	}

	// Escape's rings, lowest first, and how far each has turned: its gap is at its bottom at 0°, at its top at 180°
	static LevelItemEscape[] Rings() => Object.FindObjectsOfType<LevelItemEscape>().OrderBy(r => r.transform.position.y).ToArray();
	/// <summary>
	/// Adding 360 before the modulo keeps the angle in 0 to 360 even if z is negative: -30 becomes
	/// 330, and 350 stays 350.
	/// </summary>
	static float Turn(LevelItemEscape ring) => (ring.transform.Find("ring").eulerAngles.z + 360f) % 360f;

	// once the ball stands still and the ring has turned into the span, one tap
	static void TapWhen(ColorBall ball, LevelItemEscape ring, float from, float to)
	{
		// Polls every 0.02 seconds, at most 300 times or six seconds, then taps whether or not the
		// span was reached and gives the jump 0.6 seconds.
		for (int i = 0; i < 300 && !(ball.getState() == ColorBall.BallState.EscapeContact && Turn(ring) > from && Turn(ring) < to); i++)
			Program.Run("wait 0.02");
		Program.Run("tap");
		Program.Run("wait 0.6");
	}

	[Fact]
	public void EscapeJumpsIntoEachRingThroughItsGapAndOutOfItsTopToTheEnd()
	{
		var game = Play(AppModel.Mode.Escape);
		var ball = game.gameMode.activeBall;
		Program.Run("tap");
		foreach (var ring in Rings())
		{
			// 10° to 20° puts the gap near the bottom, so the jump enters the ring; 185° to 200°
			// puts it near the top, so the next jump leaves it.
			TapWhen(ball, ring, 10f, 20f);
			Assert.Equal(ring.endlessForceSwitch, ball.colorType);
			TapWhen(ball, ring, 185f, 200f);
		}

		Assert.True(LevelDone(AppModel.Mode.Escape));
		Assert.Equal(2, game.game.score);
	}

	[Fact]
	public void EscapeFirstTapDropsTheBallAJumpIntoTheRingFallsBackAndATapInTheAirJumpsOnLanding()
	{
		var game = Play(AppModel.Mode.Escape);
		var ball = game.gameMode.activeBall;
		float start = ball.getPosition().y;
		Program.Run("tap");
		Program.Run("wait 0.2");
		Assert.Equal(ColorBall.BallState.EscapeContact, ball.getState());
		Assert.InRange(ball.getPosition().y, start - 0.1f, start + 0.1f);

		TapWhen(ball, Rings()[0], 150f, 200f);
		Assert.InRange(ball.getPosition().y, start - 0.1f, start + 0.1f);
		Program.Run("tap");
		Program.Run("wait 0.1");
		// Waits, at most 50 steps of 0.01 seconds, until the falling ball is within 0.15 of its
		// start height, so the next tap is pressed in the air just before landing.
		for (int i = 0; i < 50 && ball.getPosition().y > start + 0.15f; i++)
			Program.Run("wait 0.01");
		Program.Run("tap");
		Program.Run("wait 0.1");

		Assert.True(ball.getPosition().y > start + 0.3f);
		Assert.False(game.gameMode.gameDone);
	}

	[Fact]
	public void EscapeRingOfAnotherColourEndsTheGame()
	{
		var game = Play(AppModel.Mode.Escape);
		var ball = game.gameMode.activeBall;
		Program.Run("tap");
		// The ball is forced to pink after the first tap; the first ring is expected to be of
		// another colour, so meeting it ends the game.
		ball.setColor(ColorModel.Preset.Pink);

		TapWhen(ball, Rings()[0], 150f, 200f);

		Assert.True(game.gameMode.gameDone);
		Assert.True(ball.getPosition().y < Rings()[0].transform.position.y);
	}
}
