// Stands in for GoogleAnalyticsV4, the Google Analytics plug-in's component. Nothing is sent: each
// session change and each hit is written as one line to Debug.Log, with the hit's fields.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public void StartSession()
	{
		Debug.Log("GoogleAnalyticsV4 StartSession");
	}

	public void StopSession()
	{
		Debug.Log("GoogleAnalyticsV4 StopSession");
	}

	public void LogScreen(AppViewHitBuilder builder)
	{
		Debug.Log("GoogleAnalyticsV4 LogScreen: " + builder);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		Debug.Log("GoogleAnalyticsV4 LogEvent: " + builder);
	}

	public void LogTransaction(TransactionHitBuilder builder)
	{
		Debug.Log("GoogleAnalyticsV4 LogTransaction: " + builder);
	}

	public void LogException(ExceptionHitBuilder builder)
	{
		Debug.Log("GoogleAnalyticsV4 LogException: " + builder);
	}
}
