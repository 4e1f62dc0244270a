/*
 * Plays the configured clip as a 3D sound at refTransform's position when fired, then runs the
 * base executor.
 */
using UnityEngine;

public class SoundExecutor : EventExecutor
{
	public AudioClip sound;
	public float soundVolume=1f;
	public Transform refTransform;
	//------------------------------------------------------
	void Awake()
	{
		// Without a reference, the sound plays at this object's position.
		if (refTransform==null)
			refTransform=transform;
	}
	
	//------------------------------------------------------
	public override void StartExecutor()
	{
		SoundEnvironment.Launch3DSound(sound, soundVolume, refTransform.position);
		base.StartExecutor();
	}

}
