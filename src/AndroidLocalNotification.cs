using UnityEngine;
using System;

/// <summary>
/// Android local notification.
/// </summary>
public class AndroidLocalNotification
{
	/// <summary>
	/// Must match the fully qualified name of the Java class in the Android plugin. Every call
	/// below resolves its static methods through it.
	/// </summary>
	public static string CLASS_NAME = "com.telreto.notification.UnityNotification";

	/// <summary>
	/// Set the reboot scheduler.
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public static void SetRebootScheduler(bool enable)
	{
		// Each call opens its own class reference, and the using block releases it when the call
		// returns.
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			jc.CallStatic( "SetRebootScheduler", enable );
		}
	}

	/// <summary>
	/// Schedule the notification.
	/// </summary>
	/// <param name="id">Notification identifier.</param>
	/// <param name="title">Notification title</param>
	/// <param name="body">Notification body.</param>
	/// <param name="ticker">The ticker.</param>
	/// <param name="fireDate">Notification firing date.</param>
	public static void ScheduleNotification(int id, string title, string body, string ticker, DateTime fireDate)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			// The Unix epoch in UTC. The Java side takes the fire time as milliseconds since this
			// instant.
			DateTime referenceTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

			// A Local or Unspecified fireDate is treated as local time and shifted to UTC first.
			// For example, 1970-01-01 00:00:10 UTC gives 10000. Fractional milliseconds are
			// truncated.
			long inMilliseconds = (long)fireDate.ToUniversalTime().Subtract( referenceTime ).TotalMilliseconds;

			jc.CallStatic( "ScheduleNotification", id, title, body, ticker, inMilliseconds );
		}
	}

	/// <summary>
	/// Notify the specified id, title, body and ticker.
	/// </summary>
	/// <param name="id">Notification identifier.</param>
	/// <param name="title">Notification title</param>
	/// <param name="body">Notification body.</param>
	/// <param name="ticker">The ticker.</param>
	public static void Notify(int id, string title, string body, string ticker)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			jc.CallStatic( "Notify", id, title, body, ticker );
		}
	}
	
	/// <summary>
	/// Cancels the notification.
	/// </summary>
	/// <param name="id">Notification identifier.</param>
	public static void CancelNotification(int id)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			jc.CallStatic( "CancelNotification", id );
		}
	}

	/// <summary>
	/// Cancels all notification.
	/// </summary>
	public static void CancelAll()
	{
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			jc.CallStatic( "CancelAllNotification" );
		}
	}

	/// <summary>
	/// Shows a toast.
	/// </summary>
	/// <param name="body">Body.</param>
	public static void ShowToast(string body)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass(CLASS_NAME))
		{
			jc.CallStatic( "ShowToast", body );
		}
	}
}
