// The project's build list: each scene by name and build index, built in code as its editor scene held it.
using UnityEngine;

public static class Scenes
{
	public const int FirstLevel = 3;
	public const int LastLevel = 23;

	public static void RegisterAll()
	{
		Engine.RegisterScene("Startup", 0, BuildStartup);
		Engine.RegisterScene("MainMenu", 1, MenuScene.Create);
		Engine.RegisterScene("Stone_Enemy_Level", 2, BuildAlmanac);
		for (int i = FirstLevel; i <= LastLevel; i++)
		{
			int index = i;
			Engine.RegisterScene(LevelName(i), i, delegate { LevelBuilder.Make(index); });
		}
	}

	/// <summary>
	/// Scene 3 is block 0 (the tutorial), then four scenes a block (GameSettings.GetBlockIndex).
	/// </summary>
	public static string LevelName(int buildIndex)
	{
		int block = GameSettings.GetBlockIndex(buildIndex);
		if (block == 0)
		{
			return "Tutorial";
		}
		return "Level" + block + "_" + (GameSettings.GetLevelIndex(buildIndex) + 1);
	}

	/// <summary>
	/// The designer's level table: block 0 holds the tutorial alone, so finishing it opens block 1;
	/// blocks 1 to 5 hold four levels each.
	/// </summary>
	public static GameRecordsData Records()
	{
		string[] blockNames = { "Tutorial", "Forest", "Hills", "Swamp", "Mountains", "Kingdom of Evil" };
		int[] starsToUnlock = { 0, 0, 6, 15, 27, 39 };
		GameRecordsData records = new GameRecordsData();
		for (int b = 0; b < records.blockData.Length; b++)
		{
			GameRecordsData.BlockData block = new GameRecordsData.BlockData();
			block.blockName = blockNames[b];
			block.starsToUnlock = starsToUnlock[b];
			block.level = new GameRecordsData.LevelData[b == 0 ? 1 : 4];
			for (int l = 0; l < block.level.Length; l++)
			{
				block.level[l] = new GameRecordsData.LevelData();
				block.level[l].name = LevelName(b == 0 ? FirstLevel : b * 4 + l);
				block.level[l].masterRecord = 1000;
			}
			records.blockData[b] = block;
		}
		return records;
	}

	/// <summary>
	/// GameSettings with its statistic, and GameInput, as every scene holds them.
	/// </summary>
	public static GameSettings Settings()
	{
		GameObject go = new GameObject("GameSettings");
		GameSettings settings = go.AddComponent<GameSettings>();
		settings.records = Records();
		settings.level = new GameSettings.LevelParameters();
		settings.gameParam = new GameSettings.GameParameters();
		settings.dangers = new GameSettings.DangerParameters();
		settings.dangers.archer = new EnemyArcherParams();
		settings.dangers.fatman = new EnemyFatmanParams();
		settings.dangers.brain = new EnemyBrainParams();
		settings.dangers.spider = new EnemySpiderParams();
		settings.dangers.obstacle = new DangerObstacleParams();
		settings.dangers.barrier = new DangerBarrierParams();
		settings.lvlCompleteSound = Build.Sound("levelComplete");
		go.AddComponent<GameStatistic>();
		new GameObject("GameInput").AddComponent<GameInput>();
		return settings;
	}

	public static Camera MainCamera(string name, float x, float y, float z, bool ortho)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, z);
		go.tag = "MainCamera";
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = ortho;
		cam.orthographicSize = 320;
		cam.fieldOfView = 40;
		cam.nearClipPlane = 1;
		cam.farClipPlane = 5000;
		return cam;
	}

	static void BuildStartup()
	{
		MainCamera("Main Camera", 0, 0, -100, true);
		GameObject go = new GameObject("Startup");
		go.AddComponent<SturtupInitialization>();
		go.AddComponent<LevelLauncher>();
	}

	/// <summary>
	/// The almanac: a sliding camera over the enemy pages; Back loads the menu.
	/// </summary>
	static void BuildAlmanac()
	{
		Settings();
		Camera cam = MainCamera("Main Camera", 0, 0, -100, true);
		TouchSlidingCamera sliding = cam.gameObject.AddComponent<TouchSlidingCamera>();
		sliding.afterUpdatedObjects = new AfterCameraUpdated[0];
		cam.gameObject.AddComponent<MenuWatch>();
		LevelTriggers.AlmanacFaders(sliding);
		for (int i = 0; i < sliding.enemyList.Length; i++)
		{
			Build.Text("Page" + i + "_" + sliding.enemyList[i], null, sliding.snapOffset + sliding.snapStep * i, 0).text = sliding.enemyList[i].ToString();
		}
	}
}
