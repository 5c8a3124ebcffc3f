// The sideways modes: Autumn (hold to fly), Ice (walk and double jump), UpDown (flip gravity),
// Escape (climb by air jumps). Each mode's controller prefab with its audio and its tuned ball, and the
// level pieces their levels name: a start and a finish laid out left to right, ground, and coloured walls
// whose part at the ball's height has the piece's colour.
using System;
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Escape is not listed here; its pieces come from FillCatalogEscape.
	/// </summary>
	static readonly AppModel.Mode[] sidewaysModes = { AppModel.Mode.Autumn, AppModel.Mode.Ice, AppModel.Mode.UpDown, AppModel.Mode.Easter };

	static ModeAudioModelClassic ClassicAudio(GameObject prefab) =>
		SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });

	static GameObject TunedBall(Action<ColorBall> tune)
	{
		var ball = BallPrefab();
		// The ball prefab must carry a ColorBall for tune to act on.
		tune(ball.GetComponent<ColorBall>());
		return ball;
	}

	static GameModeController AutumnMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeAutumn");
		var background = SceneKit.Make("Autumn Background", prefab.transform);
		var fx = GameObject.CreatePrefab("Autumn Leaves");
		fx.AddComponent<ParticleSystem>();
		return SceneKit.Add<GameModeControllerAutumn>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Autumn);
			m.audioModel = ClassicAudio(prefab);
			m.activeBackgrounds = new[] { background };
			// Sizes are index-aligned with activeBackgrounds.
			m.backgroundSizes = new[] { 20f };
			m.fxPrefabs = new[] { fx };
			m.jumpFXDefault = GameObject.CreatePrefab("Autumn Jump");
			// holding thrusts the ball up to its top speed at once; let go, it sinks; it flies right all the time
			m.ballPrefab = TunedBall(b => { b.tapState = ColorBall.BallState.Thrusting; b.thrustUpPerFrame = 600f; b.thrustSpeedMax = 5f; b.thrustSpeedMin = -6f; b.thrustWalkSpeed = 3f; b.gravityUp = b.gravityDown = 2f; });
		});
	}

	/// <summary>
	/// Shared by Ice, UpDown and Easter, each getting a ball of its own.
	/// </summary>
	static GameObject WalkingBall() => TunedBall(b => { b.tapState = ColorBall.BallState.Walking; b.walkSpeed = 3f; b.tapForce = 7f; });

	static GameModeController IceMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeIce");
		return SceneKit.Add<GameModeControllerIce>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Ice);
			m.audioModel = ClassicAudio(prefab);
			m.ballPrefab = WalkingBall();
		});
	}

	static GameModeController UpDownMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeUpDown");
		return SceneKit.Add<GameModeControllerUpDown>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.UpDown);
			m.audioModel = ClassicAudio(prefab);
			m.prefabsToWarmup = new GameObject[0];
			m.ballPrefab = WalkingBall();
		});
	}

	static GameModeController EasterMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeEaster");
		var audio = SceneKit.Add<ModeAudioModelPlatformer>(prefab, a =>
		{
			a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); a.ballBounceBlock = Sound(a, "block bounce");
			a.blockCrack = Sound(a, "block crack"); a.blockBreak = Sound(a, "block break");
		});
		var blockBreak = GameObject.CreatePrefab("Block Break");
		blockBreak.AddComponent<ParticleSystem>();
		return SceneKit.Add<GameModeControllerEaster>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Easter);
			m.audioModel = audio;
			m.blockBreakPrefab = blockBreak;
			m.endlessGapsSchedule = new EndlessObstacleScheduleEntry[0];
			m.ballPrefab = WalkingBall();
		});
	}

	// the pieces of the active sideways mode; its endless run starts on the sideways start and draws only its own walls
	static void FillCatalogSidewaysModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		// Decided by the mode active when the catalog is filled; other modes get none of these
		// pieces.
		var mode = AppModel.BaseMode(AppModel.ActiveMode);
		if (!sidewaysModes.Contains(mode)) return;
		// Only entries already listed lose endless use; pieces added below keep the flags they set
		// for themselves.
		entries.ForEach(e => e.prefab.GetComponent<LevelItem>().endlessAvailable = false);
		c.prefabStart = SideStart();
		c.prefabEnd = SideEnd();
		entries.Add(new ObstacleCatalog.Entry { name = "start-side", prefab = c.prefabStart });
		entries.Add(new ObstacleCatalog.Entry { name = "end-side", prefab = c.prefabEnd });
		// on ground, an endless switcher takes no room: the layout sets it at the next wall, as the levels' switchers (Autumn flies, its switchers are pieces)
		if (mode != AppModel.Mode.Autumn)
			foreach (var sw in new[] { c.prefabSwitch4, c.prefabSwitchBlue, c.prefabSwitchPink, c.prefabSwitchPurple, c.prefabSwitchGold }) sw.GetComponent<Collectible>().size = 0f;
		foreach (var color in gameColors)
		{
			string name = color.ToString().ToLower();
			if (mode == AppModel.Mode.Autumn) entries.Add(Entry("gate-" + name, Wall<LevelItemAutumn>("gate-" + name, color, false, -0.75f)));
			if (mode == AppModel.Mode.Ice) entries.Add(Entry("ice-" + name, Wall<LevelItemIce>("ice-" + name, color, true, -0.5f)));
			if (mode == AppModel.Mode.UpDown) entries.Add(Entry("updown-" + name, UpDownWall(color)));
			if (mode == AppModel.Mode.Easter) entries.Add(Entry("easter-" + name, Wall<LevelItemEaster>("easter-" + name, color, true, -0.5f)));
		}
		if (mode == AppModel.Mode.Ice) entries.Add(Entry("ice-gap", IceGap()));
		if (mode == AppModel.Mode.Easter) entries.Add(Entry("easter-block", EasterBlock()));
	}

	static GameModeController EscapeMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeEscape");
		return SceneKit.Add<GameModeControllerEscape>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Escape);
			m.audioModel = ClassicAudio(prefab);
			m.ballPrefab = BallPrefab();
		});
	}

	// Escape's pieces, stacked upward: a start on a floor the ball sticks to, rings of one colour turning round a
	// gap, each with its colour's switcher in the middle, and a finish just above the last ring
	static void FillCatalogEscape(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		if (AppModel.BaseMode(AppModel.ActiveMode) != AppModel.Mode.Escape) return;
		entries.ForEach(e => e.prefab.GetComponent<LevelItem>().endlessAvailable = false);
		c.prefabStart = Item<LevelItemStart>("start-escape", 0.5f, s => s.ballOffset = Vector3.zero);
		// The floor runs from x -2 to 2, with its top at -0.25.
		Ground(c.prefabStart, -2f, 2f, -0.25f).AddComponent<LevelItemCollider>();
		c.prefabEnd = Item<LevelItemEnd>("end-escape", 1f, null);
		var line = SceneKit.Make("finish line", c.prefabEnd.transform);
		// The line lies 0.5 below the finish item, 8 wide.
		line.transform.localPosition = new Vector3(0f, -0.5f, 0f);
		var box = line.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(8f, 0.2f);
		line.AddComponent<TriggerEndGoal>();
		c.prefabEnd.GetComponent<LevelItemEnd>().finishLine = line.transform;
		entries.Add(Entry("start-escape", c.prefabStart));
		entries.Add(Entry("end-escape", c.prefabEnd));
		foreach (var color in gameColors)
			entries.Add(Entry("ring-" + color.ToString().ToLower(), EscapeRing(color)));
	}

	// a ring round the way up (radius 0.7) of twelve parts less the three at its bottom, turning once in 3.5 s;
	// the ball sticks to its parts, inside or on top, and jumps through its gap; a star just over its top
	static GameObject EscapeRing(ColorModel.Preset color)
	{
		string name = "ring-" + color.ToString().ToLower();
		var go = Item<LevelItemEscape>(name, 3f, li => { li.endlessAvailable = true; li.endlessForceSwitch = color; li.kind = EscapeModeObstacleKind.Outside; });
		var ring = SceneKit.Make("ring", go.transform);
		// -360/3.5 is about -102.9° a second, so it turns once in 3.5 s, clockwise.
		SceneKit.Add<AnimAutoSpin>(ring, a => a.spinSpeed = new Vector3(0f, 0f, -360f / 3.5f));
		for (int k = 0; k < 12; k++)
		{
			// Skipping k = 8 to 10 (240°, 270°, 300°) leaves the gap centred straight below.
			if (k >= 8 && k <= 10) continue;
			// Parts sit 30° apart: k = 3 is 90°, the top, at (0, 0.7).
			float at = k * 30f * Mathf.Deg2Rad;
			var part = SceneKit.Make(color + " " + k, ring.transform);
			part.layer = (int)LayerModel.Presets.Obstacles;
			part.transform.localPosition = new Vector3(Mathf.Cos(at), Mathf.Sin(at), 0f) * 0.7f;
			// The extra 90° lays each part's long side along the ring: at k = 0, at (0.7, 0), it
			// stands upright.
			part.transform.localEulerAngles = new Vector3(0f, 0f, k * 30f + 90f);
			var col = part.AddComponent<BoxCollider2D>();
			col.size = new Vector2(0.4f, 0.2f);
			col.isTrigger = true;
			var sprite = part.AddComponent<SpriteRenderer>();
			sprite.sprite = SceneKit.BlankSprite(name);
			SceneKit.Add<ColorObstacle>(part, o => { o.colorType = color; o.sprite = sprite; });
			// Parts hang under the spinning child, so each is pointed at the ring's item
			// explicitly.
			SceneKit.Add<LevelItemCollider>(part, l => l.parent = go.GetComponent<LevelItem>());
		}
		Hold(go, Collect("switch-" + color.ToString().ToLower(), Collectible.Type.ColorSwitch, color), Vector3.zero);
		// The star sits at 1.3, 0.6 above the ring's top at 0.7.
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(0f, 1.3f, 0f));
		return go;
	}

	static ObstacleCatalog.Entry Entry(string name, GameObject prefab) => new ObstacleCatalog.Entry { name = name, prefab = prefab };

	// solid ground (no colour, it doesn't kill) from x0 to x1 of its item, its top at y (a ceiling: its bottom at y-0.5)
	static GameObject Ground(GameObject item, float x0, float x1, float y, string name = "ground")
	{
		var g = SceneKit.Make(name, item.transform);
		g.layer = (int)LayerModel.Presets.Obstacles;
		// Centred 0.25 below y with height 0.5, so its top is at y: y = -0.5 spans -1 to -0.5, and
		// a ceiling at y = 3 spans 2.5 to 3.
		g.transform.localPosition = new Vector3((x0 + x1) / 2f, y - 0.25f, 0f);
		g.AddComponent<BoxCollider2D>().size = new Vector2(x1 - x0, 0.5f);
		return g;
	}

	static void Part(GameObject item, ColorModel.Preset color, Vector2 at, Vector2 size)
	{
		var part = SceneKit.Make(color.ToString(), item.transform);
		part.layer = (int)LayerModel.Presets.Obstacles;
		part.transform.localPosition = at;
		var box = part.AddComponent<BoxCollider2D>();
		box.size = size;
		box.isTrigger = true;
		var sprite = part.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite(item.name);
		SceneKit.Add<ColorObstacle>(part, o => { o.colorType = color; o.sprite = sprite; });
	}

	static GameObject SideStart()
	{
		var go = Item<LevelItemStartLeftPivot>("start-side", 4f, s => s.ballOffset = new Vector3(1f, 0f, 0f));
		Ground(go, 0f, 4f, -0.5f);
		// Floor top -0.5 and ceiling bottom 2.5 leave 3 of headroom.
		Ground(go, 0f, 4f, 3f, "ceiling");
		return go;
	}

	// the finish: a line up the level the ball completes it by crossing
	static GameObject SideEnd()
	{
		var go = Item<LevelItemEndHorizontal>("end-side", 4f, null);
		Ground(go, 0f, 4f, -0.5f);
		Ground(go, 0f, 4f, 3f, "ceiling");
		var line = SceneKit.Make("finish line", go.transform);
		line.transform.localPosition = new Vector3(1f, 0f, 0f);
		var box = line.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// 12 tall and centred at 0, it spans -6 to 6.
		box.size = new Vector2(0.2f, 12f);
		line.AddComponent<TriggerEndGoal>();
		go.GetComponent<LevelItemEndHorizontal>().finishLine = line.transform;
		return go;
	}

	// a wall across the way in four coloured parts; the part from `low` up to 2.5 above it, where the ball passes, has its colour;
	// a star just past it
	static GameObject Wall<T>(string name, ColorModel.Preset color, bool ground, float low) where T : LevelItem
	{
		var go = Item<T>(name, 4f, li => { li.endlessAvailable = true; li.endlessForceSwitch = color; li.endlessForceStar = true; });
		if (ground) Ground(go, 0f, 4f, -0.5f);
		// gameColors must hold the wall's colour and at least three others, or others[2] throws.
		var others = gameColors.Where(c => c != color).ToArray();
		// Spans are low to low+2.5 for the colour, low+2.5 to low+4.5 for others[0] and low+4.5 to
		// low+7.5 for others[2]; Autumn's low of -0.75 gives -0.75 to 1.75 for the colour.
		Part(go, color, new Vector2(2f, low + 1.25f), new Vector2(0.3f, 2.5f));
		Part(go, others[0], new Vector2(2f, low + 3.5f), new Vector2(0.3f, 2f));
		// Without ground it fills low-3 to low; with ground it spans low-3.5 to low-0.5.
		Part(go, others[1], new Vector2(2f, ground ? low - 2f : low - 1.5f), new Vector2(0.3f, 3f));
		Part(go, others[2], new Vector2(2f, low + 6f), new Vector2(0.3f, 3f));
		// The star sits at the middle of the coloured part's height, 0.5 past the wall.
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(2.5f, low + 1.25f, 0f));
		return go;
	}

	// ice with a hole in the middle the ball has to jump
	static GameObject IceGap()
	{
		var go = Item<LevelItemIce>("ice-gap", 6f, li => li.endlessAvailable = true);
		Ground(go, 0f, 2f, -0.5f);
		// The hole runs from x 2 to 4.
		Ground(go, 4f, 6f, -0.5f);
		return go;
	}

	// ground with a block over it, a jump high, holding a star: bumped from below it breaks and hands the star out
	static GameObject EasterBlock()
	{
		var go = Item<LevelItemEaster>("easter-block", 4f, li => li.endlessAvailable = true);
		Ground(go, 0f, 4f, -0.5f);
		var holder = SceneKit.Make("block", go.transform);
		holder.transform.localPosition = new Vector3(2f, 0.85f, 0f);
		var star = Collect("star", Collectible.Type.Star);
		// worldPositionStays false, so the local position below is relative to the holder.
		star.transform.SetParent(holder.transform, false);
		star.transform.localPosition = new Vector3(0f, 1f, 0f);
		var solid = SceneKit.Make("brick", holder.transform);
		solid.layer = (int)LayerModel.Presets.Obstacles;
		solid.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
		// Size 0: the block takes no room in the layout.
		var block = SceneKit.Add<LevelItemPlatformerBlock>(holder, b => { b.size = 0f; b.block = solid; b.collectOnHit = star.GetComponent<Collectible>(); });
		SceneKit.Add<LevelItemCollider>(solid, c => { c.overrideBallTriggers = true; c.parent = block; });
		return go;
	}

	// a floor and a ceiling; on the floor a block of another colour, under the ceiling one of the piece's colour:
	// the ball gets by on the ceiling, to a star just past it
	static GameObject UpDownWall(ColorModel.Preset color)
	{
		string name = "updown-" + color.ToString().ToLower();
		// obstacleHeight 3 matches the room between the floor's top (-0.5) and the ceiling's
		// bottom (2.5).
		var go = Item<LevelItemUpDown>(name, 6f, li => { li.endlessAvailable = true; li.endlessForceSwitch = color; li.endlessForceStar = true; li.obstacleHeight = 3f; });
		Ground(go, 0f, 6f, -0.5f);
		Ground(go, 0f, 6f, 3f, "ceiling");
		// Centred at 0 and 1 tall, it spans -0.5 to 0.5 and sits on the floor.
		Part(go, gameColors.First(c => c != color), new Vector2(3f, 0f), new Vector2(0.3f, 1f));
		// It spans 1.5 to 2.5 and meets the ceiling.
		Part(go, color, new Vector2(3f, 2f), new Vector2(0.3f, 1f));
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(3.5f, 2f, 0f));
		return go;
	}
}
