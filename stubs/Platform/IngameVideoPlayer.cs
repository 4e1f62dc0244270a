// Stands in for the device's movie player: it prints the movie's name and plays it for movieLength
// seconds of game time (the host gives the length, as it gives clips theirs); with no length the movie
// has ended by the next poll.
using UnityEngine;

public static class IngameVideoPlayer
{
	public static float movieLength = 0f;

	static float endTime = -1f;

	public static void PlayMovie(string movieName)
	{
		Debug.Log("IngameVideoPlayer: " + movieName);
		endTime = Time.time + movieLength;
	}

	public static void StopMovie()
	{
		endTime = -1f;
	}

	public static bool IsPlaying()
	{
		return Time.time < endTime;
	}
}
