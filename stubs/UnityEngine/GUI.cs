// Stand-in for Unity 4's GUI, GUIStyle, GUIStyleState, GUISkin and ScaleMode: nothing is drawn; a button answers the host's click.
namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill = 0
	}

	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();

		public GUIStyle() {}

		public GUIStyle(GUIStyle other)
		{
			normal.background = other.normal.background;
			active.background = other.active.background;
		}

		public static implicit operator GUIStyle(string str)
		{
			return new GUIStyle();
		}
	}

	public class GUISkin : Object {}

	public class GUI
	{
		public static Color color = Color.white;

		// True in the frame where the click ends inside the rect (GUI coordinates: y from the top).
		static bool Clicked(Rect position)
		{
			if (!Input.GetMouseButtonUp(0))
				return false;
			Vector3 mouse = Input.mousePosition;
			return position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
		}

		public static bool Button(Rect position, string text) { return Clicked(position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(position); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Clicked(position); }

		public static void Label(Rect position, string text) {}
		public static void Label(Rect position, string text, GUIStyle style) {}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) {}
	}
}
