/*
 * Holds scene-wide settings and per-level state, reached through the static gameSettings that
 * Awake sets. Awake loads records, audio and input options and achievement flags from PlayerPrefs.
 * Start fills the level-complete data for the loaded scene and stores the first checkpoint. Update
 * tracks an unscaled frame time and the level timer. SaveRestoreData and LoadRestoreData pack
 * herbal and skin flags into bit masks at a checkpoint and restore them, along with the
 * GameStatistic counters.
 */
using System;
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	[System.Serializable]
	public class DangerParameters
	{
		public EnemyArcherParams archer;
		public EnemyFatmanParams fatman;
		public EnemyBrainParams brain;
		public EnemySpiderParams spider;
		public DangerObstacleParams obstacle;
		public DangerBarrierParams barrier;
	}
	
	[System.Serializable]
	public class ScoreItem
	{
		public int berryScore = 2;
		public int seedScore = 50;
		public int gemScore = 30;
	}
	
	[System.Serializable]
	public class LevelParameters
	{
		public float killZoneY = -400;
	}
	
	[System.Serializable]
	public class SoundParameters
	{
		public float musicVolume = 1.0f;
		public float soundVolume = 1.0f;

		public SoundParameters(float musicVol, float soundVol)
		{
			musicVolume = musicVol;
			soundVolume = soundVol;
		}
	}
	
	/// <summary>
	/// Checkpoint snapshot. skinMask 7 sets bits 0 to 2, so the first three skins are on until a
	/// save overwrites it.
	/// </summary>
	public class SpawnPointRestoreData
	{
		public int grassMask = 0;
		public bool manIsDying = false;
		public int skinMask = 7;
	}
	
	[System.Serializable]
	public class GameParameters
	{
		public bool hardMode = false;
	}
	
	public DangerParameters dangers;
	public LevelParameters level;
	public GameRecordsData records;
	public AudioClip lvlCompleteSound;

	public ScoreItem scoreItem = new ScoreItem();
	/// <summary>
	/// Order matters: LoadAchievements maps each array index to one bit of the saved masks, so
	/// inserting or reordering entries shifts saved flags onto other entries.
	/// </summary>
	public AchievementSystem.AchievementData[] achievements = new AchievementSystem.AchievementData[]
	{
		new AchievementSystem.AchievementData("Boost Master", AchievementSystem.eAchievementType.achievement),     	//0
		new AchievementSystem.AchievementData("Harvester", AchievementSystem.eAchievementType.achievement),     		//1
		new AchievementSystem.AchievementData("Collector", AchievementSystem.eAchievementType.achievement), 	    	//2
		new AchievementSystem.AchievementData("Gems Master", AchievementSystem.eAchievementType.achievement), 	    //3
		new AchievementSystem.AchievementData("Ruiner", AchievementSystem.eAchievementType.achievement), 		    //4
		new AchievementSystem.AchievementData("Immortal", AchievementSystem.eAchievementType.achievement), 		    //5
		new AchievementSystem.AchievementData("Stomper", AchievementSystem.eAchievementType.achievement), 		    //6
		new AchievementSystem.AchievementData("Hammer", AchievementSystem.eAchievementType.achievement), 		    //7
		new AchievementSystem.AchievementData("Destroyer", AchievementSystem.eAchievementType.achievement), 	    //8
		new AchievementSystem.AchievementData("Summoner", AchievementSystem.eAchievementType.achievement), 		    //9
		new AchievementSystem.AchievementData("Golem Hunter", AchievementSystem.eAchievementType.achievement), 	    //10
		new AchievementSystem.AchievementData("Healer", AchievementSystem.eAchievementType.achievement), 		    //11
		new AchievementSystem.AchievementData("Dodger", AchievementSystem.eAchievementType.achievement), 		    //12
		new AchievementSystem.AchievementData("Block I", AchievementSystem.eAchievementType.achievement), 		    //13
		new AchievementSystem.AchievementData("Block II", AchievementSystem.eAchievementType.achievement), 		    //14
		new AchievementSystem.AchievementData("Block III", AchievementSystem.eAchievementType.achievement), 	    	//15
		new AchievementSystem.AchievementData("Block IV", AchievementSystem.eAchievementType.achievement), 		    //16
		new AchievementSystem.AchievementData("Mastery", AchievementSystem.eAchievementType.achievement), 		    //17
		new AchievementSystem.AchievementData("Ascetic", AchievementSystem.eAchievementType.achievement), 		    //18
		new AchievementSystem.AchievementData("Herbalist", AchievementSystem.eAchievementType.achievement), 	    	//19
		new AchievementSystem.AchievementData("Achievement 21", AchievementSystem.eAchievementType.achievement), 	//20
		new AchievementSystem.AchievementData("Achievement 22", AchievementSystem.eAchievementType.achievement), 	//21
		new AchievementSystem.AchievementData("Achievement 23", AchievementSystem.eAchievementType.achievement), 	//22
		new AchievementSystem.AchievementData("Achievement 24", AchievementSystem.eAchievementType.achievement), 	//23
		new AchievementSystem.AchievementData("Achievement 25", AchievementSystem.eAchievementType.achievement), 	//24
		new AchievementSystem.AchievementData("Kulaba", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Sitara", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Shikari Urdu", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Vizarda Makari", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Amenti Kara", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Bama Kara", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Urana Bama", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Hadda", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Burai Makari", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Atan Urdu", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Evil Spirit", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 12", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 13", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 14", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 15", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 16", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 17", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 18", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 19", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Encounter 20", AchievementSystem.eAchievementType.encounter),
		new AchievementSystem.AchievementData("Achievement 46", AchievementSystem.eAchievementType.achievement), 	//45
		new AchievementSystem.AchievementData("Achievement 47", AchievementSystem.eAchievementType.achievement), 	//46
		new AchievementSystem.AchievementData("Achievement 48", AchievementSystem.eAchievementType.achievement), 	//47
		new AchievementSystem.AchievementData("Achievement 49", AchievementSystem.eAchievementType.achievement), 	//48
		new AchievementSystem.AchievementData("Achievement 50", AchievementSystem.eAchievementType.achievement), 	//49
		new AchievementSystem.AchievementData("Achievement 51", AchievementSystem.eAchievementType.achievement), 	//50
		new AchievementSystem.AchievementData("Achievement 52", AchievementSystem.eAchievementType.achievement), 	//51
	};
	public GameParameters gameParam;
	public static GameSettings gameSettings; 
	/// <summary>
	/// Static, so these volumes are shared by every scene and can be loaded before any GameSettings
	/// exists.
	/// </summary>
	public static SoundParameters sound = new SoundParameters(1, 1);
	public static float realDeltaTime = 0;
	
	private LevelCompleteData levelCompleteData = new LevelCompleteData();
	private SpawnPointRestoreData   spawPointRestoreData = new SpawnPointRestoreData();
	
	private float realTimeOld;
	
	/// <summary>
	/// Lets code that runs outside play mode find the scene's GameSettings before Awake has set the
	/// static reference.
	/// </summary>
	public static void InitForEditor()
	{
		if (!gameSettings)
		{
			gameSettings = FindObjectOfType(typeof(GameSettings)) as GameSettings;
			if (!gameSettings)
				Debug.LogWarning("Warning! Scene is not contained script object GameSettings");
		}
	}
	
	void Awake()
	{
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		
		// Must come before the loads below, which may read through gameSettings.
		GameSettings.gameSettings = this;
		GameDataStorage.LoadRecords(records);
		GameDataStorage.LoadGameSettings();
		
		levelCompleteData.isStopTimer = false;
		levelCompleteData.timer = 0;
		
		realTimeOld = Time.realtimeSinceStartup;
		LoadAchievements();
	}
	
	/// <summary>
	/// Each PlayerPrefs key "ach_N" stores 15 achievement flags as bits, lowest bit first. With the
	/// 52 default entries, keys ach_0 to ach_3 hold 15, 15, 15 and 7 flags.
	/// </summary>
	public void LoadAchievements()
	{
		int itemi = 0;
		int itemCount = achievements.Length;
		int maskItem = 0;
		while (itemi != itemCount)
		{
			int mask = PlayerPrefs.GetInt("ach_" + maskItem, 0);
			for (int i = 0; i < 15 && itemi < itemCount; i++)
			{
				achievements[itemi].isReach = ((mask & 1) != 0);
				itemi++;
				mask /= 2;
			}
			maskItem++;
		}
	}
	
	void Start()
	{
		// Resets the score fields for the loaded level. The timer is then restarted, because the
		// call stops it whenever level data exists.
		CalculateLevelCompleteData(GetCurrentLevelData());
		levelCompleteData.isStopTimer = false;
		SaveRestoreData();
		
		GuiGameHud.UpdateCrystalProgress();
	}
	
	void Update()
	{
		// Unscaled frame time capped at 0.2 s, so a one-second stall counts as 0.2. The level
		// timer below uses the scaled Time.deltaTime.
		realDeltaTime = Mathf.Clamp(Time.realtimeSinceStartup - realTimeOld, 0, 0.2f);
		realTimeOld = Time.realtimeSinceStartup;
		
		if (!levelCompleteData.isStopTimer)
			levelCompleteData.timer += Time.deltaTime;
	}
	
	/// <summary>
	/// A level counts as locked when its block or level index is out of range, when its block is
	/// locked, or when its status is locked. When ChooseLevelGUI.IsFreeVersion() returns true,
	/// blocks past index 1 count as locked as well.
	/// </summary>
	public bool IsLevelLock(int lvlNum)
	{
		int blockIndex = GetBlockIndex(lvlNum);
		if (blockIndex < 0 || blockIndex >= records.blockData.Length)
			return true;
		if (records.blockData[blockIndex].isLock)
			return true;
		int levelIndex = GetLevelIndex(lvlNum);
		if (levelIndex < 0 || levelIndex >= records.blockData[blockIndex].level.Length)
			return true;
		if (records.blockData[blockIndex].level[levelIndex].lockStatus == GameRecordsData.eLockStatus.locked)
			return true;
		
		if (ChooseLevelGUI.IsFreeVersion() && blockIndex > 1)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Maps a scene index to a block of four scenes; indices below 3 belong to no block. For
	/// example, 3 gives 0, 4 and 7 give 1, and 8 gives 2.
	/// </summary>
	public static int GetBlockIndex(int lvlNum)
	{
		if (lvlNum < 3)
			return -1;
		return lvlNum / 4;
	}
	
	/// <summary>
	/// Scene index 5 gives block 1 and level 5 - 4 = 1. Block 0 and the no-block case both give
	/// level 0.
	/// </summary>
	public static int GetLevelIndex(int lvlNum)
	{
		int blockIndex = GetBlockIndex(lvlNum);
		if (blockIndex < 0)
			return 0;
		if (blockIndex == 0)
			return 0;
		return lvlNum - blockIndex * 4;
	}
	
	public GameRecordsData.LevelData GetCurrentLevelData()
	{
		// Application.loadedLevel is the build index of the current scene.
		int blockIndex = GetBlockIndex(Application.loadedLevel);
		if (blockIndex < 0)
			return null;
		int levelIndex = GetLevelIndex(Application.loadedLevel);
		if (blockIndex >= records.blockData.Length || levelIndex >= records.blockData[blockIndex].level.Length)
			return null;
		return records.blockData[blockIndex].level[levelIndex];
	}

	/// <summary>
	/// Resets the completion summary. For a known level, it also stores the score and raises the
	/// stored record and stars if the new values are higher; it never lowers them. The changes stay
	/// in memory: this method does not call GameDataStorage.SaveRecords.
	/// </summary>
	public void CalculateLevelCompleteData(GameRecordsData.LevelData levelData)
	{
		levelCompleteData.score = 0;
		levelCompleteData.isNewRecord = false;
		levelCompleteData.prevScore = 0;
		levelCompleteData.masterRecord = 0;
		levelCompleteData.levelName = "Unknown";
		levelCompleteData.isStopTimer = false;

		// With no level data, the timer keeps running and the name stays "Unknown".
		if (levelData == null)
			return;
		
		levelCompleteData.prevScore = levelData.record;
		levelCompleteData.masterRecord = levelData.masterRecord;
		levelCompleteData.levelName = levelData.name;
		levelCompleteData.isStopTimer = true;
		
		levelCompleteData.score = ScoreManager.CalculatePartOfScore(ScoreManager.eScorePart.allComplete);

		// update scores
		if (levelData.record < levelCompleteData.score)
			levelData.record = levelCompleteData.score;
		int starQuantity = ScoreManager.GetStarQuantity();
		if (levelData.stars < starQuantity)
			levelData.stars = starQuantity;
	}

	/// <summary>
	/// Static but writes into the gameSettings instance, so Awake must have run.
	/// GameStatistic.instance must also exist, because it is called without a check.
	/// </summary>
	public static void SaveRestoreData()
	{
		GameStatistic.instance.SaveOnCheckpoint();

		int grassMask = 0;
		int bit = 1;
		if(GrassGifManager.instance != null)
		{
			GrassGifManager grassMng = GrassGifManager.instance;
			for (int i = 0; i < grassMng.herbals.Length; i++)
			{
				// Adding distinct powers of two gives the same result as OR-ing the bits.
				if (grassMng.herbals[i].isTaken)
					grassMask += bit;
				bit *= 2;
			}
		}
		gameSettings.spawPointRestoreData.grassMask = grassMask;

		// Skin and dying state are saved only when LevelAttributes reports itself as installed;
		// otherwise the previous snapshot values stay.
		if(LevelAttributes.IsInstalled)
		{
			bool[] isEnabled = LevelAttributes.instance.skinEnabled;
			bit = 1;
			int mask = 0;
			for (int i = 0; i < isEnabled.Length; i++)
			{
				if (isEnabled[i])
					mask += bit;
				bit *= 2;
			}
			gameSettings.spawPointRestoreData.skinMask = mask;

			gameSettings.spawPointRestoreData.manIsDying = LevelAttributes.instance.isManDying;
		}
	}
	
	public static void LoadRestoreData()
	{
		GameStatistic.instance.LoadFromCheckpoint();
		
		int grassMask = gameSettings.spawPointRestoreData.grassMask;
		int bit = 1;
		GrassGifManager grassMng = GrassGifManager.instance;
		if(grassMng != null)
		{
			for (int i = 0; i < grassMng.herbals.Length; i++)
			{
				// Herbals picked after the checkpoint, taken now but clear in the saved mask, are
				// deleted. Herbals not taken now are left alone.
				if (grassMng.herbals[i].isTaken && (grassMask & bit) == 0)
					grassMng.DeleteHerbal(i);
				bit *= 2;
			}
		}
		GrassGifManager.ChooseRandomHerbal();
		if(LevelAttributes.instance != null)
		{
			int mask = gameSettings.spawPointRestoreData.skinMask;
			bit = 1;
			for (int i = 0; i < LevelAttributes.instance.skinEnabled.Length; i++)
			{
				LevelAttributes.instance.skinEnabled[i] = (mask & bit) != 0;
				bit *= 2;
			}
			LevelAttributes.instance.isManDying = gameSettings.spawPointRestoreData.manIsDying;
		}
		GuiGameHud.UpdateCrystalProgress();
	}
	
	public static LevelCompleteData GetLevelCompleteData()
	{
		return gameSettings.levelCompleteData;
	}
}
