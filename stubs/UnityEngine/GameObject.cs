// Stand-in for Unity 4's UnityEngine.GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity 4, where SetActive, activeInHierarchy and GetComponent(Type) are all public,
	/// this stub makes them internal. A GameObject here is a plain list of components, with its own
	/// Transform attached first. Each change to active state is passed to Engine.ChangeActivation.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool template;      // set by Engine.Prefab: outside the scene
		internal bool keepOnLoad;    // a template made outside a scene's build
		Transform ownTransform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			Attach(ownTransform);
			Engine.Register(this);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		// Unity 4's obsolete `active`: reads activeInHierarchy, writes SetActive.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		internal bool activeInHierarchy
		{
			get
			{
				for (Transform t = ownTransform; t != null; t = t.parentRaw)
					if (!t.gameObject.activeSelfFlag)
						return false;
				return true;
			}
		}

		// A scene object: not destroyed and not under a template.
		internal bool inScene { get { return !destroyed && !ownTransform.root.gameObject.template; } }

		internal void SetActive(bool value)
		{
			Engine.ChangeActivation(this, () => activeSelfFlag = value);
		}

		public void SetActiveRecursively(bool state)
		{
			Engine.ChangeActivation(this, () => SetFlagDeep(ownTransform, state));
		}

		static void SetFlagDeep(Transform t, bool state)
		{
			t.gameObject.activeSelfFlag = state;
			foreach (Transform c in t.children)
				SetFlagDeep(c, state);
		}

		internal void Attach(Component c)
		{
			c.ownerObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			Attach(c);
			Engine.SyncState(c);
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(ownTransform, false, true, found);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> found = new List<T>();
			Collect(ownTransform, includeInactive, false, found);
			return found.ToArray();
		}

		// Depth first from t; inactive objects only with includeInactive.
		static bool Collect<T>(Transform t, bool includeInactive, bool firstOnly, List<T> found) where T : Component
		{
			GameObject go = t.gameObject;
			if (includeInactive || go.activeInHierarchy)
				foreach (Component c in go.components)
				{
					T tc = c as T;
					if (tc != null)
					{
						found.Add(tc);
						if (firstOnly)
							return true;
					}
				}
			foreach (Transform child in t.children)
				if (Collect(child, includeInactive, firstOnly, found))
					return true;
			return false;
		}

		// By name among active scene objects; "a/b" or "/a/b" follows a path from a (root) object.
		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string path = fromRoot ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go.name != first || (fromRoot && go.transform.parentRaw != null) || !go.activeInHierarchy)
					continue;
				if (slash < 0)
					return go;
				Transform t = go.transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
