// What the levels hold for dangers, enemies, the poacher and the world evil (jobs 15 to 18):
// Level4_1 the dangers, Level4_2 the enemies, Level4_3 the poacher, Level4_4 the world evil.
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

	static List<DangerObject> list;
	static LevelBuilder lvl;

	public static void Add(LevelBuilder level, int index)
	{
		if (index < DangersLevel || index > WorldEvilLevel)
		{
			return;
		}
		lvl = level;
		list = new List<DangerObject>();
		if (UnityEngine.Object.FindObjectOfType(typeof(AchievementCollector)) == null)
		{
			new GameObject("AchievementCollector").AddComponent<AchievementCollector>();
		}
		switch (index)
		{
			case DangersLevel: Dangers(); break;
			case EnemiesLevel: Enemies(); break;
			case PoacherLevel: Poacher(); break;
			case WorldEvilLevel: Evil(); break;
		}
		// The editor keeps the list sorted by entry point (DangerHelper's binary searches need it).
		list.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
		level.dangers.dangerList = list.ToArray();
	}

	/// <summary>
	/// Job 15. Barrier, bombs by distance and by timer, a checkpoint, the levitating obstacle, the
	/// moving obstacle, a checkpoint, the obstacle, a checkpoint, the obstacle with a tied collider and a bomb
	/// that waits for a touch.
	/// </summary>
	static void Dangers()
	{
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
		CheckPoint(4300);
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
		bomb = Danger<DangerBomb>("BombByTouch", 8300, Capsule(40), "idle", "idle2", "explosion");
		bomb.lifeTime = 30;
	}

	static void Enemies()
	{
	}

	static void Poacher()
	{
	}

	static void Evil()
	{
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
	static void Serialized(object obj, int depth)
	{
		if (depth > 6)
		{
			return;
		}
		foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.IsNotSerialized || f.IsInitOnly)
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
