// Stand-in for Unity 4's AudioSource, AudioClip and AudioRolloffMode: nothing is heard, a playing source keeps its time until the clip ends.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1
	}

	public class AudioClip : Object
	{
		float clipLength;

		// Host only: a silent clip known by its name and length.
		public AudioClip(string name, float length)
		{
			this.name = name;
			clipLength = length;
		}

		public float length { get { return clipLength; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float dopplerLevel = 1f;
		public float panLevel = 1f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float time;
		bool playing;
		bool paused;
		float delay;
		bool awakeDone;

		public bool isPlaying { get { return playing && !paused; } }

		public void Play()
		{
			Play(0UL);
		}

		// delay in samples at 44100 Hz
		public void Play(ulong delaySamples)
		{
			awakeDone = true;
			if (!paused)
				time = 0f;
			paused = false;
			playing = clip != null;
			delay = delaySamples / 44100f;
		}

		public void Pause()
		{
			awakeDone = true;
			if (playing)
				paused = true;
		}

		public void Stop()
		{
			awakeDone = true;
			playing = false;
			paused = false;
			time = 0f;
			delay = 0f;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			PlayClipAtPoint(clip, position, 1f);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null)
				return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length);
		}

		internal override void OnEngineFrame(float deltaTime)
		{
			// playOnAwake starts the clip on the first engine frame rather than when the source is
			// enabled, as Unity does.
			if (!awakeDone)
			{
				awakeDone = true;
				if (playOnAwake && clip != null)
					Play();
			}
			if (!isPlaying || clip == null)
				return;
			if (delay > 0f)
			{
				delay -= deltaTime;
				if (delay > 0f)
					return;
				deltaTime = -delay;
				delay = 0f;
			}
			// Time advances by the frame's deltaTime alone, and there is no pitch here, unlike
			// Unity, where pitch scales playback speed.
			time += deltaTime;
			float len = clip.length;
			if (time < len)
				return;
			if (loop && len > 0f)
				time %= len;
			else if (!loop)
				Stop();
		}

		internal override void OnInstantiated()
		{
			playing = false;
			paused = false;
			time = 0f;
			delay = 0f;
			awakeDone = false;
		}
	}
}
