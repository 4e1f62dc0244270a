// Stands in for the device's movie player: it prints the movie's name, and the movie has ended by the next poll.
using UnityEngine;

public static class IngameVideoPlayer
{
	public static void PlayMovie(string movieName)
	{
		Debug.Log("IngameVideoPlayer: " + movieName);
	}

	public static void StopMovie()
	{
	}

	public static bool IsPlaying()
	{
		return false;
	}
}
