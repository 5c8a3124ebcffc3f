/*
 * Debug settings screen whose buttons flip SettingsModel flags, grant test items and run progress
 * tests, each action then refreshing its own ON/OFF label. Start fills every label once from the
 * current state. The label setters skip Text fields that are not assigned, except the star total,
 * which has no such check and must be assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class SettingsView : MonoBehaviour {
	public Text invincSettingValue;
	public Text showFpsSettingValue;
	public Text screenshotSettingValue;
	public Text starValue;
	public Text adsValue;
	public Text autoTestValue;
	public Text adTestingValue;
	public Text debugConsoleValue;

	public Text unlockValue;
	
	/// <summary>
	/// Stars granted by the next AddStars press; it grows by 50 after each press and goes back to
	/// its starting value only when the component is recreated.
	/// </summary>
	public int starIncrement = 100;

	void Start() {
		setInvincLabel();
		setShowFpsLabel();
		setShowScreenshotLabel();
		setStarLabel();
		setAdsLabel();
		setUnlockLabel();
		setAutoTestLabel();
		setAdTestingLabel();
		setDebugConsoleLabel();
	}

	void setStarLabel() {
		starValue.text = Tether.Inventory.Instance.getCurrency(Tether.Inventory.Currency.Stars).commaSep();
	}

	void setInvincLabel() {
		if (invincSettingValue != null) {
			switch(SettingsModel.Instance.invincLevel) {
				case SettingsModel.InvincibleLevel.On:
					invincSettingValue.text = "ON";
					break;
				case SettingsModel.InvincibleLevel.Off:
				default:
					invincSettingValue.text = "OFF";
					break;
			}
		}
	}

	public void toggleInvincLevel() {
		// Steps through the enum by its integer value and wraps anything above 1 back to 0, so the
		// values 0 and 1 alternate.
		int level = (int)SettingsModel.Instance.invincLevel;
		level++;
		if (level > 1) {
			level = 0;
		}
		SettingsModel.Instance.setInvincibleLevel((SettingsModel.InvincibleLevel)level);
		
		setInvincLabel();
	}

	void setShowFpsLabel() {
		if (showFpsSettingValue != null) {
			showFpsSettingValue.text = SettingsModel.Instance.showFpsCounter ? "ON" : "OFF";
		}
	}

	public void toggleShowFpsCounter() {
		SettingsModel.Instance.setFpsCounter(!SettingsModel.Instance.showFpsCounter);
		setShowFpsLabel();
	}

	void setShowScreenshotLabel() {
		if (screenshotSettingValue != null) {
			screenshotSettingValue.text = SettingsModel.Instance.screenshotMode ? "ON" : "OFF";
		}
	}

	public void toggleScreenshotMode() {
		SettingsModel.Instance.setScreenshotMode(!SettingsModel.Instance.screenshotMode);
		setShowScreenshotLabel();

		// The banner is hidden only when screenshot mode turns on; turning it off does not bring
		// the banner back here.
		if (SettingsModel.Instance.screenshotMode) {
			Tether.AdModel.Instance.hideBanner();
		}
	}

	public void AddStars() {
		// On a fresh component, three presses earn 100, 150 and 200 stars, 450 in total.
		Tether.Inventory.Instance.earn(Tether.Inventory.Currency.Stars, starIncrement);
		starIncrement += 50;

		setStarLabel();
	}

	public void toggleAutoTest() {
		SettingsModel.Instance.toggleAutoTest();
		setAutoTestLabel();
	}

	public void toggleAdTesting() {
		SettingsModel.Instance.toggleAdTesting();
		setAdTestingLabel();
	}

	public void toggleDebugConsole() {
		SettingsModel.Instance.toggleDebugConsole();
		setDebugConsoleLabel();
	}

	/// <summary>
	/// Builds a zero-cost item named after IAPItem.NoAds and flips its ownership. If the item is
	/// owned, it is removed and ads come back; otherwise it is granted and ads are paid off. The
	/// label then reads AdModel.adsPaid.
	/// </summary>
	public void toggleRemoveAds() {  // DEBUG FOR INVENTORY/IAP TEST
		string name = IAPItem.NoAds.ToString();
		var item = new Tether.Inventory.InventoryItem();
		item.itemID = name;
		item.cost = 0;
		if (Tether.Inventory.Instance.checkItemOwned(name)) {
			Tether.Inventory.Instance.deleteItem(item);

			Tether.AdModel.Instance.unPayOffAds();
		}
		else {
			Tether.Inventory.Instance.grantItem(item);

			Tether.AdModel.Instance.payOffAds();
		}

		setAdsLabel();
	}

	private void setAdsLabel() {
		if (adsValue != null) {
			// ON means ads are paid off, so this label reads ON once ads are removed.
			adsValue.text = Tether.AdModel.adsPaid ? "ON" : "OFF";
		}
	}

	private void setAutoTestLabel() {
		if (autoTestValue != null) {
			autoTestValue.text = SettingsModel.Instance.autoTest ? "ON" : "OFF";
		}
	}

	private void setAdTestingLabel() {
		if (adTestingValue != null) {
			adTestingValue.text = SettingsModel.Instance.adTestMode ? "ON" : "OFF";
		}
	}

	private void setDebugConsoleLabel() {
		if (debugConsoleValue != null) {
			debugConsoleValue.text = SettingsModel.Instance.debugConsoleEnabled ? "ON" : "OFF";
		}
	}

	/// <summary>
	/// Same toggle pattern as toggleRemoveAds, with GameModeLevelSelectController.unlockAll
	/// following whether the UnlockLevels item is now owned.
	/// </summary>
	public void toggleUnlockLevels() {  // DEBUG FOR INVENTORY/IAP TEST
		string name = IAPItem.UnlockLevels.ToString();
		var item = new Tether.Inventory.InventoryItem();
		item.itemID = name;
		item.cost = 0;
		if (Tether.Inventory.Instance.checkItemOwned(name)) {
			Tether.Inventory.Instance.deleteItem(item);
			GameModeLevelSelectController.unlockAll = false;
		}
		else {
			Tether.Inventory.Instance.grantItem(item);
			GameModeLevelSelectController.unlockAll = true;
		}

		setUnlockLabel();
	}

	private void setUnlockLabel() {
		if (unlockValue != null) {
			unlockValue.text = GameModeLevelSelectController.unlockAll ? "ON" : "OFF";
		}
	}

	public void completeSomeModes() {
		Debug.LogWarning("Marking some modes complete");
		// Marks the seven listed modes complete through the progress model's test hook.
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.ClassicChallenge);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.Launch);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.Brick);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.Gravity);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.Star);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.Tower);
		Tether.ProgressModel.Instance.testCompleteMode(AppModel.Mode.UpDown);
	}

	public void completeAllModes() {
		Debug.LogWarning("Marking all modes complete");

		// Walks every value of AppModel.Mode and skips the ones GameModeModel reports as endless,
		// so only modes with an end get marked complete.
		foreach (AppModel.Mode modeId in Enum.GetValues(typeof(AppModel.Mode))) {
			if (!GameModeModel.isEndless(modeId)) {
				Tether.ProgressModel.Instance.testCompleteMode(modeId);
			}
		}
	}

	public void doSaveLoadCycle() {
		Debug.LogWarning("Starting save-load cycle");

		Tether.ProgressModel.Instance.testSaveLoadCycle(150);

		Debug.LogWarning("Finished save-load cycle");
	}

	public void doTruncationTest() {
		Debug.LogWarning("Starting truncation test");

		Tether.ProgressModel.Instance.testTruncation();

		Debug.LogWarning("Finished truncation test");
	}

	public void doRestoreProgress() {
		Debug.LogWarning("Starting progress restoration");

		Tether.ProgressRestoration.CheckLostProgress();

		Debug.LogWarning("Finished progress restoration");
	}

	public void deleteCloudSave() {
		Debug.LogWarning("Deleting cloud save");

		Tether.GameServicesModel.Instance.deleteCloudSave();
	}
}
