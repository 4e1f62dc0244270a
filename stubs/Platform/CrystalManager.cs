// Stands in for the social network and game-centre plug-in: never signed in; reports are kept in a list.
using System.Collections.Generic;
using UnityEngine;

public static class CrystalManager
{
	public enum eLeaderBoardID
	{
		common
	}

	public static List<string> reports = new List<string>();

	public static bool IsConnectingGC()
	{
		return false;
	}

	public static bool IsAvailableGC()
	{
		return false;
	}

	public static bool IsCrystalUIActive()
	{
		return false;
	}

	public static void LaunchGCUI()
	{
		Debug.Log("CrystalManager: not signed in");
	}

	public static void ShowProfile(bool show)
	{
		Debug.Log("CrystalManager: profile " + (show ? "shown" : "hidden") + ", not signed in");
	}

	public static void ReportAchievement(string achId, float percent)
	{
		reports.Add("achievement " + achId + " " + percent);
		Debug.Log("CrystalManager: " + reports[reports.Count - 1]);
	}

	public static void SetLeaderboardValue(eLeaderBoardID boardId, int value)
	{
		reports.Add("leaderboard " + boardId + " " + value);
		Debug.Log("CrystalManager: " + reports[reports.Count - 1]);
	}

	public static void ResetAchievements()
	{
		reports.RemoveAll(r => r.StartsWith("achievement "));
	}
}
