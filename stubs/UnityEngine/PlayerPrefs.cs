// Stand-in for Unity 4's PlayerPrefs: in memory, or a text file (one "key<TAB>i|f<TAB>value" a line) the host names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Each Set and DeleteAll writes the file at once, while Unity saves on Save or on quit.
	/// Unity's string prefs, DeleteKey and Save are absent.
	/// </summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string filePath;

		// Host: keep the prefs in this file; loads it if present.
		public static void SetFilePath(string path)
		{
			filePath = path;
			values.Clear();
			if (path == null || !File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				if (parts[1] == "i")
					values[parts[0]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
				else if (parts[1] == "f")
					values[parts[0]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }

		public static void SetFloat(string key, float value) { Set(key, value); }

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static void DeleteAll()
		{
			values.Clear();
			Write();
		}

		static void Set(string key, object value)
		{
			values[key] = value;
			Write();
		}

		static void Write()
		{
			if (filePath == null)
				return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
				sb.Append(kv.Key).Append('\t').Append(kv.Value is int ? "i" : "f").Append('\t')
					.Append(kv.Value is int ? ((int)kv.Value).ToString(CultureInfo.InvariantCulture) : ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)).Append('\n');
			File.WriteAllText(filePath, sb.ToString());
		}

		internal static void Reset()
		{
			filePath = null;
			values.Clear();
		}
	}
}
