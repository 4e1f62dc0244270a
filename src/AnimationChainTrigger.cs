/*
 * Once fired, shows the animated objects in list one entry at a time, at a shared running
 * position. A follow entry (followLength above 0) drags its object along with the player's x and
 * ends after that distance; other entries end after timeOut seconds, or when their animation
 * stops. ExecuteTrigger starts the chain and joins the restart list, Update advances it through
 * GoToNextEntity, and RestartToX hides the current object.
 */
using UnityEngine;

public class AnimationChainTrigger : BaseTrigger 
{
	[System.Serializable]
	public class AnimationEntity
	{
		public Animation objectAnimation;
		public string startAnimationName = null;
		public float followLength = 0f;
		public Vector2 objOffset = Vector2.zero;
		public float timeOut = -1f;
		public bool doSyncAnimation = true;
		
		public AudioClip sound = null;
		public float soundVolume = 1f;
		public float soundInterval = 0f;
		
		public float[] aniSyncPoints = null;
	}
		
	public AnimationEntity[] list;
	/// <summary>
	/// -1 while idle or after the last entry.
	/// </summary>
	private int nCurAnimIndex = -1;
	private Vector3 startPoint = Vector3.zero;
	private Vector3 curPoint = Vector3.zero;
	private Vector3 prevPos = Vector3.zero;
	private Vector3 nextPos = Vector3.zero;
		
	private float waitTimeLeft = -1f;
	/// <summary>
	/// Player x where the current follow entry began (the trigger's own x for the first entry); the
	/// multiplier is 1/followLength, or 0 when the entry does not follow.
	/// </summary>
	private float relativePlayerX = 0f;
	private float relativePlayerMul = 0f;
		
	private float soundTimeLeft = 0f;
		
	//==========================================================
	private void Awake()
	{
		// Every entry needs an Animation; the chain starts at the first object's scene position,
		// and all objects stay hidden until their turn.
		if(list.Length > 0){
			startPoint = list[0].objectAnimation.transform.position;
		}

		foreach(AnimationEntity anim in list){
			anim.objectAnimation.gameObject.SetActiveRecursively(false);
		}
	}
		
	public override void Update()
	{
		if(nCurAnimIndex >= 0){
			bool goToNextEntity = false;

			if(relativePlayerMul > 0f){

				// E.g. relativePlayerX 1000, followLength 200, player at 1100: t is 0.5 and the
				// object sits halfway to nextPos; a t of 1 or more ends the entry.
				float t = (PlayerController.instance.transform.position.x - relativePlayerX) * relativePlayerMul;
				
				curPoint = Vector3.Lerp(prevPos, nextPos, t);
				list[nCurAnimIndex].objectAnimation.transform.position = curPoint;	
				if(!string.IsNullOrEmpty(list[nCurAnimIndex].startAnimationName) && list[nCurAnimIndex].doSyncAnimation){
					list[nCurAnimIndex].objectAnimation[list[nCurAnimIndex].startAnimationName].normalizedTime = t;
				}

				if(t >= 1.0f){
					goToNextEntity = true;
				}
			}else{
				// A timeOut of 0 or more counts down; the -1 default waits for the animation to
				// stop instead.
				if(waitTimeLeft >= 0f){
					waitTimeLeft -= Time.deltaTime;
					if(waitTimeLeft <= 0f){
						goToNextEntity = true;
						waitTimeLeft = -1f;
					}
				}else if(!list[nCurAnimIndex].objectAnimation.isPlaying){
					goToNextEntity = true;
				}
			}

			if(goToNextEntity){
				GoToNextEntity();
			}else if(soundTimeLeft > 0 && list[nCurAnimIndex].sound != null){
				soundTimeLeft -= Time.deltaTime;
				if(soundTimeLeft <= 0f){
					soundTimeLeft += list[nCurAnimIndex].soundInterval;
					LaunchCurrentSound();
				}
			}
		}
		base.Update();
	}
	private void LaunchCurrentSound()
	{
		Vector3 soundPoint = curPoint;
		soundPoint.z = ScrollingCamera.instance.transform.position.z + 10f;
		SoundEnvironment.Launch3DSound(list[nCurAnimIndex].sound, list[nCurAnimIndex].soundVolume, soundPoint, 0f, false, null);
	}

