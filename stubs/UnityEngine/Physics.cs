// Stand-in for Unity 4's colliders, CharacterController, CollisionFlags and Physics: world bounds only, no physics engine.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Every shape is reduced to a world axis-aligned box, and the overlap, trigger and ray tests
	/// all use those boxes, while Unity tests the true sphere, capsule or rotated box.
	/// </summary>
	public enum CollisionFlags
	{
		None = 0,
		CollidedAbove = 2
	}

	public class Collider : Component
	{
		public bool isTrigger;

		// World-space box around the shape.
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

		// The local box centre/half-size turned into a world axis-aligned box.
		internal Bounds BoxToWorld(Vector3 center, Vector3 halfSize)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 e = new Vector3(Mathf.Abs(halfSize.x * s.x), Mathf.Abs(halfSize.y * s.y), Mathf.Abs(halfSize.z * s.z));
			Quaternion r = t.rotation;
			Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
			Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
				Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
				Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}

		// A capsule along the local y axis (Unity's default direction).
		internal Bounds CapsuleToWorld(Vector3 center, float radius, float height)
		{
			return BoxToWorld(center, new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius));
		}

		internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }

		// Hits the world bounds; a ray starting inside them does not hit (as Unity's colliders).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			// hitInfo stays empty here, while Unity fills in point, normal and distance.
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			float d;
			return !b.Contains(ray.origin) && b.IntersectRay(ray, out d) && d <= distance;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds() { return BoxToWorld(center, size * 0.5f); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Bounds WorldBounds()
		{
			float r = radius * MaxAbs(transform.lossyScale);
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;

		internal override Bounds WorldBounds() { return CapsuleToWorld(center, radius, height); }
	}

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;

		internal override Bounds WorldBounds() { return CapsuleToWorld(center, radius, height); }

		// Moves the transform by motion; nothing blocks it.
		public CollisionFlags Move(Vector3 motion)
		{
			// Unlike Unity's CharacterController.Move, nothing stops the motion and the result is
			// always None.
			transform.position = transform.position + motion;
			return CollisionFlags.None;
		}
	}

	public static class Physics
	{
		// Colliders whose world bounds touch the sphere.
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in ActiveColliders())
			{
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max;
				Vector3 near = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
				if ((near - position).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		internal static List<Collider> ActiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Component c in Engine.SceneComponents(true))
			{
				Collider col = c as Collider;
				if (col != null)
					list.Add(col);
			}
			return list;
		}

		// Trigger pairs that overlapped last frame, by the two collider ids.
		static readonly Dictionary<long, KeyValuePair<Collider, Collider>> touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		// Once a frame: OnTriggerEnter/Stay/Exit for pairs of overlapping colliders where one is a trigger.
		internal static void Step()
		{
			// Unlike Unity, no Rigidbody is needed for trigger messages here; one trigger in an
			// overlapping pair is enough.
			List<Collider> cols = ActiveColliders();
			Bounds[] boxes = new Bounds[cols.Count];
			for (int i = 0; i < cols.Count; i++)
				boxes[i] = cols[i].bounds;
			Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
			List<KeyValuePair<Collider, Collider>> stayed = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject || !boxes[i].Intersects(boxes[j]))
						continue;
					if (a.id > b.id)
					{
						Collider t = a; a = b; b = t;
					}
					long key = ((long)a.id << 32) | (uint)b.id;
					KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(a, b);
					now[key] = pair;
					(touching.ContainsKey(key) ? stayed : entered).Add(pair);
				}
			List<KeyValuePair<Collider, Collider>> exited = new List<KeyValuePair<Collider, Collider>>();
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> kv in touching)
				if (!now.ContainsKey(kv.Key))
					exited.Add(kv.Value);
			touching.Clear();
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> kv in now)
				touching.Add(kv.Key, kv.Value);
			foreach (KeyValuePair<Collider, Collider> p in entered)
				Send(p, "OnTriggerEnter");
			foreach (KeyValuePair<Collider, Collider> p in stayed)
				Send(p, "OnTriggerStay");
			foreach (KeyValuePair<Collider, Collider> p in exited)
				Send(p, "OnTriggerExit");
		}

		static void Send(KeyValuePair<Collider, Collider> p, string message)
		{
			Engine.SendTrigger(p.Key, p.Value, message);
			Engine.SendTrigger(p.Value, p.Key, message);
		}

		internal static void Reset() { touching.Clear(); }
	}
}
