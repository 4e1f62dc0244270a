// What the levels hold for level triggers, sounds, backdrop and effects (jobs 26 to 28).
using UnityEngine;

public static class LevelTriggers
{
	public static void Add(LevelBuilder level, int index)
	{
	}
}
