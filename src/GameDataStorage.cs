/*
 * Reads and writes player progress and options in PlayerPrefs under fixed keys. Audio volumes,
 * input style and hard mode go into four keys. Per-block lock flags and per-level lock, stars and
 * record go into keys built from the block and level indices. Herbal taken and disabled flags are
 * packed as bits of two integer masks. The total crystal count has its own getter and setter.
 */
using UnityEngine;

public class GameDataStorage : MonoBehaviour
{
	// ------------------------------ Game Settings ---------------------------------
	
	public static void SaveGameSettings()
	{
		// Only writes values. Persisting them to disk is left to PlayerPrefs.
		PlayerPrefs.SetFloat("MusicVolume", GameSettings.sound.musicVolume);
		PlayerPrefs.SetFloat("SoundVolume", GameSettings.sound.soundVolume);
		PlayerPrefs.SetInt("InputStyle", (int) GameInput.inputStyle);
		PlayerPrefs.SetInt("HardMode", GameSettings.gameSettings.gameParam.hardMode ? 1 : 0);
	}
	
	public static void LoadGameSettings()
	{
		// The current values act as defaults, so options that were never saved keep their values.
		// Hard mode instead falls back to off.
		GameSettings.sound.musicVolume = PlayerPrefs.GetFloat("MusicVolume", GameSettings.sound.musicVolume);
		GameSettings.sound.soundVolume = PlayerPrefs.GetFloat("SoundVolume", GameSettings.sound.soundVolume);
		GameInput.inputStyle = (eInputStyle) PlayerPrefs.GetInt("InputStyle", (int) GameInput.inputStyle);
		GameSettings.gameSettings.gameParam.hardMode = PlayerPrefs.GetInt("HardMode", 0) != 0;
	}
	
	// -------------------------------- Records --------------------------------------
	
	public static void SaveRecords(GameRecordsData records)
	{
		for (int i = 0; i < records.blockData.Length; ++i)
		{
			GameRecordsData.BlockData block = records.blockData[i];
			// Keys look like "block2_lock" and "level2_3_stars", so the record layout must keep
			// its block and level order for saved data to line up.
			string prefix = "block" + i;
			PlayerPrefs.SetInt(prefix + "_lock", block.isLock ? 1 : 0);
			for (int j = 0; j < block.level.Length; ++j)
			{
				GameRecordsData.LevelData level = block.level[j];
				string lvlPrefix = "level" + i + "_" + j;
				PlayerPrefs.SetInt(lvlPrefix + "_lock", (int) level.lockStatus);
				PlayerPrefs.SetInt(lvlPrefix + "_stars", level.stars);
				PlayerPrefs.SetInt(lvlPrefix + "_record", level.record);
			}
		}
	}

	public static void LoadRecords(GameRecordsData records)
	{
		for (int i = 0; i < records.blockData.Length; ++i)
		{
			GameRecordsData.BlockData block = records.blockData[i];
			string prefix = "block" + i;
			// With no saved value, block 0 starts unlocked and every later block starts locked.
			int def = (i < 1) ? 0 : 1;
			block.isLock = PlayerPrefs.GetInt(prefix + "_lock", def) != 0;
			for (int j = 0; j < block.level.Length; ++j)
			{
				GameRecordsData.LevelData level = block.level[j];
				string lvlPrefix = "level" + i + "_" + j;
				GameRecordsData.eLockStatus def_lock_status = GameRecordsData.eLockStatus.locked;
				// The first level of an unlocked block defaults to incomplete, so it can be
				// played. This uses the isLock value just loaded above.
				if (j == 0 && !block.isLock)
					def_lock_status = GameRecordsData.eLockStatus.incomplete;
				level.lockStatus = (GameRecordsData.eLockStatus) PlayerPrefs.GetInt(lvlPrefix + "_lock", (int) def_lock_status);
				level.stars = PlayerPrefs.GetInt(lvlPrefix + "_stars", 0);
				level.record = PlayerPrefs.GetInt(lvlPrefix + "_record", 0);
			}
		}
	}
	
	// -------------------------------- Grass Data --------------------------------------
	
	public static void SaveGrassData()
	{
		// Bit 0 is always set, matching the default of GetHerbariumMask, so herbal 0 counts as
		// taken. An int holds 32 bits, so distinct flags exist only for herbal indices 0 to 31.
		int mask = 1;
		int disablemask = 0;
		GrassGifManager grassMng = GrassGifManager.instance;
		int bit = 1;
		for (int i = 0; i < grassMng.herbals.Length; i++)
		{
			if (grassMng.herbals[i].isTaken)
				mask |= bit;
			if(grassMng.herbals[i].isDisable)
				disablemask |= bit;			
			bit *= 2;
		}
		PlayerPrefs.SetInt("HerbariumMask", mask);
		PlayerPrefs.SetInt("HerbariumDisableMask", disablemask);
	}
	
	public static void LoadGrassData()
	{
		int mask = GetHerbariumMask();
		int disablemask = GetHerbariumDisableMask();
		GrassGifManager grassMng = GrassGifManager.instance;
		int bit = 1;
		for (int i = 0; i < grassMng.herbals.Length; i++)
		{
			// Only sets taken flags and never clears them. isDisable, by contrast, is overwritten
			// for every herbal.
			if ((mask & bit) != 0)
				grassMng.herbals[i].isTaken = true;
			grassMng.herbals[i].isDisable = ((disablemask & bit) != 0);
			bit *= 2;
		}
	}
	
	public static int GetHerbariumMask()
	{
		return PlayerPrefs.GetInt("HerbariumMask", 1);	
	}
	
	public static int GetHerbariumDisableMask()
	{
		return PlayerPrefs.GetInt("HerbariumDisableMask", 0);	
	}
	
	public static void SetHerbariumDisableMask(int mask)
	{
		PlayerPrefs.SetInt("HerbariumDisableMask", mask);	
	}
	
	public static int GetOldHerbariumMask()
	{
		return PlayerPrefs.GetInt("OldHerbariumMask", 0);
	}

	public static void SetOldHerbariumMask(int mask)
	{
		PlayerPrefs.SetInt("OldHerbariumMask", mask);
	}
	
	// --------------------------------- Game Summary Info -----------------------------------
	
	public static int GetCrystalSummary()
	{
		return PlayerPrefs.GetInt("CrystalSummary", 0);
	}
	
	public static void SetCrystalSummary(int val)
	{
		PlayerPrefs.SetInt("CrystalSummary", val);
	}
}
