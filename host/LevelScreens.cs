// What the levels hold for what the pause, level-complete, achievement and tutorial jobs need (jobs 22 to 25).
using UnityEngine;

public static class LevelScreens
{
	public static void Add(LevelBuilder level, int index)
	{
	}
}