	private void GoToNextEntity()
	{
		int prevAnimIndex = nCurAnimIndex;
		
		if(nCurAnimIndex < 0){
			nCurAnimIndex = 0;
			curPoint = startPoint;
			relativePlayerX = transform.position.x;
		}else{
			nCurAnimIndex += 1;
			relativePlayerX = PlayerController.instance.transform.position.x;
		}
		
		if(nCurAnimIndex >= list.Length){
			nCurAnimIndex = -1;
		}
		
		if(prevAnimIndex >= 0){
			// Objects are only hidden or shown when consecutive entries use different Animations,
			// so one object can run several entries in a row.
			if(nCurAnimIndex < 0 || list[nCurAnimIndex].objectAnimation != list[prevAnimIndex].objectAnimation){
				list[prevAnimIndex].objectAnimation.gameObject.SetActiveRecursively(false);
			}
		}
		
		if(nCurAnimIndex >= 0){
			
			waitTimeLeft = list[nCurAnimIndex].timeOut;
			list[nCurAnimIndex].objectAnimation.transform.position = curPoint;
			
			bool repeatedLaunchCurrentAnimation = false;
			if(prevAnimIndex < 0 || list[nCurAnimIndex].objectAnimation != list[prevAnimIndex].objectAnimation){
				list[nCurAnimIndex].objectAnimation.gameObject.SetActiveRecursively(true);
			}else{
				repeatedLaunchCurrentAnimation = true;
			}

			if(!string.IsNullOrEmpty(list[nCurAnimIndex].startAnimationName)){
				// On the same object a new clip cross-fades (synced when aniSyncPoints are given,
				// otherwise over 0.3 s) and an unchanged clip keeps playing; a newly shown object
				// restarts its clip from the beginning.
				if(repeatedLaunchCurrentAnimation){
					if(list[nCurAnimIndex].startAnimationName != list[prevAnimIndex].startAnimationName){
						if(list[nCurAnimIndex].aniSyncPoints != null && list[nCurAnimIndex].aniSyncPoints.Length > 0){
							Utilites.AnimSyncCrossFade(list[nCurAnimIndex].objectAnimation, list[prevAnimIndex].startAnimationName, list[nCurAnimIndex].startAnimationName, list[nCurAnimIndex].aniSyncPoints);
						}else{
							list[nCurAnimIndex].objectAnimation.CrossFade(list[nCurAnimIndex].startAnimationName, 0.3f);
						}
					}
				}else{
					list[nCurAnimIndex].objectAnimation.Stop();
					list[nCurAnimIndex].objectAnimation.Play(list[nCurAnimIndex].startAnimationName);
				}
			}
			if(list[nCurAnimIndex].followLength > 0f){
				relativePlayerMul = 1f / list[nCurAnimIndex].followLength;
				// The target is followLength ahead in x plus objOffset, e.g. followLength 200 and
				// objOffset (20, 5) move the object 220 right and 5 up.
				prevPos = curPoint;
				nextPos = prevPos;
				nextPos.x += list[nCurAnimIndex].followLength + list[nCurAnimIndex].objOffset.x;
				nextPos.y += list[nCurAnimIndex].objOffset.y;
			}else{
				relativePlayerMul = 0f;
			}
			
			soundTimeLeft = 0f;
			if(list[nCurAnimIndex].sound != null){
				LaunchCurrentSound();
				if(list[nCurAnimIndex].soundInterval > 0f){
					soundTimeLeft = list[nCurAnimIndex].soundInterval;
				}
			}
		}
	}
		
	//============ Restart's behaviour =========================

	public override void ExecuteTrigger()
	{
		if(nCurAnimIndex < 0){
			RestartObjectsList.IncludeRestartObject(this);
			GoToNextEntity();
		}
	}
	
	public override bool RestartToX(float x)
	{
		// Returning true drops it from the restart list; the base call re-arms the trigger.
		if(nCurAnimIndex >= 0){
			list[nCurAnimIndex].objectAnimation.gameObject.SetActiveRecursively(false);
		}
		nCurAnimIndex = -1;
		return base.RestartToX(x);
	}
}
