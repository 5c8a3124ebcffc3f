using System;
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

public class ModesDTests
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

	[Fact]
	public void Debug()
	{
		var game = Play(AppModel.Mode.Brick);
		var m = game.gameMode;
		Console.WriteLine($"screen {Screen.width}x{Screen.height} ball {m.activeBall.getPosition()} {m.activeBall.getState()} paddle {m.activePaddle.mTransform.position} cam {Camera.main.transform.position} {Camera.main.orthographicSize}");
		Program.Run("tap");
		for (int i = 0; i < 400; i++)
		{
			var sp = Camera.main.WorldToScreenPoint(m.activeBall.getPosition());
			if (m.gameDone) break;
			Console.WriteLine($"tap {sp.x:0} 300\nwait 0.2");
			Program.Run($"tap {sp.x:0} 300");
			Program.Run("wait 0.2");
			if (false) Console.WriteLine($"ball {m.activeBall.getPosition()} {m.activeBall.getState()} {m.activeBall.colorType} v {m.activeBall.mRB.velocity} paddle {m.activePaddle.mTransform.position} bricks {LevelItemBrick.ActiveBricks.Count(b => !b.isBoundary && b.sprite.gameObject.activeSelf)} done {m.gameDone}");
		}
	}
}
