// The game scene of a mode family (Classic first): camera, game controller, tap input, level layout,
// the mode's controller and level catalog, the HUD, and the prefabs the obstacle catalog names
// (start, end, star, switchers, and bars whose middle part has each colour), with blank art and
// trigger colliders of the right colours.
using System;
using System.IO;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The four playable colours in a fixed order; Bar and the other piece builders take a colour's
	/// three others in this order, so reordering it moves which colour sits at each part's x
	/// position.
	/// </summary>
	static readonly ColorModel.Preset[] gameColors = { ColorModel.Preset.Blue, ColorModel.Preset.Pink, ColorModel.Preset.Purple, ColorModel.Preset.Gold };

	static void BuildGame(AppModel.Mode mode)
	{
		// loaded by name, the scene plays its family's endless twin (or the mode) unless one of the family is picked
		if (AppModel.BaseMode(AppModel.ActiveMode) != mode) AppModel.ActiveMode = Family(mode).FirstOrDefault(GameModeModel.isEndless, mode);
		var camGo = SceneKit.Make("Main Camera");
		camGo.tag = "MainCamera";
		var camera = camGo.AddComponent<Camera>();
		var gameCamera = SceneKit.Add<ColorSwitchCamera>(camGo, c => c.cam = camera);

		// FillCatalog and the mode fillers it calls read AppModel.ActiveMode to choose which
		// pieces endless may use and which start prefab to set, so this must come after the
		// ActiveMode assignment above.
		var catalog = SceneKit.Add<ObstacleCatalog>(SceneKit.Make("Obstacle Catalog"), c => FillCatalog(c));
		// With no level folder for the mode, each difficulty gets an empty array rather than
		// failing, and secret levels are always empty.
		var levels = SceneKit.Add<ModeLevelCatalog>(SceneKit.Make(mode + " Levels"), c =>
		{
			c.supportedModes = Family(mode);
			c.easyLevels = LevelFiles(mode, "easy");
			c.medLevels = LevelFiles(mode, "medium");
			c.hardLevels = LevelFiles(mode, "hard");
			c.secretLevels = new TextAsset[0];
		});
		// The layout model gets the one obstacle catalog and this mode's level catalog; the spawn
		// names in the level files must match the obstacle catalog's entry names.
		SceneKit.Add<LevelLayoutModel>(SceneKit.Make("Level"), c =>
		{
			c.catalogs = new[] { catalog };
			c.allLevelCatalogs = new[] { levels };
			c.mCam = gameCamera;
			// a sideways level runs to the right: a continue looks back along it for a safe piece
			if (sidewaysModes.Contains(mode)) c.layoutDir = Vector3.right;
		});

		SceneKit.Add<FX>(SceneKit.Make("FX"), f => { f.starsPrefab = GameObject.CreatePrefab("stars fx"); f.levelDonePrefab = GameObject.CreatePrefab("level done fx"); f.starPoofPrefab = GameObject.CreatePrefab("star poof fx"); });
		var input = SceneKit.Add<TapInputController>(SceneKit.Make("Input"), c => c.mainCam = camera);
		var drag = SceneKit.Add<DragDropInputController>(SceneKit.Make("Drag Input"), c => c.mainCam = camera);
		var audio = SceneKit.Add<ColorSwitchAudioModel>(SceneKit.Make("Game Audio"), a =>
		{
			a.tapBall = Sound(a, "tap"); a.hitObstacle = Sound(a, "hit"); a.collectStar = Sound(a, "star");
			a.collectSwitch = Sound(a, "switch"); a.gameDoneComplete = Sound(a, "complete"); a.gameDoneFailed = Sound(a, "failed");
		});

		// The tagged Smart Canvas is the UI root: the HUD goes under it, and BuildEndGame gets its
		// transform below.
		var ui = SceneKit.Make("Smart Canvas");
		ui.tag = "UI Parent";
		ui.AddComponent<RectTransform>();
		ui.AddComponent<SmartCanvas>();
		var hud = SceneKit.Make("HUD", ui.transform);
		var scoreParent = SceneKit.Make("Score", hud.transform);
		var scoreLabel = SceneKit.Label("Stars", scoreParent.transform, "0");
		// The score label's parent is passed as both the score and the score text parent; the
		// sprite parent is created inactive, and the pause button is made with no click action of
		// its own and handed over as a GameObject.
		var timer = SceneKit.Add<GameTimerView>(hud, t =>
		{
			t.scoreParent = scoreParent;
			t.scoreTextParent = scoreParent;
			t.scoreSpriteParent = SceneKit.Make("Score Sprites", hud.transform, false);
			t.score = scoreLabel;
			t.scoreSprites = new Image[0];
			t.fxParent = hud.transform;
			t.spriteParent = hud.transform;
			t.pauseBtn = SceneKit.Button("Pause", hud.transform, null).gameObject;
		});

		// Classic's controller prefab is built here as EditorModePrefab builds it, so Classic
		// heads the game mode list below.
		var modePrefab = GameObject.CreatePrefab("GameModeClassic");
		var modeAudio = SceneKit.Add<ModeAudioModelClassic>(modePrefab, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		var classic = SceneKit.Add<GameModeControllerClassic>(modePrefab, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Classic);
			m.ballPrefab = BallPrefab();
			m.audioModel = modeAudio;
		});

		var game = SceneKit.Add<GameControllerColorSwitch>(SceneKit.Make("Game"), g =>
		{
			g.gameCamera = gameCamera;
			// Paddle and drag modes get no tap input, so taps never reach the game controller
			// there; drag input is passed in every mode.
			g.tapInput = PaddleMode(mode) || DragMode(mode) ? null : input;
			g.dragInput = drag;
			// Every game scene builds every mode's controller prefab, whatever mode it was loaded
			// for; each builder makes fresh prefabs, so no two modes share a ball or audio model.
			g.gameModes = new GameModeController[] { classic, AutumnMode(), IceMode(), UpDownMode(), EasterMode(), EscapeMode(), GravityMode(), GhostMode(), DeepOceanMode(), SummerMode() }
				.Concat(FloorAndBarModes())
				.Concat(PaddleModes())
				.Append(LaunchMode()).Append(LavaMode()).Append(ValentinesMode()).Append(WorldCupMode())
				.Concat(ThemedModes())
				.ToArray();
			g.timerView = timer;
			g.audioModel = audio;
		});
		// The end game UI is built last, once the game controller it is given exists.
		BuildEndGame(ui.transform, game);
	}

	// the mode and its endless and challenge twins
	static AppModel.Mode[] Family(AppModel.Mode mode) =>
		Enum.GetValues(typeof(AppModel.Mode)).Cast<AppModel.Mode>().Where(m => AppModel.BaseMode(m) == mode).ToArray();

	/// <summary>
	/// Each sound is a child object of its owner with a blank clip named after it; the returned
	/// source is what the audio model fields hold.
	/// </summary>
	static AudioSource Sound(Component owner, string name)
	{
		var s = SceneKit.Make(name, owner.transform).AddComponent<AudioSource>();
		s.clip = SceneKit.BlankClip(name);
		return s;
	}

	// a mode's level files of one difficulty: src/Levels/<Mode>/<difficulty>-NN.json, in order
	static TextAsset[] LevelFiles(AppModel.Mode mode, string difficulty)
	{
		// Files are sorted by plain string order, so numbers need padding: easy-02 comes before
		// easy-10, but easy-2 would come after it. Each asset is named after its file without the
		// extension, such as easy-01.
		string dir = Path.Combine(AppContext.BaseDirectory, "Levels", mode.ToString());
		if (!Directory.Exists(dir)) return new TextAsset[0];
		return Directory.GetFiles(dir, difficulty + "-*.json").OrderBy(f => f)
			.Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
	}

	static GameObject BallPrefab()
	{
		// A new ball prefab is made on each call, so modes that tune theirs (Tower's walking,
		// Lucky's drag slide) change only their own copy.
		var ball = GameObject.CreatePrefab("Ball");
		var sprite = ball.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite("ball");
		var rb = ball.AddComponent<Rigidbody2D>();
		var col = ball.AddComponent<CircleCollider2D>();
		col.radius = 0.25f;
		SceneKit.Add<ColorBall>(ball, b => { b.sprite = sprite; b.mRB = rb; b.mCol = col; b.mTransform = ball.transform; });
		return ball;
	}

	/// <summary>
	/// The base entries go in first, then each mode family's filler; later fillers can replace
	/// prefabStart or set endlessAvailable on entries already added. The single-colour switchers
	/// are catalog fields, not named entries.
	/// </summary>
	static void FillCatalog(ObstacleCatalog c)
	{
		c.prefabStart = Item<LevelItemStart>("start", 4f, null);
		c.prefabEnd = EndPrefab();
		c.prefabCollectStar = Collect("star", Collectible.Type.Star);
		c.prefabSwitch4 = Collect("switch", Collectible.Type.ColorSwitch, gameColors);
		c.prefabSwitchBlue = Collect("switch-blue", Collectible.Type.ColorSwitch, ColorModel.Preset.Blue);
		c.prefabSwitchPink = Collect("switch-pink", Collectible.Type.ColorSwitch, ColorModel.Preset.Pink);
		c.prefabSwitchPurple = Collect("switch-purple", Collectible.Type.ColorSwitch, ColorModel.Preset.Purple);
		c.prefabSwitchGold = Collect("switch-gold", Collectible.Type.ColorSwitch, ColorModel.Preset.Gold);
		// Gives the entries bar-blue, bar-pink, bar-purple and bar-gold, in gameColors order.
		var entries = gameColors.Select(color => new ObstacleCatalog.Entry { name = "bar-" + color.ToString().ToLower(), prefab = Bar(color) }).ToList();
		entries.Add(new ObstacleCatalog.Entry { name = "start", prefab = c.prefabStart });
		entries.Add(new ObstacleCatalog.Entry { name = "end", prefab = c.prefabEnd });
		entries.Add(new ObstacleCatalog.Entry { name = "star", prefab = c.prefabCollectStar });
		entries.Add(new ObstacleCatalog.Entry { name = "switch", prefab = c.prefabSwitch4 });
		FillCatalogFloorAndBarModes(c, entries);
		FillCatalogSidewaysModes(c, entries);
		FillCatalogPaddleModes(c, entries);
		FillCatalogLaunchModes(c, entries);
		FillCatalogGravityLineAndWaterModes(c, entries);
		FillCatalogThemedModes(c, entries);
		FillCatalogEscape(c, entries);
		c.obstacles = entries.ToArray();
	}

	/// <summary>
	/// The spawn name is the prefab name, so catalog entry names and spawn names agree. isSafe
	/// holds for LevelItemStart and anything derived from it; wire runs last, so it can override
	/// any of these.
	/// </summary>
	static GameObject Item<T>(string name, float size, Action<T> wire) where T : LevelItem
	{
		var go = GameObject.CreatePrefab(name);
		SceneKit.Add<T>(go, li => { li.spawnName = name; li.size = size; li.isSafe = li is LevelItemStart; wire?.Invoke(li); });
		return go;
	}

	// the finish: a full-width line the ball completes the level by crossing
	static GameObject EndPrefab()
	{
		// The finish line is an 8 by 0.2 trigger at the item's origin; the second GetComponent
		// returns the collider just added.
		var go = Item<LevelItemEnd>("end", 4f, null);
		var line = SceneKit.Make("finish line", go.transform);
		line.AddComponent<BoxCollider2D>().isTrigger = true;
		line.GetComponent<BoxCollider2D>().size = new Vector2(8f, 0.2f);
		line.AddComponent<TriggerEndGoal>();
		go.GetComponent<LevelItemEnd>().finishLine = line.transform;
		return go;
	}

	// a star or a switcher: its blank visual, and the trigger the ball collects it by; a switcher, like a start, is safe (a continue sets the ball down at it)
	static GameObject Collect(string name, Collectible.Type type, params ColorModel.Preset[] colors) => Collect<Collectible>(name, type, colors, null);

	/// <summary>
	/// The trigger sits on the root object and the art on a child. Called with no colours, as for
	/// stars, colorTypes is an empty array. Only switchers are safe, and endless use is off unless
	/// wire turns it on.
	/// </summary>
	static GameObject Collect<T>(string name, Collectible.Type type, ColorModel.Preset[] colors, Action<T> wire) where T : Collectible
	{
		var go = GameObject.CreatePrefab(name);
		var col = go.AddComponent<CircleCollider2D>();
		col.radius = 0.3f;
		col.isTrigger = true;
		var visual = SceneKit.Make(name + " art", go.transform);
		var sprite = visual.AddComponent<SpriteRenderer>();
		sprite.sprite = SceneKit.BlankSprite(name);
		SceneKit.Add<T>(go, c =>
		{
			c.spawnName = name;
			c.size = 2f;
			c.type = type;
			c.isSafe = type == Collectible.Type.ColorSwitch;
			c.item = visual;
			c.sprite = sprite;
			c.sprites = new[] { sprite };
			c.activeParticles = new ParticleSystem[0];
			c.colorTypes = colors;
			c.endlessAvailable = false;
			wire?.Invoke(c);
		});
		return go;
	}

	// a bar across the level in four coloured parts; the middle part, which the ball passes, has its colour
	static GameObject Bar(ColorModel.Preset color)
	{
		// For Pink the others are Blue, Purple and Gold, so the parts are Blue at -3, Purple at
		// -1.5, Pink at 0 and Gold at 1.5. Each is 1.5 wide, so together they cover x from -3.75
		// to 2.25.
		string name = "bar-" + color.ToString().ToLower();
		var go = Item<LevelItem>(name, 3f, li =>
		{
			li.endlessAvailable = true;
			li.endlessForceSwitch = color;
			li.endlessForceStar = true;
			li.endlessStartEnd = new Vector2(0f, -1f);
		});
		var others = gameColors.Where(c => c != color).ToArray();
		var parts = new[] { (others[0], -3f), (others[1], -1.5f), (color, 0f), (others[2], 1.5f) };
		foreach (var (partColor, x) in parts)
		{
			// Each part is named after its colour, as Parts names its own, which is what lets
			// TowerFloor find a part with transform.Find.
			var part = SceneKit.Make(partColor.ToString(), go.transform);
			// Parts are triggers on the Obstacles layer, and each ColorObstacle is set to its
			// part's colour.
			part.layer = (int)LayerModel.Presets.Obstacles;
			part.transform.localPosition = new Vector3(x, 0f, 0f);
			var box = part.AddComponent<BoxCollider2D>();
			box.size = new Vector2(1.5f, 0.3f);
			box.isTrigger = true;
			var sprite = part.AddComponent<SpriteRenderer>();
			sprite.sprite = SceneKit.BlankSprite(name);
			SceneKit.Add<ColorObstacle>(part, o => { o.colorType = partColor; o.sprite = sprite; });
		}
		return go;
	}
}
