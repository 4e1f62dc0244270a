// Stand-in for Unity 4's Debug: lines go to Engine.onLog; errors are also kept in Engine.errors.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Engine.Log(Text(message)); }

		public static void LogWarning(object message) { Engine.Log("Warning: " + Text(message)); }

		public static void LogError(object message)
		{
			string line = "Error: " + Text(message);
			Engine.errors.Add(line);
			Engine.Log(line);
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
