/*
 * Moves a sprite in a repeating horizontal sweep driven by relationTransform's x. The fractional
 * part of the scaled offset places the sprite along a track that starts at leftPosX. Each change
 * of the whole part starts a new cycle with a freshly randomized track length.
 */
using UnityEngine;

public class CloudObject : SpriteObject
{
	public float leftPosX;
	public float rightPosX = 1024;
	public float randomRightAdd = 256;
	public Transform relationTransform;	// used for camera position
	
	public float startX = 0.5f;
	public float relationFactor = 1.0f;
	
	private int cicleNumber;
	private float currentTrackLength;
	
	public override void AwakeAfterCamera(Transform camTransform)
	{
		base.AwakeAfterCamera(camTransform);
		
		currentTrackLength = rightPosX - leftPosX + Random.Range(0.0f, randomRightAdd);
	}
	
	public override void UpdateAfterCamera()
	{
		base.UpdateAfterCamera();
		
		float offsetX = startX + relationTransform.position.x * relationFactor;
		int newCicleNumber = Mathf.FloorToInt(offsetX);
		if(cicleNumber != newCicleNumber) {
			cicleNumber = newCicleNumber;
			currentTrackLength = rightPosX - leftPosX + Random.Range(0.0f, randomRightAdd);
		}
		
		// Keeps only the fraction in [0,1). For example, startX 0.5, factor 1 and x 0.25 give
		// 0.75, which puts the sprite 768 units along a 1024 track.
		offsetX -= newCicleNumber;
		GUtils.SetTransformX(transform, relationTransform.position.x + leftPosX + offsetX * currentTrackLength);
	}
}
