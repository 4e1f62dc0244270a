/*
 * Animation trigger that fires once until RestartToX re-arms it, and only while the player has
 * control and their current state is listed in stateFilterList; stay events keep retrying, so
 * reaching a listed state inside the volume still fires it.
 */
using UnityEngine;

public class AnimationTriggerStateFiltred : AnimationTrigger 
{
	
	public EPlayerState[] stateFilterList;
	
	private bool triggerInactive = true;
	
	//==============================
	public override void OnTriggerEnter(Collider other) {
		
		if(triggerInactive) {
			if(CheckFilter()){
				TriggerActivation();
				triggerInactive = false;
			}
		}
	}
	
	public override void OnTriggerStay(Collider other) {

		if(triggerInactive) {
			if(CheckFilter()){
				TriggerActivation();
				triggerInactive = false;
			}
		}
	}
	
	private bool CheckFilter()
	{
		if(!PlayerController.instance.IsEnableControl()) return false;
		
		EPlayerState curState = LevelAttributes.instance.GetPlayerState();
		
		// An empty filter list never fires.
		foreach(EPlayerState filterState in stateFilterList){
			if(curState == filterState){
				return true;
			}
		}
		return false;
	}
	
	//==============================
	public override bool RestartToX(float x){
		bool r = base.RestartToX(x);
		triggerInactive = true;
		
		return r;
	} 
}
