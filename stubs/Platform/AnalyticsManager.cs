// Stands in for the analytics service: it prints each event.
using UnityEngine;

public static class AnalyticsManager
{
	public static void LogEvent(string eventName)
	{
		Debug.Log("AnalyticsManager: " + eventName);
	}

	public static void LogEventWithParam(string eventName, string param, string value)
	{
		Debug.Log("AnalyticsManager: " + eventName + " " + param + "=" + value);
	}

	public static void LogEventWithParam2(string eventName, string param1, string value1, string param2, string value2)
	{
		Debug.Log("AnalyticsManager: " + eventName + " " + param1 + "=" + value1 + " " + param2 + "=" + value2);
	}
}
