/*
 * Draws a flat quad spanning rect with the material's first pass, in the order decided by the
 * ordering rather than by a renderer. The mesh is built once in AwakeAfterCamera, so subclasses
 * that change rect must do so before calling the base method.
 */
using System;
using UnityEngine;

public class SpriteObject : AfterCameraUpdated
{
	[NonSerialized]
	public Mesh mesh;
	public Material material;
	public bool rebuildMeshForEditor;
	public Rect rect = new Rect(-100, -100, 200, 200);
	public int drawLevel = 25;
	
	public override void AwakeAfterCamera(Transform camTransform)
	{
		BuildMesh();
	}
	
	public override void UpdateAfterCamera()
	{
	}
	
	public override void RenderByOrder()
	{
		if(material) {
			material.SetPass(0);
		}
		
		if(mesh) {
			Graphics.DrawMeshNow(mesh, transform.localToWorldMatrix);
		}
	}
	
	public virtual void BuildMesh()
	{
		mesh = new Mesh();
		
		// build vertices
		mesh.vertices = new Vector3[] {
			new Vector3(rect.xMin, rect.yMax, 0),
			new Vector3(rect.xMin, rect.yMin, 0),
			new Vector3(rect.xMax, rect.yMax, 0),
			new Vector3(rect.xMax, rect.yMin, 0)
			};
		
		mesh.uv = new Vector2[] {
			Vector2.up,
			Vector2.zero,
			Vector2.one,
			Vector2.right
			};
			
		// Vertices run top-left, bottom-left, top-right, bottom-right, and the UVs match those
		// corners; the two triangles share the 1–2 diagonal.
		mesh.triangles = new int[] {0,2,1, 1,2,3};
		mesh.RecalculateBounds();
	}
}
