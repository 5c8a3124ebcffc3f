/*
 * Tests for the Gravity, Ghost, DeepOcean, Summer and GravityEndless modes. Each test starts a
 * scene and steps time in 0.1 s waits, feeding taps, held touches through Input.SetTouch, or side
 * taps. It then checks ball positions and velocities, colours, the score and whether Easy level 0
 * is stored as done. The helpers loop until a predicate, the game end or a step cap stops them.
 */
using System;
using Tether;
using UnityEngine;
using Xunit;

public class GravityLineAndWaterModesTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode) => GameScene.Play(mode);

	/// <summary>
	/// Always checks Easy difficulty, level 0, which is the level Play starts here.
	/// </summary>
	static bool LevelDone(AppModel.Mode mode) => ProgressModel.Instance.getLevelDone(mode, GameModeModel.LevelDifficulty.Easy, 0);

	// taps until the ball is past y (or the game ends)
	static void TapUntil(GameControllerColorSwitch game, Func<bool> done)
	{
		// At most 200 steps of 0.1 s, so 20 s of play, with a tap on every fourth step (every 0.4
		// s). Both stop conditions are checked before a step, so if they already hold at the start
		// nothing runs.
		for (int i = 0; i < 200 && !game.gameMode.gameDone && !done(); i++)
		{
			if (i % 4 == 0) Program.Run("tap");
			Program.Run("wait 0.1");
		}
	}

	[Fact]
	public void GravityTurnsWithTheLevelAndTheBallJumpsTheNewWayToTheEnd()
	{
		var game = Play(AppModel.Mode.Gravity);
		var ball = game.gameMode.activeBall.transform;
		// A predicate that is never true runs the loop until the game ends or the 200 steps are
		// used up.
		TapUntil(game, () => false);

		Assert.Equal(2, game.game.score);
		Assert.True(LevelDone(AppModel.Mode.Gravity));
		// The ball must end far to the left, past x = -7, with y held within 0.1 of 6, on the
		// turned path.
		Assert.True(ball.position.x < -7f && Mathf.Abs(ball.position.y - 6f) < 0.1f);
	}

	[Fact]
	public void GravityAfterTheTurnTheBallFallsSidewaysNotDown()
	{
		var game = Play(AppModel.Mode.Gravity);
		var ball = game.gameMode.activeBall.transform;
		// Taps until the ball is past x = -1, after the turn. The test then waits 0.5 s, samples x
		// and waits 0.3 s with no taps.
		TapUntil(game, () => ball.position.x < -1f);
		Program.Run("wait 0.5");
		float x = ball.position.x;
		Program.Run("wait 0.3");

		Assert.False(game.gameMode.gameDone);
		// With no taps, x growing by more than 0.5 while y stays at 6 shows that the ball falls
		// along +x instead of down.
		Assert.True(ball.position.x > x + 0.5f && Mathf.Abs(ball.position.y - 6f) < 0.1f);
	}

	[Fact]
	public void GhostTheBallCatchesTheLittleGhostRunsTheLineToTheEndAndKeepsItsGhostStar()
	{
		var game = Play(AppModel.Mode.Ghost);
		// The cast throws InvalidCastException if the Ghost scene does not build a
		// GameModeControllerGhost.
		var ghost = (GameModeControllerGhost)game.gameMode;
		Assert.False(ghost.isLevelGhostStarCollected(AppModel.ActiveDisplayLevel));
		TapUntil(game, () => false);

		Assert.True(LevelDone(AppModel.Mode.Ghost));
		Assert.True(game.gameMode.activeBall.transform.position.x < -7f);
		Assert.True(ghost.isLevelGhostStarCollected(AppModel.ActiveDisplayLevel));
		Assert.True(game.game.score >= 1);
	}

	[Fact]
	public void GhostOnceTheLittleGhostIsCaughtTheBigOneChasesAndKillsABallThatStops()
	{
		var game = Play(AppModel.Mode.Ghost);
		var ghost = (GameModeControllerGhost)game.gameMode;
		// Taps until the chaser ghost is active, then gives 4 s without taps, so the ball comes to
		// a stop and is caught.
		TapUntil(game, () => ghost.chaserGhost.activeSelf);
		Program.Run("wait 4");

		Assert.True(game.gameMode.gameDone);
		Assert.True(game.gameMode.activeBall.transform.position.y < 9f);
	}

	/// <summary>
	/// A held touch at the screen centre while down is true; null clears the touch.
	/// </summary>
	static void Hold(bool down) => Input.SetTouch(down ? new Vector2(Screen.width / 2f, Screen.height / 2f) : (Vector2?)null);

	[Fact]
	public void DeepOceanHoldingDrivesTheBallDownTheCaveToTheEndWithItsSubmarineInItsColour()
	{
		var game = Play(AppModel.Mode.DeepOcean);
		var ball = game.gameMode.activeBall;
		var ocean = (GameModeControllerDeepOcean)game.gameMode;
		// 100 steps of 0.1 s: i % 4 < 2 holds the touch for two steps and releases it for two, 0.2
		// s on and 0.2 s off.
		for (int i = 0; i < 100 && !game.gameMode.gameDone; i++)
		{
			Hold(i % 4 < 2);
			Program.Run("wait 0.1");
		}
		// The touch is released so it does not stay held after the loop.
		Hold(false);

		Assert.True(LevelDone(AppModel.Mode.DeepOcean));
		Assert.Equal(1, game.game.score);
		Assert.Equal(ColorModel.Preset.Pink, ball.colorType);
		// The submarine's SpriteRecolor must carry the same colour as the ball.
		Assert.Equal(ball.colorType, ocean.submarine.GetComponent<SpriteRecolor>().colorType);
	}

	[Fact]
	public void DeepOceanLetGoTheBallFloatsUpTheSightNarrowsAndDeeperIsDarker()
	{
		var game = Play(AppModel.Mode.DeepOcean);
		var ball = game.gameMode.activeBall.transform;
		var ocean = (GameModeControllerDeepOcean)game.gameMode;
		var overlay = ocean.backgroundOverlay;
		// The overlay's starting x scale is the measure of sight before the ball goes deeper.
		float sight = overlay.transform.localScale.x;
		Hold(true);
		Program.Run("wait 1");
		Hold(false);
		// Depth and darkness are sampled the moment the touch is released, before the ball floats.
		float low = ball.position.y, dark = overlay.GetComponent<SpriteRenderer>().color.a;
		Program.Run("wait 3");

		// After 3 s with no touch the ball has risen more than 1 unit, the overlay has shrunk and
		// its alpha has dropped.
		Assert.True(ball.position.y > low + 1f);
		Assert.True(overlay.transform.localScale.x < sight);
		Assert.True(overlay.GetComponent<SpriteRenderer>().color.a < dark);
	}

	// taps beside the ball, on the side that brings it back to the middle, until done
	static void KickUntil(GameControllerColorSwitch game, Func<bool> done)
	{
		// The transform is read once, before the loop, and then reused by every step.
		var ball = game.gameMode.activeBall.transform;
		for (int i = 0; i < 200 && !game.gameMode.gameDone && !done(); i++)
		{
			// A kick every third step (0.3 s), at screen x 0 when the ball is right of world x 0
			// and at screen x 2000 otherwise, both at screen y 400.
			if (i % 3 == 0) Program.Run(ball.position.x > 0 ? "tap 0 400" : "tap 2000 400");
			Program.Run("wait 0.1");
		}
	}

	[Fact]
	public void SummerTapsKickTheBallUpAndToTheSideTappedThroughItsColoursToTheEnd()
	{
		var game = Play(AppModel.Mode.Summer);
		var ball = game.gameMode.activeBall.transform;
		// A single tap at the left screen edge must within 0.3 s move the ball left of -0.3 and
		// keep it above y = -3.
		Program.Run("tap 0 400");
		Program.Run("wait 0.3");
		Assert.True(ball.position.x < -0.3f && ball.position.y > -3f);

		KickUntil(game, () => false);

		Assert.True(LevelDone(AppModel.Mode.Summer));
		Assert.Equal(ColorModel.Preset.Pink, game.gameMode.activeBall.colorType);
	}

	[Fact]
	public void SummerEndlessPiecesHoldAStarPastTheirBar()
	{
		var game = Play(AppModel.Mode.SummerEndless);

		// Stops at the first point scored, so the game must still be running when the score
		// becomes positive.
		KickUntil(game, () => game.game.score > 0);

		Assert.False(game.gameMode.gameDone);
		Assert.True(game.game.score > 0);
	}

	[Fact]
	public void SummerACurrentCarriesTheBallSidewaysOnlyWhileItIsInIt()
	{
		var game = Play(AppModel.Mode.Summer);
		var ball = game.gameMode.activeBall;
		// Above y = 8 the ball is in the current and moves sideways faster than 1.5; above y = 12
		// it has left the current and its sideways speed is below 0.5.
		KickUntil(game, () => ball.transform.position.y > 8f);
		Program.Run("wait 0.3");
		Assert.True(ball.mRB.velocity.x > 1.5f);

		KickUntil(game, () => ball.transform.position.y > 12f);
		Program.Run("wait 0.3");
		Assert.True(Mathf.Abs(ball.mRB.velocity.x) < 0.5f);
	}

	[Fact]
	public void GravityEndlessTurnsWithItsTiltedPiecesAndTheirSwitchers()
	{
		var game = Play(AppModel.Mode.GravityEndless);
		var ball = game.gameMode.activeBall;
		var colors = new System.Collections.Generic.HashSet<ColorModel.Preset>();
		float side = 0f;
		// The predicate runs once per step, so it also records every colour the ball takes and the
		// widest |x| it reaches until y passes 20.
		TapUntil(game, () =>
		{
			colors.Add(ball.colorType);
			side = Mathf.Max(side, Mathf.Abs(ball.transform.position.x));
			return ball.transform.position.y > 20f;
		});

		Assert.False(game.gameMode.gameDone);
		// Reaching more than 2 units to a side and at least 3 distinct colours shows that the
		// pieces tilted the path and that their switchers recoloured the ball.
		Assert.True(side > 2f && colors.Count >= 3);
	}
}
