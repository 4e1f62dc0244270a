// Stands in for the social network posting plug-in: the post fails.
using UnityEngine;

public static class SocialNetPoster
{
	// As ChooseLevelGUI reads it: -1 cancelled, 0 posting, 1 posted, 2 failed.
	static int postingStatus = 0;

	public static void LaunchFacebookPost()
	{
		Debug.Log("SocialNetPoster: post failed");
		postingStatus = 2;
	}

	public static int GetPostingStatus()
	{
		return postingStatus;
	}
}
