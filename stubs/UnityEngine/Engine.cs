// Stand-in for Unity 4's player loop: the host's driver (scenes, frames, life cycle, messages, log).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static bool quitRequested;
		public static int frame;
		public static string sceneName = "";
		internal static int sceneIndex = -1;
		public static Action<string> onLog = DefaultLog;
		public static Action<string, int> onSceneLoaded;
		public static List<string> errors = new List<string>();

		class Scene
		{
			public string name;
			public int index;
			public Action build;
		}

		static readonly List<Scene> scenes = new List<Scene>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static Scene pendingLoad;
		static bool building;

		static void DefaultLog(string line) { Console.WriteLine(line); }

		internal static void Log(string line)
		{
			if (onLog != null)
				onLog(line);
		}

		internal static void ReportException(Exception e, string where)
		{
			string at = e.StackTrace == null ? "" : " " + e.StackTrace.Split('\n')[0].Trim();
			string line = "Exception in " + where + ": " + e.GetType().Name + ": " + e.Message + at;
			errors.Add(line);
			Log(line);
		}

		// ---- scenes ----

		public static void RegisterScene(string name, int buildIndex, Action build)
		{
			scenes.RemoveAll(s => s.name == name || s.index == buildIndex);
			scenes.Add(new Scene { name = name, index = buildIndex, build = build });
		}

		public static void LoadScene(int buildIndex) { Load(FindScene(buildIndex, null), buildIndex.ToString()); }

		public static void LoadScene(string name) { Load(FindScene(-1, name), name); }

		internal static void RequestLoad(int index, string name)
		{
			Scene s = FindScene(index, name);
			if (s == null)
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
			else
				pendingLoad = s;
		}

		static Scene FindScene(int index, string name)
		{
			return scenes.Find(s => name != null ? s.name == name : s.index == index);
		}

		static void Load(Scene s, string what)
		{
			if (s == null)
			{
				Debug.LogError("Level '" + what + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Unload();
			sceneName = s.name;
			sceneIndex = s.index;
			Time.timeSinceLevelLoad = 0f;
			building = true;
			try
			{
				s.build();
			}
			finally
			{
				building = false;
			}
			List<Component> all = new List<Component>(SceneComponents(false));
			all.Sort((a, b) => a.id.CompareTo(b.id));
			foreach (Component c in all)
				SyncState(c);
			if (onSceneLoaded != null)
				onSceneLoaded(s.name, s.index);
		}

		// Destroys every scene object (OnDisable, then OnDestroy); templates made outside a build stay.
		static void Unload()
		{
			pendingLoad = null;
			pendingDestroy.Clear();
			Physics.Reset();
			List<GameObject> gone = objects.FindAll(g => !g.destroyed && !g.transform.root.gameObject.keepOnLoad);
			DestroyObjects(gone);
			objects.RemoveAll(g => g.destroyed);
			coroutines.Clear();
		}

		// A host-made template: outside the scene, no life cycle; Instantiate clones it into the scene.
		public static GameObject Prefab(GameObject go)
		{
			go.template = true;
			go.keepOnLoad = !building;
			return go;
		}

		// ---- objects ----

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < objects.Count; i++)
				if (objects[i].inScene)
					yield return objects[i];
		}

		internal static IEnumerable<Component> SceneComponents(bool activeOnly)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject go = objects[i];
				if (!go.inScene || (activeOnly && !go.activeInHierarchy))
					continue;
				for (int j = 0; j < go.components.Count; j++)
					yield return go.components[j];
			}
		}

		static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddTree(root.transform, list);
			return list;
		}

		static void AddTree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.children)
				AddTree(c, list);
		}

		// Runs change (active flags or parent) and then wakes or sleeps what changed state.
		internal static void ChangeActivation(GameObject root, Action change)
		{
			List<GameObject> tree = Tree(root);
			bool[] before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++)
				before[i] = tree[i].activeInHierarchy;
			change();
			for (int i = 0; i < tree.Count; i++)
				if (before[i] != tree[i].activeInHierarchy)
					foreach (Component c in tree[i].components.ToArray())
						SyncState(c);
		}

		// Brings a component in line with its object: Awake once when first active, OnEnable/OnDisable
		// as it goes live or not; coroutines stop when the object is inactive.
		internal static void SyncState(Component c)
		{
			if (building || c.destroyed)
				return;
			GameObject go = c.gameObject;
			if (!go.inScene || !go.activeInHierarchy)
			{
				if (c.live)
				{
					c.live = false;
					Send(c, "OnDisable");
				}
				StopCoroutines(c);
				return;
			}
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
				SyncState(c);
				return;
			}
			Behaviour b = c as Behaviour;
			bool wanted = b == null || b.enabled;
			if (wanted && !c.live)
			{
				c.live = true;
				Send(c, "OnEnable");
			}
			else if (!wanted && c.live)
			{
				c.live = false;
				Send(c, "OnDisable");
			}
		}

		static void StopCoroutines(Component c)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)c)
					co.done = true;
		}

		internal static void QueueDestroy(Object obj, float when)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				DestroyObjects(Tree(go));
				go.transform.SetParentRaw(null);
			}
			else if (comp is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (comp != null)
			{
				if (comp.live)
				{
					comp.live = false;
					Send(comp, "OnDisable");
				}
				if (comp.awoken)
					Send(comp, "OnDestroy");
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
				StopCoroutines(comp);
			}
			else
				obj.destroyed = true;
		}

		static void DestroyObjects(List<GameObject> list)
		{
			foreach (GameObject g in list)
				foreach (Component c in g.components.ToArray())
					if (c.live)
					{
						c.live = false;
						Send(c, "OnDisable");
					}
			foreach (GameObject g in list)
				foreach (Component c in g.components.ToArray())
					if (c.awoken)
						Send(c, "OnDestroy");
			foreach (GameObject g in list)
			{
				g.destroyed = true;
				foreach (Component c in g.components)
				{
					c.destroyed = true;
					StopCoroutines(c);
				}
			}
		}

		// ---- messages ----

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// A message method of any visibility, declared on the type or a base below MonoBehaviour.
		static MethodInfo FindMessage(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!messageCache.TryGetValue(type, out methods))
				messageCache[type] = methods = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (methods.TryGetValue(name, out m))
				return m;
			Type[] args = name.StartsWith("OnTrigger") ? new[] { typeof(Collider) } : Type.EmptyTypes;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, flags, null, args, null);
			methods[name] = m;
			return m;
		}

		static void Send(Component c, string message) { Send(c, message, null); }

		static void Send(Component c, string message, Collider other)
		{
			if (!(c is MonoBehaviour))
				return;
			MethodInfo m = FindMessage(c.GetType(), message);
			if (m == null)
				return;
			try
			{
				// A message declared as an IEnumerator, such as a coroutine Start, is invoked and
				// its result discarded, so its body never runs, unlike Unity, which starts it as a
				// coroutine.
				m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, (object)other == null ? null : new object[] { other }, null);
			}
			catch (Exception e)
			{
				ReportException(e, c.GetType().Name + "." + message);
			}
		}

		// Trigger messages go to every awake script of an active object, enabled or not (as Unity).
		internal static void SendTrigger(Collider self, Collider other, string message)
		{
			GameObject go = self.gameObject;
			if (self.destroyed || !go.inScene || !go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
				if (c.awoken && !c.destroyed)
					Send(c, message, other);
		}

		// ---- the frame ----

		static List<MonoBehaviour> LiveScripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in SceneComponents(true))
				if (c.live && c is MonoBehaviour)
					list.Add((MonoBehaviour)c);
			return list;
		}

		// One frame: Start, Update, coroutines, OnEngineFrame, LateUpdate, triggers, camera callbacks,
		// OnGUI, end-of-frame Destroy, then a pending level load.
		public static void Step(float dt)
		{
			// No FixedUpdate is sent and there is no fixed timestep, unlike Unity; physics and
			// trigger messages run once a frame, after LateUpdate, where Unity runs them in its
			// fixed-step loop before Update.
			frame++;
			Time.Advance(dt);
			Input.BeginFrame();
			List<MonoBehaviour> scripts = LiveScripts();
			foreach (MonoBehaviour s in scripts)
				if (s.live && !s.started)
				{
					s.started = true;
					Send(s, "Start");
				}
			foreach (MonoBehaviour s in scripts)
				if (s.live && s.started)
					Send(s, "Update");

			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.lastFrame != frame && co.Ready)
					co.Advance();
			coroutines.RemoveAll(co => co.done);

			foreach (Component c in new List<Component>(SceneComponents(true)))
				if (c.live)
				{
					try
					{
						c.OnEngineFrame(Time.deltaTime);
					}
					catch (Exception e)
					{
						ReportException(e, c.GetType().Name + ".OnEngineFrame");
					}
				}

			foreach (MonoBehaviour s in scripts)
				if (s.live && s.started)
					Send(s, "LateUpdate");

			Physics.Step();
			RenderCameras();

			foreach (MonoBehaviour s in LiveScripts())
				if (s.started)
					Send(s, "OnGUI");

			// Queued Destroy calls run after rendering and OnGUI, whereas Unity destroys after the
			// Update loop but before rendering, so an object destroyed here still gets this
			// frame's camera and OnGUI messages.
			for (int i = 0; i < pendingDestroy.Count; i++)
				if (pendingDestroy[i].Value <= Time.time)
				{
					Object obj = pendingDestroy[i].Key;
					pendingDestroy.RemoveAt(i--);
					DestroyNow(obj);
				}
			objects.RemoveAll(g => g.destroyed);

			if (pendingLoad != null)
				Load(pendingLoad, pendingLoad.name);
		}

		// For each enabled camera by depth: OnPreRender on its scripts, OnRenderObject on all, OnPostRender on its scripts.
		static void RenderCameras()
		{
			List<Camera> cams = new List<Camera>();
			foreach (Component c in SceneComponents(true))
				if (c.live && c is Camera)
					cams.Add((Camera)c);
			cams.Sort((a, b) => a.depth != b.depth ? a.depth.CompareTo(b.depth) : a.id.CompareTo(b.id));
			foreach (Camera cam in cams)
			{
				cam.TrackVelocity();
				Camera.current = cam;
				foreach (Component c in cam.gameObject.components.ToArray())
					if (c.live)
						Send(c, "OnPreRender");
				foreach (MonoBehaviour s in LiveScripts())
					Send(s, "OnRenderObject");
				foreach (Component c in cam.gameObject.components.ToArray())
					if (c.live)
						Send(c, "OnPostRender");
			}
			Camera.current = null;
		}

		// Clears all static state (for tests).
		public static void Reset()
		{
			foreach (GameObject g in objects)
			{
				g.destroyed = true;
				foreach (Component c in g.components)
					c.destroyed = true;
			}
			objects.Clear();
			scenes.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			messageCache.Clear();
			pendingLoad = null;
			building = false;
			quitRequested = false;
			frame = 0;
			sceneName = "";
			sceneIndex = -1;
			onLog = DefaultLog;
			onSceneLoaded = null;
			errors.Clear();
			Application.platform = RuntimePlatform.Android;
			Camera.current = null;
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			PlayerPrefs.Reset();
			Physics.Reset();
		}
	}
}
