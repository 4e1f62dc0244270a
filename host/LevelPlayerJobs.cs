// What the levels hold for checkpoints, pickups, seeds and a killing danger (jobs 13, 14, 19, 20, 21).
using UnityEngine;

public static class LevelPlayerJobs
{
	public static void Add(LevelBuilder level, int index)
	{
	}
}
