/*
 * Tests for the Launch, Lava, Valentines, WorldCup and LavaEndless modes and for a teleporter.
 * Each test starts a level through GameScene.Play and advances time with Host.Run after taps. Taps
 * can be plain, at a world x (TapAt) or beside the ball (KickAwayFrom). The tests then check
 * positions, the score, bricks, stars and the stored Easy-level progress. InLevel returns level
 * components ordered bottom to top, so index 0 is the lowest pad or player.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class LaunchModesTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode, int level = 0) => GameScene.Play(mode, level);

	static void Taps(int n, float wait = 1.5f)
	{
		for (int i = 0; i < n; i++)
		{
			Program.Run("tap");
			// Each tap is followed by wait seconds of simulation (1.5 s by default), enough for
			// one jump to settle.
			Host.Run(wait);
		}
	}

	/// <summary>
	/// Sorted by ascending world y, so index 0 is the lowest.
	/// </summary>
	static T[] InLevel<T>() where T : Component =>
		LevelLayoutModel.Instance.GetComponentsInChildren<T>().OrderBy(i => i.transform.position.y).ToArray();

	[Fact]
	public void LaunchTapsTheBallFromPadToPadAndOverTheFinish()
	{
		var game = Play(AppModel.Mode.Launch);
		var pads = InLevel<LevelItemLaunch>();

		Taps(1);
		// After one tap the ball rests exactly on the first pad's target node.
		Assert.Equal(pads[0].targetNode.position, game.gameMode.activeBall.transform.position);
		// Three more taps, four in all, carry the ball over the last pad to the finish with 3
		// stars.
		Taps(3);

		Assert.True(game.gameMode.gameDone);
		Assert.Equal(3, game.game.score);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Launch, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void LaunchStarsOfTheNextPadGoAwayWhenTheBallWaitsTooLong()
	{
		var game = Play(AppModel.Mode.Launch);
		// The first tap is followed by 1.5 s plus the second pad's starTime, so that pad's stars
		// time out before the ball moves on.
		Taps(1, 1.5f + InLevel<LevelItemLaunch>()[1].starTime);

		Taps(1);

		Assert.Equal(1, game.game.score);
		Assert.False(InLevel<LevelItemLaunch>()[1].collectStars[0].isAvailable());
	}

	[Fact]
	public void LaunchGlimmerStarStartsBonusModeWhereStarsCountTwice()
	{
		var game = Play(AppModel.Mode.Launch);
		// The first pad's first star becomes a bonus trigger; three taps then score 6, where the
		// plain run scores 3.
		InLevel<LevelItemLaunch>()[0].collectStars[0].setOverrideType(Collectible.Type.LaunchBonusTrigger);

		Taps(3);

		Assert.Equal(6, game.game.score);
	}

	static void TapAt(float x)
	{
		// Projects the world point (x, 0, 0) onto the screen; only its screen x and y go into the
		// tap.
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0f, 0f));
		Program.Run($"tap {p.x} {p.y}");
	}

	[Fact]
	public void LavaBallBouncesUpItsBricksToTheFinish()
	{
		var game = Play(AppModel.Mode.Lava);

		Program.Run("tap");
		Host.Run(3f);

		Assert.True(game.gameMode.gameDone);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Lava, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void LavaTapsSteerTheBouncingBallToTheNextBrick()
	{
		var game = Play(AppModel.Mode.Lava, 1);

		Program.Run("tap");
		// Two taps at world x = 2 steer the bouncing ball that way on level 1.
		TapAt(2f);
		TapAt(2f);
		Host.Run(2f);

		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Lava, GameModeModel.LevelDifficulty.Easy, 1));
	}

	[Fact]
	public void LavaRisesOverABallLeftOnItsBrick()
	{
		var game = Play(AppModel.Mode.Lava, 1);
		var lava = ((GameModeControllerLava)game.gameMode).lavaParent;
		float start = lava.position.y;

		Program.Run("tap");
		// With no taps for 4 s the ball stays on its brick and the lava climbs.
		Host.Run(4f);

		Assert.True(game.gameMode.gameDone);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Lava, GameModeModel.LevelDifficulty.Easy, 1));
		// The lava must be above the ball's y minus 0.5 and more than 1 unit above where it
		// started.
		Assert.True(lava.position.y > game.gameMode.activeBall.transform.position.y - 0.5f && lava.position.y > start + 1f);
	}

	[Fact]
	public void ValentinesBallBreaksTheBrickOfItsColourAndComesBackInTheNext()
	{
		var game = Play(AppModel.Mode.Valentines);
		var ball = game.gameMode.activeBall;
		Assert.Equal(ColorModel.Preset.Blue, ball.colorType);

		Taps(1);
		Assert.Equal(ColorModel.Preset.Pink, ball.colorType);
		// After breaking the blue brick the ball comes back pink at exactly (0, -3, 0).
		Assert.Equal(new Vector3(0f, -3f, 0f), ball.transform.position);
		Taps(1);

		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Valentines, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void ValentinesBallOfAnotherColourIsLostOnTheBrick()
	{
		var game = Play(AppModel.Mode.Valentines);
		game.gameMode.activeBall.setColor(ColorModel.Preset.Gold);

		Taps(1);

		Assert.True(game.gameMode.gameDone);
		// The cast throws if any active brick is not a LevelItemValentinesBrick; two bricks must
		// still stand after the gold ball is lost.
		Assert.Equal(2, LevelItemBrick.ActiveBricks.Count(b => !((LevelItemValentinesBrick)b).destroyed));
	}

	[Fact]
	public void ATeleporterSendsTheBallOnFromItsExit()
	{
		var game = Play(AppModel.Mode.Valentines, 1);
		var exit = Object.FindObjectOfType<TriggerTeleport>().exitTransform;

		Program.Run("tap");
		Host.Run(0.5f);

		// Compared to 2 decimal places, 0.5 s after the tap the ball's x matches the exit's x.
		Assert.Equal(exit.position.x, game.gameMode.activeBall.transform.position.x, 2);
		Host.Run(1f);
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Valentines, GameModeModel.LevelDifficulty.Easy, 1));
	}

	// a touch beside the ball: the drag shoots the ball away from it
	static void KickAwayFrom(Vector3 offset)
	{
		var ball = GameControllerColorSwitch.instance.gameMode.activeBall;
		Vector3 p = Camera.main.WorldToScreenPoint(ball.transform.position + offset);
		Program.Run($"tap {p.x} {p.y}");
		Host.Run(1.5f);
	}

	[Fact]
	public void WorldCupShotsGoFromPlayerToPlayerAndIntoTheGoal()
	{
		var game = Play(AppModel.Mode.WorldCup);
		var node = InLevel<LevelItemWorldCup>()[0].targetNode;

		// A touch below the ball shoots it up, to the first player's node.
		KickAwayFrom(Vector3.down);
		Assert.Equal(node.position, game.gameMode.activeBall.transform.position);
		KickAwayFrom(Vector3.down);

		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.WorldCup, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void WorldCupShotThatStopsShortOfAPlayerLosesTheBall()
	{
		var game = Play(AppModel.Mode.WorldCup);

		// A touch to the right shoots the ball left, where no player catches it.
		KickAwayFrom(Vector3.right);

		Assert.True(game.gameMode.gameDone);
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.WorldCup, GameModeModel.LevelDifficulty.Easy, 0));
	}

	[Fact]
	public void LavaEndlessBallClimbsItsStepsForStars()
	{
		var game = Play(AppModel.Mode.LavaEndless);

		Program.Run("tap");
		Host.Run(3f);

		Assert.False(game.gameMode.gameDone);
		Assert.True(game.game.score >= 3);
	}
}
