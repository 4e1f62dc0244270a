// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe.
namespace UnityEngine
{
	/// <summary>
	/// Only time and value: no inTangent or outTangent fields, unlike Unity's Keyframe.
	/// </summary>
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	// Hermite between keys with flat tangents (as Keyframe(time, value) gives), clamped outside.
	[System.Serializable]
	public sealed class AnimationCurve
	{
		Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = (Keyframe[])keys.Clone();
			System.Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
		}

		public float Evaluate(float time)
		{
			int n = keys.Length;
			if (n == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			if (time >= keys[n - 1].time)
				return keys[n - 1].value;
			int i = 1;
			while (keys[i].time < time)
				i++;
			Keyframe k0 = keys[i - 1], k1 = keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (-2f * s3 + 3f * s2) * k1.value;
		}
	}
}
