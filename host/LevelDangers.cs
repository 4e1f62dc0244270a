// What the levels hold for dangers, enemies, the poacher and the world evil (jobs 15 to 18).
using UnityEngine;

public static class LevelDangers
{
	public static void Add(LevelBuilder level, int index)
	{
	}
}
