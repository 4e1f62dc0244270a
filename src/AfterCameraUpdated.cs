/*
 * Empty virtual hooks that BaseCamera calls on awake, late update and post-render; a
 * GetSecondOrder of -1 keeps an object out of the second pass.
 */
using UnityEngine;

public class AfterCameraUpdated : MonoBehaviour
{
	public AfterCameraUpdated	nextSecondOrderedObject;
	public int					order						= 100;

	public virtual void AwakeAfterCamera(Transform t)
	{
	}
	public virtual	void UpdateAfterCamera()
	{
	}
	public virtual	void RenderByOrder()
	{
	}
	public virtual	int GetSecondOrder()
	{
		return -1;
	}
	public virtual	void RenderByOrderSecond()
	{
	}
}
