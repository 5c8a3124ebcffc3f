using System;
using Tether;
using UnityEngine;
using Xunit;

public class ModesFTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode)
	{
		Host.Reset();
		AppModel.ActiveMode = mode;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.GameSceneForMode(mode));
		Host.Frame();
		Host.Frame();
		return GameControllerColorSwitch.instance;
	}

	static bool LevelDone(AppModel.Mode mode) => ProgressModel.Instance.getLevelDone(mode, GameModeModel.LevelDifficulty.Easy, 0);

	// taps until the ball is past y (or the game ends)
	static void TapUntil(GameControllerColorSwitch game, Func<bool> done)
	{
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
		TapUntil(game, () => false);

		Assert.True(LevelDone(AppModel.Mode.Gravity));
		Assert.True(ball.position.x < -7f && Mathf.Abs(ball.position.y - 6f) < 0.1f);
	}

	[Fact]
	public void GravityAfterTheTurnTheBallFallsSidewaysNotDown()
	{
		var game = Play(AppModel.Mode.Gravity);
		var ball = game.gameMode.activeBall.transform;
		TapUntil(game, () => ball.position.x < -1f);
		Program.Run("wait 0.5");
		float x = ball.position.x;
		Program.Run("wait 0.3");

		Assert.False(game.gameMode.gameDone);
		Assert.True(ball.position.x > x + 0.5f && Mathf.Abs(ball.position.y - 6f) < 0.1f);
	}

	[Fact]
	public void GhostTheBallCatchesTheLittleGhostRunsTheLineToTheEndAndKeepsItsGhostStar()
	{
		var game = Play(AppModel.Mode.Ghost);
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
		TapUntil(game, () => ghost.chaserGhost.activeSelf);
		Program.Run("wait 4");

		Assert.True(game.gameMode.gameDone);
		Assert.True(game.gameMode.activeBall.transform.position.y < 9f);
	}
}
