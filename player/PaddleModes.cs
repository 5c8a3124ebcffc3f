// The paddle and grid modes' parts of the game scene (Brick, Brick2, Rebound, Ricochet): their mode
// controllers with audio, ball and paddle, and the items their levels name: start items, bricks of each
// colour, walls, with blank art and colliders on the layers the ball bounces off.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// the modes whose paddle follows drags: their scenes take no taps
	static readonly AppModel.Mode[] paddleModes = { AppModel.Mode.Brick, AppModel.Mode.Brick2, AppModel.Mode.Rebound, AppModel.Mode.Ricochet };
	/// <summary>
	/// Variants count as well: the mode is reduced to its base mode before the lookup.
	/// </summary>
	static bool PaddleMode(AppModel.Mode mode) => paddleModes.Contains(AppModel.BaseMode(mode));

	/// <summary>
	/// Each controller here is built by its own call, with its own mode prefab and audio model.
	/// </summary>
	static GameModeController[] PaddleModes() => new[] { BrickMode(AppModel.Mode.Brick), BrickMode(AppModel.Mode.Brick2), RicochetMode(), ReboundMode() };

	static GameModeController BrickMode(AppModel.Mode mode)
	{
		var prefab = GameObject.CreatePrefab("GameMode" + mode);
		var audio = SceneKit.Add<ModeAudioModelBrick>(prefab, a => Sounds(a));
		// Typed for the base controller; C#'s contravariant Action lets the same wiring also be
		// passed to Add<GameModeControllerBrick2>.
		Action<GameModeControllerBrick> wire = m =>
		{
			m.supportedModes = Family(mode);
			m.ballPrefab = SlidingBall();
			// Only the Brick modes add PhoenixBall, on top of the sliding ball.
			m.ballPrefab.AddComponent<PhoenixBall>();
			m.paddlePrefab = PaddlePrefab();
			m.audioModel = audio;
			m.ballSpeedupSteps = new[] { 2f, 4f };
			m.paddleWidthGrow = new[] { 2.5f };
			m.paddleWidthShrink = new[] { 1.2f };
			m.paddleWidth = 2f;
			// Powerups fills the controller's prefab fields as well as returning the kinds; here
			// the kinds become the random pool, with no weights.
			m.randomPowerups = Powerups(m);
			m.randomWeights = new float[0];
			m.starSchedule = new[] { new StarScheduleEntry { prefab = Powerup(Collectible.Type.Star) } };
		};
		return mode == AppModel.Mode.Brick2 ? SceneKit.Add<GameModeControllerBrick2>(prefab, wire) : SceneKit.Add<GameModeControllerBrick>(prefab, wire);
	}

	// the paddle modes' ball slides and bounces off what it meets as it came
	static GameObject SlidingBall()
	{
		var ball = BallPrefab();
		ball.GetComponent<CircleCollider2D>().bounciness = 1f;
		return ball;
	}

	// what a paddle mode lets fall from a broken brick: a powerup of each kind it has (they are returned), that the
	// paddle catches; the rocket, bomb and lasers some set off; blank effects
	static Collectible.Type[] Powerups(GameModeController m)
	{
		var fields = m.GetType().GetFields();
		// Names the controller type has no public field for are skipped, so one list of names
		// serves every controller type.
		void Set(string name, object value) => fields.FirstOrDefault(f => f.Name == name)?.SetValue(m, value);
		var kinds = new List<Collectible.Type>();
		foreach (FieldInfo f in fields.Where(f => f.Name.StartsWith("powerupPrefab")))
		{
			// Each field "powerupPrefabX" needs an enum member "BrickPowerupX", or Enum.Parse
			// throws when the mode is built.
			var kind = (Collectible.Type)Enum.Parse(typeof(Collectible.Type), "BrickPowerup" + f.Name.Substring("powerupPrefab".Length));
			f.SetValue(m, Powerup(kind));
			kinds.Add(kind);
		}
		var rocket = GameObject.CreatePrefab("rocket");
		var box = rocket.AddComponent<BoxCollider2D>();
		box.size = new Vector2(0.3f, 0.6f);
		box.isTrigger = true;
		// The rocket's collider is a trigger; the kinematic body gives it trigger contacts without
		// gravity or physics moving it.
		rocket.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		SceneKit.Add<ObstacleDamageModel>(rocket, d => d.forceKill = true);
		rocket.AddComponent<ColorRocket>();
		Set("rocketPrefab", rocket);
		var bomb = GameObject.CreatePrefab("bomb");
		bomb.AddComponent<ColorBomb>();
		Set("bombPrefab", bomb);
		GameObject Laser(string name, bool horizontal, bool vertical)
		{
			var laser = GameObject.CreatePrefab(name);
			SceneKit.Add<ColorLaser>(laser, l => { l.horizontal = horizontal; l.vertical = vertical; });
			return laser;
		}
		Set("laserCrossPrefab", Laser("laser cross", true, true));
		Set("laserHorizontalPrefab", Laser("laser horizontal", true, false));
		Set("laserVerticalPrefab", Laser("laser vertical", false, true));
		// Each of these is only an empty prefab holding a ParticleSystem.
		foreach (string name in new[] { "spikeBallPrefab", "brickContainsPowerupPrefab", "brickContainsRocketPrefab", "brickContainsBombPrefab", "brickBreakPrefab", "powerupLostPrefab", "phoenixEffectPrefab" })
		{
			var fx = GameObject.CreatePrefab(name);
			fx.AddComponent<ParticleSystem>();
			Set(name, fx);
		}
		return kinds.ToArray();
	}

	// a powerup: it falls slowly and the paddle catches it
	static GameObject Powerup(Collectible.Type kind)
	{
		var go = Collect<CollectiblePowerup>(kind.ToString(), kind, new ColorModel.Preset[0], p => p.collectMode = Collectible.CollectMode.Paddle);
		// It falls under 0.3 of the world's gravity.
		go.AddComponent<Rigidbody2D>().gravityScale = 0.3f;
		return go;
	}

	static GameModeController RicochetMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeRicochet");
		var audio = SceneKit.Add<ModeAudioModelBrick>(prefab, a => Sounds(a));
		// its paddle stands in the scene, at the bottom of the frame, and tells the mode of its hits
		var paddle = PaddlePrefab(prefab.transform).GetComponent<ColorPaddle>();
		paddle.transform.localPosition = new Vector3(0f, -2f, 0f);
		return SceneKit.Add<GameModeControllerRicochet>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Ricochet);
			m.ballPrefab = SlidingBall();
			m.activePaddle = paddle;
			m.audioModel = audio;
			m.ballSpeedupSteps = new[] { 2f, 4f };
			// Called only so the prefab fields get filled; the kinds are dropped and nothing is
			// dropped at random.
			Powerups(m);
			m.randomPowerups = new Collectible.Type[0];
			m.randomWeights = new float[0];
			m.starSchedule = new[] { new StarScheduleEntry { prefab = Powerup(Collectible.Type.Star) } };
			// Set inside the wiring, where the controller exists, so the paddle reports its hits
			// to this controller.
			paddle.gameDelegate = m;
		});
	}

	// the player's paddle against the opponent's (moved by its AI), each guarding a goal
	static GameModeController ReboundMode()
	{
		var prefab = GameObject.CreatePrefab("GameModeRebound");
		var audio = SceneKit.Add<ModeAudioModelRebound>(prefab, a => Sounds(a));
		// The AI paddle's bounce direction is 1; the player's paddle keeps the default of -1.
		var ai = PaddlePrefab(null, 1);
		SceneKit.Add<ColorPaddleAI>(ai);
		return SceneKit.Add<GameModeControllerRebound>(prefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Rebound);
			m.ballPrefab = SlidingBall();
			m.paddlePrefab = PaddlePrefab();
			m.paddleAIPrefab = ai;
			m.audioModel = audio;
			m.customUIPrefab = ReboundScoreView();
			m.ballRespawnPrefab = GameObject.CreatePrefab("ball respawn fx");
			m.winColors = new ColorModel.Preset[0];
			m.paddleWidth = 2f;
			m.paddleWidthGrow = new[] { 2.5f };
			m.paddleWidthShrink = new[] { 1.2f };
			Powerups(m);
			m.randomPowerups = new Collectible.Type[0];
			m.starSchedule = new[] { new StarScheduleEntry { prefab = Powerup(Collectible.Type.Star) } };
		});
	}

	// the goals each side has scored, a row of marks for each
	static GameObject ReboundScoreView()
	{
		var go = GameObject.CreatePrefab("Rebound Score");
		GameObject[] Marks(string side, out Image[] left, out Image[] right)
		{
			var parent = SceneKit.Make(side, go.transform);
			// Three marks a side; the left and right image arrays are index-aligned with them.
			var marks = Enumerable.Range(0, 3).Select(i => SceneKit.Make(side + " " + i, parent.transform)).ToArray();
			left = marks.Select(m => SceneKit.Image("left", m.transform)).ToArray();
			right = marks.Select(m => SceneKit.Image("right", m.transform)).ToArray();
			return marks;
		}
		var player = Marks("Player", out var pl, out var pr);
		var ai = Marks("AI", out var al, out var ar);
		SceneKit.Add<GameTimerViewRebound>(go, v =>
		{
			v.scoreTargetPlayer = player; v.scoreTargetPlayerLeft = pl; v.scoreTargetPlayerRight = pr;
			v.scoreTargetAI = ai; v.scoreTargetAILeft = al; v.scoreTargetAIRight = ar;
			// The side's parent is reached through its first mark, which always exists because
			// Marks makes three.
			v.scoreParentPlayer = player[0].transform.parent.gameObject; v.scoreParentAI = ai[0].transform.parent.gameObject;
		});
		return go;
	}

	// every sound of a mode's audio model: a blank clip named after it
	static void Sounds(Component model)
	{
		// Only public fields whose type is exactly AudioSource are filled, each named after its
		// field.
		foreach (FieldInfo f in model.GetType().GetFields().Where(f => f.FieldType == typeof(AudioSource)))
			f.SetValue(model, Sound(model, f.Name));
	}

	// the paddle: two coloured halves and the trigger the ball bounces off
	static GameObject PaddlePrefab(Transform parent = null, int bounceDir = -1)
	{
		// Given a parent, the paddle is made inside it; otherwise it is a standalone prefab.
		var go = parent == null ? GameObject.CreatePrefab("Paddle") : SceneKit.Make("Paddle", parent);
		var rb = go.AddComponent<Rigidbody2D>();
		// Zero gravity keeps the paddle at its height.
		rb.gravityScale = 0f;
		var col = go.AddComponent<CapsuleCollider2D>();
		// The collider's width of 2 equals the currentWidth set below.
		col.size = new Vector2(2f, 0.3f);
		col.isTrigger = true;
		SpriteRenderer Half(string name) { var s = SceneKit.Make(name, go.transform).AddComponent<SpriteRenderer>(); s.sprite = SceneKit.BlankSprite("paddle"); return s; }
		var left = Half("left");
		var right = Half("right");
		SceneKit.Add<ColorPaddle>(go, p =>
		{
			p.colorL = ColorModel.Preset.Blue; p.colorR = ColorModel.Preset.Pink;
			p.spriteL = left; p.spriteR = right; p.colCapFull = col; p.mRB = rb; p.mTransform = go.transform;
			p.currentWidth = 2f;
			p.bounceDirOnly = bounceDir;
			// It moves only along x, from -3 to 3; y stays 0.
			p.moveMin = new Vector2(-3f, 0f); p.moveMax = new Vector2(3f, 0f);
		});
		return go;
	}

	static void FillCatalogPaddleModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		void Add(string name, GameObject prefab) => entries.Add(new ObstacleCatalog.Entry { name = name, prefab = prefab });
		Add("start-brick", Item<LevelItemStartBrick>("start-brick", 1f, s => { s.ballOffset = new Vector3(0f, 0.5f, 0f); s.endlessForceSwitch = ColorModel.Preset.Blue; }));
		foreach (var color in gameColors)
			Add("brick-" + color.ToString().ToLower(), Brick("brick-" + color.ToString().ToLower(), color, new Vector2(1.4f, 0.5f), false));
		// Walls and ceilings have no colour and go on the Boundary layer.
		Add("wall", Brick("wall", ColorModel.Preset.None, new Vector2(0.4f, 16f), true));
		Add("ceiling", Brick("ceiling", ColorModel.Preset.None, new Vector2(8f, 0.4f), true));
		Add("start-rebound", Item<LevelItemStartRebound>("start-rebound", 1f, s => { s.ballOffset = new Vector3(0f, 0.5f, 0f); s.colorTypesToStart = new[] { ColorModel.Preset.Blue }; s.colorTypesToWin = new[] { ColorModel.Preset.None }; s.paddleDifficultyRange = Vector2.zero; }));
		Add("end-rebound", Item<LevelItemEndRebound>("end-rebound", 1f, e => e.ballOffset = new Vector3(0f, -0.5f, 0f)));
		Add("goal-player", Goal("goal-player", true));
		Add("goal-ai", Goal("goal-ai", false));
	}

	// a goal across the frame: a ball in it scores for the player (behind the opponent) or for the opponent
	static GameObject Goal(string name, bool forPlayer)
	{
		var go = Item<LevelItem>(name, 1f, null);
		var zone = SceneKit.Make(name + " zone", go.transform);
		var box = zone.AddComponent<BoxCollider2D>();
		box.size = new Vector2(8f, 1f);
		box.isTrigger = true;
		// Exactly one of the two flags is set.
		SceneKit.Add<TriggerScoreGoal>(zone, t => { t.goalPlayer = forPlayer; t.goalAI = !forPlayer; });
		return go;
	}

	// a brick of a colour (or a wall): the ball bounces off its collider and breaks it in its own colour
	static GameObject Brick(string name, ColorModel.Preset color, Vector2 size, bool boundary)
	{
		// The item's height is the brick's height, for example 0.5 for a coloured brick.
		var go = Item<LevelItemBrick>(name, size.y, b =>
		{
			b.endlessForceSwitch = color;
			b.isBoundary = boundary;
			b.hitsMax = 2;
			b.breakSprites = new Sprite[0];
		});
		var part = SceneKit.Make(name + " art", go.transform);
		part.layer = (int)(boundary ? LayerModel.Presets.Boundary : LayerModel.Presets.Obstacles);
		part.AddComponent<BoxCollider2D>().size = size;
		part.AddComponent<LevelItemCollider>();
		// The art's SpriteRenderer becomes the brick's sprite and is also kept here to receive the
		// blank sprite.
		var sprite = go.GetComponent<LevelItemBrick>().sprite = part.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite(name);
		return go;
	}
}
