// Stand-in for Unity 4's Camera: projections only (the camera looks down its +z; screen origin bottom-left).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		Vector3 lastPosition;
		bool moved;

		public static Camera current { get; internal set; }

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Component c in Engine.SceneComponents(true))
				{
					Camera cam = c as Camera;
					if (cam != null && cam.enabled && cam.gameObject.tag == "MainCamera")
						return cam;
				}
				return null;
			}
		}

		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / pixelHeight; } }

		// World speed of the camera over the last frame.
		public Vector3 velocity { get; private set; }

		internal void TrackVelocity()
		{
			Vector3 pos = transform.position;
			velocity = moved && Time.deltaTime > 0f ? (pos - lastPosition) / Time.deltaTime : Vector3.zero;
			lastPosition = pos;
			moved = true;
		}

		// Height of the view at distance z along the view axis.
		float ViewHeight(float z)
		{
			return orthographic ? 2f * orthographicSize : 2f * z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = ViewHeight(v.z);
			return new Vector3(v.x / (h * aspect) + 0.5f, v.y / h + 0.5f, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float h = ViewHeight(position.z);
			Vector3 v = new Vector3((position.x - 0.5f) * h * aspect, (position.y - 0.5f) * h, position.z);
			return t.position + t.rotation * v;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		// From the near plane, along the view axis (orthographic) or away from the eye.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir);
		}
	}
}
