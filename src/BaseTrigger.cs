/*
 * timeLeft encodes the state: -2 armed, 0 or more counting down to ExecuteTrigger in Update, -1
 * spent until RestartToX re-arms it. Overrides of ExecuteTrigger may set timeLeft to run again
 * later.
 */
using UnityEngine;

public class BaseTrigger : RestartObject
{
	protected float timeLeft = -2f;
	public float timeDelay = 0f;
	
	public virtual void OnTriggerEnter(Collider other) {

		if(timeLeft < -1f){
			TriggerActivation();
		}
	}
	
	public virtual void OnTriggerStay(Collider other) {
		
		if(timeLeft < -1f){
			TriggerActivation();
		}
	}
	
	protected void TriggerActivation()
	{
		if(timeDelay > 0f){
			timeLeft = timeDelay;
		}else{
			timeLeft = -1f;
			ExecuteTrigger();
		}
	}

	public virtual void ExecuteTrigger()
	{
		//By default this is nothing
	}
	
	public virtual void Update(){
		if(timeLeft >= 0f){
			timeLeft -= Time.deltaTime;
			if(timeLeft <= 0f){
				timeLeft = -1f;
				ExecuteTrigger();
			}
		}
	}
	
	public override bool RestartToX(float x)
	{
		timeLeft = -2;
		return true;
	}
}
