/*
 * Holds Android notification channel names and a scene instance that static callers reach through
 * GetInstance. The instance is only registered in Start, so a test notification requested before
 * then is skipped. SetupAllNotifications hands boot-time setup to PlayerPushNotifications.
 * SetNotification accepts a channel, a title, text, a fire time and a repeat interval, but
 * schedules nothing (a stand-in: it prints what it was given) and always returns 0.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using static UnityEngine.EventSystems.EventTrigger;

public class AndroidCustomNotificationsManager : MonoBehaviour{


	private static AndroidCustomNotificationsManager _Instance;

	public const string ANDROID_NOTIF_CHANNEL_PLANTS = "channel_plants";
	public const string ANDROID_NOTIF_CHANNEL_PROTECTION = "channel_protection";
	public const string ANDROID_NOTIF_CHANNEL_SALES = "channel_sales";
	public const string ANDROID_NOTIF_CHANNEL_EVENTS = "channel_events";
	public const string ANDROID_NOTIF_CHANNEL_GENERAL_INFO = "channel_general_info";
	public const string ANDROID_NOTIF_CHANNEL_ACTION_REMINDER = "channel_action_reminder";
	public const string ANDROID_NOTIF_CHANNEL_WEEKLY_BOX_REMINDER = "channel_weekly_box_reminder";
	public const string ANDROID_NOTIF_CHANNEL_PARTY_REMINDER = "channel_party_reminder";


	private void Start()
    {
		_Instance = this;
	}

	private static AndroidCustomNotificationsManager GetInstance()
	{
		return _Instance;
	}

	public void SetupAllNotifications()
	{
		PlayerPushNotifications.SetupAtBoot();
	}

	public static void TriggerTestNotification()
	{
		string title = "Test Notification";
		string mes = "Text Description Notification";
		// The test uses the plants channel, a fire time ten seconds from now, and null in place of
		// the default 7-day interval.
		GetInstance()?.SetNotification(ANDROID_NOTIF_CHANNEL_PLANTS, title, mes, DateTime.Now.AddSeconds(10), null);
	}

	public int SetNotification(string ANDROID_NOTIF_CHANNEL_TYPE, string Title, string Text, DateTime FireTime,int? daysRepeatInterval = 7)
	{
		// No notification service here: a stand-in that only says what it would schedule.
		Debug.Log("[Notifications] stand-in, nothing scheduled: " + ANDROID_NOTIF_CHANNEL_TYPE + " \"" + Title + "\" \"" + Text + "\" at " + FireTime.ToString("yyyy-MM-dd HH:mm:ss") + (daysRepeatInterval.HasValue ? ", every " + daysRepeatInterval + " days" : ""));
		return 0;
	}
}
