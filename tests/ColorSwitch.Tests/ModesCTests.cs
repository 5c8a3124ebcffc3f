using Tether;
using UnityEngine;
using Xunit;

public class ModesCTests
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

	[Fact]
	public void AutumnFliesThroughItsGatesToTheEndWhenTappedLow()
	{
		var game = Play(AppModel.Mode.Autumn);
		var ball = game.gameMode.activeBall;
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
}
