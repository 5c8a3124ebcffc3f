/*
 * Sets up push notifications once per app run; a static flag makes any later instance's Start skip
 * it. After initDelay it starts OneSignal with auto-prompt off and a handler that only logs opened
 * notifications. After permissionCheckDelay it asks for push permission if no ask has been
 * recorded in PlayerPrefs, or if at least permissionCheckDays days have passed since the last one.
 * The two delays run as independent timers, linked only by the warning in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushNotifController : MonoBehaviour {
    public static PushNotifController instance;
    public AlertDialog permissionDialogIOS;
    private const string permissionCheckKey = "Notification-Permission-Check";

    public int permissionCheckDays = 7;
    public float permissionCheckDelay = 3.0f;  // should be comfortably longer than init delay
    public float initDelay = 0.05f;

    /// <summary>
    /// Static, so it survives scene reloads for the life of the process.
    /// </summary>
    private static bool initOnce = false;

    private static void HandleNotificationOpened (OSNotificationOpenedResult result) {
		OSNotificationPayload payload = result.notification.payload;
		Dictionary<string, object> additionalData = payload.additionalData;
		string message = payload.body;
		string actionID = result.action.actionID;

		Debug.Log("Notification opened with message: " + message);

		if (additionalData != null)
			Debug.Log("Notification contained additional data.");

		if (actionID != null)
			Debug.Log("Notification was opened from ButtonId: " + actionID);
	}

    void Start() {
        if (initOnce) {
            return;
        }
        initOnce = true;
        StartCoroutine(delayedInit());
        StartCoroutine(delayedPermissionCheck());
        // With the defaults, 0.05 + 1 = 1.05 is below 3.0, so no warning is logged.
        if (initDelay + 1.0f > permissionCheckDelay) {
            Debug.LogWarning("PushNotifController: Permission check delay ought to be comfortably longer than init delay");
            Debug.LogWarning("(time to make synchronization explicit?)");
        }
    }

    private IEnumerator delayedInit() {
        yield return new WaitForSeconds(initDelay);
        initOneSignal();
    }

    // asks for the push permission once, and again only after permissionCheckDays
    private IEnumerator delayedPermissionCheck() {
        yield return new WaitForSeconds(permissionCheckDelay);
        int today = Tether.Extensions.ScalarDay();
        // Example with 7 days: last asked on day 100, day 106 gives 6 and no prompt, and day 107
        // prompts and stores 107. The day is stored before the request is made.
        if (!PlayerPrefs.HasKey(permissionCheckKey) || today - PlayerPrefs.GetInt(permissionCheckKey) >= permissionCheckDays) {
            PlayerPrefs.SetInt(permissionCheckKey, today);
            OneSignal.RegisterForPushNotifications();
        }
    }

    private void initOneSignal() {
        Debug.Log("Starting OneSignal");

		OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null)
			.Settings(new Dictionary<string, bool>() {
				{"kOSSettingsAutoPrompt", false},
                {"kOSSettingsInAppLaunchURL", true}
            })
			.HandleNotificationOpened(HandleNotificationOpened)
			.EndInit();

		OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.ERROR, OneSignal.LOG_LEVEL.FATAL);

		OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
	}
}
