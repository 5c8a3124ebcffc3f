// The modes whose ball is launched, in the game scene: Lava, Valentines, WorldCup and Launch, their controller prefabs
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
		surface.transform.localPosition = new Vector3(0f, -6f, 0f); // its top 1 below the lava's place
		var box = surface.AddComponent<BoxCollider2D>();
		// Ten high and centred at -6, the box's top is at -6 + 5 = -1; changing the height moves
		// that top.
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
			// Lava's levels use the grid layout style rather than the default.
			m.layoutStyle = LevelLayoutStyle.Grid;
		});
	}

	// Valentines: the ball waits at a spawn point and flies the way it faces on a tap, to break a brick of its colour
	static GameModeController ValentinesMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeValentines");
		var audio = SceneKit.Add<ModeAudioModelValentines>(prefab, a =>
		{
			a.tapBall = Sound(a, "tap"); a.hitNode = Sound(a, "hit brick"); a.scoreGoal = Sound(a, "goal");
			a.ballHitSpeedupTrigger = Sound(a, "speedup"); a.ballTeleported = Sound(a, "teleported");
		});
		var ball = BallPrefab();
		var b = ball.GetComponent<ColorBall>();
		// These thrust fields are set on the prefab's ball directly; tapState keeps whatever
		// BallPrefab gave it.
		b.thrustLocalUp = true;
		b.thrustWalkSpeed = 0f;
		b.thrustUpPerFrame = 480f;
		b.blockSpin = true;
		return SceneKit.Add<GameModeControllerValentines>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Valentines);
			m.ballPrefab = ball;
			m.audioModel = audio;
			// A star drops half the time.
			m.starSchedule = new[] { new StarScheduleEntry { prefab = Collect("star-drop", Collectible.Type.Star), dropChancePct = 50f } };
		});
	}

	// a Valentines brick of a colour: a ball of another colour that hits it is lost
	static GameObject HeartBrick(ColorModel.Preset color)
	{
		string name = "heart-" + color.ToString().ToLower();
		var go = Item<LevelItemValentinesBrick>(name, 1f, li =>
		{
			li.endlessForceSwitch = color;
			li.hitsMax = 99;
			li.breakSprites = new Sprite[0];
		});
		var part = SceneKit.Make(name + " art", go.transform);
		part.AddComponent<BoxCollider2D>().size = new Vector2(1.4f, 0.5f);
		part.AddComponent<LevelItemCollider>().overrideBallTriggers = true;
		// The one renderer is stored as both the brick's sprite and the local variable.
		var sprite = go.GetComponent<LevelItemValentinesBrick>().sprite = part.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite(name);
		return go;
	}

	// a teleporter whose exit is 3 to the right and 2 up, facing up
	static GameObject Teleporter()
	{
		var go = Item<LevelItem>("teleport", 1f, null);
		var col = go.AddComponent<CircleCollider2D>();
		col.radius = 0.4f;
		col.isTrigger = true;
		var exit = SceneKit.Make("exit", go.transform);
		// The exit has no rotation of its own, so it faces the way the teleporter faces.
		exit.transform.localPosition = new Vector3(3f, 2f, 0f);
		SceneKit.Add<TriggerTeleport>(go, t => t.exitTransform = exit.transform);
		return go;
	}

	// WorldCup: the ball is shot (by a drag, away from the touch) from player to player and into the goal
	static GameModeController WorldCupMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeWorldCup");
		var audio = SceneKit.Add<ModeAudioModelWorldCup>(prefab, a =>
		{
			a.tapBall = Sound(a, "kick"); a.hitNode = Sound(a, "hit node"); a.scoreGoal = Sound(a, "goal");
			a.ballHitSpeedupTrigger = Sound(a, "speedup"); a.ballTeleported = Sound(a, "teleported");
		});
		var aimLine = GameObject.CreatePrefab("aim line");
		aimLine.AddComponent<LineRenderer>();
		var ball = BallPrefab();
		ball.GetComponent<ColorBall>().tapState = ColorBall.BallState.Resting; // a touch only wakes the ball; the drag shoots it
		return SceneKit.Add<GameModeControllerWorldCup>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.WorldCup);
			m.ballPrefab = ball;
			m.audioModel = audio;
			m.aimLinePrefab = aimLine;
		});
	}

	// a World Cup player: the ball stops at its node
	static GameObject WorldCupPlayer()
	{
		var go = Item<LevelItemWorldCup>("wc-player", 4f, null);
		var node = SceneKit.Make("target node", go.transform);
		node.transform.localPosition = new Vector3(0f, 2f, 0f);
		var collect = Collect("wc-node", Collectible.Type.WorldCupPlayerNode);
		// The node collectible sits exactly at the target node, 2 up.
		collect.transform.SetParent(node.transform, false);
		go.GetComponent<LevelItemWorldCup>().targetNode = node.transform;
		return go;
	}

	// the goal: a ball (or the soccer ball) that enters it completes the level
	static GameObject WorldCupGoal()
	{
		var go = Item<LevelItemEnd>("wc-goal", 3f, null);
		var mouth = SceneKit.Make("goal mouth", go.transform);
		mouth.transform.localPosition = new Vector3(0f, 2f, 0f);
		var box = mouth.AddComponent<BoxCollider2D>();
		box.size = new Vector2(3f, 0.5f);
		box.isTrigger = true;
		mouth.AddComponent<TriggerScoreGoal>().goalPlayer = true;
		go.GetComponent<LevelItemEnd>().finishLine = mouth.transform;
		return go;
	}

	// a brick the Lava ball bounces on: the ball finds it by its downward cast, it doesn't stand on it
	static GameObject LavaBrick(ColorModel.Preset color)
	{
		var go = Brick("lava-" + color.ToString().ToLower(), color, new Vector2(1.4f, 0.5f), false);
		go.GetComponentInChildren<BoxCollider2D>().isTrigger = true;
		return go;
	}

	// Lava's endless: a step of one brick, a star above it
	static GameObject LavaStep()
	{
		var go = Item<LevelItem>("lava-step", 1.2f, li => li.endlessAvailable = true);
		// The endless step's brick has the None colour. At size 1.2, its star sits 0.8 up.
		LavaBrick(ColorModel.Preset.None).transform.SetParent(go.transform, false);
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(0f, 0.8f, 0f));
		return go;
	}

	// modes steered by drags only (a tap is a short drag)
	static bool DragMode(AppModel.Mode mode) => AppModel.BaseMode(mode) == AppModel.Mode.Lava;

	// a mode's scene has its own catalog: the common items and the mode's own (its endless draws from these only)
	static void FillCatalogLaunchModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		var own = new[] { AppModel.Mode.Launch, AppModel.Mode.Lava, AppModel.Mode.Valentines, AppModel.Mode.WorldCup };
		// Other modes return before anything is removed.
		if (System.Array.IndexOf(own, AppModel.BaseMode(AppModel.ActiveMode)) < 0)
		{
			return;
		}
		// This removes every entry marked for endless so far, such as the common bars. The mode's
		// pieces that are marked, like the launch pad and lava step, are added after this, so they
		// stay.
		entries.RemoveAll(e => e.prefab.GetComponent<LevelItem>().endlessAvailable);
		void add(string name, GameObject prefab) => entries.Add(new ObstacleCatalog.Entry { name = name, prefab = prefab });
		switch (AppModel.BaseMode(AppModel.ActiveMode))
		{
		case AppModel.Mode.Launch:
			add("launch-pad", LaunchPad());
			break;
		case AppModel.Mode.Lava:
			// the ball starts on a brick, in levels and in endless
			c.prefabStart = Item<LevelItemStartLava>("start-lava", 1.2f, s => { s.ballOffset = new Vector3(0f, 0.6f, 0f); s.lavaCreepSpeed = 0.5f; });
			LavaBrick(ColorModel.Preset.Blue).transform.SetParent(c.prefabStart.transform, false);
			add("start-lava", c.prefabStart);
			add("lava-step", LavaStep());
			foreach (var color in gameColors)
				add("lava-" + color.ToString().ToLower(), LavaBrick(color));
			break;
		case AppModel.Mode.Valentines:
			add("heart-spawn", HeartSpawn());
			foreach (var color in gameColors)
				add("heart-" + color.ToString().ToLower(), HeartBrick(color));
			add("teleport", Teleporter());
			break;
		case AppModel.Mode.WorldCup:
			// Unlike Lava, WorldCup's start is only an entry; c.prefabStart stays the common
			// start.
			add("start-wc", Item<LevelItemStartWorldCup>("start-wc", 2f, s => s.controlMode = GameModeControllerWorldCup.ControlMode.Drag));
			add("wc-player", WorldCupPlayer());
			add("wc-goal", WorldCupGoal());
			break;
		}
	}

	static GameObject HeartSpawn()
	{
		var spawn = Item<LevelItemValentines>("heart-spawn", 1f, null);
		spawn.AddComponent<ValentinesSpawnPoint>();
		return spawn;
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
		// The launch node and the star are both placed at the node, so they share one place.
		Collect("launch-node", Collectible.Type.LaunchNode).transform.SetParent(node.transform, false);
		Collect("star", Collectible.Type.Star).transform.SetParent(node.transform, false);
		go.GetComponent<LevelItemLaunch>().targetNode = node.transform;
		return go;
	}
}
