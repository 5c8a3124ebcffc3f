// The game-scene parts of the vertical modes Halloween, Retro, Spring, Paper, LiteBrite, Holiday, Firefly and Phoenix:
// each mode's controller prefab with its audio model and own pieces (bats, paper backgrounds, the firefly
// dark and glow, the Phoenix fireballs and power meter), and the prefabs their levels name, with blank art.
using System;
using System.Collections.Generic;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Each call builds a fresh controller prefab, so calling this twice makes a second set of
	/// prefabs rather than reusing the first.
	/// </summary>
	static GameModeController[] ThemedModes() =>
		new[] { HalloweenMode(), RetroMode(), SpringMode(), PaperMode(), LiteBriteMode(), HolidayMode(), FireflyMode(), PhoenixMode() };

	/// <summary>
	/// The Phoenix start piece is added whatever the active mode is. For Halloween, the list must
	/// already hold a "bar-&lt;colour&gt;" entry for every game colour, because the found entry's
	/// prefab is used straight away.
	/// </summary>
	static void FillCatalogThemedModes(ObstacleCatalog c, List<ObstacleCatalog.Entry> entries)
	{
		// A Phoenix level starts from this piece with fireballsToPhoenix set to 2.
		entries.Add(new ObstacleCatalog.Entry { name = "start-phoenix", prefab = Item<LevelItemStartPhoenix>("start-phoenix", 4f, s => s.fireballsToPhoenix = 2) });
		// a Halloween scene's bars carry their colour's switcher below them (its layout places none)
		if (AppModel.BaseMode(AppModel.ActiveMode) == AppModel.Mode.Halloween)
			foreach (var color in gameColors) Hold(entries.Find(e => e.name == "bar-" + color.ToString().ToLower()).prefab, Collect("switch-" + color.ToString().ToLower(), Collectible.Type.ColorSwitch, color), new Vector3(0f, -1.2f, 0f));
	}

	// the mode's prefab, its ball, and the modes it plays (itself and its endless twin)
	static T ModePrefab<T>(GameObject go, AppModel.Mode mode, Action<T> wire) where T : GameModeController =>
		SceneKit.Add<T>(go, m => { m.supportedModes = Family(mode); m.ballPrefab = BallPrefab(); wire(m); });

	/// <summary>
	/// The audio model and the bat spawner are made first, because the controller's wiring below
	/// refers to both.
	/// </summary>
	static GameModeController HalloweenMode()
	{
		var go = GameObject.CreatePrefab("GameModeHalloween");
		var audio = SceneKit.Add<ModeAudioModelClassic>(go, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		// The spawner sits on its own "Bats" child and fires the projectile prefab built below;
		// the controller is both handed this spawner and told to use it.
		var bats = SceneKit.Add<ProjectileSpawner>(SceneKit.Make("Bats", go.transform), s =>
		{
			s.projectilePrefab = Projectile("bat");
			s.firingTime = new Vector2(2f, 4f);
		});
		return ModePrefab<GameModeControllerHalloween>(go, AppModel.Mode.Halloween, m =>
		{
			m.audioModel = audio;
			m.backgroundObjectSpawner = bats;
			m.useBackgroundObjectSpawner = true;
		});
	}

	// a background flyer: blank art moved by its body, without gravity
	static GameObject Projectile(string name)
	{
		// A zero gravity scale keeps the body from falling, so the flyer moves only as it is
		// driven.
		var go = GameObject.CreatePrefab(name);
		go.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite(name);
		go.AddComponent<Rigidbody2D>().gravityScale = 0f;
		return go;
	}

	static GameModeController RetroMode()
	{
		var go = GameObject.CreatePrefab("GameModeRetro");
		var audio = SceneKit.Add<ModeAudioModelRetro>(go, a => a.tapBall = Sound(a, "retro tap"));
		return ModePrefab<GameModeControllerRetro>(go, AppModel.Mode.Retro, m => m.audioModel = audio);
	}

	static GameModeController SpringMode()
	{
		var go = GameObject.CreatePrefab("GameModeSpring");
		var audio = SceneKit.Add<ModeAudioModelSpring>(go, a => a.tapBall = Sound(a, "spring tap"));
		return ModePrefab<GameModeControllerSpring>(go, AppModel.Mode.Spring, m => m.audioModel = audio);
	}

	static GameModeController PaperMode()
	{
		var go = GameObject.CreatePrefab("GameModePaper");
		var audio = SceneKit.Add<ModeAudioModelPaper>(go, a =>
		{
			a.tapBall = Sound(a, "paper tap");
			a.modeMusic = Sound(a, "music box");
			a.musicBoxFinishLine = Sound(a, "music box finish");
			a.musicBoxDeath = Sound(a, "music box death");
		});
		// Two page children share one blank sprite name; backgroundSizes below gives one size per
		// page, in the same order.
		var pages = new GameObject[2];
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i] = SceneKit.Make("Paper " + (i + 1), go.transform);
			pages[i].AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("paper");
		}
		return ModePrefab<GameModeControllerPaper>(go, AppModel.Mode.Paper, m =>
		{
			m.audioModel = audio;
			m.activeBackgrounds = pages;
			m.backgroundSizes = new[] { 6f, 6f };
		});
	}

	static GameModeController LiteBriteMode()
	{
		var go = GameObject.CreatePrefab("GameModeLiteBrite");
		var audio = SceneKit.Add<ModeAudioModelLiteBrite>(go, a => { a.tapBall = Sound(a, "led tap"); a.collectStar = Sound(a, "led star"); });
		return ModePrefab<GameModeControllerLiteBrite>(go, AppModel.Mode.LiteBrite, m => m.audioModel = audio);
	}

	static GameModeController HolidayMode()
	{
		var go = GameObject.CreatePrefab("GameModeHoliday");
		// Holiday reuses the LiteBrite audio model type with its own tap and star sounds.
		var audio = SceneKit.Add<ModeAudioModelLiteBrite>(go, a => { a.tapBall = Sound(a, "bell tap"); a.collectStar = Sound(a, "bell star"); });
		return ModePrefab<GameModeControllerHoliday>(go, AppModel.Mode.Holiday, m => m.audioModel = audio);
	}

	static GameModeController FireflyMode()
	{
		var go = GameObject.CreatePrefab("GameModeFirefly");
		var audio = SceneKit.Add<ModeAudioModelClassic>(go, a => { a.tapBall = Sound(a, "tap"); a.collectStar = Sound(a, "star"); });
		var dark = SceneKit.Make("Darkness", go.transform);
		dark.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("darkness");
		// The darkness child gets an ObstacleTargetFollow with nothing wired, and this is passed
		// to the controller as its background overlay.
		var overlay = SceneKit.Add<ObstacleTargetFollow>(dark);
		// BackgroundItem is built through Activator with nonPublic set to true, so a non-public
		// parameterless constructor also works. Each layer is a child of the mode prefab with
		// blank art, a size of 12 and manageXPos off.
		BackgroundItem Layer(string name, bool manageX)
		{
			var item = (BackgroundItem)Activator.CreateInstance(typeof(BackgroundItem), true);
			item.gameObject = SceneKit.Make(name, go.transform);
			item.gameObject.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite(name);
			item.size = 12f;
			item.manageXPos = manageX;
			return item;
		}
		// the firefly ball glows: a light that grows with each star
		var ball = BallPrefab();
		// The glow is a child of this mode's own ball, so only the Firefly ball carries it.
		var glow = SceneKit.Make("glow", ball.transform);
		glow.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("glow");
		glow.AddComponent<SpriteLightSource>();
		// The scale animation runs between normal size and twice that size.
		SceneKit.Add<ObstacleAnimScale>(glow, s => { s.animMin = Vector3.one; s.animMax = Vector3.one * 2f; });
		// ModePrefab is not used here, since it would replace the glowing ball with a plain
		// BallPrefab.
		return SceneKit.Add<GameModeControllerFirefly>(go, m =>
		{
			m.supportedModes = Family(AppModel.Mode.Firefly);
			m.ballPrefab = ball;
			m.audioModel = audio;
			m.backgroundOverlay = overlay;
			m.foregroundItems = new[] { Layer("Trees 1", false), Layer("Trees 2", false) };
			m.activeBackgrounds = new[] { Layer("Night 1", false), Layer("Night 2", false) };
		});
	}

	static GameModeController PhoenixMode()
	{
		var go = GameObject.CreatePrefab("GameModePhoenix");
		var audio = SceneKit.Add<ModeAudioModelPhoenix>(go, a =>
		{
			a.tapBall = Sound(a, "tap"); a.fireballCollect = Sound(a, "fireball collect"); a.fireballShoot = Sound(a, "fireball shoot");
			a.phoenixStart = Sound(a, "phoenix start"); a.phoenixLoop = Sound(a, "phoenix loop"); a.phoenixEnd = Sound(a, "phoenix end");
		});
		// The spawner gets its own "Fireballs" child; its item prefab is the fireball collectible
		// built below.
		var spawner = SceneKit.Add<BallisticSpawner>(SceneKit.Make("Fireballs", go.transform), s => s.itemPrefab = Fireball());
		var effect = GameObject.CreatePrefab("phoenix");
		effect.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("phoenix");
		var collectText = GameObject.CreatePrefab("fireball text");
		collectText.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("fireball text");
		return ModePrefab<GameModeControllerPhoenix>(go, AppModel.Mode.Phoenix, m =>
		{
			m.audioModel = audio;
			m.fireballSpawner = spawner;
			m.phoenixEffectPrefab = effect;
			m.fireballCollectPrefab = collectText;
			// The power meter is passed as the mode's custom UI prefab, not made a child of the
			// mode prefab.
			m.customUIPrefab = PhoenixMeter();
		});
	}

	// a fireball the ball collects: thrown up under gravity
	static GameObject Fireball()
	{
		// The Rigidbody2D keeps its default gravity scale, so unlike the background flyers a
		// fireball falls once it is thrown.
		var go = Collect("fireball", Collectible.Type.PhoenixFireball);
		go.AddComponent<Rigidbody2D>();
		return go;
	}

	// the Phoenix power meter: a slider that fills with each fireball, pips between steps, the phoenix badge
	static GameObject PhoenixMeter()
	{
		var go = GameObject.CreatePrefab("Phoenix Meter");
		// The root gets the RectTransform that is wired as the view's outer parent; each child
		// made by Rect gets its own.
		var outer = go.AddComponent<RectTransform>();
		RectTransform Rect(string name) => SceneKit.Make(name, go.transform).AddComponent<RectTransform>();
		var pip1 = Rect("Pip 1");
		var pip2 = Rect("Pip 2");
		Image Img(string name) { var r = Rect(name); return r.gameObject.AddComponent<Image>(); }
		var slider = Img("Power");
		var active = Img("Phoenix Active");
		var flash = Img("Collect Flash");
		// The pulse plays once per trigger rather than looping. It drives only the flash image,
		// and it gets an empty sprite array rather than none.
		var pulse = SceneKit.Add<AnimAutoPulse>(flash.gameObject, p => { p.looping = false; p.sprites = new SpriteRenderer[0]; p.graphics = new Graphic[] { flash }; });
		var icon = SceneKit.Make("Slider Icon", go.transform).transform;
		SceneKit.Add<GameTimerViewPhoenix>(go, t =>
		{
			t.pip1 = pip1; t.pip2 = pip2;
			t.powerSlider = slider; t.phoenixActive = active; t.collectFlash = flash; t.collectFlashPulse = pulse;
			t.sliderIcon = icon;
			t.outerParent = outer;
			// All three maximum heights are 300, so the slider's full height is the same whether
			// the run uses one ball or two.
			t.sliderHeightMax_1Ball = t.sliderHeightMax_2Ball = t.sliderHeightMax = 300f;
			// The icon's top position matches the 300 slider height, so a full slider puts the
			// icon at its top.
			t.iconPosMax = new Vector3(0f, 300f, 0f);
		});
		return go;
	}
}
