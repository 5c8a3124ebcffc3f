// The modes of gravity, line and water: Gravity (gravity turns where the level turns), Ghost (run a line, chase a ghost),
// DeepOcean (hold to sink a submarine ball), Summer (currents carry the ball). Each mode's controller
// prefab with its audio and its tuned ball, and the level pieces their levels name, with blank art.
using System;
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;

public static partial class Scenes
{
	static GameModeController GravityMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeGravity");
		var audio = SceneKit.Add<ModeAudioModelGravity>(prefab, a => a.tapBall = Sound(a, "tap"));
		return SceneKit.Add<GameModeControllerGravity>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Gravity);
			m.audioModel = audio;
			// a tap jumps the ball against its gravity, whichever way that points
			m.ballPrefab = TunedBall(b => { b.tapState = ColorBall.BallState.BallisticCustomGrav; b.rayAlignSpeedMax = 5f; });
		});
	}

	static GameModeController GhostMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeGhost");
		// The order here must match the indices used below: easy, medium, hard, replacer.
		var runners = new[] { "easy", "medium", "hard", "replacer" }.Select(n =>
		{
			// the little ghost the ball catches for the level's ghost star
			var g = Collect("ghost-runner-" + n, Collectible.Type.OneTimeCollect);
			// Each runner is parented under the mode prefab, keeping its local values.
			g.transform.SetParent(prefab.transform, false);
			return g;
		}).ToArray();
		// the big ghost that chases once the little one is caught: touching it kills
		var chaser = SceneKit.Make("ghost-chaser", prefab.transform);
		chaser.layer = (int)LayerModel.Presets.Obstacles;
		var box = chaser.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(0.6f, 0.6f);
		var sprite = chaser.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite("ghost-chaser");
		// The Kill colour makes touching the chaser fatal, whatever the ball's colour.
		SceneKit.Add<ColorObstacle>(chaser, o => { o.colorType = ColorModel.Preset.Kill; o.sprite = sprite; });
		return SceneKit.Add<GameModeControllerGhost>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Ghost);
			m.audioModel = ClassicAudio(prefab);
			m.runnerEasy = runners[0]; m.runnerMedium = runners[1]; m.runnerHard = runners[2]; m.runnerReplacer = runners[3];
			m.chaserGhost = chaser;
			m.ghostRunnerDefaultSettings = new RunnerChaser { startOffset = -3f, delay = 0f, speed = 3f };
			m.ghostChaserDefaultSettings = new RunnerChaser { startOffset = 3f, delay = 1f, speed = 2.5f };
			// a tap pushes the ball along the line; it slides back when it slows
			m.ballPrefab = TunedBall(b => { b.tapState = ColorBall.BallState.LineTracking; b.tapForce = 6f; b.gravityUp = b.gravityDown = 0.5f; });
		});
	}

	static GameModeController DeepOceanMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeDeepOcean");
		var audio = SceneKit.Add<ModeAudioModelSummer>(prefab, a => a.tapBall = Sound(a, "tap"));
		// the dark of the cave around the ball, the window of sight in it, and the submarine in the ball's colour
		var overlay = SceneKit.Make("cave overlay", prefab.transform);
		overlay.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("cave overlay");
		overlay.transform.localScale = Vector3.one * 15f;
		var sub = SceneKit.Make("submarine", prefab.transform);
		var subSprite = sub.AddComponent<SpriteRenderer>();
		subSprite.sprite = SceneKit.BlankSprite("submarine");
		SceneKit.Add<SpriteRecolor>(sub, r => r.sprite = subSprite);
		var bubbles = GameObject.CreatePrefab("bubbles");
		bubbles.AddComponent<ParticleSystem>();
		bubbles.AddComponent<FollowTrackedObject>();
		return SceneKit.Add<GameModeControllerDeepOcean>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.DeepOcean);
			m.audioModel = audio;
			m.backgroundOverlay = overlay;
			m.submarine = sub;
			m.updateSubColor = true;
			m.jumpFXDefault = bubbles;
			m.updateBubbleColors = true;
			// holding drives the ball down; let go, it floats back up
			m.ballPrefab = TunedBall(b => { b.tapState = ColorBall.BallState.Thrusting; b.reverseThrustDirection = true; b.thrustUpPerFrame = 30f; b.thrustSpeedMin = -4f; b.thrustSpeedMax = 2f; b.thrustWalkSpeed = 0f; b.gravityUp = b.gravityDown = 0.5f; });
		});
	}

	static GameModeController SummerMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeSummer");
		var audio = SceneKit.Add<ModeAudioModelSummer>(prefab, a => a.tapBall = Sound(a, "tap"));
		var splash = GameObject.CreatePrefab("splash");
		splash.AddComponent<FollowTrackedObject>();
		return SceneKit.Add<GameModeControllerSummer>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Summer);
			m.audioModel = audio;
			m.jumpFXDefault = splash;
			m.ballDefaultJumpUpSideDecay = new Vector3(8f, 3f, 0.1667f);
			// a tap kicks the ball up and to the side of it the tap was on; it sinks slowly between kicks
			m.ballPrefab = TunedBall(b => b.tapState = ColorBall.BallState.Floating);
		});
	}

	static void FillCatalogGravityLineAndWaterModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		var mode = AppModel.BaseMode(AppModel.ActiveMode);
		var own = new[] { AppModel.Mode.Gravity, AppModel.Mode.Ghost, AppModel.Mode.DeepOcean, AppModel.Mode.Summer };
		// Other modes leave the entries as they are.
		if (!own.Contains(mode)) return;
		// their endless runs are made of their own pieces only
		entries.ForEach(e => e.prefab.GetComponent<LevelItem>().endlessAvailable = false);
		if (mode == AppModel.Mode.Gravity)
		{
			c.prefabStart = Item<LevelItemStartGravity>("start-gravity", 4f, null);
			// This replaces the common start for Gravity, and likewise for Summer and Ghost below;
			// DeepOcean keeps it.
			entries.Add(Entry("start-gravity", c.prefabStart));
			foreach (var color in gameColors) entries.Add(Entry("gravity-" + color.ToString().ToLower(), ColourBar<LevelItemGravity>("gravity-", color, null)));
			entries.Add(Entry("gravity-turn", GravityTurn()));
		}
		if (mode == AppModel.Mode.Summer)
		{
			c.prefabStart = Item<LevelItemStartSummer>("start-summer", 4f, null);
			entries.Add(Entry("start-summer", c.prefabStart));
			// Summer: switcher at 1.5, bar at 3, star at 4, so a rising ball meets them in that
			// order.
			OceanBars(entries, 3f, 1.5f, 4f);
			entries.Add(Entry("current-right", Current()));
		}
		if (mode == AppModel.Mode.DeepOcean)
			OceanBars(entries, 1.5f, 3.5f, 0.5f);
		if (mode == AppModel.Mode.Ghost)
		{
			// The path runs 4 up, the piece's size, and the ball starts halfway along it at 2.
			c.prefabStart = Item<LevelItemStartGhost>("start-ghost", 4f, s => { s.path = LinePath(s.gameObject, Vector3.up * 4f); s.ballOffset = Vector3.up * 2f; });
			entries.Add(Entry("start-ghost", c.prefabStart));
			// The path runs 5 up, matching the size of 5 that ColourBar gives every piece.
			foreach (var color in gameColors) entries.Add(Entry("line-" + color.ToString().ToLower(), ColourBar<LevelItemLine>("line-", color, li => li.path = LinePath(li.gameObject, Vector3.up * 5f))));
			// The base plus three points make the four control points of one curve: up 2, then 4,
			// ending 2 to the left at height 4.
			entries.Add(Entry("line-left", Item<LevelItemLine>("line-left", 4f, li => li.path = LinePath(li.gameObject, new Vector3(0f, 2f, 0f), new Vector3(0f, 4f, 0f), new Vector3(-2f, 4f, 0f)))));
			var end = Item<LevelItemEndLine>("end-line", 4f, li => li.path = LinePath(li.gameObject, Vector3.up * 4f));
			var line = SceneKit.Make("finish line", end.transform);
			// The finish sits halfway along the end piece's 4-long path.
			line.transform.localPosition = Vector3.up * 2f;
			line.AddComponent<BoxCollider2D>().isTrigger = true;
			line.GetComponent<BoxCollider2D>().size = new Vector2(8f, 0.2f);
			line.AddComponent<TriggerEndGoal>();
			end.GetComponent<LevelItemEndLine>().finishLine = line.transform;
			entries.Add(Entry("end-line", end));
		}
	}

	// a piece with a bar across its way in four coloured parts, the middle one of its colour, a switcher before it
	// (and a gravity piece: its pad, and a star past the bar)
	static GameObject ColourBar<T>(string kind, ColorModel.Preset color, Action<T> wire, float barY = 3f, float switchY = 1.5f) where T : LevelItem
	{
		// wire runs after the endless flag is set, so OceanBars can turn it off for the level
		// pieces.
		var go = Item<T>(kind + color.ToString().ToLower(), 5f, li => { li.endlessAvailable = true; li.endlessForceSwitch = color; wire?.Invoke(li); });
		var others = gameColors.Where(o => o != color).ToArray();
		Part(go, others[0], new Vector2(-3f, barY), new Vector2(1.5f, 0.3f));
		Part(go, others[1], new Vector2(-1.5f, barY), new Vector2(1.5f, 0.3f));
		Part(go, color, new Vector2(0f, barY), new Vector2(1.5f, 0.3f));
		Part(go, others[2], new Vector2(1.5f, barY), new Vector2(1.5f, 0.3f));
		Hold(go, Collect("switch-" + color.ToString().ToLower(), Collectible.Type.ColorSwitch, color), new Vector3(0f, switchY, 0f));
		// The pad and star are only for gravity pieces; the test is on the component actually
		// added as T.
		if (go.GetComponent<LevelItemGravity>() == null) return go;
		Pad(go);
		// The star at 4 is past the bar at 3.
		Hold(go, Collect("star", Collectible.Type.Star), new Vector3(0f, 4f, 0f));
		return go;
	}

	// the levels' ocean pieces, and their endless twins, which hold a star past their bar
	static void OceanBars(List<ObstacleCatalog.Entry> entries, float barY, float switchY, float starY)
	{
		foreach (var color in gameColors)
		{
			// The level piece drops out of endless through its wire; its twin, named "ocean-star-"
			// plus the colour, keeps the flag.
			entries.Add(Entry("ocean-" + color.ToString().ToLower(), ColourBar<LevelItemOcean>("ocean-", color, li => li.endlessAvailable = false, barY, switchY)));
			var twin = ColourBar<LevelItemOcean>("ocean-star-", color, null, barY, switchY);
			Hold(twin, Collect("star", Collectible.Type.Star), new Vector3(0f, starY, 0f));
			entries.Add(Entry(twin.name, twin));
		}
	}

	// a line piece's path from its base: one Bezier curve (a straight one through `to` when given one point)
	static BezierSpline LinePath(GameObject item, params Vector3[] to) =>
		SceneKit.Add<BezierSpline>(item, b => b.points = to.Length == 1 ? new[] { Vector3.zero, to[0] / 3f, to[0] * 2f / 3f, to[0] } : new[] { Vector3.zero }.Concat(to).ToArray());

	// a stretch of water whose current carries the ball to the right while it is in it
	static GameObject Current()
	{
		var go = Item<LevelItemOcean>("current-right", 4f, null);
		var flow = SceneKit.Make("current", go.transform);
		flow.transform.localPosition = new Vector3(0f, 2f, 0f);
		var box = flow.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// Centred at y 2, the 8 by 4 box covers the piece's height from 0 to 4.
		box.size = new Vector2(8f, 4f);
		flow.AddComponent<TriggerSwitchCurrent>().slideSpeed = 2f;
		return go;
	}

	// where the level turns: a piece with only its gravity pad
	static GameObject GravityTurn()
	{
		var go = Item<LevelItemGravity>("gravity-turn", 3f, null);
		Pad(go);
		return go;
	}

	// a pad at a gravity piece's base that turns the ball's gravity to the piece's down
	static void Pad(GameObject item)
	{
		var pad = SceneKit.Make("gravity pad", item.transform);
		var box = pad.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// The pad is a 2 by 1 trigger at the piece's base.
		box.size = new Vector2(2f, 1f);
		pad.AddComponent<TriggerSwitchGravity>().slideSpeed = 0f; // no sideways pull once the way turns
	}
}
