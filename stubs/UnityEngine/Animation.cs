// Stand-in for Unity 4's Animation, AnimationState, AnimationClip, WrapMode and TrackedReference: named clips with a length, states whose time advances each frame; no curves are applied.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2
	}

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists)
		{
			return (object)exists != null;
		}
	}

	public class AnimationClip : Object
	{
		float clipLength;

		// Host only: a clip without curves, known by its name and length.
		public AnimationClip(string name, float length)
		{
			this.name = name;
			clipLength = length;
		}

		internal float length { get { return clipLength; } }
	}

	public class AnimationState : TrackedReference
	{
		internal AnimationClip clip;
		public string name;
		public bool enabled;
		public int layer;
		public float speed = 1f;
		public float time;
		public WrapMode wrapMode;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
		}

		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal void Stop()
		{
			enabled = false;
			time = 0f;
		}

		internal void Advance(float deltaTime)
		{
			time += deltaTime * speed;
			float len = length;
			if (time < len && time >= 0f)
				return;
			switch (wrapMode)
			{
			case WrapMode.Loop:
				if (len > 0f)
				{
					time %= len;
					if (time < 0f)
						time += len;
				}
				break;
			// Default behaves like Once here, whereas in Unity Default reads the wrap mode set
			// higher up.
			default:
				Stop();
				break;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		List<AnimationState> states = new List<AnimationState>();
		bool autoPlayDone;

		// The default clip always has a state, as in the editor's animation list.
		List<AnimationState> States
		{
			get
			{
				if (clip != null && Find(clip.name) == null)
					AddClip(clip, clip.name);
				return states;
			}
		}

		AnimationState Find(string name)
		{
			return states.Find(s => s.name == name);
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState old = Find(newName);
			if (old != null)
				states.Remove(old);
			states.Add(new AnimationState(clip, newName));
		}

		public AnimationState this[string name]
		{
			get { return States.Find(s => s.name == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States).GetEnumerator();
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States)
					if (s.enabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			autoPlayDone = true;
			AnimationState target = this[animation];
			if (target == null)
				return false;
			// Every other state is stopped whatever its layer, unlike Unity, whose default Play
			// stops only the states in the same layer.
			foreach (AnimationState s in states)
				if (s != target)
					s.Stop();
			target.enabled = true;
			return true;
		}

		public bool CrossFade(string animation)
		{
			return Play(animation);
		}

		/// <summary>
		/// fadeLength is ignored and the clip switches at once, unlike Unity, which blends over
		/// that time.
		/// </summary>
		public bool CrossFade(string animation, float fadeLength)
		{
			return Play(animation);
		}

		public void Stop()
		{
			autoPlayDone = true;
			foreach (AnimationState s in States)
				s.Stop();
		}

		public void Rewind()
		{
			foreach (AnimationState s in States)
				s.time = 0f;
		}

		// No curves: nothing to apply.
		public void Sample() {}

		internal override void OnEngineFrame(float deltaTime)
		{
			if (!autoPlayDone)
			{
				autoPlayDone = true;
				if (playAutomatically && !isPlaying)
					Play();
			}
			foreach (AnimationState s in States)
				if (s.enabled)
					s.Advance(deltaTime);
		}

		internal override void OnInstantiated()
		{
			List<AnimationState> old = states;
			states = new List<AnimationState>();
			foreach (AnimationState s in old)
				AddClip(s.clip, s.name);
			autoPlayDone = false;
		}
	}
}
