/*
 * Wraps Android local notifications in static methods. Reboot rescheduling is switched on once,
 * lazily, before the first schedule or cancel. The three-argument ScheduleNotification fills both
 * title and ticker with the app's product name.
 */
using System;

public class DeviceNotification
{
    private const string iOS_NOTIFICATION_ID_KEY = "notification_id";

    /// <summary>
    /// Set only after SetRebootScheduler(true) has run, so later calls skip it.
    /// </summary>
    static bool _initialized = false;

    static void _Initialize()
    {
        if (_initialized)
        {
            return;
        }

        AndroidLocalNotification.SetRebootScheduler(true);

        _initialized = true;
    }

    public static void ScheduleNotification(
        int notificationID, string title, string body, string ticker, DateTime fireTime)
    {
        _Initialize();

        AndroidLocalNotification.ScheduleNotification(notificationID, title, body, ticker, fireTime);
    }

    public static void ScheduleNotification(int notificationID, string body, DateTime fireTime)
    {
        DeviceNotification.ScheduleNotification(notificationID, UnityEngine.Application.productName, body, UnityEngine.Application.productName, fireTime);
    }

    public static void Cancel(int notificationID)
    {
        _Initialize();

        AndroidLocalNotification.CancelNotification(notificationID);
    }

    /// <summary>
    /// Does not call _Initialize, so it can run before the reboot scheduler has ever been set.
    /// </summary>
    public static void CancelAll()
    {
        // Clear local notification
        AndroidLocalNotification.CancelAll();
    }
}
