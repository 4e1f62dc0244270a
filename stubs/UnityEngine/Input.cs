// Stand-in for Unity 4's Input, Touch, TouchPhase and KeyCode: fed by the host before each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Nothing is read from devices: touches, keys and acceleration come only from the host calls
	/// and take effect at BeginFrame. KeyCode holds only the listed members, with Unity's values.
	/// </summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	/// <summary>
	/// fingerId is internal here, while Unity's Touch exposes it publicly.
	/// </summary>
	public struct Touch
	{
		internal int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		B = 98,
		E = 101,
		G = 103,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		Menu = 319
	}

	public static class Input
	{
		// A host event waiting for the next frame: kind 0 down, 1 move, 2 up.
		struct HostTouch
		{
			public int kind;
			public int finger;
			public Vector2 pos;
		}

		static readonly List<HostTouch> pendingTouches = new List<HostTouch>();
		static readonly List<KeyValuePair<KeyCode, bool>> pendingKeys = new List<KeyValuePair<KeyCode, bool>>();
		static readonly List<Touch> current = new List<Touch>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static Vector3 mouse;

		public static Vector3 acceleration { get; private set; }

		public static void HostTouchDown(int fingerId, Vector2 pos) { pendingTouches.Add(new HostTouch { kind = 0, finger = fingerId, pos = pos }); }
		public static void HostTouchMove(int fingerId, Vector2 pos) { pendingTouches.Add(new HostTouch { kind = 1, finger = fingerId, pos = pos }); }
		public static void HostTouchUp(int fingerId, Vector2 pos) { pendingTouches.Add(new HostTouch { kind = 2, finger = fingerId, pos = pos }); }
		public static void HostKey(KeyCode key, bool down) { pendingKeys.Add(new KeyValuePair<KeyCode, bool>(key, down)); }
		public static void HostAcceleration(Vector3 value) { acceleration = value; }

		public static int touchCount { get { return current.Count; } }
		public static Touch[] touches { get { return current.ToArray(); } }
		public static Touch GetTouch(int index) { return current[index]; }

		public static Vector3 mousePosition { get { return mouse; } }

		/// <summary>
		/// Only button 0 is reported, and it follows finger 0's touch rather than a mouse, so
		/// unlike Unity, buttons 1 and 2 always give false.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && Finger0Phase() == TouchPhase.Began; }

		public static bool GetMouseButton(int button)
		{
			TouchPhase? p = Finger0Phase();
			return button == 0 && p != null && p != TouchPhase.Ended && p != TouchPhase.Canceled;
		}

		public static bool GetMouseButtonUp(int button) { return button == 0 && Finger0Phase() == TouchPhase.Ended; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }

		// Any key or mouse button (finger 0) held.
		public static bool anyKey { get { return held.Count > 0 || GetMouseButton(0); } }

		static TouchPhase? Finger0Phase()
		{
			foreach (Touch t in current)
				if (t.fingerId == 0)
					return t.phase;
			return null;
		}

		// Start of a frame: ended touches go, the others turn Stationary, then the host's events apply.
		internal static void BeginFrame()
		{
			current.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < current.Count; i++)
			{
				Touch t = current[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				current[i] = t;
			}
			List<HostTouch> events = new List<HostTouch>(pendingTouches);
			pendingTouches.Clear();
			foreach (HostTouch e in events)
			{
				int i = current.FindIndex(t => t.fingerId == e.finger);
				if (e.kind == 0)
				{
					if (i >= 0)
						current.RemoveAt(i);
					current.Add(new Touch { fingerId = e.finger, position = e.pos, phase = TouchPhase.Began });
				}
				else if (i >= 0 && current[i].phase == TouchPhase.Began)
				{
					// A finger begins for a whole frame: a later move or up waits for the next one.
					pendingTouches.Add(e);
				}
				else if (i >= 0)
				{
					Touch t = current[i];
					t.deltaPosition = t.deltaPosition + (e.pos - t.position);
					t.position = e.pos;
					t.phase = e.kind == 2 ? TouchPhase.Ended : TouchPhase.Moved;
					current[i] = t;
				}
			}
			foreach (Touch t in current)
				if (t.fingerId == 0)
					mouse = new Vector3(t.position.x, t.position.y, 0f);

			foreach (KeyValuePair<KeyCode, bool> k in pendingKeys)
			{
				if (k.Value)
					held.Add(k.Key);
				else
					held.Remove(k.Key);
			}
			pendingKeys.Clear();
		}

		internal static void Reset()
		{
			pendingTouches.Clear();
			pendingKeys.Clear();
			current.Clear();
			held.Clear();
			mouse = Vector3.zero;
			acceleration = Vector3.zero;
		}
	}
}
