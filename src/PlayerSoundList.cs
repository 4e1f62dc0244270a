/*
 * Plays per-player sounds configured in soundList, which is indexed by the integer value of
 * ePlayerSoundID. StartSound and PauseSound lazily create one AudioSource object per entry under
 * soundFolder. StopSound destroys that object so the next start rebuilds it. Start3DSoundOnce
 * plays a fire-and-forget clip instead. Two static helpers convert between ids and the display
 * names used for sounds.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SoundDescribe
{
	public string id;
	public AudioClip sound;
	/// <summary>
	/// Runtime-only: StartSound or PauseSound fills this, and StopSound destroys and clears it.
	/// </summary>
	[NonSerialized]
	public AudioSource soundSource;
	public float soundVolume = 1.0f;
	/// <summary>
	/// StartSound converts this to a sample delay at 44100 per second, so 0.5 becomes 22050.
	/// </summary>
	public float delayInSec = 0.0f;
	/// <summary>
	/// Copied to the source only when the source is created; later changes need StopSound first.
	/// </summary>
	public bool loop = true;
}

public class PlayerSoundList : MonoBehaviour {
	
	public Transform soundFolder;
	/// <summary>
	/// Entry order must follow the enum values, because ids are used directly as indices; ids past
	/// the end are rejected with a warning.
	/// </summary>
	public SoundDescribe[] soundList;
	
	private Transform locTransform;
	
	/// <summary>
	/// Returns "unknown" for any id without a case, including none; keep it paired with
	/// GetSoundIdFromName.
	/// </summary>
	static public string GetSoundNameFromId(ePlayerSoundID id)
	{
		string sndNam = "unknown";
		switch(id) {
			case ePlayerSoundID.grassGrow:
				sndNam = "grass drop";
				break;
			case ePlayerSoundID.manStep:
				sndNam = "man step";
				break;
			case ePlayerSoundID.manStep2:
				sndNam = "man step 2";
				break;
			case ePlayerSoundID.boarStep:
				sndNam = "boar step";
				break;
			case ePlayerSoundID.boarStep2:
				sndNam = "boar step 2";
				break;
			case ePlayerSoundID.boarBreath:
				sndNam = "boar breath";
				break;
			case ePlayerSoundID.eagleWings:
				sndNam = "eagle wings";
				break;
			case ePlayerSoundID.boarAttack:
				sndNam = "boar attack";
				break;
			case ePlayerSoundID.skinSwitch:
				sndNam = "skin switch";
				break;
			case ePlayerSoundID.skinSwitchToMan:
				sndNam = "skin switch man";
				break;
			case ePlayerSoundID.skinSwitchToEagle:
				sndNam = "skin switch eagle";
				break;
			case ePlayerSoundID.skinSwitchToBoar:
				sndNam = "skin switch boar";
				break;
			case ePlayerSoundID.ground:
				sndNam = "ground";
				break;
			case ePlayerSoundID.manPoison:
				sndNam = "man poison";
				break;
			case ePlayerSoundID.vasyaStart:
				sndNam = "vasya start";
				break;
			case ePlayerSoundID.vasyaFly:
				sndNam = "vasya fly";
				break;
			case ePlayerSoundID.manDeath:
				sndNam = "man death";
				break;
			case ePlayerSoundID.eagleDeath:
				sndNam = "eagle death";
				break;
			case ePlayerSoundID.boarDeath:
				sndNam = "boar death";
				break;
		}
		return sndNam;
	}
	
	/// <summary>
	/// Exact, case-sensitive comparison; any other string, including null, yields none.
	/// </summary>
	static public ePlayerSoundID GetSoundIdFromName(string sndName)
	{
		if(sndName == "grass drop") {
			return ePlayerSoundID.grassGrow;
		} else if(sndName == "man step") {
			return ePlayerSoundID.manStep;
		} else if(sndName == "man step 2") {
			return ePlayerSoundID.manStep2;
		} else if(sndName == "boar step") {
			return ePlayerSoundID.boarStep;
		} else if(sndName == "boar step 2") {
			return ePlayerSoundID.boarStep2;
		} else if(sndName == "boar breath") {
			return ePlayerSoundID.boarBreath;
		} else if(sndName == "eagle wings") {
			return ePlayerSoundID.eagleWings;
		} else if(sndName == "boar attack") {
			return ePlayerSoundID.boarAttack;
		} else if(sndName == "skin switch") {
			return ePlayerSoundID.skinSwitch;
		} else if(sndName == "skin switch man") {
			return ePlayerSoundID.skinSwitchToMan;
		} else if(sndName == "skin switch eagle") {
			return ePlayerSoundID.skinSwitchToEagle;
		} else if(sndName == "skin switch boar") {
			return ePlayerSoundID.skinSwitchToBoar;
		} else if(sndName == "ground") {
			return ePlayerSoundID.ground;
		} else if(sndName == "man poison") {
			return ePlayerSoundID.manPoison;
		} else if(sndName == "vasya start") {
			return ePlayerSoundID.vasyaStart;
		} else if(sndName == "vasya fly") {
			return ePlayerSoundID.vasyaFly;
		} else if(sndName == "man death") {
			return ePlayerSoundID.manDeath;
		} else if(sndName == "eagle death") {
			return ePlayerSoundID.eagleDeath;
		} else if(sndName == "boar death") {
			return ePlayerSoundID.boarDeath;
		}
		return ePlayerSoundID.none;
	}
	
	/// <summary>
	/// Set by Awake, so the most recently awoken list becomes the one static callers reach.
	/// </summary>
	public static PlayerSoundList instance = null;
	
	void Awake()
	{
		instance = this;
		locTransform = transform;
	}
	
	public void Start3DSoundOnce(ePlayerSoundID id, Vector3 pos)
	{
		// id must index soundList. This path ignores soundSource and scales the entry volume by
		// the global sound volume.
		AudioSource.PlayClipAtPoint(soundList[(int)id].sound, pos, soundList[(int)id].soundVolume * GameSettings.sound.soundVolume);
	}
	
	static public void StopAllSounds()
	{
		// Does nothing until some list has awoken; StopSound skips ids beyond the array.
		if(instance) {
			// Stops every id from the first through boarDeath, the last sound; none is not a sound.
			for(int i = 0; i <= (int)ePlayerSoundID.boarDeath; i++)
				instance.StopSound((ePlayerSoundID)i);
		}
	}
	
	/// <summary>
	/// Creates the source on demand like StartSound, then refreshes the volume and either pauses or
	/// plays. Unlike StartSound, it does not stop first and ignores delayInSec.
	/// </summary>
	public void PauseSound(ePlayerSoundID id, float scaleVolume = 1.0f, bool isPause = false)
	{
		int sndIndex = (int)id;
		if(sndIndex < 0 || sndIndex >= soundList.Length) {
			Debug.LogWarning("Sound " + id.ToString() + " is not contained into player list");
			return;
		}
		
		// lazy initialization
		if(!soundList[sndIndex].soundSource) {
			// The object is named after the entry id, parented to soundFolder and placed at this
			// player's position.
			GameObject sndObj = new GameObject(soundList[sndIndex].id);

			sndObj.transform.parent = soundFolder;
			sndObj.transform.position = locTransform.position;
			soundList[sndIndex].soundSource = sndObj.AddComponent<AudioSource>();
			soundList[sndIndex].soundSource.clip = soundList[sndIndex].sound;
			soundList[sndIndex].soundSource.loop = soundList[sndIndex].loop;
			soundList[sndIndex].soundSource.maxDistance = 2000;
			soundList[sndIndex].soundSource.minDistance = 800;
			// A Doppler level of 0 turns off pitch shifting from relative motion.
			soundList[sndIndex].soundSource.dopplerLevel = 0;
		}
		
		if(soundList[sndIndex].soundSource) {
			soundList[sndIndex].soundSource.volume = soundList[sndIndex].soundVolume * GameSettings.sound.soundVolume * scaleVolume;
			if(isPause) {
				soundList[sndIndex].soundSource.Pause();
			} else {
				soundList[sndIndex].soundSource.Play();
			}
		}
	}
	
	public void StartSound(ePlayerSoundID id, float scaleVolume = 1.0f)
	{
		int sndIndex = (int)id;
		if(sndIndex < 0 || sndIndex >= soundList.Length) {
			Debug.LogWarning("Sound " + id.ToString() + " is not contained into player list");
			return;
		}
		
		// lazy initialization
		if(soundList[sndIndex].soundSource == null) {
			GameObject sndObj = new GameObject(soundList[sndIndex].id);
			
			sndObj.transform.parent = soundFolder;
			sndObj.transform.position = locTransform.position;
			soundList[sndIndex].soundSource = sndObj.AddComponent<AudioSource>();
			soundList[sndIndex].soundSource.clip = soundList[sndIndex].sound;
			soundList[sndIndex].soundSource.loop = soundList[sndIndex].loop;
			soundList[sndIndex].soundSource.maxDistance = 2000;
			soundList[sndIndex].soundSource.minDistance = 800;
			soundList[sndIndex].soundSource.dopplerLevel = 0;
		} else {
			// Stopping first makes Play start the clip over rather than leave it running.
			soundList[sndIndex].soundSource.Stop();
		}
		
		soundList[sndIndex].soundSource.volume = soundList[sndIndex].soundVolume * GameSettings.sound.soundVolume * scaleVolume;
		// This Play overload takes a delay in samples at a 44100 Hz reference; delayInSec 0.25
		// becomes 11025.
		soundList[sndIndex].soundSource.Play((ulong)Mathf.FloorToInt(soundList[sndIndex].delayInSec * 44100));
	}
	
	public void StopSound(ePlayerSoundID id)
	{
		int sndIndex = (int)id;
		if(sndIndex < 0 || sndIndex >= soundList.Length) {
			return;
		}
		
		if(soundList[sndIndex].soundSource) {
			soundList[sndIndex].soundSource.Stop();
			// Destroying the whole object and nulling the field makes the next StartSound or
			// PauseSound rebuild the source with current settings.
			Destroy(soundList[sndIndex].soundSource.gameObject);
			soundList[sndIndex].soundSource = null;
		}
	}
}
