using System;
using UnityEngine;
using GameServices;

namespace Tether {
	// The platform's game services as the game uses them: sign-in, achievements, and the cloud save,
	// which is read back after sign-in and merged into local progress where the save says it should be.
	public class GameServicesModel {
		static GameServicesModel instance;
		public static GameServicesModel Instance {
			get {
				if (instance == null) {
					instance = new GameServicesModel();
					instance.trySignIn();
				}
				return instance;
			}
		}

		bool signedIn;
		string lastAuthenticateResult = "none";
		Texture2D saveIcon;

		public bool isAvailable() {
			return true;
		}

		public bool isSignedIn() {
			return signedIn;
		}

		public string getLastAuthenticateResult() {
			return lastAuthenticateResult;
		}

		public void trySignIn() {
			PlatformGameServices.Authenticate((success, result) => {
				signedIn = success;
				lastAuthenticateResult = result;
				if (success) {
					loadGameData();
				}
			});
		}

		// the id of this install's saves, so a cloud save knows where it was merged
		public string getSaveId() {
			string id = PlayerPrefs.GetString("gameservices.saveid", "");
			if (id.Length == 0) {
				id = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString("gameservices.saveid", id);
			}
			return id;
		}

		public void setSaveIcon(Texture2D icon) {
			saveIcon = icon;
		}

		// marks as done the achievements the platform already has for this player
		public void updateAchievementData() {
			foreach (string nativeId in PlatformGameServices.UnlockedAchievements) {
				AchievementsModel.Instance.syncAchievementComplete(nativeId);
			}
		}

		public void unlockAchievement(AchievementsModel.Def entry, Action<bool> onComplete) {
			PlatformGameServices.ReportAchievement(entry.nativeId, onComplete);
		}

		public void saveGameData(CloudSaveData csd) {
			if (!signedIn) return;
			PlatformGameServices.WriteSavedGame(CloudSaveData.save(csd));
		}

		public void deleteCloudSave() {
			PlatformGameServices.DeleteSavedGame();
		}

		// a cloud save not yet merged on this install is merged in (progress, stats and inventory); one newer than this
		// install's progress brings its progress in again (its stats were merged here once already). Then the
		// progress is saved to the cloud, unless the cloud save is already merged here and not newer, and
		// locally after it, so the local save is not the older.
		void loadGameData() {
			byte[] raw = PlatformGameServices.ReadSavedGame();
			bool saveNow = true;
			if (raw != null) {
				CloudSaveData csd = CloudSaveData.load(raw);
				CloudSaveMetadata metadata = csd.getMetadata();
				if (metadata.shouldMerge(getSaveId())) {
					ProgressModel.Instance.mergeFromCloudSave(csd);
					AchieveStats.Instance.mergeFromCloudSave(csd);
					Inventory.Instance.mergeFromCloudSave(csd);
				} else if (metadata.shouldOverwrite(ProgressModel.Instance.getProgressTimestamp())) {
					ProgressModel.Instance.mergeFromCloudSave(csd);
				} else {
					saveNow = false;
				}
			}
			ProgressModel.Instance.startNewCloudSave(saveNow);
			ProgressModel.Instance.save(true);
			AchieveStats.Instance.save(true);
		}
	}
}
