// Stand-in for Unity 4's Component, Behaviour, MonoBehaviour, Coroutine, YieldInstruction and WaitForSeconds.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		// Engine bookkeeping lives here, so Instantiate (which copies fields below Component) skips it.
		internal GameObject ownerObject;
		internal bool awoken;   // Awake called
		internal bool live;     // OnEnable called and OnDisable not since
		internal bool started;  // Start called

		public GameObject gameObject { get { return ownerObject; } }
		public Transform transform { get { return ownerObject != null ? ownerObject.transform : null; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : Component { return ownerObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return ownerObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return ownerObject.GetComponentsInChildren<T>(false); }

		// Called once a frame after Update and coroutines, before LateUpdate, while active (and enabled).
		internal virtual void OnEngineFrame(float deltaTime) { }

		// Called on each component of a clone after Instantiate copied its fields.
		internal virtual void OnInstantiated() { }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				Engine.SyncState(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			Engine.coroutines.Add(co);
			co.Advance();
			return co;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested).
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingFor;
		float resumeTime;
		internal bool done;
		internal int lastFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready
		{
			get
			{
				if (waitingFor is WaitForSeconds)
					return Time.time >= resumeTime;
				Coroutine other = waitingFor as Coroutine;
				return other == null || other.done;
			}
		}

		// Runs the routine up to its next yield.
		internal void Advance()
		{
			lastFrame = Engine.frame;
			while (stack.Count > 0 && !done)
			{
				IEnumerator e = stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (System.Exception ex)
				{
					Engine.ReportException(ex, owner.GetType().Name + " coroutine");
					break;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator)
				{
					stack.Push((IEnumerator)y);
					continue;
				}
				waitingFor = y;
				if (y is WaitForSeconds)
					resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			done = true;
		}
	}
}
