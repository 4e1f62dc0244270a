// Stand-in for Unity 4's Transform and Space: local values are kept, world values computed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionRaw;
		internal Quaternion localRotationRaw = Quaternion.identity;
		internal Vector3 localScaleRaw = Vector3.one;
		internal Transform parentRaw;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentRaw != null)
					t = t.parentRaw;
				return t;
			}
		}

		// Unity 4's parent setter keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return parentRaw; }
			set
			{
				if (value == parentRaw)
					return;
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				Engine.ChangeActivation(gameObject, () => SetParentRaw(value));
				position = pos;
				rotation = rot;
				Vector3 ps = parentRaw != null ? parentRaw.lossyScale : Vector3.one;
				localScaleRaw = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}

		internal void SetParentRaw(Transform p)
		{
			if (parentRaw != null)
				parentRaw.children.Remove(this);
			parentRaw = p;
			if (p != null)
				p.children.Add(this);
		}

		public Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; } }
		public Vector3 localScale { get { return localScaleRaw; } set { localScaleRaw = value; } }

		public Vector3 position
		{
			get { return parentRaw == null ? localPositionRaw : parentRaw.TransformPoint(localPositionRaw); }
			set { localPositionRaw = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw; }
			set { localRotationRaw = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// Multiplies scales axis by axis and ignores rotation, so under a rotated parent with
			// uneven scale it differs from Unity's lossyScale, which comes from the world matrix.
			get { return parentRaw == null ? localScaleRaw : Vector3.Scale(parentRaw.lossyScale, localScaleRaw); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPositionRaw, localRotationRaw, localScaleRaw);
				return parentRaw == null ? local : parentRaw.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = localPositionRaw + localRotationRaw * Vector3.Scale(localScaleRaw, p);
			return parentRaw == null ? inParent : parentRaw.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentRaw == null ? p : parentRaw.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotationRaw) * (inParent - localPositionRaw);
			return new Vector3(Div(v.x, localScaleRaw.x), Div(v.y, localScaleRaw.y), Div(v.z, localScaleRaw.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
			if (relativeTo == Space.Self)
				localRotationRaw = localRotationRaw * q;
			else
				rotation = q * rotation;
		}

		// Child by name, or by a "a/b" path of names; inactive children included.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.gameObject.name == part)
					{
						next = c;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
	}
}
