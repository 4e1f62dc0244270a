/*
 * Runs three looping 2D channels: music, environment, and a timed "music addition" that fades in
 * and out. Alongside them it keeps a pool of one-shot or looping sounds in a linked list of
 * Sound3DInstance slots, one per clip. Static launchers reach the pool through the singleton, and
 * GetInstanceForSound reuses a slot already holding the clip or one whose source is null. Each
 * frame, Update advances the addition's fades. It then ticks every slot through delayed start,
 * restart, play verification, time expiry and off-screen removal of unreferenced loops.
 */
using UnityEngine;

[System.Serializable]
public class Sound3DInstance
{
	/// <summary>
	/// The list never shrinks. A destroyed slot keeps its place with a null source until it is
	/// reused.
	/// </summary>
	public Sound3DInstance next;
	public AudioSource source;
	/// <summary>
	/// Seconds until the slot is destroyed; a negative value marks a loop with no time limit.
	/// </summary>
	public float timeLeft;
	/// <summary>
	/// Seconds before the first Play; while it is positive, Update skips the rest of the slot's
	/// work.
	/// </summary>
	public float timeDelay;
	/// <summary>
	/// Seconds until Update stops and replays the source from the start.
	/// </summary>
	public float timeRestart;
	/// <summary>
	/// Asks the next Update to replay the source if it has stopped while time still remains.
	/// </summary>
	public bool verifyPlaying;
	/// <summary>
	/// Raised by each launch and lowered by Stop3DSound; loops at zero or below are removed once
	/// they leave the view.
	/// </summary>
	public int refCounter;
}

public class SoundEnvironment : MonoBehaviour
{
	[System.Serializable]
	public class SoundDescriber
	{
		public AudioClip  sound;
		public float delay;
		public float volume = 1.0f;	// range 0..1
	
		// Constructor
		public SoundDescriber()
		{
			sound = null;
	    	volume = 1.0f;
		    delay = 0.0f;
		}
	};
	
	[System.Serializable]
	public class SoundRepeater
	{
		public AudioClip sound;
		public float volume = 1.0f;	// range 0..1
		public float timeStep = 0.2f;	// sec between sounds
		
		/// <summary>
		/// Counts down to the next repeat; it is only meaningful while sound is set.
		/// </summary>
		private float timeLeft = -1;
		
		// Methods
		public void	StartSound(AudioClip srcSound, float srcVolume, float srcTimeStep, float srcTimeDelay, Vector3 pos)
		{
			sound = srcSound;
			volume = srcVolume;
			timeStep = srcTimeStep;
			// With no delay, plays at once and then waits a full step; otherwise the first play
			// waits for the delay.
			if(srcTimeDelay <= 0.0f) {
				SoundEnvironment.Launch3DSound(sound, volume, pos, 0.0f, false, null);
				timeLeft = timeStep;
			} else {
				timeLeft = srcTimeDelay;
			}
		}
		
		public void	StopSound()
		{
			// Clearing the clip halts further repeats; sounds already launched keep playing.
			sound = null;
		}
		
		public void	Update(Vector3 pos)
		{
			if(sound) {
				timeLeft -= Time.deltaTime;
				if(timeLeft <= 0.0f) {
					// Carries overshoot into the next step to keep the rhythm. With step 0.2,
					// -0.05 becomes 0.15; with -0.3, the result is -0.1, so it resets to 0.2.
					timeLeft += timeStep;
					if(timeLeft < 0) {
						timeLeft = timeStep;
					}
				
					// play sound
					SoundEnvironment.Launch3DSound(sound, volume, pos, 0.0f, false, null);
				}
			}
		}
	};
	
	// Data members
    	
	private Transform soundFolder;
	
	public AudioClip musicSound;
	private AudioSource sndMusic;
	
	public AudioClip environmentSound;
	private AudioSource sndEnvironment;
	
	private AudioSource sndMusicAddition;
	
	public float musicVolume = 1.0f;
	public float environmentVolume = 1.0f;
	private float musicAdditionVolume = 1.0f;
	
	private float timeOutMusicAddition = 0.0f;
	
	private float soundFadeoutTime = 0.8f;
	private float soundFadeinTime = 1.0f;
	/// <summary>
	/// The remaining timeout at which fade-in ends: timeOut minus fadein.
	/// </summary>
	private float soundFadeinTimebound = 0.0f;
	
	private Sound3DInstance rootSoundInstance = null;
	
