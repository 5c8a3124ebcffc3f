// The modes of issue 11: Gravity (gravity turns where the level turns), Ghost (run a line, chase a ghost),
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

	static void FillCatalogModesF(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		var mode = AppModel.BaseMode(AppModel.ActiveMode);
		if (mode == AppModel.Mode.Gravity)
		{
			c.prefabStart = Item<LevelItemStartGravity>("start-gravity", 4f, null);
			entries.Add(Entry("start-gravity", c.prefabStart));
			foreach (var color in gameColors) entries.Add(Entry("gravity-" + color.ToString().ToLower(), GravityBar(color)));
			entries.Add(Entry("gravity-turn", GravityTurn()));
		}
	}

	// a gravity piece: a bar across its way in four coloured parts, the middle one of its colour, a switcher before it
	static GameObject GravityBar(ColorModel.Preset color)
	{
		var go = Item<LevelItemGravity>("gravity-" + color.ToString().ToLower(), 5f, li => li.endlessForceSwitch = color);
		var others = gameColors.Where(o => o != color).ToArray();
		Part(go, others[0], new Vector2(-3f, 3f), new Vector2(1.5f, 0.3f));
		Part(go, others[1], new Vector2(-1.5f, 3f), new Vector2(1.5f, 0.3f));
		Part(go, color, new Vector2(0f, 3f), new Vector2(1.5f, 0.3f));
		Part(go, others[2], new Vector2(1.5f, 3f), new Vector2(1.5f, 0.3f));
		var sw = Collect("switch-" + color.ToString().ToLower(), Collectible.Type.ColorSwitch, color);
		sw.transform.SetParent(go.transform, false);
		sw.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		return go;
	}

	// where the level turns: a pad at its base that turns the ball's gravity to the piece's down
	static GameObject GravityTurn()
	{
		var go = Item<LevelItemGravity>("gravity-turn", 3f, null);
		var pad = SceneKit.Make("gravity pad", go.transform);
		var box = pad.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(2f, 1f);
		pad.AddComponent<TriggerSwitchGravity>().slideSpeed = 0f; // no sideways pull once the way turns
		return go;
	}
}
