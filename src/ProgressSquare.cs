/*
 * Fills a sprite quad along one axis in proportion to progress by moving the two vertices and UVs
 * of one edge. Start builds the mesh, and SetProgress rebuilds it only when the value changes.
 */
using UnityEngine;

public class ProgressSquare : BaseProgress
{
	public enum ePlacementType
	{
		horizontal_baseleft,
		horizontal_baseright,
		vertical_basetop,
		vertical_basebottom
	}
	
	public MeshFilter 	refMeshProgress;
	public ePlacementType placement;
	
	private Mesh progressMesh;

	#region implemented abstract members of BaseProgress
	public override void Start ()
	{
		progressMesh = CreateSpriteMesh();
		base.Start();
	}
	
	public override void SetProgress (float progressVal)
	{
		if (progressValue != progressVal) 
		{
			base.SetProgress(progressVal);
			if (progressMesh != null) 
			{
				UpdateMesh();	
			}
		}
	}
	
	
	private void UpdateMesh ()
	{
		// Mesh.vertices and Mesh.uv return copies, so the edited arrays must be assigned back
		// below.
		Vector3[] verts = progressMesh.vertices;
		Vector2[] uvs = progressMesh.uv;
		switch (placement) 
		{
		// Vertices run from -0.5 to 0.5. With progress 0.25 the right edge moves to x = -0.25 and
		// its UV to 0.25, so only the left quarter of the texture shows.
		case ePlacementType.horizontal_baseleft:
			uvs[2].x = progressValue;
			uvs[3].x = progressValue;
			verts[2].x = progressValue - 0.5f;
			verts[3].x = progressValue - 0.5f;
			break;
		case ePlacementType.horizontal_baseright:
			uvs[0].x = 1.0f - progressValue;
			uvs[1].x = 1.0f - progressValue;
			verts[0].x = 0.5f - progressValue;
			verts[1].x = 0.5f - progressValue;
			break;
		case ePlacementType.vertical_basebottom:
			uvs[1].y = progressValue;
			uvs[3].y = progressValue;
			verts[1].y = progressValue - 0.5f;
			verts[3].y = progressValue - 0.5f;
			break;
		case ePlacementType.vertical_basetop:
			uvs[0].y = 1.0f - progressValue;
			uvs[2].y = 1.0f - progressValue;
			verts[0].y = 0.5f - progressValue;
			verts[2].y = 0.5f - progressValue;
			break;
		}
		progressMesh.vertices = verts;
		progressMesh.uv = uvs;
		if (refMeshProgress != null) 
		{
			refMeshProgress.mesh = progressMesh;
		}
	}
	#endregion

}
