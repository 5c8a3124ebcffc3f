// The modes of floors and bars: Star, Tower, Dungeon, BlackWhite, Control and Lucky. Each mode's
// controller prefab (with its audio model and ball), and the prefabs their levels name, with blank art.
using System;
using System.Collections.Generic;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Tower and Dungeon share one builder; the type argument picks the controller, and the Dungeon
	/// controller must derive from the Tower one to meet the constraint.
	/// </summary>
	static IEnumerable<GameModeController> FloorAndBarModes() => new[] { StarMode(), TowerMode<GameModeControllerTower>(AppModel.Mode.Tower), TowerMode<GameModeControllerDungeon>(AppModel.Mode.Dungeon), BlackWhiteMode(), ControlMode(), LuckyMode() };

	static GameModeController StarMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeStar");
		var audio = SceneKit.Add<ModeAudioModelStar>(prefab, a => a.tapBall = Sound(a, "star tap"));
		// the endless schedule: a big star after every fifth star, three times
		var bigStar = Collect("star-big", Collectible.Type.Star);
		bigStar.GetComponent<Collectible>().collectCount = 5;
		// Passing true lets a non-public parameterless constructor be used; the fields are then
		// set one by one below.
		var entry = (EndlessStarScheduleEntry)Activator.CreateInstance(typeof(EndlessStarScheduleEntry), true);
		entry.starModulus = 5;
		entry.prefab = bigStar;
		entry.repeats = 3;
		return SceneKit.Add<GameModeControllerStar>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Star);
			m.ballPrefab = BallPrefab();
			m.audioModel = audio;
			m.prefabsToWarmup = new GameObject[0];
			m.starBackground = GameObject.CreatePrefab("star background");
			m.endlessStarSchedule = new[] { entry };
		});
	}

	// Tower, and Dungeon on it: the ball walks each floor and is teleported to the next one
	static GameModeController TowerMode<T>(AppModel.Mode mode) where T : GameModeControllerTower
	{
		// The enum name completes the prefab name, so this gives "GameModeTower" or
		// "GameModeDungeon".
		var prefab = GameObject.CreatePrefab("GameMode" + mode);
		var audio = SceneKit.Add<ModeAudioModelTower>(prefab, a => { a.tapBall = Sound(a, "tap"); a.teleport = Sound(a, "teleport"); });
		GameObject overlay = null;
		// Only Dungeon gets the overlay; for Tower it stays null and is never assigned.
		if (mode == AppModel.Mode.Dungeon)
		{
			overlay = SceneKit.Make("cave overlay", prefab.transform);
			overlay.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("cave overlay");
			overlay.transform.localScale = Vector3.one * 20f;
		}
		var ball = BallPrefab();
		ball.GetComponent<ColorBall>().tapState = ColorBall.BallState.Walking;
		return SceneKit.Add<T>(prefab, m =>
		{
			m.supportedModes = Family(mode);
			m.ballPrefab = ball;
			m.audioModel = audio;
			m.prefabsToWarmup = new GameObject[0];
			// True only when T is the Dungeon controller, so a Tower controller never receives the
			// null overlay.
			if (m is GameModeControllerDungeon d) d.backgroundOverlay = overlay;
		});
	}

	static GameModeController BlackWhiteMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeBlackWhite");
		var audio = SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		return SceneKit.Add<GameModeControllerBlackWhite>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.BlackWhite);
			m.ballPrefab = BallPrefab();
			m.audioModel = audio;
			m.endlessStartColor = ColorModel.Preset.Blue; // the colour of the first bar, whose switcher is hidden
		});
	}

	static GameModeController ControlMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeControl");
		var audio = SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		// There are two gear backgrounds, one size each in backgroundSizes below; keep the two
		// arrays the same length.
		var gears = new GameObject[2];
		for (int i = 0; i < gears.Length; i++)
		{
			gears[i] = SceneKit.Make("gears " + (i + 1), prefab.transform);
			SceneKit.Make("gear", gears[i].transform).transform.localPosition = new Vector3(3.5f, 4f, 0f);
		}
		return SceneKit.Add<GameModeControllerControl>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Control);
			m.ballPrefab = BallPrefab();
			m.audioModel = audio;
			m.activeBackgrounds = gears;
			m.backgroundSizes = new[] { 12f, 12f };
			m.stateIdle = "Idle";
			m.statePlay = "Play";
		});
	}

	// Lucky: the ball rises by itself and follows the finger sideways
	static GameModeController LuckyMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeLucky");
		var audio = SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		var ball = BallPrefab();
		ball.GetComponent<ColorBall>().tapState = ColorBall.BallState.DragSlide;
		// Like Star's schedule, it sets a modulus and a repeat count: a leaf on every fourth item,
		// eight times.
		var entry = new EndlessObstacleScheduleEntry { itemModulus = 4, prefab = Collect("leaf", Collectible.Type.KeyPiece), repeats = 8 };
		return SceneKit.Add<GameModeControllerLucky>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Lucky);
			m.ballPrefab = ball;
			m.audioModel = audio;
			m.endlessCloverSchedule = new[] { entry };
			m.fullClover = Clover();
		});
	}

	// the full clover: four leaves, those already found showing
	static GameObject Clover()
	{
		var go = Collect("clover", Collectible.Type.Unlockable);
		SceneKit.Add<UnlockableCollectible>(go, u =>
		{
			// One sprite per leaf, four to match the four leaves of the clover.
			u.sprites = new GameObject[4];
			for (int i = 0; i < 4; i++) u.sprites[i] = SceneKit.Make("leaf " + (i + 1), go.transform);
		});
		return go;
	}

	static void FillCatalogFloorAndBarModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		void add(GameObject prefab) => entries.Add(new ObstacleCatalog.Entry { name = prefab.name, prefab = prefab });

		// Star: its stars count as the mode makes them (two each)
		var starPal = Collect("star-pal", Collectible.Type.Star);
		starPal.GetComponent<Collectible>().collectCount = 0;
		add(starPal);

		// BlackWhite: two colours; its bars swap them in every other slot
		add(Item<LevelItemStartBlackWhite>("start-bw", 4f, s =>
		{
			s.endlessForceSwitch = ColorModel.Preset.Blue;
			var art = SceneKit.Make("start art", s.transform).AddComponent<SpriteRenderer>();
			art.sprite = SceneKit.BlankSprite("start-bw");
			s.sprites = new[] { art };
		}));
		var bw = Item<LevelItemBlackWhite>("bw-bar", 3f, li =>
		{
			li.endlessForceSwitch = ColorModel.Preset.Blue;
			li.flipColorsBySpawnLocation = true;
		});
		// Four parts 1.5 wide at x -3, -1.5, 0 and 1.5 tile x -3.75 to 2.25 edge to edge; blue is
		// the one at 0.
		Parts(bw.transform, 1.5f, "bw-bar", (ColorModel.Preset.Gold, -3f), (ColorModel.Preset.Gold, -1.5f), (ColorModel.Preset.Blue, 0f), (ColorModel.Preset.Gold, 1.5f));
		// The bar sits at y 1.5, so the two-colour switcher at 0.5 comes below it and the star at
		// 2.5 above it.
		Hold(bw, Collect("switch-bw", Collectible.Type.ColorSwitch, ColorModel.Preset.Blue, ColorModel.Preset.Gold), new Vector3(0f, 0.5f, 0f));
		Hold(bw, Collect("star", Collectible.Type.Star), new Vector3(0f, 2.5f, 0f));
		add(bw);

		// Tower and Dungeon: a start that puts the ball on the first floor, and floors of each colour
		var towerStart = Item<LevelItemStart>("start-tower", 3f, s => s.ballOffset = new Vector3(-3.5f, 3.4f, 0f));
		add(towerStart);
		// The two starts place the ball 6 apart in height: 3.4 up for Tower, 2.6 down for Dungeon.
		add(Item<LevelItemStart>("start-dungeon", 3f, s => s.ballOffset = new Vector3(-3.5f, -2.6f, 0f)));
		foreach (var color in gameColors)
		{
			add(TowerFloor<LevelItemTower>("tower-floor-" + color.ToString().ToLower(), color, t =>
			{
				t.ballStartPosition = new Vector3(-3.5f, 0.4f, 0f);
				t.ballHeightTransferLimit = 0.4f;
			}));
		}
		// Lucky: its start (the ball's speed), bars whose way through is at the left, a leaf and the clover
		add(Item<LevelItemStartLucky>("start-lucky", 4f, s => s.ballSpeed = 4f));
		foreach (var color in gameColors)
		{
			string name = "lucky-bar-" + color.ToString().ToLower();
			var go = Item<LevelItemLucky>(name, 3f, li => li.endlessForceSwitch = color);
			// This leaves exactly three colours only while gameColors holds four distinct ones;
			// others[0..2] rely on that.
			var others = Array.FindAll(gameColors, x => x != color);
			Parts(go.transform, 0f, name, (color, -3f), (others[0], -1.5f), (others[1], 0f), (others[2], 1.5f));
			add(go);
		}
		add(Collect("leaf", Collectible.Type.KeyPiece));
		add(Clover());

		// Control: a bar that moves only while the player taps, a part's width a tap, two parts right and back again:
		// its colour is in the ball's way after an odd number of taps; its switcher below it, a star above
		foreach (var color in gameColors)
		{
			string name = "control-bar-" + color.ToString().ToLower();
			var go = Item<LevelItemControl>(name, 3f, li => li.endlessForceSwitch = color);
			var mover = SceneKit.Make("mover", go.transform);
			SceneKit.Add<ObstacleAnimMove>(mover, a => { a.animMin = new Vector3(0f, 1.5f, 0f); a.animMax = new Vector3(3f, 1.5f, 0f); a.startingOffset = 0f; a.cycleTimeEasy = a.cycleTimeMed = a.cycleTimeHard = Vector2.one; a.obstacleTargets = new ObstacleAnimBase[0]; a.animatorTargets = new Animator[0]; });
			var others = Array.FindAll(gameColors, x => x != color);
			// One tap moves the mover 1.5, one part's width; the own colour goes from -1.5 to 0,
			// then 1.5, then back to 0, so it is at 0 after taps 1, 3, 5 and so on.
			Parts(mover.transform, 0f, name, (others[0], -3f), (color, -1.5f), (others[1], 0f), (others[2], 1.5f));
			Hold(go, Collect("switch-" + color.ToString().ToLower(), Collectible.Type.ColorSwitch, color), new Vector3(0f, 0.5f, 0f));
			Hold(go, Collect("star", Collectible.Type.Star), new Vector3(0f, 2.5f, 0f));
			add(go);
		}

		// a Tower, BlackWhite or Control scene's endless is its own pieces, Tower's from its own start (each mode's Unity scene has a catalog of its own)
		var own = AppModel.BaseMode(AppModel.ActiveMode) switch { AppModel.Mode.Tower => "tower-floor", AppModel.Mode.BlackWhite => "bw-bar", AppModel.Mode.Control => "control-bar", _ => null };
		if (own != null)
		{
			foreach (var e in entries)
			{
				var li = e.prefab.GetComponent<LevelItem>();
				// This reaches every entry added so far, the common bars included, and turns
				// endless off unless the name starts with the mode's prefix. Entries added by
				// later FillCatalog calls are untouched.
				if (li != null) li.endlessAvailable = e.name.StartsWith(own);
			}
			// "start-tower" doesn't match the prefix, so Tower gets its start here and not through
			// the flag.
			if (own == "tower-floor") c.prefabStart = towerStart;
			// BlackWhite's has no one-colour switchers: the layout then draws its one bar again and again
			if (own == "bw-bar") c.prefabSwitchBlue = c.prefabSwitchGold = null;
		}
	}

	// a collectible a piece carries, at that place in it
	static void Hold(GameObject piece, GameObject collectible, Vector3 at)
	{
		// Passing false keeps the collectible's local values, so the next line places it relative
		// to the piece.
		collectible.transform.SetParent(piece.transform, false);
		collectible.transform.localPosition = at;
	}

	// a floor of the tower: ground to walk, a hurdle of another colour to jump, a star past it, and the teleport at its far end
	static GameObject TowerFloor<T>(string name, ColorModel.Preset color, Action<T> wire) where T : LevelItem
	{
		// wire runs after the forced colour is set, so it can override it.
		var go = Item<T>(name, 3f, li => { li.endlessForceSwitch = color; wire(li); });
		var floor = SceneKit.Make("floor", go.transform);
		// The floor is not a trigger, unlike the coloured parts, so the walking ball can stand on
		// it.
		floor.layer = (int)LayerModel.Presets.Obstacles;
		floor.AddComponent<BoxCollider2D>().size = new Vector2(8f, 0.3f);
		// This is the first other colour in gameColors: Blue for every floor but the blue one,
		// which gets Pink.
		var hurdle = Array.Find(gameColors, x => x != color);
		Parts(go.transform, 0.45f, name, (hurdle, 0f));
		// Found by the name Parts gives it, the colour's name; the flat 1.5 by 0.3 box becomes an
		// upright 0.3 by 0.6 hurdle.
		go.transform.Find(hurdle.ToString()).GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.6f);
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(2f, 0.5f, 0f));
		var teleport = SceneKit.Make("teleport", go.transform);
		// The floor spans x -4 to 4, so the 0.4-wide teleport covers 3.4 to 3.8. That is the far
		// end from the ball's start at -3.5.
		teleport.transform.localPosition = new Vector3(3.6f, 1f, 0f);
		var box = teleport.AddComponent<BoxCollider2D>();
		box.size = new Vector2(0.4f, 2f);
		box.isTrigger = true;
		SceneKit.Add<TriggerModeEvent>(teleport, t => t.eventName = "tower-teleport-next");
		return go;
	}

	// coloured obstacle parts across a level item, at height y
	static void Parts(Transform parent, float y, string art, params (ColorModel.Preset color, float x)[] parts)
	{
		foreach (var (color, x) in parts)
		{
			// Named by colour, which TowerFloor relies on to find the part; two parts of one
			// colour under one parent would share a name.
			var part = SceneKit.Make(color.ToString(), parent);
			part.layer = (int)LayerModel.Presets.Obstacles;
			part.transform.localPosition = new Vector3(x, y, 0f);
			var box = part.AddComponent<BoxCollider2D>();
			box.size = new Vector2(1.5f, 0.3f);
			box.isTrigger = true;
			var sprite = part.AddComponent<SpriteRenderer>();
			sprite.sprite = SceneKit.BlankSprite(art);
			SceneKit.Add<ColorObstacle>(part, o => { o.colorType = color; o.sprite = sprite; });
		}
	}
}
