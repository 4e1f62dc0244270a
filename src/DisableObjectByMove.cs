using UnityEngine;

public class DisableObjectByMove : RestartObject {

	private float baseXpos;
	private Vector3 basePosition;
	private Transform locTransform;
	
	//==========================================================
	private void Awake()
	{
		locTransform = this.transform;
		baseXpos = locTransform.position.x;
		basePosition = locTransform.position;
	}

	private void Update()
	{
		float curDist = baseXpos - locTransform.position.x;
		// Squared distance: moving more than 1 unit along x from the start counts as disturbed.
		if(curDist*curDist > 1f){
			gameObject.SetActiveRecursively(false);
			RestartObjectsList.IncludeRestartObject(this);
		}
	}
	
	//============ Restart's behaviour =========================
	public override bool RestartToX(float x)
	{
		// Only objects ahead of the restart point return, at their base position; all are
		// removed from the list either way.
		if(baseXpos > x){
			locTransform.position = basePosition;
			gameObject.SetActiveRecursively(true);
		}
		
		return true;
	}
}
