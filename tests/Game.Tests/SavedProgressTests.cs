/*
 * Checks that level records, unlocks, sound volumes, input style and hard mode, once saved through
 * GameDataStorage, come back when a new GameSettings wakes against the same prefs file. Records
 * builds the empty 6-block, 4-level structure that Wake gives the component before it activates.
 * Parallel runs are turned off because the tests share engine statics and PlayerPrefs.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SavedProgressTests
{
	static GameRecordsData Records()
	{
		GameRecordsData records = new GameRecordsData();
		for (int b = 0; b < 6; b++)
		{
			records.blockData[b] = new GameRecordsData.BlockData();
			for (int l = 0; l < 4; l++)
			{
				records.blockData[b].level[l] = new GameRecordsData.LevelData();
			}
		}
		return records;
	}

	// A GameSettings woken as the engine wakes it: fields set first, Awake on activation.
	static GameSettings Wake()
	{
		GameObject go = new GameObject("GameSettings");
		go.active = false;
		GameSettings settings = go.AddComponent<GameSettings>();
		settings.records = Records();
		settings.gameParam = new GameSettings.GameParameters();
		go.active = true;
		return settings;
	}

	[Fact]
	public void ProgressAndOptionsLastFromRunToRun()
	{
		string prefs = Path.GetTempFileName();
		// GetTempFileName creates the file, so deleting it leaves an unused path with no saved
		// prefs, and the first wake starts from defaults.
		File.Delete(prefs);
		Engine.Reset();
		PlayerPrefs.SetFilePath(prefs);

		GameSettings settings = Wake();
		// On a new file only scene 3 is open, and scenes 4 to 23 start locked.
		Assert.False(settings.IsLevelLock(3));
		for (int scene = 4; scene < 24; scene++)
		{
			Assert.True(settings.IsLevelLock(scene), "scene " + scene);
		}

		GameRecordsData.LevelData level = settings.records.blockData[1].level[2];
		level.record = 1234;
		level.stars = 2;
		level.lockStatus = GameRecordsData.eLockStatus.unlock;
		settings.records.blockData[1].isLock = false;
		GameDataStorage.SaveRecords(settings.records);
		GameSettings.sound.musicVolume = 0.25f;
		GameSettings.sound.soundVolume = 0.5f;
		GameInput.inputStyle = eInputStyle.eisKeyboard;
		settings.gameParam.hardMode = true;
		GameDataStorage.SaveGameSettings();

		// The reset clears the engine, so the prefs path must be set again. Sound and input style
		// are then set to other values, so the asserts below can pass only on loaded data.
		Engine.Reset();
		GameSettings.sound = new GameSettings.SoundParameters(1, 1);
		GameInput.inputStyle = eInputStyle.eisButton;
		PlayerPrefs.SetFilePath(prefs);
		GameSettings again = Wake();
		GameRecordsData.LevelData read = again.records.blockData[1].level[2];
		Assert.Equal(1234, read.record);
		Assert.Equal(2, read.stars);
		// After the reload, scene 6 reads as open and scene 7 stays locked.
		Assert.False(again.IsLevelLock(6));
		Assert.True(again.IsLevelLock(7));
		Assert.Equal(0.25f, GameSettings.sound.musicVolume);
		Assert.Equal(0.5f, GameSettings.sound.soundVolume);
		Assert.Equal(eInputStyle.eisKeyboard, GameInput.inputStyle);
		Assert.True(again.gameParam.hardMode);
		File.Delete(prefs);
	}
}
