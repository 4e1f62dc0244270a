/*
 * Sizes the sprite rectangle before the base class builds its mesh from it. It takes the camera's
 * top-right viewport corner at the sprite's depth, scales it by 2.5, and centres the rectangle on
 * the sprite's origin.
 */
using UnityEngine;

public class SkyBackfilling : SpriteObject {
	
	public override void AwakeAfterCamera(Transform camTransform)
	{
		// build up rectangle
		Camera lastCamera = BaseCamera.instance.camera;
		Vector3 pnt = Vector3.one;
		pnt.z = transform.position.z - (lastCamera.transform.position.z + lastCamera.nearClipPlane);
		pnt = lastCamera.ViewportToWorldPoint(pnt);
		float width = pnt.x * 2.5f;
		float height = pnt.y * 2.5f;
		rect = new Rect(
			-width * 0.5f,
			-height * 0.5f,
			width,
			height);
		base.AwakeAfterCamera(camTransform);
	}
}
