// Stands in for the store's rating prompt: it closes with no rating.
using UnityEngine;

public static class PluginRateApp
{
	public static void ShowRatePromt()
	{
		Debug.Log("PluginRateApp: closed with no rating");
	}

	public static bool IsRateProcess()
	{
		return false;
	}
}