	public static void PauseMusicAddition(bool isPause)
	{
	}
	
	private static SoundEnvironment _singleton = null;
	
	/// <summary>
	/// Falls back to a scene search if no Awake has set the singleton yet.
	/// </summary>
	public static SoundEnvironment instance {
		get {
			if(_singleton == null) {
				_singleton = FindObjectOfType(typeof(SoundEnvironment)) as SoundEnvironment;
			}
			return _singleton;
		}
	}
	
	void Awake()
	{
		_singleton = this;
		
		// Reuses an existing "Sounds" child or creates one; every source this class makes is
		// parented there.
		soundFolder = transform.Find("Sounds");
		if(!soundFolder) {
			soundFolder = new GameObject("Sounds").transform;
			soundFolder.parent = transform;
		}
		
		timeOutMusicAddition = 0.0f;
	}
	
	// Use this for initialization
	void Start()
	{
		if(audio) {
			audio.volume = GameSettings.sound.musicVolume;
		}
		LaunchMusic(musicSound);
		LaunchEnvironment(environmentSound);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(timeOutMusicAddition > 0.0f) {
			float prevTimeout = timeOutMusicAddition;
			timeOutMusicAddition -= Time.deltaTime;
			
			//adjust volume
			if(prevTimeout > soundFadeinTimebound)
			{
				float posTimeout = timeOutMusicAddition - soundFadeinTimebound;
				if(posTimeout <= 0.0f)
				{
					sndMusicAddition.volume = musicAdditionVolume;
				}
				else
				{			
					sndMusicAddition.volume = musicAdditionVolume * (1.0f - posTimeout / soundFadeinTime);
				}
			}
			
			// Linear fade-out over the last soundFadeoutTime seconds; with 0.8, a remaining 0.4
			// gives half volume.
			if(timeOutMusicAddition < soundFadeoutTime) {
				if(timeOutMusicAddition <= 0.0f) {
					// done
					StopSoundObject(sndMusicAddition);
					sndMusicAddition = null;
					timeOutMusicAddition = 0.0f;
				} else {
					sndMusicAddition.volume = musicAdditionVolume * timeOutMusicAddition / soundFadeoutTime;
				}
			}
		}
		
		Sound3DInstance prevInst = null;
		for(Sound3DInstance inst = rootSoundInstance; inst != null; inst = inst.next) {
			// Empty slots are kept as predecessors but otherwise skipped.
			if(inst.source == null) {
				prevInst = inst;
				continue;
			}
			
			if(inst.timeDelay > 0.0f) {
				inst.timeDelay -= Time.deltaTime;
				if(inst.timeDelay <= 0.0f) {
					inst.timeDelay = 0.0f;
					inst.source.Play();
					inst.verifyPlaying = true;
				} else {
					continue;
				}
			} else if(inst.timeRestart > 0) {
				inst.timeRestart -= Time.deltaTime;
				if(inst.timeRestart <= 0.0f) {
					// restart
					inst.timeRestart = 0;
					inst.source.Stop();
					inst.source.Play();
					if(inst.timeLeft >= 0.0f) {
						inst.timeLeft = inst.source.clip.length;
					}
				}
			}
			
			// Checked on the frame after a Play; the flag clears whether or not a replay was
			// needed.
			if(inst.verifyPlaying) {
				if(inst.timeLeft > 0) {
					if(!inst.source.isPlaying) {
						inst.source.Play();
					}
				}
				inst.verifyPlaying = false;
			}
			
			if(inst.timeLeft >= 0.0f) {
				inst.timeLeft -= Time.deltaTime;
				if(inst.timeLeft <= 0.0f) {
					DestroySoundInstance(inst, prevInst);
				}
			} else {
				// loop sound
				if(inst.refCounter <= 0) {
					float posX = inst.source.transform.position.x;
					if(ScrollingCamera.leftCameraBound - posX > 900 || posX - ScrollingCamera.rightCameraBound > 1000) {
						DestroySoundInstance(inst, prevInst);
					}
				}
			}
			// Set even after a destroy, since the slot stays in the list.
			prevInst = inst;
		}
	}
	
	public void StopSoundObject(AudioSource sndSrc)
	{
		if(sndSrc) {
			Destroy(sndSrc.gameObject);
		}
	}
	
	public void LaunchMusic(AudioClip musicSnd)
	{
		sndMusic = LaunchSoundObject("music", sndMusic, musicSnd, musicVolume * GameSettings.sound.musicVolume, 0.0f);
	}
	
