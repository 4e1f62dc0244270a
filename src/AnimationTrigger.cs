/*
 * Plays each entry's animation at its own delay after the trigger fires, keeping each running
 * animation updated off screen until it falls 500 units behind the camera's left edge.
 * ExecuteTrigger starts every entry whose delay falls in the window since its last call, then
 * schedules itself again for the next delay through BaseTrigger's timeLeft. RestartToX either
 * rewinds the entries or, past the trigger, fast-forwards them to match the restart x.
 */
using UnityEngine;

public class AnimationTrigger : BaseTrigger
{
	[System.Serializable]
	public class AnimationEntity
	{
		public Animation objectAnimation;
		public string startAnimationName;
		public float timeDelayToNext;
		[System.NonSerialized]
		public bool isPlayingAnim = false;
	}
	
	public AnimationEntity[] list;
	public AudioClip sound = null;
	public Animation skipSoundForAnimation;
	/// <summary>
	/// Count of entries with isPlayingAnim set; Update skips its scan at zero.
	/// </summary>
	private int nPlayingAnimation = 0;
	
	/// <summary>
	/// Delay window (timeFollowPrev, timeFollow] already covered; -1 for both means not yet fired.
	/// </summary>
	private float timeFollowPrev = -1f;
	private float timeFollow = -1f;
	
	//==========================================================
	
	private void Awake()
	{
		foreach(AnimationEntity anim in list){
			anim.isPlayingAnim = false;
		}
	}
	
	//============ Trigger's behaviour =========================
	
	public override void ExecuteTrigger()
	{
		if(timeFollow < 0f){
			// По триггеру необходимо следить
			RestartObjectsList.IncludeRestartObject(this);
			timeFollow = 0f;
		}
		
		float minTimeFollow = 10000f;
		
		// E.g. with delays 0, 1.5 and 3, calls at 0, 1.5 and 3 s each start one entry; equal
		// delays start together, and a delay of 10000 or more is never scheduled.
		foreach(AnimationEntity anim in list){
			if(anim.timeDelayToNext <= timeFollow){
				if(anim.timeDelayToNext > timeFollowPrev){
					ExecuteEntity(anim);
				}
			}else{
				if(anim.timeDelayToNext < minTimeFollow){
					minTimeFollow = anim.timeDelayToNext;
				}
			}
		}
		
		if(minTimeFollow < 10000f){
			// Планирование запуска последующих аниумации с задержкой, 
			// триггер должен быть отработан ещё раз
			timeLeft = minTimeFollow - timeFollow;
			timeFollowPrev = timeFollow;
			timeFollow = minTimeFollow;
		}
	}
	
	private void ExecuteEntity(AnimationEntity entity)
	{
		if(!entity.isPlayingAnim){
			entity.objectAnimation.enabled = true;
			SkinnedMeshRenderer[] list = entity.objectAnimation.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			if(list != null && list.Length > 0){
				// Keeps the first skinned mesh animating while off screen; Update clears it again.
				list[0].updateWhenOffscreen = true;
			}else{
				Debug.LogWarning(Time.time+": Trigger "+ this +" Animated Object " + entity.objectAnimation + " have not SkinnedMeshRenderer");
			}
			
			entity.objectAnimation.Stop();
			entity.objectAnimation.Play(entity.startAnimationName);

			if(this.sound != null && entity.objectAnimation != skipSoundForAnimation){
				SoundEnvironment.Launch3DSound(sound, 1f, entity.objectAnimation.transform.position, 0f, false, null);
			}

			entity.isPlayingAnim = true;
			++nPlayingAnimation;
		}
	}
	
	//============ Restart's behaviour =========================
	
	private void SampleAnimationToStart(float x)
	{
		timeFollow = -1f;
		timeFollowPrev = -1f;
		
		foreach(AnimationEntity anim in list){
			// Entries left of x keep their state; those at or after it are posed on the first
			// frame of their clip and disabled.
			if(anim.objectAnimation.transform.position.x >= x){
				anim.objectAnimation.Play(anim.startAnimationName);
				anim.objectAnimation[anim.startAnimationName].time = 0f;
				anim.objectAnimation.Sample();
				anim.objectAnimation.Stop();
				anim.isPlayingAnim = false;
				anim.objectAnimation.enabled = false;
			}
		}
		nPlayingAnimation = 0;
	}
	
	public override void Update()
	{
		if(nPlayingAnimation > 0){
			float leftCameraBound = ScrollingCamera.leftCameraBound - 500f;
			
			foreach(AnimationEntity anim in list){
				if(anim.isPlayingAnim){
					Transform t = anim.objectAnimation.transform;

					if(t.position.x + ScrollingCamera.fieldOfViewMultiply*t.position.z < leftCameraBound){
						SkinnedMeshRenderer[] skins = anim.objectAnimation.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
						if(skins.Length > 0){
							SkinnedMeshRenderer skin = skins[0];
							skin.updateWhenOffscreen = false;
						}
						
						anim.objectAnimation.enabled = false;
						anim.isPlayingAnim = false;
						--nPlayingAnimation;
					}
				}
			}
		}
		
		base.Update();
	}
	
	public override bool RestartToX(float x)
	{
		float bornPos = this.transform.position.x;
		if(this.collider != null){
			// Restart points more than 400 units before the collider's left edge count as before
			// this trigger.
			bornPos = collider.bounds.min.x - 400f;
		}

		if(x < bornPos){
			base.RestartToX(x);
			SampleAnimationToStart(x);
		}else{
			// Past that point, elapsed trigger time is 0.0025 s per unit beyond the trigger's x,
			// so 800 units past gives 2 s; returning false keeps it on the restart list.
			float triggerTime = x - this.transform.position.x;
			if(triggerTime < 0f){
				triggerTime = 0f;
			}else{
				triggerTime *= 0.0025f;
			}
			
			ResetAnimationsToX(x, triggerTime);
			return false;
		}
		return true;
	}
	
	private void ResetAnimationsToX(float x, float triggerTime)
	{
		// No remaining delay comes up to the sentinel, so timeLeft ends at 0 below: the next Update
		// runs ExecuteTrigger, which waits out the nearest delay still ahead of triggerTime.
		this.timeLeft = 10000f;
		timeFollow = Mathf.Clamp(triggerTime, 0f, 10000f);
		timeFollowPrev = triggerTime;
		nPlayingAnimation = 0;
		
		foreach(AnimationEntity anim in list){
			// E.g. delays 0, 1.5, 3 and triggerTime 2: the first two play from 2 s and 0.5 s in,
			// the third is posed at its start, and the follow-up ExecuteTrigger schedules it 1 s
			// later.
			float deltaTime = anim.timeDelayToNext - triggerTime;
			
			if(deltaTime > 0f){
				if(this.timeLeft < deltaTime){
					this.timeLeft = deltaTime;
				}
				
				anim.objectAnimation.Play(anim.startAnimationName);
				anim.objectAnimation[anim.startAnimationName].time = 0f;
				anim.objectAnimation.Sample();
				anim.objectAnimation.Stop();
				anim.isPlayingAnim = false;
				anim.objectAnimation.enabled = false;
			}else{
				anim.objectAnimation.Stop();
				anim.objectAnimation.Play(anim.startAnimationName);
				anim.objectAnimation[anim.startAnimationName].time = -deltaTime;
				anim.isPlayingAnim = true;
				anim.objectAnimation.enabled = true;
				++nPlayingAnimation;
			}
		}
		
		if(this.timeLeft >= 10000f){
			this.timeLeft = 0f;
		}
	}
}
