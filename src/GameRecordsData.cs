/*
 * Describes blocks of levels. Fields marked NonSerialized are player progress: they are left out
 * of Unity serialization and filled from PlayerPrefs by GameDataStorage.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GameRecordsData
{
	public enum eLockStatus
	{
		locked,
		incomplete,
		unlock,
		unused
	}
	
	[System.Serializable]
	public class LevelData
	{
		public string name = "noname";
		public int masterRecord = 0;
		[NonSerialized] public eLockStatus lockStatus = eLockStatus.locked;
		[NonSerialized] public int stars = 0;
		[NonSerialized] public int record = 0;
	}
	
	[System.Serializable]
	public class BlockData
	{
		public string blockName = "noname";
		public int starsToUnlock = 0;
		[NonSerialized] public bool isLock = true;
		/// <summary>
		/// Level indices within a block come from GameSettings.GetLevelIndex.
		/// </summary>
		public LevelData[] level = new LevelData[4];
	}
	
	public BlockData[] blockData = new BlockData[6];

}
