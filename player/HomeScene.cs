// The home scene: the title, the buttons to the other screens, the audio panel, the settings panel and
// the home screen's dialogs (hidden until asked for), as the Unity scene lays them out.
using System;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void BuildHome()
	{
		var audio = SceneKit.Make("Audio");
		// Two AudioSource children of Audio, each with a clip from SceneKit.BlankClip: the tap
		// sound, and music that loops.
		var tap = SceneKit.Add<AudioSource>(SceneKit.Make("ButtonTap", audio.transform), s => s.clip = SceneKit.BlankClip("tap"));
		var music = SceneKit.Add<AudioSource>(SceneKit.Make("Music", audio.transform), s => { s.clip = SceneKit.BlankClip("music"); s.loop = true; });
		// MasterAudioModel and AudioController both sit on the Audio object, the controller
		// pointing at that model.
		var master = SceneKit.Add<MasterAudioModel>(audio, m => { m.buttonTap = tap; m.music = music; });
		SceneKit.Add<AudioController>(audio, c => c.audioModel = master);

		SceneKit.Add<AnalyticsController>(SceneKit.Make("Analytics"), a => a.autoInit = true);
		// An IAPController is added here because the IAP dialog's buttons reach it through
		// IAPController.instance when clicked.
		SceneKit.Make("IAP").AddComponent<IAPController>();

		// The same three components UiCanvas adds, made inline.
		var canvas = SceneKit.Make("Canvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<SmartCanvas>();
		var ui = canvas.transform;
		// HomeController lives outside the canvas; its audio model is added onto its own object
		// inside the callback.
		var home = SceneKit.Add<HomeController>(SceneKit.Make("Home"), h => h.audioModel = h.gameObject.AddComponent<HomeAudioModel>());

		SceneKit.Label("Title", ui, "COLOR SWITCH");
		SceneKit.Button("Play", ui, () => home.playGame());
		SceneKit.Button("Modes", ui, () => home.viewModes());
		SceneKit.Button("Endless", ui, () => home.viewEndlessModes());
		SceneKit.Button("Store", ui, () => home.viewStore());
		// Achievements, Challenge, PrizeWheel and Feedback are kept as GameObjects because they
		// are handed to home's fields at the end.
		var achievements = SceneKit.Button("Achievements", ui, () => home.viewAchievements()).gameObject;
		var challenge = SceneKit.Button("Challenge", ui, () => home.viewChallenge()).gameObject;
		// The rotation animations are added disabled.
		challenge.AddComponent<AnimAutoRotate>().enabled = false;
		var prize = SceneKit.Button("PrizeWheel", ui, () => home.viewPrizeWheel()).gameObject;
		prize.AddComponent<AnimAutoRotate>().enabled = false;
		SceneKit.Button("Leaders", ui, () => home.viewLeaders());
		SceneKit.Button("RemoveAds", ui, () => home.viewIAP());
		SceneKit.Button("Rate", ui, () => home.rateApp());
		SceneKit.Button("Social", ui, () => home.viewSocial());
		SceneKit.Button("Merch", ui, () => home.viewMerch());
		var feedback = SceneKit.Button("Feedback", ui, () => home.sendFeedback()).gameObject;
		SceneKit.Button("Credits", ui, () => home.showCredits());

		// The new-mode highlight is made with false, like the dialogs, and is handed to
		// home.newModeHighlight.
		var newMode = SceneKit.Make("NewModeHighlight", ui, false);
		SceneKit.Button("NewMode", newMode.transform, () => home.viewNewMode());

		var debugParent = SceneKit.Make("DebugFeatures", ui);
		SceneKit.Button("Test", debugParent.transform, () => home.playTestMode());
		var version = SceneKit.Label("Version", debugParent.transform);
		// HomeServices places its music test panel under debugParent, so it goes with the other
		// debug features.
		HomeServices.Build(ui, debugParent.transform);

		// the audio panel: sound and music switches
		var panel = SceneKit.Add<AudioPanel>(SceneKit.Make("AudioPanel", ui), p =>
		{
			SceneKit.Label("SoundLabel", p.transform, "SOUND");
			p.audioValue = SceneKit.Label("SoundValue", p.transform);
			SceneKit.Label("MusicLabel", p.transform, "MUSIC");
			p.musicValue = SceneKit.Label("MusicValue", p.transform);
		});
		SceneKit.Button("Sound", panel.transform, () => panel.toggleAudio());
		SceneKit.Button("MusicToggle", panel.transform, () => panel.toggleMusic());
		SceneKit.Button("CloseAudio", panel.transform, () => panel.hide());
		// The Audio button on the canvas opens the panel; CloseAudio inside it hides it.
		SceneKit.Button("Audio", ui, () => panel.show());

		// the settings panel (test settings)
		var settings = HomeDialog("SettingsDialog", ui, "SETTINGS");
		// SettingsView goes on the settings dialog's own object, alongside its AlertDialog.
		var view = SceneKit.Add<SettingsView>(settings.gameObject, v =>
		{
			var t = v.transform;
			// Each SettingRow makes the switch button and returns the label that shows its value.
			v.invincSettingValue = SettingRow(t, "Invincible", () => v.toggleInvincLevel());
			v.showFpsSettingValue = SettingRow(t, "ShowFps", () => v.toggleShowFpsCounter());
			v.screenshotSettingValue = SettingRow(t, "Screenshot", () => v.toggleScreenshotMode());
			v.starValue = SettingRow(t, "AddStars", () => v.AddStars());
			v.adsValue = SettingRow(t, "RemoveAdsSetting", () => v.toggleRemoveAds());
			v.autoTestValue = SettingRow(t, "AutoTest", () => v.toggleAutoTest());
			v.adTestingValue = SettingRow(t, "AdTesting", () => v.toggleAdTesting());
			v.debugConsoleValue = SettingRow(t, "DebugConsole", () => v.toggleDebugConsole());
			v.unlockValue = SettingRow(t, "Unlock", () => v.toggleUnlockLevels());
		});
		SceneKit.Button("CloseSettings", settings.transform, () => settings.hide(true));
		SceneKit.Button("Settings", ui, () => settings.show(true));

		var console = SceneKit.Add<DebugConsoleView>(SceneKit.Make("DebugConsole", ui, false), c => c.output = SceneKit.Label("ConsoleText", c.transform));

		// Credits, leaders, achievements and the endless dialog close through home methods; the
		// other dialogs close with hide(true) directly.
		var credits = HomeDialog("CreditsDialog", ui, "CREDITS");
		SceneKit.Button("CloseCredits", credits.transform, () => home.hideCredits());
		var leaders = HomeDialog("LeadersDialog", ui, "LEADERBOARDS");
		SceneKit.Button("CloseLeaders", leaders.transform, () => home.hideLeaders());
		var achieve = HomeDialog("AchievementsDialog", ui, "ACHIEVEMENTS");
		SceneKit.Button("CloseAchievements", achieve.transform, () => home.hideAchievements());
		var iap = HomeDialog("IAPDialog", ui, "REMOVE ADS");
		IAPButtons(iap.transform, IAPItem.NoAds);
		SceneKit.Button("CloseIAP", iap.transform, () => iap.hide(true));
		var feature = HomeDialog("NewFeatureDialog", ui, "NEW MODE!");
		SceneKit.Button("CloseNewFeature", feature.transform, () => feature.hide(true));
		var review = HomeDialog("ReviewDialog", ui, "ENJOYING COLOR SWITCH? HAVE 100 STARS!");
		SceneKit.Button("CloseReview", review.transform, () => review.hide(true));
		var dated = HomeDialog("EventDialog", ui, "A NEW EVENT HAS STARTED!");
		SceneKit.Button("CloseEvent", dated.transform, () => dated.hide(true));
		var hatch = HomeDialog("HatchDialog", ui, "YOUR BALL HATCHED!");
		SceneKit.Button("CloseHatch", hatch.transform, () => hatch.hide(true));
		var endless = HomeDialog("EndlessDialog", ui, "TRY ENDLESS MODE!");
		SceneKit.Button("CloseEndless", endless.transform, () => home.closeEndlessHighlightStage1());
		var endlessButton = SceneKit.Make("EndlessHighlight", ui, false);
		endlessButton.AddComponent<CanvasGroup>();
		// The highlight button first closes stage 2 of the endless highlight, then opens the
		// endless modes.
		SceneKit.Button("EndlessHighlightButton", endlessButton.transform, () => { home.closeEndlessHighlightStage2(); home.viewEndlessModes(); });

		// Everything built above is handed to home only at the end, so these fields are all set
		// once BuildHome returns.
		home.audioPanel = panel;
		home.settingsDialog = settings;
		home.creditsDialog = credits;
		home.leaderDialog = leaders;
		home.achieveDialog = achieve;
		home.iapDialog = iap;
		home.newFeatureDialogs = new[] { feature };
		// One review dialog serves both the Android and the iOS field.
		home.reviewDialogAndroid = review;
		home.reviewDialogiOS = review;
		home.datedFeatureDialog = dated;
		home.hatchDialog = hatch;
		home.endlessHighlightDialog = endless;
		home.endlessHighlightButtonDialog = endlessButton;
		home.achievementsButton = achievements;
		home.challengeButton = challenge;
		home.prizeButton = prize;
		home.feedbackButton = feedback;
		home.newModeHighlight = newMode;
		home.debugFeatureParents = new[] { debugParent };
		// Production feature parents get an empty array, not null.
		home.productionFeatureParents = new GameObject[0];
		home.debugConsole = console.gameObject;
		home.showVersionText = true;
		home.versionText = version;
		// The save icon is a new 1×1 texture.
		home.saveIcon = new Texture2D(1, 1);
	}

	

	// a dialog, hidden until shown, with its title
	static AlertDialog HomeDialog(string name, Transform parent, string title)
	{
		// The dialog's title label is named after it; for example, SettingsDialog gets
		// SettingsDialogTitle.
		var d = SceneKit.Add<AlertDialog>(SceneKit.Make(name, parent, false));
		d.gameObject.AddComponent<CanvasGroup>();
		SceneKit.Label(name + "Title", d.transform, title);
		return d;
	}

	// an IAP dialog's buy button for its product and restore button
	static void IAPButtons(Transform dialog, IAPItem item)
	{
		// IAPController.instance is read at click time, so an IAPController must exist by then;
		// the Home and ModeSelect builders each add one.
		SceneKit.Button("Buy", dialog, () => IAPController.instance.BuyProduct(item, null, null, null));
		SceneKit.Button("Restore", dialog, () => IAPController.instance.RestorePurchases(null, null));
	}

	// a setting's switch: a button and the label of its value
	static Text SettingRow(Transform parent, string name, Action onClick)
	{
		// The button takes name and the label takes name plus Value, for example Invincible and
		// InvincibleValue.
		SceneKit.Button(name, parent, onClick);
		return SceneKit.Label(name + "Value", parent);
	}
}
