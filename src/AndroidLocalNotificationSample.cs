/*
 * A test screen for AndroidLocalNotification: the left column fires a notification at once or
 * schedules one 10 s, 30 s, 1 min or 1 h ahead, and the right column cancels them or shows a
 * toast. Scheduled ids pass through _ScheduleNotification, which adds 5000.
 */
using UnityEngine;
using System;

public class AndroidLocalNotificationSample : MonoBehaviour
{
    void Start()
    {
        // Stops the display from sleeping while this screen is shown.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnGUI()
    {
        // Half the width lets the two columns sit side by side; a sixth of the height fits each
        // column's five buttons.
        GUI.skin.button.fixedWidth = Screen.width / 2f;
        GUI.skin.button.fixedHeight = Screen.height / 6f;

        GUILayout.BeginHorizontal();
        FirstColumnMenu();
        SecondColumnMenu();
        GUILayout.EndHorizontal();
    }

    void FirstColumnMenu()
    {
        GUILayout.BeginVertical();

        if( GUILayout.Button("Notify Now" ) )
        {
			AndroidLocalNotification.Notify
				( 0, "notify_now_title", "notify_now_body", "notify_now_ticker" );
        }

        if( GUILayout.Button("Notify + 10s" ) )
        {
            // Local time is fine here because ScheduleNotification converts it to UTC.
            DateTime notificationTime = DateTime.Now.AddSeconds( 10.0f );
            _ScheduleNotification( 1, "notify_10_sec", notificationTime );
        }

        if( GUILayout.Button("Notify + 30s" ) )
        {
            DateTime notificationTime = DateTime.Now.AddSeconds( 30.0f );
            _ScheduleNotification( 2, "notify_30_sec", notificationTime );
        }

        if( GUILayout.Button("Notify + 1 min" ) )
        {
            DateTime notificationTime = DateTime.Now.AddMinutes( 1.0f );
            _ScheduleNotification( 3, "notify_1_min", notificationTime );
        }

        if( GUILayout.Button("Notify + 1 hour" ) )
        {
            DateTime notificationTime = DateTime.Now.AddHours( 1.0f );
            _ScheduleNotification( 4, "notify_1_hour", notificationTime );
        }

        GUILayout.EndVertical();
    }

    void SecondColumnMenu()
    {
        GUILayout.BeginVertical();

        if( GUILayout.Button( "Cancel All" ) )
        {
            AndroidLocalNotification.CancelAll();
        }

        if( GUILayout.Button("ShowToast" ) )
        {
            AndroidLocalNotification.ShowToast("ShowToast");
        }

        if( GUILayout.Button("Cancel + 30s" ) )
        {
            // The 30 s notification was scheduled as 2 + 5000 = 5002, so the cancel must use the
            // same sum.
            AndroidLocalNotification.CancelNotification( 2 + 5000 );
        }

        if( GUILayout.Button("Cancel + 1 min" ) )
        {
            AndroidLocalNotification.CancelNotification( 3 + 5000 );
        }

        if( GUILayout.Button("Cancel + 1 hour" ) )
        {
            AndroidLocalNotification.CancelNotification( 4 + 5000 );
        }


        GUILayout.EndVertical();
    }

    /// <summary>
    /// Builds title, body and ticker from one stem, e.g. id 1 and "notify_10_sec" give 5001 and
    /// "notify_10_sec_title".
    /// </summary>
    void _ScheduleNotification(int id, string sampleTitle, DateTime fireDate)
    {
		AndroidLocalNotification.ScheduleNotification
			( id + 5000, sampleTitle + "_title", sampleTitle + "_body", sampleTitle + "_ticker", fireDate );
    }
}
