// The modes of issue 7 (part A): Star, Tower, Dungeon, BlackWhite, Control and Lucky. Each mode's
// controller prefab (with its audio model and ball), and the prefabs their levels name, with blank art.
using System;
using System.Collections.Generic;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	static IEnumerable<GameModeController> ModesA() => new[] { StarMode(), BlackWhiteMode(), ControlMode() };

	static GameModeController StarMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeStar");
		var audio = SceneKit.Add<ModeAudioModelStar>(prefab, a => a.tapBall = Sound(a, "star tap"));
		// the endless schedule: a big star after every fifth star, three times
		var bigStar = Collect("star-big", Collectible.Type.Star);
		bigStar.GetComponent<Collectible>().collectCount = 5;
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

	static GameModeController BlackWhiteMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeBlackWhite");
		var audio = SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		return SceneKit.Add<GameModeControllerBlackWhite>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.BlackWhite);
			m.ballPrefab = BallPrefab();
			m.audioModel = audio;
		});
	}

	static GameModeController ControlMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeControl");
		var audio = SceneKit.Add<ModeAudioModelClassic>(prefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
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

	static void FillCatalogModesA(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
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
		add(Collect("switch-bw", Collectible.Type.ColorSwitch, ColorModel.Preset.Blue, ColorModel.Preset.Gold));
		var bw = Item<LevelItemBlackWhite>("bw-bar", 3f, li =>
		{
			li.endlessForceSwitch = ColorModel.Preset.Blue;
			li.flipColorsBySpawnLocation = true;
		});
		Parts(bw.transform, 1.5f, "bw-bar", (ColorModel.Preset.Gold, -3f), (ColorModel.Preset.Gold, -1.5f), (ColorModel.Preset.Blue, 0f), (ColorModel.Preset.Gold, 1.5f));
		add(bw);

		// Control: a bar whose parts grow and shrink only while the player taps
		foreach (var color in gameColors)
		{
			string name = "control-bar-" + color.ToString().ToLower();
			var go = Item<LevelItemControl>(name, 3f, li => li.endlessForceSwitch = color);
			var mover = SceneKit.Make("mover", go.transform);
			mover.transform.localPosition = new Vector3(0f, 1.5f, 0f);
			SceneKit.Add<ObstacleAnimScale>(mover, a => { a.animMin = new Vector3(0.5f, 1f, 1f); a.animMax = Vector3.one; });
			var others = Array.FindAll(gameColors, x => x != color);
			Parts(mover.transform, 0f, name, (others[0], -3f), (others[1], -1.5f), (color, 0f), (others[2], 1.5f));
			add(go);
		}
	}

	// coloured obstacle parts across a level item, at height y
	static void Parts(Transform parent, float y, string art, params (ColorModel.Preset color, float x)[] parts)
	{
		foreach (var (color, x) in parts)
		{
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
