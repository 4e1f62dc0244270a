/*
 * Adds a second quad over the sprite, drawn in the second render pass at overlayOrder. Its size is
 * overlaySizePercent of rect, and it is centred on rect.
 */
using UnityEngine;

public class SunObject : SpriteObject {
	public Material	overlayMaterial;
	private Mesh	sunOverlayMesh;
	public float	overlaySizePercent = 100;
	public Vector3	offset = new Vector3(0, -64, -100);
	public int		overlayOrder = 80;
	public override void AwakeAfterCamera(Transform camTransform)
	{
		base.AwakeAfterCamera(camTransform);
		sunOverlayMesh = new Mesh();
		
		float width = overlaySizePercent * rect.width * 0.01f;
		float height = overlaySizePercent * rect.height * 0.01f;
		
		Vector3 pnt;
		// This is the overlay's top-left corner. For a rect of (-100,-100,200,200) at 50%, the
		// width is 100 and the corner is (-50,50).
		pnt.x = (rect.xMax + rect.xMin - width) * 0.5f;
		pnt.y = (rect.yMax + rect.yMin + height) * 0.5f;
		pnt.z = 0;
		
		sunOverlayMesh.vertices = new Vector3[] {
			pnt,
			pnt - Vector3.up * height,
			pnt + Vector3.right * width - Vector3.up * height,
			pnt + Vector3.right * width
			};
		
		sunOverlayMesh.uv = new Vector2[] {
			Vector2.up,
			Vector2.zero,
			Vector2.right,
			Vector2.one
			};
			
		// Vertices go top-left, bottom-left, bottom-right, top-right, so the triangles share the
		// 1–3 diagonal.
		sunOverlayMesh.triangles = new int[] {0,3,1, 1,3,2};
		sunOverlayMesh.RecalculateBounds();
	}
	
	public override int GetSecondOrder()
	{
		return overlayOrder;
	}
	
	public override void RenderByOrderSecond()
	{
		if(overlayMaterial) {
			overlayMaterial.SetPass(0);
		}
		
		if(sunOverlayMesh) {
			// Placed at the world position plus offset with the object's rotation; unlike the base
			// quad, it ignores scale.
			Graphics.DrawMeshNow(sunOverlayMesh, transform.position + offset, 
								transform.rotation);
		}
	}
}
