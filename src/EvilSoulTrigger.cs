/*
 * On the first collider entry, plays every listed animation, takes control away from the player
 * and starts two countdowns: one plays the sound after soundDelay, the other after
 * levelCompleteDelay runs completeEvent, or LevelCompleteEvent.Launch when none is set. It fires
 * only once and has no restart handling.
 */
using UnityEngine;

public class EvilSoulTrigger : MonoBehaviour {
	
	[System.Serializable]
	public class LaunchAnimation{
		public Animation refAnimation;
		public string animationName;
	}
	
	public LaunchAnimation[] launchAnimations;
	public AudioClip sound = null;
	public float soundDelay = 0f;
	public float soundVolume = 1f;
	public EventExecutor completeEvent = null;
	private float soundDelayLeft = -1f;

	public float levelCompleteDelay = 2f;
	private float levelCompleteLeftTime = -1f;
	
	private bool isWaiting = true;
	
	void Update(){
		
		// A negative delay means idle; a delay of 0 fires on the next Update.
		if(soundDelayLeft >= 0f){
			soundDelayLeft -= Time.deltaTime;
			if(soundDelayLeft <= 0f){
				
				if(sound){
					SoundEnvironment.Launch2DSound(sound, soundVolume, 0.0f, -1f);
				}
				
				soundDelayLeft = -1f;
			}
		}
		
		if(levelCompleteLeftTime >= 0f){
			levelCompleteLeftTime -= Time.deltaTime;
			if(levelCompleteLeftTime <= 0f){
				levelCompleteLeftTime = -1f;
				if( completeEvent ){
					
					completeEvent.StartExecutor();
				}else{
					LevelCompleteEvent.Launch();
				}			
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(isWaiting){
			isWaiting = false;
			foreach(LaunchAnimation a in launchAnimations){
				if(a.refAnimation != null){
					a.refAnimation.Play(a.animationName);
				}
			}
			soundDelayLeft = soundDelay;
			levelCompleteLeftTime = levelCompleteDelay;
			PlayerController.instance.DisableController(true);
		}
	}
}
