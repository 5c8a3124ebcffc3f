/*
 * Tests for the home scene and the start-up loop. StartHome resets the host, registers the scenes,
 * loads Home and steps one frame, so clicks made by name through Program.Click reach live buttons.
 * Other tests redirect the console around Program.Main, reload PlayerPrefs to check that toggles
 * persist, or rank popups through PopupManager.
 */
using Tether;
using UnityEngine;
using Xunit;

public class HomeTests
{
	static void StartHome()
	{
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.HomeScene);
		Host.Frame();
	}

	[Fact]
	public void PlayOnHomeAsksForTheClassicGameScene()
	{
		StartHome();
		string asked = null;
		var missing = Host.MissingScene;
		// The handler is swapped to record which scene name was asked for; the finally block puts
		// the old one back even if an assert fails.
		Host.MissingScene = n => asked = n;
		try
		{
			Assert.True(Program.Click("Play"));
			Host.Frame();
		}
		finally { Host.MissingScene = missing; }

		Assert.Equal(AppModel.Mode.ClassicEndless, AppModel.ActiveMode);
		// The check passes whether the scene was missing, in which case the handler captured the
		// name, or was loaded and is now active.
		Assert.Equal("GameClassic", asked ?? Host.ActiveScene);
	}

	[Fact]
	public void TheStartReportsACommandWithABadNumberAndReadsOn()
	{
		Host.Reset();
		var stdout = System.Console.Out;
		var output = new System.IO.StringWriter();
		// The script is a line with a bad number, then "show", then "quit", which ends the script.
		System.Console.SetIn(new System.IO.StringReader("wait soon\nshow\nquit\n"));
		System.Console.SetOut(output);
		try { Program.Main(new string[0]); }
		finally { System.Console.SetOut(stdout); }

		// Both the error line and the scene printout from the later "show" must appear, proving
		// that reading went on after the bad line.
		Assert.Contains("bad command: wait soon", output.ToString());
		Assert.Contains("[scene Home]", output.ToString());
	}

	[Fact]
	public void RemoveAdsPurchaseIsDeclinedAndGrantsNothing()
	{
		StartHome();
		Program.Click("RemoveAds");

		Assert.True(Program.Click("IAPDialog/Buy"));

		Assert.Equal("PaymentDeclined", IAPController.instance.GetFailureInfo());
		Assert.False(Inventory.Instance.checkItemOwned(IAPItem.NoAds.ToString()));
	}

	[Fact]
	public void TheSwitchesSurviveAReloadOfTheModels()
	{
		StartHome();
		// The starting values are kept, because each click toggles its setting.
		bool sound = AudioModel.audioEnabled, fps = SettingsModel.Instance.showFpsCounter;
		Program.Click("Audio");
		Program.Click("Sound");
		Program.Click("CloseAudio");
		Program.Click("Settings");
		Program.Click("ShowFps");

		PlayerPrefs.Reload();
		// audioEnabled is reset to its old value before loadSettings, so the assert sees only what
		// was read back from the reloaded prefs.
		AudioModel.audioEnabled = sound;
		AudioModel.loadSettings();
		SettingsModel.reload();

		Assert.Equal(!sound, AudioModel.audioEnabled);
		Assert.Equal(!fps, SettingsModel.Instance.showFpsCounter);
	}

	[Fact]
	public void OnlyTheMostImportantPopupShows()
	{
		string shown = "";
		PopupManager.Instance.reset();
		// The callbacks append their names: priority 610 outranks 605, so "feature" shows and
		// review's "-" callback runs, giving "feature-review".
		PopupManager.Instance.register("review", 605, () => shown += "review", () => shown += "-review");
		PopupManager.Instance.register("feature", 610, () => shown += "feature", () => shown += "-feature");
		PopupManager.Instance.show();
		Assert.Equal("feature-review", shown);
	}
}
