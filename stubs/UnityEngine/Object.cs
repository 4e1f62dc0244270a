// Stand-in for Unity 4's UnityEngine.Object: null semantics, Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// As in Unity, a destroyed object compares equal to null and converts to false. Cloning and
	/// searching differ from Unity where noted below.
	/// </summary>
	public class Object
	{
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public string name
		{
			get { Component c = this as Component; return c != null && (object)c.ownerObject != null ? c.ownerObject.name : objectName; }
			set { Component c = this as Component; if (c != null && (object)c.ownerObject != null) c.ownerObject.name = value; else objectName = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null || other is Object) && this == (Object)other; }

		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj)
				Engine.QueueDestroy(obj, Time.time + t);
		}

		/// <summary>
		/// Only components are scanned, so typeof(GameObject) gives null here, while Unity finds
		/// GameObjects too.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in Engine.SceneComponents(true))
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Component c in Engine.SceneComponents(true))
				if (type.IsInstanceOfType(c))
					found.Add(c);
			return found.ToArray();
		}

		// Clones a GameObject (or a component's GameObject) with its children and components; the
		// clone is a scene root at position/rotation. Returns the clone of `original`.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Component comp = original as Component;
			GameObject source = comp != null ? comp.gameObject : original as GameObject;
			if (source == null)
				throw new ArgumentException("Instantiate: only GameObjects and components can be cloned here");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, null, map, pairs);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map);
			foreach (KeyValuePair<Component, Component> p in pairs)
				p.Value.OnInstantiated();
			foreach (KeyValuePair<Component, Component> p in pairs)
				Engine.SyncState(p.Value);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			dst.activeSelfFlag = src.activeSelfFlag;
			dst.tag = src.tag;
			dst.layer = src.layer;
			Transform st = src.transform, dt = dst.transform;
			dt.SetParentRaw(parent);
			dt.localPositionRaw = st.localPositionRaw;
			dt.localRotationRaw = st.localRotationRaw;
			dt.localScaleRaw = st.localScaleRaw;
			map[src] = dst;
			map[st] = dt;
			pairs.Add(new KeyValuePair<Component, Component>(st, dt));
			foreach (Component c in src.components)
			{
				if (c is Transform)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				dst.Attach(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.children.ToArray())
				CloneTree(child.gameObject, dt, map, pairs);
			return dst;
		}

		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Every declared instance field is copied, private unserialized ones included, while Unity
		/// copies only serialized fields.
		/// </summary>
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(InstanceFields))
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		// The contract's copy rule: references into the cloned hierarchy point into the clone,
		// arrays and lists are copied element by element, [Serializable] game classes deep-copied.
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			object mapped;
			if (map.TryGetValue(v, out mapped))
				return mapped;
			if (v is Object)
				return v;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1 || t.GetElementType().IsValueType)
					return a.Clone();
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map));
				return list;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
			{
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = copy;
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(InstanceFields))
						f.SetValue(copy, CopyValue(f.GetValue(v), map));
				return copy;
			}
			return v;
		}
	}
}
