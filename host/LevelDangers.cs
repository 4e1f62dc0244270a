// What the levels hold for dangers, enemies, the poacher and the world evil (jobs 15 to 18):
// Level4_1 the dangers, Level4_2, Level5_1 and Level5_2 the enemies, Level4_3 the poacher, Level4_4 the world evil,
// Level5_3 the bombs that the flowers set off, with other dangers around them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class LevelDangers
{
	public const int DangersLevel = 16;
	public const int EnemiesLevel = 17;
	public const int PoacherLevel = 18;
	public const int WorldEvilLevel = 19;
	public const int EnemiesLevel2 = 20;
	public const int BrainLevel = 21;
	public const int FloweringLevel = 22;

	static List<DangerObject> list;
	static LevelBuilder lvl;

	public static void Add(LevelBuilder level, int index)
	{
		if (index < DangersLevel || index > FloweringLevel)
		{
			return;
		}
		lvl = level;
		list = new List<DangerObject>();
		// The player's forms carry the bone an archer's arrow sticks to.
		foreach (string form in new string[] { "Man", "Eagle", "Boar" })
		{
			Bone(level.player.transform, form + "/" + EnemyArcher.boneNameTargetArrow, 10, form == "Man" ? 120 : 60);
		}
		switch (index)
		{
			case DangersLevel: Dangers(); break;
			case EnemiesLevel: Enemies(); break;
			case PoacherLevel: Poacher(); break;
			case WorldEvilLevel: Evil(); break;
			case EnemiesLevel2: Enemies2(); break;
			case BrainLevel: Brain(); break;
			case FloweringLevel: Flowering(); break;
		}
		// The editor keeps the list sorted by entry point (DangerHelper's binary searches need it).
		list.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
		level.dangers.dangerList = list.ToArray();
		DangerTrace.Add(level.dangers.dangerList);
	}

	/// <summary>
	/// Job 15. An obstacle above the path, barrier, bombs by distance and by timer, a checkpoint, the
	/// levitating obstacle, a checkpoint before the moving obstacle's entry (1400 short of it), the moving
	/// obstacle, a checkpoint, the obstacle, a checkpoint, the obstacle with a tied collider, a checkpoint
	/// past every danger's entry point and a bomb that waits for a touch.
	/// </summary>
	static void Dangers()
	{
		// An obstacle above the path whose entry point is the barrier's (1400).
		Danger<DangerObstacle>("HighObstacle", 1500, Box(100, 100), "idle").transform.position += new Vector3(0, 600, 0);
		DangerBarrier barrier = Danger<DangerBarrier>("Barrier", 1800, Box(120, 300), "idle", "push", "destroy");
		barrier.refAnim["destroy"].wrapMode = WrapMode.Once;
		DangerBomb bomb = Danger<DangerBomb>("BombByDistance", 2400, Capsule(40), "idle", "idle2", "explosion");
		bomb.destroyDistance = 300;
		bomb.lifeTime = 10;
		bomb = Danger<DangerBomb>("BombByTimer", 2900, Capsule(40), "idle", "idle2", "explosion");
		bomb.lifeTime = 0.5f;
		CheckPoint(3100);
		DangerLevitate levitate = Danger<DangerLevitate>("Levitate", 3700, Sphere(60, 60), "idle", "attack");
		levitate.targetDeathType = PlayerDeathType.impact;
		levitate.trackType = DangerLevitate.eTrackType.loop;
		levitate.trackPoints = new DangerLevitate.TrackPoint[] { Point(0, 0, 0), Point(0, 150, 0.5f), Point(0, -150, 0.5f) };
		CheckPoint(4100);
		DangerMovingObstacle moving = Danger<DangerMovingObstacle>("MovingObstacle", 5600, Sphere(80, 80), "idle", "bowl", "jump");
		moving.movingSpeed = -400;
		moving.movingMode = DangerMovingObstacle.eMoveMode.bowl;
		moving.colliderBone = Build.Obj("Bone", moving.transform, 0, 80).transform;
		moving.camShakeSound = Build.Sound("rumble");
		CheckPoint(6000);
		Danger<DangerObstacle>("Obstacle", 6700, Box(100, 200), "idle").animationPlayAutomatically = true;
		CheckPoint(7000);
		DangerObstacleWithTiedCollider tied = Danger<DangerObstacleWithTiedCollider>("TiedObstacle", 7700, Box(100, 100), "idle");
		tied.obstacleType = DangerObject.eDangerType.movingObstacle;
		tied.colliderTiedBone = Build.Obj("Bone", tied.transform, 0, 50).transform;
		CheckPoint(7800);
		bomb = Danger<DangerBomb>("BombByTouch", 8300, Capsule(40), "idle", "idle2", "explosion");
		bomb.lifeTime = 30;
	}

	/// <summary>
	/// Job 16. Archer, bee, a checkpoint and the fatman, far enough apart that each meets the player
	/// alone and a boar that became one at the start no longer speeds when it meets the archer; past
	/// them two crawlers.
	/// </summary>
	static void Enemies()
	{
		EnemyArcher archer = Danger<EnemyArcher>("Archer", 2800, Box(80, 200), "idle", "attack", "death", "deathAlt");
		Bone(archer.transform, "Root/Hips_Joint/Spine/Root_Arm_n_Head/Arm_Left/Elbow_Left/Hand_Left/Bow/Arrow", -90, 120);
		// Its sphere on the bee, 160 up: the dive takes it to the man's height 160 (the boar's 100).
		EnemyBee bee = Danger<EnemyBee>("Bee", 3700, Sphere(40, 0), "idle", "prepare", "aiming", "attack", "death");
		bee.transform.position += new Vector3(0, 160, 0);
		bee.attackMovementSpeed = 1200;
		bee.keepDistance = 500;
		bee.attackStartOffset = 600;
		EnemyFatman fatman = Danger<EnemyFatman>("Fatman", 5800, Box(120, 250), "idle", "wait", "attack", "death");
		Bone(fatman.transform, "Bugai/bones/bip_pelvis/bip_spine_0/bip_spine_1/bip_collar_L/bip_upperArm_L/bip_lowerArm_L/bip_hand_L", -150, 120);
		CheckPoint(4800);
		// Past the fatman two crawlers that the player enters at 6000: one explodes at once, the other
		// runs 450 units at it and stops inside its explosion.
		EnemyCrawler crawler = Danger<EnemyCrawler>("BlastCrawler", 7500, Sphere(50, 50), "idle", "run", "explosion");
		crawler.leftBound = 1500;
		crawler.track = new EnemyCrawler.TrackPoint[] { Crawl(EnemyCrawler.eCrawlerState.destroy, 0, -1, -10000) };
		crawler = Danger<EnemyCrawler>("RunningCrawler", 8000, Sphere(50, 50), "idle", "run", "explosion");
		crawler.leftBound = 2000;
		crawler.track = new EnemyCrawler.TrackPoint[] {
			Crawl(EnemyCrawler.eCrawlerState.run, -600, 450, -10000), Crawl(EnemyCrawler.eCrawlerState.idle, 0, -1, -10000) };
	}

	/// <summary>
	/// Job 16, the rest. Spider (its bombs from GameSettings.dangers.spider), a checkpoint, the
	/// turnskin, a checkpoint and the crawler.
	/// </summary>
	static void Enemies2()
	{
		EnemySpider spider = Danger<EnemySpider>("Spider", 1800, Box(150, 150),
			"idle", "walk", "ambush", "hide", "attack1", "attack2", "death", "turn", "prepare");
		Build.Anim(Build.Obj("Vomit", spider.transform), 1.0f, "action");
		spider.spiderBehaviour.movementSpeed = 200;
		spider.spiderBehaviour.bombDropFirst = 0;
		spider.spiderBehaviour.bombDropStep = 100;
		spider.spiderBehaviour.bombQuantity = 2;
		spider.spiderBehaviour.slowMo = new SlowMoParameters();
		((GameSettings)UnityEngine.Object.FindObjectOfType(typeof(GameSettings))).dangers.spider.bombPrefab = BombPrefab();
		CheckPoint(3600);
		Turnskin(4500);
		CheckPoint(5300);
		EnemyCrawler crawler = Danger<EnemyCrawler>("Crawler", 6200, Sphere(50, 50), "idle", "run", "dig", "ambush", "stand",
			"explosion", "explosion_fast");
		crawler.slowMoParameters = new SlowMoParameters();
		crawler.track = new EnemyCrawler.TrackPoint[] {
			Crawl(EnemyCrawler.eCrawlerState.idle, 0, -1, 700),
			Crawl(EnemyCrawler.eCrawlerState.run, -300, -1, 450),
			Crawl(EnemyCrawler.eCrawlerState.dig, 0, -1, -10000),
			Crawl(EnemyCrawler.eCrawlerState.ambush, -100, -1, -10000) };
	}

	/// <summary>
	/// Job 16, the brains. The first waits, teleports ahead of the man and catches him. The second,
	/// past a checkpoint, waits; the eagle flies over it, it chases, teleports ahead low, the eagle
	/// passes over it again and the chase ends in the catch.
	/// </summary>
	static void Brain()
	{
		Brain("Brain", 1500, 150, 300, 200);
		CheckPoint(3000);
		Brain("Brain2", 4200, 1000, 300, 100);
		// The gap closes fast enough for a catch within the level (the default, 6.5, takes 16 s and more).
		((GameSettings)UnityEngine.Object.FindObjectOfType(typeof(GameSettings))).dangers.brain.horizontalRelativeSpeed = 25;
	}

	/// <summary>
	/// Job 15, the bombs that wait for the flower front (the player's x + the flowers' offsetX + rangeX - 130)
	/// while grass grows: one for the growing man, one far enough on for a boar that grows none; and
	/// dangers that meet the player on the way or at his death there.
	/// </summary>
	static void Flowering()
	{
		// The flowers spread 100 ahead of the man here: with none, their front (x + 70) sets a bomb
		// off only as he touches it.
		lvl.grass.flowers.offsetX = 100;
		foreach (float x in new float[] { 2000, 4000 })
		{
			DangerBomb bomb = Danger<DangerBomb>("BombByFlowers" + x, x, Capsule(40), "idle", "idle2", "explosion");
			bomb.destroyByFlowering = true;
			bomb.lifeTime = 30;
		}
		// A moving obstacle with a box collider (no sphere) on a ledge above the path.
		Danger<DangerMovingObstacle>("MovingBox", 3000, Box(100, 100), "idle").transform.position += new Vector3(0, 600, 0);
		// A brain past the second bomb: entered just before the boar dies there, it teleports while he
		// lies dead and is reset by the respawn in the teleport's last half second.
		Brain("LateBrain", 4400, 110, 300, 200);
		// A star that keeps ahead of the player; when he is gone it rises 200.
		EnemyTurnskin star = Turnskin(3000);
		star.name = "Star";
		star.trackPoints = new EnemyTurnskin.TrackPoint[] {
			Turn(EnemyTurnskin.eTurnskinState.starWait, EnemyTurnskin.eModelEntity.star, "idle", -1, -1, 0),
			Turn(EnemyTurnskin.eTurnskinState.starWait, EnemyTurnskin.eModelEntity.star, "idle", -1, -1, 0) };
		star.trackPoints[0].moveStyle = EnemyTurnskin.eMoveStyle.keepDistanceFromTarget;
		star.trackPoints[1].offset = new Vector2(0, 200);
	}

	static void Brain(string name, float x, float turnOnDistance, float teleportX, float teleportY)
	{
		EnemyBrain brain = Danger<EnemyBrain>(name, x, Sphere(60, 0), "idle", "fly", "death", "attackAlt", "maneuver");
		brain.transform.position += new Vector3(0, 150, 0);
		Bone(brain.transform, "root/Hips_Joint", 0, 0);
		Build.Anim(Build.Obj("Brain_Monster", brain.transform), 1.0f, "idle");
		Build.Anim(Build.Obj("TeleportIn", brain.transform), 1.0f, "action");
		Build.Anim(Build.Obj("TeleportOut", brain.transform), 1.0f, "action");
		EnemyBrain.TeleportDescribe teleport = new EnemyBrain.TeleportDescribe();
		teleport.turnOnDistance = turnOnDistance;
		teleport.teleportXOffset = teleportX;
		teleport.teleportYPosition = teleportY;
		brain.teleports = new EnemyBrain.TeleportDescribe[] { teleport };
	}

	/// <summary>
	/// The turnskin: an archer that shoots, then teleports out and comes back as a thorny star.
	/// </summary>
	static EnemyTurnskin Turnskin(float x)
	{
		EnemyTurnskin turnskin = Danger<EnemyTurnskin>("Turnskin", x, null);
		string[] models = { "Archer", "Star", "TeleportInArcher", "TeleportInStar", "TeleportOutArcher", "TeleportOutStar", "CommonDanger" };
		turnskin.modelList = new EnemyTurnskin.ModelEntity[models.Length];
		for (int i = 0; i < models.Length; i++)
		{
			turnskin.modelList[i] = new EnemyTurnskin.ModelEntity(models[i]);
			turnskin.modelList[i].obj = Build.Obj(models[i], turnskin.transform);
			Build.Anim(turnskin.modelList[i].obj, 0.5f, "idle", "aim", "shoot", "teleport", "attack", "death", "deathAlt");
		}
		Bone(turnskin.transform, "Archer/Root/Hips_Joint/Spine/Root_Arm_n_Head/Arm_Left/Elbow_Left/Hand_Left/Bow/Arrow", -90, 120);
		turnskin.trackPoints = new EnemyTurnskin.TrackPoint[] {
			Turn(EnemyTurnskin.eTurnskinState.archerWait, EnemyTurnskin.eModelEntity.archer, "idle", 500, -1, 0),
			Turn(EnemyTurnskin.eTurnskinState.archerAim, EnemyTurnskin.eModelEntity.archer, "aim", -1, 0.3f, 0),
			Turn(EnemyTurnskin.eTurnskinState.archerShoot, EnemyTurnskin.eModelEntity.archer, "shoot", -1, 0.2f, 0),
			Turn(EnemyTurnskin.eTurnskinState.teleportOutArcher, EnemyTurnskin.eModelEntity.teleportOutArcher, "teleport", -1, 0.2f, 0),
			Turn(EnemyTurnskin.eTurnskinState.starWait, EnemyTurnskin.eModelEntity.star, "idle", -1, -1, 80) };
		turnskin.loopTrack = EnemyTurnskin.eTrackStyle.clamp;
		return turnskin;
	}

	static EnemyTurnskin.TrackPoint Turn(EnemyTurnskin.eTurnskinState state, EnemyTurnskin.eModelEntity model, string anim,
		float distanceOut, float timeOut, float radius)
	{
		EnemyTurnskin.TrackPoint p = new EnemyTurnskin.TrackPoint();
		p.state = state;
		p.modelId = model;
		p.animationName = anim;
		p.distanceOut = distanceOut;
		p.timeOut = timeOut;
		p.colliderRadius = radius;
		p.colliderTied = null;
		p.posOut = -Vector2.right;
		return p;
	}

	static EnemyCrawler.TrackPoint Crawl(EnemyCrawler.eCrawlerState state, float speed, float distance, float playerDistance)
	{
		EnemyCrawler.TrackPoint p = new EnemyCrawler.TrackPoint();
		p.state = state;
		p.horzSpeed = speed;
		p.endingDistance = distance;
		p.endingPlayerDistance = playerDistance;
		return p;
	}

	/// <summary>
	/// The spider's bomb: a template the spider clones where it drops one.
	/// </summary>
	static GameObject BombPrefab()
	{
		GameObject go = Build.Prefab("SpiderBomb");
		DangerBomb bomb = go.AddComponent<DangerBomb>();
		Serialized(bomb, 0);
		Capsule(40)(go);
		Build.Anim(go, 0.5f, "idle", "idle2", "explosion");
		bomb.lifeTime = 0.5f;
		bomb.bombType = DangerBomb.eBombType.drop;
		return go;
	}

	/// <summary>
	/// A chain of children along path; the last one at (x, y) from root.
	/// </summary>
	static Transform Bone(Transform root, string path, float x, float y)
	{
		Transform t = root;
		foreach (string name in path.Split('/'))
		{
			Transform next = t.Find(name);
			t = next != null ? next : Build.Obj(name, t).transform;
		}
		t.position = root.position + new Vector3(x, y, 0);
		return t;
	}

	/// <summary>
	/// Job 17. The poacher at 3100 opens the QTE screen when the player is 600 short of it, while the
	/// world evil is moving in; the screen's tap button counts taps towards the poacher's need.
	/// </summary>
	static void Poacher()
	{
		EnemyPoacher poacher = Danger<EnemyPoacher>("Poacher", 3100, Box(80, 200), "idle", "prepare", "cast", "attack", "death");
		poacher.castEffect = Build.Obj("CastEffect", poacher.transform);
		ScreenQTE qte = (ScreenQTE)lvl.hud.qteScreen;
		Transform t = qte.transform;
		qte.alterPlayerAnimation = Build.Anim(Build.Obj("AlterPlayer", null), 1.0f, "idle", "run", "fall", "death");
		qte.alterPlayerAniNameRun = "run";
		qte.alterPlayerAniNameFall = "fall";
		qte.alterPlayerAniNameDeath = "death";
		qte.alterPlayerSpeed = 300;
		qte.alterPlayerEffect = Build.Obj("AlterPlayerEffect", qte.alterPlayerAnimation.transform);
		qte.refHelpMessage = Build.Text("QteHelp", t, 0, 200).gameObject;
		ExecutorTapProgress taps = Build.Add<ExecutorTapProgress>("TapButton", t, 0, 0);
		ExecutorQteSuccess success = taps.gameObject.AddComponent<ExecutorQteSuccess>();
		success.screenQTE = qte;
		taps.countReachExecutor = success;
		TouchButtonSquare button = taps.gameObject.AddComponent<TouchButtonSquare>();
		button.executor = taps;
		button.refCamera = lvl.hud.camera;
		button.squareSize = new Vector2(960, 640);
		qte.tapProgressExecutor = taps;
		Evil();
	}

	/// <summary>
	/// Job 18. The world evil (it starts at the first spawn) and, at 7000, the trigger that sends it
	/// away for good.
	/// </summary>
	static void Evil()
	{
		GameObject go = Build.Obj("WorldEvil", null, 900, 300);
		WorldEvil evil = go.AddComponent<WorldEvil>();
		Serialized(evil, 0);
		evil.refAnim = Build.Anim(go, 1.0f, "move", "attack", "away");
		evil.refRender = Build.Quad(go);
		evil.refEvilObj = Build.Obj("EvilBody", go.transform);
		evil.sounds.away.sound = Build.Sound("evilAway");
		evil.sounds.attack.sound = Build.Sound("evilAttack");
		GameObject trigger = Build.Obj("TriggerWorldEvil", null, 7000, Ground(7000));
		BoxCollider box = trigger.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(40, 2000, 400);
		trigger.AddComponent<TriggerWorldEvil>();
	}

	static DangerLevitate.TrackPoint Point(float x, float y, float time)
	{
		DangerLevitate.TrackPoint p = new DangerLevitate.TrackPoint();
		p.pos = new Vector2(x, y);
		p.reachTime = time;
		return p;
	}

	/// <summary>
	/// A danger on the ground at x: its collider, its clips on the root (refAnim), in the level's list.
	/// </summary>
	static T Danger<T>(string name, float x, Action<GameObject> collider, params string[] clips) where T : DangerObject
	{
		GameObject go = Build.Obj(name, null, x, Ground(x));
		T danger = go.AddComponent<T>();
		danger.name = name;
		Serialized(danger, 0);
		if (collider != null)
		{
			collider(go);
		}
		danger.refAnim = Build.Anim(go, 1.0f, clips);
		danger.posGrid = danger.CalculateGrid();
		list.Add(danger);
		return danger;
	}

	static Action<GameObject> Box(float w, float h)
	{
		return delegate(GameObject go)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(w, h, 200);
			box.center = new Vector3(0, h * 0.5f, 0);
		};
	}

	static Action<GameObject> Sphere(float r, float y)
	{
		return delegate(GameObject go)
		{
			SphereCollider sphere = go.AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = r;
			sphere.center = new Vector3(0, y, 0);
		};
	}

	static Action<GameObject> Capsule(float r)
	{
		return delegate(GameObject go)
		{
			CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
			capsule.isTrigger = true;
			capsule.radius = r;
			capsule.height = 2 * r;
			capsule.center = new Vector3(0, r, 0);
		};
	}

	/// <summary>
	/// A checkpoint tall enough for the eagle, with its "checkpoint" and "spawn" clips.
	/// </summary>
	static CheckPoint CheckPoint(float x)
	{
		GameObject go = Build.Obj("CheckPoint", null, x, Ground(x));
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(40, 2000, 400);
		Build.Anim(Build.Obj("Flag", go.transform), 1.0f, "checkpoint", "spawn");
		CheckPoint point = go.AddComponent<CheckPoint>();
		point.sound = Build.Sound("checkpoint");
		return point;
	}

	/// <summary>
	/// The path's height at x (LevelBuilder's heights: a 500-unit ramp at the start of each 1000).
	/// </summary>
	public static float Ground(float x)
	{
		int i = Mathf.FloorToInt(x / 1000);
		float h0 = lvl.heights[Mathf.Min(i, lvl.heights.Length - 1)];
		float h1 = lvl.heights[Mathf.Min(i + 1, lvl.heights.Length - 1)];
		return Mathf.Lerp(h0, h1, (x - i * 1000) / 500);
	}

	/// <summary>
	/// What the editor's serializer gives a component: every null field of a [Serializable] class
	/// holds a new instance, every null array is empty, strings are empty.
	/// </summary>
	public static void Serialized(object obj, int depth)
	{
		if (depth > 6)
		{
			return;
		}
		foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
			{
				continue;
			}
			Type t = f.FieldType;
			object v = f.GetValue(obj);
			if (t == typeof(string))
			{
				if (v == null)
				{
					f.SetValue(obj, string.Empty);
				}
			}
			else if (t.IsArray)
			{
				if (v == null)
				{
					f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				}
			}
			else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
			{
				if (v == null)
				{
					v = Activator.CreateInstance(t);
					f.SetValue(obj, v);
				}
				Serialized(v, depth + 1);
			}
		}
	}
}

