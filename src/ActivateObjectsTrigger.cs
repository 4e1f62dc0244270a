/*
 * Any collider entering sets activatedObject and all its children active or inactive, as
 * activatedState says.
 */
using UnityEngine;

public class ActivateObjectsTrigger : MonoBehaviour 
{
		
	public GameObject activatedObject;
	public bool activatedState = true;
		
	//============ Trigger's behaviour =========================

	private void OnTriggerEnter(Collider other)
	{
		activatedObject.SetActiveRecursively(activatedState);
	}
}
