/// <summary>
/// Actions of the cheat menu.
/// </summary>
public static class ChitUtils
{
	/// <summary>
	/// Opens every block and level in the records and saves them; complete also marks each level
	/// as passed.
	/// </summary>
	public static void ChitUnlockAllLevels(bool complete)
	{
		GameRecordsData records = GameSettings.gameSettings.records;
		for (int i = 0; i < records.blockData.Length; ++i)
		{
			GameRecordsData.BlockData block = records.blockData[i];
			block.isLock = false;
			for (int j = 0; j < block.level.Length; ++j)
			{
				if (complete)
				{
					block.level[j].lockStatus = GameRecordsData.eLockStatus.unlock;
				}
				else if (block.level[j].lockStatus == GameRecordsData.eLockStatus.locked)
				{
					block.level[j].lockStatus = GameRecordsData.eLockStatus.incomplete;
				}
			}
		}
		GameDataStorage.SaveRecords(records);
	}
}
