/*
 * Exercises the cloud save path. Progress written by saveToCloud is read back through
 * PlatformGameServices as named chunks of a CloudSaveData, and saves planted with WriteSavedGame
 * are merged on the next trySignIn. The merge checks plant saves with and without this install's
 * save id, and with older or newer timestamps, to show when progress and stats are taken in. Other
 * checks cover the star balance kept across a new run, a cloud inventory added to the local one
 * and written back, and how often the push permission is asked. Singletons are shared by the whole
 * process, so results are compared with values read at the start rather than with fixed totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServices;
using Tether;
using UnityEngine;
using Xunit;
using Diff = GameModeModel.LevelDifficulty;

public class CloudSaveTests
{
	[Fact]
	public void ProgressSavedToTheCloudLoadsBack()
	{
		var services = GameServicesModel.Instance; // signs in and starts the cloud save
		ProgressModel.Instance.setLevelDone(AppModel.Mode.Classic, Diff.Hard, 2);
		ProgressModel.Instance.saveToCloud();

		var csd = CloudSaveData.load(PlatformGameServices.ReadSavedGame());
		var md = new ProgressModel.ModeData();
		csd.getChunk<ProgressSaveData>("mode.Classic").copyTo(md);
		Assert.True(md.getDone(Diff.Hard, 2));
		// shouldMerge is false for this install's own save id and true for another id, so the
		// merge can tell a save it has already taken in from one made elsewhere.
		Assert.False(csd.getMetadata().shouldMerge(services.getSaveId()));
		Assert.True(csd.getMetadata().shouldMerge("another install"));
	}

	// a cloud save from elsewhere: one level done and games played; merged on mergedOn (if any), saved at stamp
	static void writeCloudSave(int level, float gamesPlayed, string mergedOn, DateTime stamp)
	{
		var csd = new CloudSaveData();
		var metadata = csd.getMetadata();
		if (mergedOn != null) metadata.markMerged(mergedOn);
		// The "r" format writes the time as an RFC 1123 string.
		metadata.setData("timestamp", stamp.ToString("r"));
		var md = new ProgressModel.ModeData { id = AppModel.Mode.Classic };
		md.setDone(Diff.Medium, level);
		var psd = new ProgressSaveData();
		psd.copyFrom(md);
		csd.addChunk("mode.Classic", psd);
		var stats = new DataDictionarySerializer<float>();
		// Games played are stored under the GamePlayed key's name as raw stats, which the merge
		// adds to the local count.
		stats.copyFrom(new Dictionary<string, float> { { AchieveStatsKey.GamePlayed.ToString(), gamesPlayed } });
		csd.addChunk("achievestats-raw", stats);
		PlatformGameServices.WriteSavedGame(CloudSaveData.save(csd));
	}

	[Fact]
	public void ACloudSaveIsMergedOnceAndANewerOneBringsItsProgressIn()
	{
		var services = GameServicesModel.Instance;
		// The count is read first because earlier runs may already have raised it.
		int played = AchieveStats.Instance.getInt(AchieveStatsKey.GamePlayed);

		writeCloudSave(5, 3, null, DateTime.UtcNow.AddDays(-1)); // not merged here: merged, however old
		services.trySignIn();
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Classic, Diff.Medium, 5));
		services.trySignIn(); // the cloud save it wrote back: merged here already
		// After two sign-ins the count rose by 3 only once: the first merged the save, and the
		// second found this install's id in the save it wrote back.
		Assert.Equal(played + 3, AchieveStats.Instance.getInt(AchieveStatsKey.GamePlayed));

		writeCloudSave(6, 3, services.getSaveId(), DateTime.UtcNow.AddDays(-1)); // merged and older: nothing comes in
		services.trySignIn();
		Assert.False(ProgressModel.Instance.getLevelDone(AppModel.Mode.Classic, Diff.Medium, 6));

		writeCloudSave(7, 3, services.getSaveId(), DateTime.UtcNow.AddHours(1)); // merged and newer: progress comes in, stats not again
		services.trySignIn();
		Assert.True(ProgressModel.Instance.getLevelDone(AppModel.Mode.Classic, Diff.Medium, 7));
		Assert.Equal(played + 3, AchieveStats.Instance.getInt(AchieveStatsKey.GamePlayed));
	}

	[Fact]
	public void TheStarBalanceSurvivesALevelLoadAndANewRun()
	{
		GameScene.Play(AppModel.Mode.ClassicChallenge); // the level loader adds its JSON settings
		Inventory.Instance.earn(Inventory.Currency.Stars, 7);
		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);

		// Clearing the private static field and then reloading PlayerPrefs acts as a new start of
		// the game; the balance must come back unchanged.
		typeof(Inventory).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		PlayerPrefs.Reload();

		Assert.Equal(stars, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
	}

	[Fact]
	public void TheCloudInventoryMergesIntoAnotherInstallAndStaysInTheCloud()
	{
		var services = GameServicesModel.Instance;
		int stars = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
		var csd = new CloudSaveData();
		// The metadata is fetched before saving, as in writeCloudSave, though nothing is set in
		// it.
		csd.getMetadata();
		var inventory = new Inventory.InventorySaveData();
		inventory.currencies["Stars"] = 40;
		inventory.items.Add("item from the cloud");
		csd.addChunk("inventory", inventory);
		PlatformGameServices.WriteSavedGame(CloudSaveData.save(csd));

		services.trySignIn();

		// Worked example: with 12 stars locally, the merge gives 52. The cloud chunk read back
		// afterwards must hold the same merged total and the item.
		Assert.Equal(stars + 40, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
		Assert.True(Inventory.Instance.checkItemOwned("item from the cloud"));
		var cloud = CloudSaveData.load(PlatformGameServices.ReadSavedGame()).getChunk<Inventory.InventorySaveData>("inventory");
		Assert.Equal(stars + 40, cloud.currencies["Stars"]);
		Assert.Contains("item from the cloud", cloud.items);
	}

	// the home scene's services, as in a new run of the game
	static PushNotifController startHome()
	{
		Host.Reset();
		// Resetting the private initOnce flag lets the push controller do its first-start work
		// again in the rebuilt home scene.
		typeof(PushNotifController).GetField("initOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		HomeServices.Build(SceneKit.Make("Canvas").transform, SceneKit.Make("Debug").transform);
		return Host.Roots().First(g => g.name == "PushNotifController").GetComponent<PushNotifController>();
	}

	[Fact]
	public void PushPermissionIsAskedAfterTheDelayAndNotAgainWithinTheDays()
	{
		const string key = "Notification-Permission-Check";
		PlayerPrefs.DeleteKey(key);
		int asked = OneSignal.PermissionAsked;
		var push = startHome();
		// 0.2 before permissionCheckDelay ends nothing has been asked; after 0.4 more, the count
		// has risen by one.
		Host.Run(push.permissionCheckDelay - 0.2f);
		Assert.Equal(asked, OneSignal.PermissionAsked);
		Host.Run(0.4f);
		Assert.Equal(asked + 1, OneSignal.PermissionAsked);

		// A last check permissionCheckDays - 1 days ago is still too recent, so no new request is
		// made. One day further back, it asks again. For example, with 7 days, a value of today
		// minus 6 is refused and today minus 7 asks.
		PlayerPrefs.SetInt(key, Extensions.ScalarDay() - (push.permissionCheckDays - 1));
		startHome();
		Host.Run(push.permissionCheckDelay + 1);
		Assert.Equal(asked + 1, OneSignal.PermissionAsked);

		PlayerPrefs.SetInt(key, Extensions.ScalarDay() - push.permissionCheckDays);
		startHome();
		Host.Run(push.permissionCheckDelay + 1);
		Assert.Equal(asked + 2, OneSignal.PermissionAsked);
	}
}
