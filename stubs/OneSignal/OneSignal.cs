// Stand-in for the OneSignal push-notification SDK (a push service that can't be had here): it keeps the
// handler the game gives it, counts and prints each time the push permission is asked, and hands a
// notification "opened" on this machine (OpenNotification, the player's `notify` command) to that handler.
using System;
using System.Collections.Generic;

public class OneSignal
{
	public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public static OSInFocusDisplayOption inFocusDisplayType;
	static NotificationOpened openedHandler;
	/// <summary>Stand-in only: how many times the push permission was asked.</summary>
	public static int PermissionAsked;

	public class UnityBuilder
	{
		public UnityBuilder Settings(Dictionary<string, bool> settings) => this;
		public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { openedHandler = handler; return this; }
		public void EndInit() { }
	}

	public static UnityBuilder StartInit(string appId, string googleProjectNumber) => new UnityBuilder();
	public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { }

	public static void RegisterForPushNotifications()
	{
		PermissionAsked++;
		Console.WriteLine("[OneSignal] push permission asked");
	}

	/// <summary>Stand-in only: the player opened a notification with this text (and button id).</summary>
	public static void OpenNotification(string body, string actionID = null)
	{
		var result = new OSNotificationOpenedResult
		{
			notification = new OSNotification { payload = new OSNotificationPayload { body = body } },
			action = new OSNotificationAction { actionID = actionID },
		};
		if (openedHandler != null) openedHandler(result);
		else Console.WriteLine("[OneSignal] not started: notification dropped");
	}
}

public class OSNotificationOpenedResult
{
	public OSNotificationAction action;
	public OSNotification notification;
}

public class OSNotificationAction
{
	public string actionID;
}

public class OSNotification
{
	public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
	public string body;
	public Dictionary<string, object> additionalData;
}
