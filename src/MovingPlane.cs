/*
 * Parallax layer: after each camera update, its x becomes its starting x plus the camera x times
 * moveRelation, and it keeps its initial z distance from the camera.
 */
using UnityEngine;

public class MovingPlane : AfterCameraUpdated
{
	private Transform target;
	private Transform selfTransform;
	public float moveRelation;
	private float moveOffset;
	private float zOffset;
	
	public override void AwakeAfterCamera(Transform relationCamera)
	{
		target			= relationCamera;
		selfTransform	= transform;
		moveOffset		= selfTransform.position.x;
		zOffset			= selfTransform.position.z - target.position.z;
	}
	
	public override void	UpdateAfterCamera()
	{
		// selfTransform stays null until AwakeAfterCamera runs, so earlier updates are skipped.
		if(selfTransform) {
			selfTransform.position = new Vector3(moveOffset + target.position.x * moveRelation,
												selfTransform.position.y,
												target.position.z + zOffset);
		}
	}
}
