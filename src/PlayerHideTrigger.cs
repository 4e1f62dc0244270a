/*
 * When a player collider enters, disables player control, stops the current player animation,
 * hides the player object, and locks the camera to cameraLockTarget, or freezes the camera if none
 * is set.
 */
using UnityEngine;

public class PlayerHideTrigger : MonoBehaviour {
	
	public Transform cameraLockTarget;

	//============ Trigger's behaviour =========================
	void OnTriggerEnter(Collider other) {

		if(PlayerController.instance.HaveCollider(other)){
			DoPlayerHide();
		}
	}

	void DoPlayerHide()
	{
		PlayerController.instance.DisableController(true);
		PlayerAnimation.instance.StopCurrent();
		PlayerController.instance.gameObject.SetActiveRecursively(false);
		if(cameraLockTarget){
			ScrollingCamera.instance.LockToTarget(cameraLockTarget);
		}else{
			ScrollingCamera.instance.FreezeCamera(true);
		}
	}
}
