/*
 * Starts a full-strength camera shake of the chosen type, then continues the executor chain.
 */
using UnityEngine;

public class CamShakerExecutor : EventExecutor
{
	public ECameraShakeType camShakeType = ECameraShakeType.death;
	
	public override void StartExecutor()
	{
		CameraShake.instance.LaunchShake(camShakeType, 1.0f);
		
		base.StartExecutor();
	}
}
