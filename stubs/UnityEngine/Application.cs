// Stand-in for Unity 4's Application, RuntimePlatform and Screen.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	public static class Application
	{
		// Settable by the host.
		public static RuntimePlatform platform = RuntimePlatform.Android;

		public static int loadedLevel { get { return Engine.sceneIndex; } }

		// The load happens at the end of the frame.
		public static void LoadLevel(int index) { Engine.RequestLoad(index, null); }
		public static void LoadLevel(string name) { Engine.RequestLoad(-1, name); }

		public static void Quit() { Engine.quitRequested = true; }
	}

	public static class Screen
	{
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool autorotateToPortrait = true;
		public static bool autorotateToPortraitUpsideDown = true;
		public static bool autorotateToLandscapeLeft = true;
		public static bool autorotateToLandscapeRight = true;

		static Screen() { Reset(); }

		// Set by the host.
		public static void SetResolution(int w, int h, bool fullscreen)
		{
			width = w;
			height = h;
		}

		internal static void Reset()
		{
			SetResolution(960, 640, true);
			autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
		}
	}
}
