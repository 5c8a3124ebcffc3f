/*
 * Tests for the paddle modes. Each test starts a level and plays it through FollowBall, which taps
 * at the ball's screen x at screen y 300 to drag the paddle, or calls ballHitBrick directly.
 * LevelItemBrick.ActiveBricks is the shared list the tests read, and BricksLeft counts only the
 * bricks that are not boundaries and still show a sprite. Progress is shared across tests, so the
 * Rebound loss test clears it first.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

// The paddle modes: Brick, Brick2, Ricochet and Rebound, played through their game scenes with taps that drag the paddle.
public class PaddleModesTests
{
	// Ricochet, a mode of the debug builds, has one hard level
	static GameModeController Play(AppModel.Mode mode, int level = 0) =>
		GameScene.Play(mode, level, mode == AppModel.Mode.Ricochet ? GameModeModel.LevelDifficulty.Hard : GameModeModel.LevelDifficulty.Easy, 1).gameMode;

	// a tap under the ball (or aside by offset) moves the paddle there (the first one serves the ball)
	static void FollowBall(GameModeController mode, int taps, float offset = 0f)
	{
		Program.Run("tap");
		// At most taps steps of 0.2 s, stopping once gameDone is set; 200 steps allow 40 s.
		for (int i = 0; i < taps && !mode.gameDone; i++)
		{
			// The ball's world position, shifted right by offset, is projected to the screen; only
			// its x is used, and y is fixed at 300, near the paddle.
			var at = Camera.main.WorldToScreenPoint(mode.activeBall.getPosition() + Vector3.right * offset);
			Program.Tap(new Vector2(at.x, 300f));
			Program.Run("wait 0.2");
		}
	}

	static int BricksLeft() => LevelItemBrick.ActiveBricks.Count(b => !b.isBoundary && b.sprite.gameObject.activeSelf);

	[Fact]
	public void BrickLevelIsDoneWhenTheLastBrickBreaks()
	{
		var mode = Play(AppModel.Mode.Brick);
		// Easy level 0 starts with two breakable bricks.
		Assert.Equal(2, BricksLeft());

		FollowBall(mode, 200);

		Assert.True(mode.gameDone);
		Assert.Equal(0, BricksLeft());
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Brick, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void ABallOfTheBricksColourBreaksItAtOnceAnotherOnlyCracksIt()
	{
		var mode = (GameModeControllerBrick)Play(AppModel.Mode.Brick);
		var ball = mode.activeBall;
		var blue = LevelItemBrick.ActiveBricks.First(b => b.getColorType() == ColorModel.Preset.Blue);
		ball.setColor(ColorModel.Preset.Pink);

		// A pink ball on the blue brick leaves its sprite showing.
		mode.ballHitBrick(ball, blue);
		Host.Frame();
		Assert.True(blue.sprite.gameObject.activeSelf);

		ball.setColor(ColorModel.Preset.Blue);
		var pink = LevelItemBrick.ActiveBricks.First(b => b.getColorType() == ColorModel.Preset.Pink);
		mode.ballHitBrick(ball, pink);
		// A blue ball hitting the pink brick leaves it, while the blue brick breaks; the pink one
		// remaining keeps the game going.
		mode.ballHitBrick(ball, blue);
		Host.Frame();
		Assert.True(pink.sprite.gameObject.activeSelf);
		Assert.False(blue.sprite.gameObject.activeSelf);
		Assert.False(mode.gameDone);
	}

	[Fact]
	public void ABrokenBrickDropsAStarThatThePaddleCatchesForAPoint()
	{
		var mode = (GameModeControllerBrick)Play(AppModel.Mode.Brick);
		var blue = LevelItemBrick.ActiveBricks.First(b => b.getColorType() == ColorModel.Preset.Blue);
		mode.activeBall.setColor(ColorModel.Preset.Blue);

		mode.ballHitBrick(mode.activeBall, blue);
		// The paddle is moved under the broken brick's x so the falling star lands on it within 3
		// s.
		Program.Tap(new Vector2(Camera.main.WorldToScreenPoint(blue.transform.position).x, 300f));
		Program.Run("wait 3");

		Assert.Equal(1, GameControllerColorSwitch.instance.game.score);
	}

	[Fact]
	public void AStarStillFallingWhenTheLastBrickBreaksCountsForTheLevel()
	{
		var mode = (GameModeControllerBrick)Play(AppModel.Mode.Brick2);
		// The test expects the level to end after these two bricks break.
		var bricks = LevelItemBrick.ActiveBricks.Where(b => !b.isBoundary).ToArray();
		mode.activeBall.setColor(bricks[0].getColorType());
		mode.ballHitBrick(mode.activeBall, bricks[0]);
		Host.Frame();
		// its star falls; the last brick breaks before the star reaches the paddle
		mode.activeBall.setColor(bricks[1].getColorType());
		mode.ballHitBrick(mode.activeBall, bricks[1]);
		// Only 0.1 s passes, too short for the star to reach the paddle, yet the score must
		// already be 1.
		Program.Run("wait 0.1");

		Assert.True(mode.gameDone);
		Assert.Equal(1, GameControllerColorSwitch.instance.game.score);
	}

	[Fact]
	public void ABallHittingABrickFromBelowBouncesBackDownAndBreaksItsColour()
	{
		var mode = Play(AppModel.Mode.Brick);
		var ball = mode.activeBall;
		var blue = LevelItemBrick.ActiveBricks.First(b => b.getColorType() == ColorModel.Preset.Blue);
		ball.setColor(ColorModel.Preset.Blue);
		Program.Run("tap");
		// The serve tap comes first; the ball is then placed 2 units under the brick and sent
		// upward.
		ball.teleport(blue.transform.position + Vector3.down * 2f);
		ball.slideTo(Vector3.up);

		Program.Run("wait 0.5");

		// After 0.5 s the ball moves down faster than 5 units/s and the blue brick is gone.
		Assert.True(ball.mRB.velocity.y < -5f);
		Assert.False(blue.sprite.gameObject.activeSelf);
	}

	[Fact]
	public void TheBallPassingThePaddleIsLostAndEndsTheGame()
	{
		var mode = Play(AppModel.Mode.Brick2);
		Assert.IsType<GameModeControllerBrick2>(mode);

		// One tap at screen (750, 300) serves the ball and moves the paddle there; with no more
		// taps for 5 s the ball gets past.
		Program.Run("tap 750 300");
		Program.Run("wait 5");

		Assert.True(mode.gameDone);
		Assert.Empty(mode.activeBalls);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Brick2, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void ThePaddleRecoloursTheBallBySideAndBouncesItBackUp()
	{
		var mode = Play(AppModel.Mode.Ricochet);
		var ball = mode.activeBall;
		var paddle = mode.activePaddle;
		ball.setColor(ColorModel.Preset.Gold);
		ball.slideTo(new Vector3(0f, -1f, 0f));
		// The ball is set 0.5 right of the paddle's centre and 1 above it, moving down, so it
		// lands on the paddle's right side.
		ball.teleport(paddle.mTransform.position + new Vector3(0.5f, 1f, 0f));
		ball.slideTo(new Vector3(0f, -1f, 0f));

		Program.Run("wait 0.3");

		// The right side's colorR recolours the ball, which rebounds up and to the right.
		Assert.Equal(paddle.colorR, ball.colorType);
		Assert.True(ball.mRB.velocity.y > 0f);
		Assert.True(ball.mRB.velocity.x > 0f);
	}

	[Fact]
	public void RicochetLevelIsDoneWhenTheLastBrickBreaks()
	{
		var mode = Play(AppModel.Mode.Ricochet);

		FollowBall(mode, 200);

		Assert.True(mode.gameDone);
		Assert.Equal(0, BricksLeft());
	}

	[Fact]
	public void ReboundBallInTheOpponentsGoalWinsTheLevel()
	{
		var mode = Play(AppModel.Mode.Rebound);
		var ai = Object.FindObjectOfType<ColorPaddleAI>().GetComponent<ColorPaddle>();

		// An offset of 0.8 makes the paddle meet the ball off its centre, angling the returns.
		FollowBall(mode, 400, 0.8f);

		Assert.True(mode.gameDone);
		Assert.True(mode.activeBall.getPosition().y > ai.mTransform.position.y);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Rebound, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void ReboundBallInThePlayersGoalLosesTheLevelAndTheOpponentFollowsTheBall()
	{
		// progress is process-wide: another test may have won this level already
		ProgressModel.Instance.deleteAllData();
		var mode = Play(AppModel.Mode.Rebound);
		var ai = Object.FindObjectOfType<ColorPaddleAI>().GetComponent<ColorPaddle>();

		Program.Run("tap 0 300");
		Program.Run("wait 0.8");
		// 0.8 s after the serve the opponent's paddle is within 1.5 units of the ball's x.
		Assert.InRange(ai.mTransform.position.x - mode.activeBall.getPosition().x, -1.5f, 1.5f);
		for (int i = 0; i < 40 && !mode.gameDone; i++)
		{
			// Each tap goes to the side away from the ball (screen x 0 when the ball is right of
			// world x 0), so the player's paddle misses.
			Program.Run(mode.activeBall.getPosition().x > 0f ? "tap 0 300" : "tap 750 300");
			Program.Run("wait 0.2");
		}

		Assert.True(mode.gameDone);
		Assert.True(mode.activeBall.getPosition().y < mode.activePaddle.mTransform.position.y);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Rebound, GameModeModel.LevelDifficulty.Easy, 0));
	}

	// level 3: the gold brick over the paddle holds a rocket, the blue brick over it a multiball
	[Fact]
	public void APowerupFallsFromItsBrickAndThePaddleCatchingItSetsItOff()
	{
		// Index 2, the third level, which holds the powerup bricks.
		var mode = (GameModeControllerBrick)Play(AppModel.Mode.Brick, 2);
		var ball = mode.activeBall;
		var rocketBrick = LevelItemBrick.ActiveBricks.First(b => b.forcePowerup && b.getColorType() == ColorModel.Preset.Gold);
		ball.setColor(ColorModel.Preset.Gold);
		int bricks = BricksLeft();

		mode.ballHitBrick(ball, rocketBrick);
		Program.Run("wait 3");
		// Two fewer bricks: the gold rocket brick and the blue brick the rocket takes out.
		Assert.Equal(bricks - 2, BricksLeft());
		Assert.DoesNotContain(LevelItemBrick.ActiveBricks, b => b.getColorType() == ColorModel.Preset.Blue && b.sprite.gameObject.activeSelf);

		Program.Run("wait 1.7");
		// 1.7 s later the multiball has given three active balls.
		Assert.Equal(3, mode.activeBalls.Count);
	}
}
