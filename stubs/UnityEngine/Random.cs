// Stand-in for UnityEngine.Random, backed by System.Random.
namespace UnityEngine
{
	public sealed class Random
	{
		static System.Random rng = new System.Random();
		// 0..1 inclusive.
		public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max exclusive; min when max == min.
		public static int Range(int min, int max)
		{
			if (min < max)
				return rng.Next(min, max);
			if (min > max)
				return max + 1 + rng.Next(min - max);
			return min;
		}
	}
}
