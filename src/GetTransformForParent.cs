/*
 * Hands out the inspector-assigned refTransform through a getter.
 */
using UnityEngine;

public class GetTransformForParent : MonoBehaviour
{
	public Transform refTransform;
	
	public Transform GetTransForParent()
	{
		return refTransform;
	}
}