/// <summary>
/// Host only: prints each state change of the level's dangers (and of the world evil) to the trace.
/// </summary>
public static class DangerTrace
{
	public static void Add(DangerObject[] list)
	{
		LevelTriggers.Watch w = LevelTriggers.NewWatch();
		foreach (DangerObject danger in list)
		{
			Add(w, danger, null);
		}
		// The dangers made while the level runs (the spider's bombs), added as they come by a value
		// that never changes.
		List<Transform> seen = new List<Transform>();
		w.Add("", "", delegate
		{
			if (DangerHelper.tempDangersFolder != null)
			{
				foreach (Transform t in DangerHelper.tempDangersFolder)
				{
					DangerObject danger = t.GetComponent<DangerObject>();
					if (danger != null && !seen.Contains(t))
					{
						seen.Add(t);
						Add(w, danger, () => " at x " + danger.transform.position.x);
					}
				}
			}
			return "";
		}, null);
		w.Add("WorldEvil", "", () => WorldEvil.instance != null ? WorldEvilState() : "", null);
	}

	/// <summary>
	/// What changes of a danger: its state (and where, when at is given), its arrow, the turnskin's model.
	/// </summary>
	static void Add(LevelTriggers.Watch w, DangerObject danger, Func<string> at)
	{
		w.Add(danger.name, DangerObject.eDangerObjectState.inactive.ToString(), () => danger.GetDangerState().ToString(), at);
		w.Add(danger.name + " arrow", null, () => Arrow(danger), null);
		w.Add(danger.name + " model", null, () => Model(danger), null);
	}

