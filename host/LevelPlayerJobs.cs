// What the levels hold for checkpoints, pickups, seeds and a killing danger (jobs 13, 14, 19, 20, 21).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LevelPlayerJobs
{
	/// <summary>
	/// The level that holds the player's pickups, checkpoints, danger and gap (build index 5).
	/// </summary>
	public const int Level = 5;

	public static void Add(LevelBuilder level, int index)
	{
		if (index != Level)
		{
			return;
		}
		// Grass counts six times until 300, so the extra mode comes before the level's end.
		level.attributes.grassPointScale = 6;
		// A picked seed leads the grass for 4 s.
		level.grass.newGrassTimeOut = 4;
		List<ObjectEnabledByDistance> items = new List<ObjectEnabledByDistance>();
		// Apart, as a trigger touching another trigger takes the pickup.
		for (int i = 0; i < 4; i++)
		{
			items.Add(Build.Bonus<CrystalBonus>("Gem" + i, 700 + 100 * i, 60));
		}
		HerbalSeed seed = Build.Bonus<HerbalSeed>("Seed", 1100, 60);
		seed.herbariumName = "herbal2";
		items.Add(seed);
		items.Add(CheckPoint("CheckPoint1", 1500));
		items.Add(Build.Bonus<UnlockItem>("UnlockItem", 1800, 60));
		// The HUD line the unlock item shows, logged as it comes and goes.
		GUIText unlock = level.hud.transform.Find("HUDUnlockContent").GetComponent<GUIText>();
		LevelTriggers.NewWatch().Add("hud unlock", () => unlock.gameObject.active ? unlock.text : "none");
		HerbalSeed seed2 = Build.Bonus<HerbalSeed>("Seed2", 2300, 60);
		seed2.herbariumName = "herbal3";
		// Seen from further: in range before the checkpoint and the unlock item before it.
		seed2.enabledDistance = 1000;
		items.Add(seed2);
		items.Add(CheckPoint("CheckPoint2", 3200));
		items.Add(CheckPoint("CheckPoint3", 6500));
		items.Add(Build.Bonus<CrystalBonus>("Gem4", 3400, 60));
		AddToCamera(level, items);

		ScorePointTrigger points = Build.Add<ScorePointTrigger>("ScorePoints", null, 2000, 0);
		points.score = 25;
		points.showPointOffset = new Vector3(0, 150, 0);
		Box(points.gameObject, new Vector3(20, 400, 200));

		// A stump that kills the man and the boar; the eagle passes above it.
		DangerObstacle stump = Build.Add<DangerObstacle>("Stump", level.dangers.transform, 2600, 60);
		stump.topBound = 100;
		stump.bottomBound = 0;
		LevelDangers.Serialized(stump, 0);
		Box(stump.gameObject, new Vector3(60, 100, 200));
		stump.posGrid = stump.CalculateGrid();
		level.dangers.dangerList = Append(level.dangers.dangerList, stump);

		// A gap from 5300 to 5700 where the ground falls far below the kill height; the fly-help
		// points carry the ghost over it.
		Gap(level, 5300, 5700);
		// The eagle's ceiling over the gap.
		PathLayerNode ceiling = new PathLayerNode();
		ceiling.begPos = new Vector2(5000, 250);
		ceiling.endPos = new Vector2(5800, 250);
		level.path.layer1Nodes = new PathLayerNode[] { ceiling };
		FlyHelpPoints help = new GameObject("FlyHelpPoints").AddComponent<FlyHelpPoints>();
		help.points = new Vector2[] { new Vector2(5250, 120), new Vector2(5500, 160), new Vector2(5750, 120) };
	}

	public static CheckPoint CheckPoint(string name, float x)
	{
		CheckPoint point = Build.Add<CheckPoint>(name, null, x, 0);
		Build.Anim(Build.Obj("Model", point.transform), 0.5f, "checkpoint", "spawn");
		point.sound = Build.Sound("checkpoint");
		Box(point.gameObject, new Vector3(20, 600, 200));
		return point;
	}

	static void Box(GameObject go, Vector3 size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.center = new Vector3(0, size.y * 0.5f, 0);
		box.isTrigger = true;
	}

	/// <summary>
	/// Adds to the camera's activation list, which stays sorted by x.
	/// </summary>
	static void AddToCamera(LevelBuilder level, List<ObjectEnabledByDistance> items)
	{
		ObjectEnabledByDistance[] old = level.cam.listOfObjectsForVisibleActivation2;
		if (old != null)
		{
			items.AddRange(old);
		}
		items.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
		level.cam.listOfObjectsForVisibleActivation2 = items.ToArray();
	}

	/// <summary>
	/// The danger list stays sorted by where each danger begins.
	/// </summary>
	static DangerObject[] Append(DangerObject[] list, DangerObject danger)
	{
		List<DangerObject> all = new List<DangerObject>(list ?? new DangerObject[0]);
		all.Add(danger);
		all.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
		return all.ToArray();
	}

	/// <summary>
	/// Drops the ground between from and to (inside one path node) to 1000 below zero.
	/// </summary>
	static void Gap(LevelBuilder level, float from, float to)
	{
		PathTimelineNode node = level.path.nodes[Mathf.FloorToInt(from / 1000)];
		float a = from - node.left;
		float b = to - node.left;
		List<Vector2> keys = new List<Vector2>();
		foreach (Vector2 k in node.keys)
		{
			if (k.x < a)
			{
				keys.Add(k);
			}
		}
		float ha = node.GetHeight(a);
		float hb = node.GetHeight(b);
		keys.Add(new Vector2(a, ha));
		keys.Add(new Vector2(a + 0.05f, -1000));
		keys.Add(new Vector2(b, -1000));
		keys.Add(new Vector2(b + 0.05f, hb));
		foreach (Vector2 k in node.keys)
		{
			if (k.x > b)
			{
				keys.Add(k);
			}
		}
		node.keys = keys.ToArray();
	}
}