	public void LaunchEnvironment(AudioClip envSnd)
	{
		// The environment loop scales by the sound volume setting, not the music setting.
		sndEnvironment = LaunchSoundObject("environment", sndEnvironment, envSnd, 
							environmentVolume * GameSettings.sound.soundVolume, 0.0f);
	}
	
	public void FadeoutMusicAddition(float fadeout)
	{
		if(!sndMusicAddition) {
			return;
		}
		
		timeOutMusicAddition		= fadeout;
		// Fade-in is cancelled because the bound equals the starting timeout. The fade-out then
		// runs from full volume down to zero over the given seconds.
		soundFadeoutTime			= fadeout;
		soundFadeinTime				= 0.0f;
		soundFadeinTimebound		= fadeout;
	}
	
	public void LaunchMusicAddition(AudioClip musicAdditionSnd, float volume, float timeStart,
									float timeOut, float fadein, float fadeout)
	{
		// Relaunching the clip already playing as the addition leaves its timing and fades
		// untouched.
		if(sndMusicAddition && sndMusicAddition.clip == musicAdditionSnd) {
			return;
		}
		
		musicAdditionVolume = volume * GameSettings.sound.musicVolume;
		sndMusicAddition = LaunchSoundObject("music addition", sndMusicAddition, musicAdditionSnd,
											 musicAdditionVolume, 0.0f);
		if(sndMusicAddition) {
			sndMusicAddition.time = timeStart;
		}
		timeOutMusicAddition = timeOut;
		soundFadeoutTime = fadeout;
		soundFadeinTime = fadein;
		soundFadeinTimebound = timeOut - fadein;
	}

	public static void Launch3DSoundOnce(AudioClip sndClip, Vector3 pos)
	{
		// Forces z to the camera's depth so that only x and y set the distance.
		pos.z = Camera.main.transform.position.z;
		AudioSource.PlayClipAtPoint(sndClip, pos, GameSettings.sound.soundVolume);
	}
	
	public static void Launch2DSound(AudioClip sndClip, float vol, float timeStart = 0.0f, float timeLength = -1.0f)
	{
		// A negative length means play to the clip's end from timeStart. A clip of 3 s started at
		// 1 gives 2 s, and a length of zero or less plays nothing.
		if(timeLength < 0.0f) {
			timeLength = sndClip.length - timeStart;
		}
		
		if(timeLength <= 0.0f) {
			return;
		}
		
		Sound3DInstance inst = instance.GetInstanceForSound(sndClip);
		inst.refCounter++;
		AudioSource src;
		if(inst.source) {
			src = inst.source;
			src.Stop();
		} else {
			GameObject obj = new GameObject(sndClip.name);
			obj.transform.parent = _singleton.soundFolder;
			
			src = obj.AddComponent<AudioSource>();
			// A pan level of 0 makes the source play without 3D positioning.
			src.panLevel = 0;
			src.clip = sndClip;
			src.playOnAwake = false;
			inst.source = src;
		}
		
		src.gameObject.active = true;
		src.gameObject.transform.position = Vector3.zero;
		src.loop = false;
		src.volume = vol * GameSettings.sound.soundVolume;
		src.Play();
		// The start offset is applied right after Play.
		src.time = timeStart;
		inst.timeDelay = 0.0f;
		inst.timeLeft = timeLength;
	}
	
	public static void Launch3DSound(AudioClip sndClip, float vol, Vector3 pos, float delaySec = 0.0f, bool isLoop = false, Transform parent = null)
	{
		Sound3DInstance inst = _singleton.GetInstanceForSound(sndClip);
		inst.refCounter++;
		AudioSource src;
		if(inst.source) {
			src = inst.source;
			// A delayed relaunch of a live source leaves it playing until the restart timer fires.
			if(delaySec <= 0.0f) {
				src.Stop();
			}
			src.transform.parent = parent ? parent : _singleton.soundFolder;
		} else {
			GameObject obj = new GameObject(sndClip.name);
			obj.transform.parent = parent ? parent : _singleton.soundFolder;
			
			src = obj.AddComponent<AudioSource>();
			src.panLevel = 1;
			src.clip = sndClip;
			src.minDistance = 350;
			src.maxDistance = 2000;
			src.rolloffMode = AudioRolloffMode.Linear;
			src.playOnAwake = false;
			inst.source = src;
            inst.timeDelay = delaySec;
		}
		
		pos.z = Camera.main.transform.position.z;
		src.gameObject.transform.position = pos;
		
		src.loop = isLoop;
		src.volume = vol * GameSettings.sound.soundVolume;
		
		if(delaySec == 0.0f) {
			src.gameObject.active = true;
			src.Play();
			inst.verifyPlaying = true;
			inst.timeRestart = 0.0f;
			inst.timeDelay = 0;
		} else {
			inst.verifyPlaying = false;
			// On a new source, timeDelay equals the delay and this yields 0. On a reused source
			// with timeDelay 0 and delay 0.5, the replay comes after 0.5 s.
			inst.timeRestart = Mathf.Clamp(delaySec - inst.timeDelay, 0, delaySec);
		}
		
		if(isLoop) {
			inst.timeLeft = -1.0f;
		} else {
			inst.timeLeft = sndClip.length;
		}
	}
	
