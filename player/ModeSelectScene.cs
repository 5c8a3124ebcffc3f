// The mode select scene: a button with the title of each mode played by levels (as GameModeSettings
// lists them), and the level select, hidden until a mode is chosen: its banner, the group buttons, the
// scrolled grid of level rows (prefabs of four level slots), group headers and spacers, the unlock offer,
// the unlock-all dialog, and the row of each mode's endless twin.
using System;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The auto test pieces and an IAPController are set up first; the unlock-all dialog's buttons
	/// reach IAPController.instance.
	/// </summary>
	static void BuildModeSelect()
	{
		AddAutoTest();
		SceneKit.Make("IAP").AddComponent<IAPController>();
		var ui = UiCanvas();
		var select = SceneKit.Add<GameModeSelectController>(SceneKit.Make("ModeSelect", ui));
		SceneKit.Label("Title", select.transform, "MODES");
		// Each foreach iteration has its own mode variable, so every button's lambda shows the
		// mode it was made for.
		foreach (var mode in ModesListed(false))
		{
			var b = SceneKit.Button(AppModel.ModeName(mode), select.transform, () => select.showMode(mode));
			SceneKit.Label("Title", b.transform, AppModel.ModeName(mode));
		}
		SceneKit.Button("Home", select.transform, () => select.exit());

		// The level select is made with false and gets a CanvasGroup, like the dialogs.
		var levels = SceneKit.Make("LevelSelect", ui, false);
		levels.AddComponent<CanvasGroup>();
		var viewport = SceneKit.Make("Viewport", levels.transform);
		viewport.AddComponent<RectTransform>();
		var content = SceneKit.Make("Levels", viewport.transform);
		content.AddComponent<RectTransform>();
		// Pool holds the endless rows and is given to the level select as prefabParent.
		var pool = SceneKit.Make("Pool", levels.transform, false);
		var unlock = SceneKit.Add<GameUnlockViewColorSwitch>(SceneKit.Make("UnlockDialog", levels.transform, false));
		unlock.gameObject.AddComponent<CanvasGroup>();
		SceneKit.Label("UnlockTitle", unlock.transform, "WATCH A VIDEO TO UNLOCK THIS LEVEL?");
		SceneKit.Button("Watch", unlock.transform, () => unlock.watchVideo());
		SceneKit.Button("Cancel", unlock.transform, () => unlock.cancel());
		var iap = HomeDialog("UnlockAllDialog", levels.transform, "UNLOCK ALL LEVELS");
		IAPButtons(iap.transform, IAPItem.UnlockLevels);
		SceneKit.Button("CloseUnlockAll", iap.transform, () => iap.hide(true));

		// One row per endless mode, all named PlayEndless; clicking one goes straight to the
		// static playMode with the row's mode.
		var endlessRows = ModesListed(true).Select(m => EndlessRow("PlayEndless", pool.transform, m, row => GameModeEndlessSelectController.playMode(row.mode))).ToArray();
		select.endlessRows = endlessRows;
		select.levelSelect = SceneKit.Add<GameModeLevelSelectController>(levels, c =>
		{
			c.titleBG = SceneKit.Image("Banner", levels.transform);
			c.title = SceneKit.Label("ModeTitle", levels.transform);
			c.levelDone = SceneKit.Label("Done", levels.transform);
			c.levelMax = SceneKit.Label("Max", levels.transform);
			SceneKit.Button("Back", levels.transform, () => c.hide());
			// Five header buttons, Easy through Endless; each lambda captures its own d, so each
			// scrolls to its own header.
			c.headerBtns = new[] { GameModeModel.LevelDifficulty.Easy, GameModeModel.LevelDifficulty.Medium, GameModeModel.LevelDifficulty.Hard,
				GameModeModel.LevelDifficulty.Secret, GameModeModel.LevelDifficulty.Endless }
				.Select(d => SceneKit.Button(d.ToString(), levels.transform, () => c.scrollToHeader(d)).gameObject).ToArray();
			c.gameUnlockView = unlock;
			c.levelParent = content.transform;
			c.prefabParent = pool.transform;
			c.levelRowPrefab = LevelRowPrefab();
			c.levelSpacerPrefab = GameObject.CreatePrefab("Spacer");
			c.groupHeaderPrefab = GroupHeaderPrefab();
			c.iapDialog = iap;
			// The UnlockAll button sits inside the scrolled content, with the level rows.
			c.iapButton = SceneKit.Button("UnlockAll", content.transform, () => c.viewIAP()).gameObject;
			c.bottomSpacers = new[] { SceneKit.Make("BottomSpacer", content.transform).transform };
			c.bannerColors = new[] { Colors.switchBlue(), Colors.switchPink(), Colors.switchPurple(), Colors.switchGold(), Colors.white() };
		});
	}

	// the modes GameModeSettings has rules for (the debug ones while debug features are on): played by levels, or endless
	static AppModel.Mode[] ModesListed(bool endless) =>
		Enum.GetValues(typeof(AppModel.Mode)).Cast<AppModel.Mode>()
			.Where(m => GameModeModel.Settings.getRules(m) is GameModeSettings.ModeRules r && r.endless == endless).ToArray();

	/// <summary>
	/// A fresh Canvas object with Canvas, RectTransform and SmartCanvas, returned as its transform.
	/// </summary>
	static Transform UiCanvas()
	{
		var canvas = SceneKit.Make("Canvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<SmartCanvas>();
		return canvas.transform;
	}

	// an endless mode's row: a button with its name and best score
	static GameModeEndlessSelectView EndlessRow(string name, Transform parent, AppModel.Mode mode, Action<GameModeEndlessSelectView> onClick)
	{
		// The button starts with no handler; the listener is added only after the view exists, so
		// onClick receives that view.
		var b = SceneKit.Button(name, parent, null);
		var view = SceneKit.Add<GameModeEndlessSelectView>(b.gameObject, v =>
		{
			v.mode = mode;
			v.title = SceneKit.Label("Title", b.transform);
			v.bestScore = SceneKit.Label("Best", b.transform);
		});
		// For example, the endless select passes row => select.requestMode(row.mode).
		b.onClick.AddListener(() => onClick(view));
		return view;
	}

	// a row of four level slots, each a button that plays (or tries to unlock) its level
	static GameObject LevelRowPrefab()
	{
		var row = GameObject.CreatePrefab("LevelRow");
		// ToArray runs the Select once, so exactly four slots are created; the deferred query
		// alone would make new objects on each enumeration.
		var slots = Enumerable.Range(0, 4).Select(i =>
		{
			var g = SceneKit.Make("Level", row.transform);
			var button = g.AddComponent<Button>();
			var slot = SceneKit.Add<LevelSelectLevelView>(g, v =>
			{
				v.bg = g.AddComponent<Image>();
				v.lockIcon = SceneKit.Make("Lock", g.transform);
				v.unlockableIcon = SceneKit.Make("Unlockable", g.transform);
				v.levelLabel = SceneKit.Label("Number", g.transform);
				v.doneCheck = SceneKit.Make("Done", g.transform);
				v.starIcon = SceneKit.Make("Star", g.transform);
				v.challengeBadge = SceneKit.Make("Challenge", g.transform);
				v.scaler = g.AddComponent<AnimAutoScale>();
				v.unlockableColorAnim = g.AddComponent<AnimAutoColorGradient>();
				// The gradient animation drives only the slot's background image.
				v.unlockableColorAnim.graphics = new Graphic[] { v.bg };
				// Locked slots use white at 30% alpha.
				v.colorLocked = Colors.white().alpha(0.3f);
				v.colorUnlockable = Colors.switchGold();
				v.colorUnlocked = Colors.switchBlue();
				v.colorDone = Colors.switchPurple();
			});
			// The button tints the slot's background and calls playLevel on that slot.
			button.targetGraphic = slot.bg;
			button.onClick.AddListener(slot.playLevel);
			return slot;
		}).ToArray();
		SceneKit.Add<LevelSelectLevelRow>(row, r => r.slots = slots);
		return row;
	}

	/// <summary>
	/// The header's banner Image is on the header object itself, with a label child beside it.
	/// </summary>
	static GameObject GroupHeaderPrefab()
	{
		var header = GameObject.CreatePrefab("GroupHeader");
		SceneKit.Add<GameLevelGroupView>(header, h =>
		{
			h.banner = header.AddComponent<Image>();
			h.label = SceneKit.Label("Label", header.transform);
		});
		return header;
	}
}
