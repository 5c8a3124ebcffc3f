// Issue 10's modes in the game scene: Lava, Valentines, WorldCup and Launch, their controller prefabs
// (audio model, ball) and the prefabs their levels name, with blank art.
using System.Collections.Generic;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	static GameModeController LaunchMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeLaunch");
		var audio = SceneKit.Add<ModeAudioModelLaunch>(prefab, a =>
		{
			a.tapBall = Sound(a, "tap"); a.tapBallInBonus = Sound(a, "tap bonus"); a.bonusTrigger = Sound(a, "bonus");
			a.bonusModeStar = Sound(a, "bonus star"); a.bonusModeMusic = Sound(a, "bonus music");
		});
		var aimLine = GameObject.CreatePrefab("aim line");
		aimLine.AddComponent<LineRenderer>();
		return SceneKit.Add<GameModeControllerLaunch>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Launch);
			m.ballPrefab = BallPrefab();
			m.audioModel = audio;
			m.aimLinePrefab = aimLine;
			m.bonusModeFXPrefab = GameObject.CreatePrefab("bonus fx");
			m.bonusModeTriggerStarPrefab = SpritePrefab("glimmer star");
			m.bonusModeStarCollectPrefab = SpritePrefab("bonus star");
		});
	}

	// Lava: the ball bounces on bricks and is steered by drags, the lava rises below it
	static GameModeController LavaMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeLava");
		var audio = SceneKit.Add<ModeAudioModelLava>(prefab, a => { a.tapBall = Sound(a, "bounce"); a.brickBreak = Sound(a, "brick break"); a.ball = Sound(a, "ball"); });
		var lava = SceneKit.Make("lava", prefab.transform);
		var surface = SceneKit.Make("lava surface", lava.transform);
		surface.transform.localPosition = new Vector3(0f, -5f, 0f);
		var box = surface.AddComponent<BoxCollider2D>();
		box.size = new Vector2(20f, 10f);
		box.isTrigger = true;
		var sprite = surface.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite("lava");
		SceneKit.Add<ColorObstacle>(surface, o => { o.colorType = ColorModel.Preset.Grey; o.sprite = sprite; });
		var ball = BallPrefab();
		ball.GetComponent<ColorBall>().tapState = ColorBall.BallState.Bouncing;
		return SceneKit.Add<GameModeControllerLava>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Lava);
			m.ballPrefab = ball;
			m.audioModel = audio;
			m.lavaParent = lava.transform;
			m.layoutStyle = LevelLayoutStyle.Grid;
		});
	}

	// modes steered by drags only (a tap is a short drag)
	static bool DragModeE(AppModel.Mode mode) => AppModel.BaseMode(mode) == AppModel.Mode.Lava;

	// a mode's scene has its own catalog: the common items and the mode's own (its endless draws from these only)
	static void FillCatalogModesE(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		var own = new[] { AppModel.Mode.Launch, AppModel.Mode.Lava };
		if (System.Array.IndexOf(own, AppModel.BaseMode(AppModel.ActiveMode)) < 0)
		{
			return;
		}
		entries.RemoveAll(e => e.prefab.GetComponent<LevelItem>().endlessAvailable);
		entries.Add(new ObstacleCatalog.Entry { name = "launch-pad", prefab = LaunchPad() });
		entries.Add(new ObstacleCatalog.Entry { name = "start-lava", prefab = Item<LevelItemStartLava>("start-lava", 1f, s => { s.ballOffset = new Vector3(0f, 0.6f, 0f); s.lavaCreepSpeed = 0.5f; }) });
	}

	static GameObject SpritePrefab(string name)
	{
		var go = GameObject.CreatePrefab(name);
		go.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite(name);
		return go;
	}

	// a launch pad: the ball lands on its node (a launch node to collect) where a star waits for it
	static GameObject LaunchPad()
	{
		var go = Item<LevelItemLaunch>("launch-pad", 3f, li => li.endlessAvailable = true);
		var node = SceneKit.Make("target node", go.transform);
		node.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		Collect("launch-node", Collectible.Type.LaunchNode).transform.SetParent(node.transform, false);
		Collect("star", Collectible.Type.Star).transform.SetParent(node.transform, false);
		go.GetComponent<LevelItemLaunch>().targetNode = node.transform;
		return go;
	}
}