	public static void Stop3DSound(AudioClip sndClip, bool waitForMute)
	{
		Sound3DInstance prevInst = null;
		
		// Only the first slot holding the clip is affected. With waitForMute, the slot is left for
		// Update's expiry or off-screen check.
		for(Sound3DInstance inst = _singleton.rootSoundInstance; inst != null; inst = inst.next) {
			if(inst.source && inst.source.clip == sndClip) {
				if(--inst.refCounter <= 0 && !waitForMute) {
					DestroySoundInstance(inst, prevInst);
				}
				return;
			}
			prevInst = inst;
		}
	}
	
	/// <summary>
	/// Stops the source, destroys its object and nulls the slot's source, so GetInstanceForSound
	/// can reuse the slot.
	/// </summary>
	public static void DestroySoundInstance(Sound3DInstance inst, Sound3DInstance prevInst)
	{
		inst.source.Stop();
		Destroy(inst.source.gameObject);
		inst.source = null;
	}
	
	/// <summary>
	/// Reuses the given source or creates a looping 2D one, then always restarts playback with the
	/// new clip and volume.
	/// </summary>
	AudioSource LaunchSoundObject(string objName, AudioSource refSoundSource,
									AudioClip sndClip, float vol, float delaySec)
	{
		if(!refSoundSource) {
			GameObject obj = new GameObject(objName);
			obj.transform.parent = soundFolder;
			
			refSoundSource = obj.AddComponent<AudioSource>();
			refSoundSource.loop = true;
			refSoundSource.panLevel = 0;
		} else {
			refSoundSource.Stop();
		}
		
		if(refSoundSource.clip != sndClip) {
			refSoundSource.clip = sndClip;
		}
		
		refSoundSource.volume = vol;
		if(delaySec > 0.0f) {
			// The delay is converted to samples at 44100 per second, so 0.2 s becomes 8820.
			int samples = Mathf.FloorToInt(44100 * delaySec);
			refSoundSource.Play((ulong)samples);
		} else {
			refSoundSource.Play();
		}
		return refSoundSource;
	}
	
	/// <summary>
	/// Returns the slot already holding this clip, keeping its count. Otherwise it returns the last
	/// free slot found, or appends a new slot at the tail.
	/// </summary>
	public Sound3DInstance GetInstanceForSound(AudioClip snd)
	{
		//! find sound inst for this sound
		Sound3DInstance prevInst = null;
		Sound3DInstance freeInst = null;
		for(Sound3DInstance inst = rootSoundInstance; inst != null; inst = inst.next) {
			if(inst.source == null) {
				freeInst = inst;
			} else if(inst.source.clip == snd) {
				return inst;
			}
			prevInst = inst;
		}
		
		//! create new if needed
		if(freeInst == null) {
			freeInst = new Sound3DInstance();
			freeInst.next = null;
			freeInst.source = null;
			if(prevInst != null) {
				prevInst.next = freeInst;
			} else {
				rootSoundInstance = freeInst;
			}
		}
		
		// A newly taken slot starts unreferenced; the launch that follows increments the count.
		freeInst.refCounter = 0;
		return freeInst;
	}
	
	public static void StopAll3DSounds()
	{
		if(_singleton != null) {
			for(Sound3DInstance inst = _singleton.rootSoundInstance; inst != null; inst = inst.next) {
				if(inst.source != null) {
					// Zeroes each count and destroys every live source; the slots themselves stay
					// in the list.
					inst.refCounter = 0;
					DestroySoundInstance(inst, null);
				}
			}
		}
	}
}