	/// <summary>
	/// The turnskin's shown model; null for other kinds.
	/// </summary>
	public static string Model(DangerObject danger)
	{
		if (!(danger is EnemyTurnskin))
		{
			return null;
		}
		object data = typeof(EnemyTurnskin).GetField("currentData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(danger);
		return data.GetType().GetField("currentModel").GetValue(data).ToString();
	}

	/// <summary>
	/// An archer's or turnskin's arrow: its state and, when stuck, what it sticks to; null for none.
	/// </summary>
	public static string Arrow(DangerObject danger)
	{
		FieldInfo f = danger.GetType().GetField("arrow", BindingFlags.NonPublic | BindingFlags.Instance);
		EnemyArcher.ArrowController arrow = f == null ? null : (EnemyArcher.ArrowController)f.GetValue(danger);
		if (arrow == null)
		{
			return null;
		}
		EnemyArcher.ArrowController.eArrowState state = arrow.GetArrowState();
		Transform parent = (Transform)typeof(EnemyArcher.ArrowController).GetField("parentTransform",
			BindingFlags.NonPublic | BindingFlags.Instance).GetValue(arrow);
		return state == EnemyArcher.ArrowController.eArrowState.tie && parent != null ? "tie " + parent.name : state.ToString();
	}

	public static string WorldEvilState()
	{
		return typeof(WorldEvil).GetField("curState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.GetValue(WorldEvil.instance).ToString();
	}
}
