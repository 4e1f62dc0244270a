using UnityEngine;

public class SoundLoopForAnimation : MonoBehaviour
{
	public AudioClip soundClip;
	public Animation refAnimation;
	public string[] workAnimationNames;
	/// <summary>
	/// With isLoop false the sound plays once per activation, not repeating.
	/// </summary>
	public bool isLoop = true;
	public float workBoundLeft = 1000;
	public float workBoundRight = 800;
	private Transform refTransform;
	private bool isSoundPlaying;
	
	void Awake()
	{
		refTransform = transform;
		isSoundPlaying = false;
	}
	
	void Update()
	{
		// clip by bounds
		if(refTransform.position.x - ScrollingCamera.rightCameraBound > workBoundLeft) {
			// do not turn off here: destroy by player when it far away
			return;
		} else if(ScrollingCamera.leftCameraBound - refTransform.position.x > workBoundRight) {
			if(isSoundPlaying) {
				if(soundClip) {
					SoundEnvironment.Stop3DSound(soundClip, true);
				}
				isSoundPlaying = false;
			}
			return;
		}
		
		// find that one animation active
		int i;
		// i ends at the first active animation in the list, or at its length if none is active.
		for(i = 0; i < workAnimationNames.Length; ++i) {
			if(refAnimation.IsPlaying(workAnimationNames[i])) {
				break;
			}
		}
		
		// request sound playing
		if(i < workAnimationNames.Length) {	// animation active
			// Launches only when the state changes, so each launch has a matching stop.
			if(!isSoundPlaying) {
				isSoundPlaying = true;
				SoundEnvironment.Launch3DSound(soundClip, 1.0f, refTransform.position, 0.0f, isLoop, null);
			}
		} else {	// animation not active
			if(isSoundPlaying) {
				isSoundPlaying = false;
				SoundEnvironment.Stop3DSound(soundClip, true);
			}
		}
	}
	
	/// <summary>
	/// Releases the sound when the object is disabled, so its ref count does not stay raised.
	/// </summary>
	void OnDisable()
	{
		if(isSoundPlaying) {
			isSoundPlaying = false;
			SoundEnvironment.Stop3DSound(soundClip, true);
		}
	}
}
