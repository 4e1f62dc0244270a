using UnityEngine;

/// <summary>
/// This component renders an MxN quad with a tiling material
/// </summary>
public class Sprite3D : MonoBehaviour
{
	/// <summary>
	/// Our quad mesh
	/// </summary>
	[System.NonSerialized]
	public Mesh mesh;

	/// <summary>
	/// Our material
	/// </summary>
	public Material material;

	/// <summary>
	/// The size of our rect
	/// </summary>
	public Vector2 spriteSize = Vector2.one*100;

	/// <summary>
	/// The tiling size
	/// </summary>
	public Vector2 tileSize = Vector2.one;

	/// <summary>
	/// Our cached transform matrix
	/// </summary>
	protected Matrix4x4 spriteTransform = Matrix4x4.identity;

	/// <summary>
	/// This component builds our geo and then
	/// renders it every frame
	/// </summary>
	void Awake()
	{
		InitSprite3D();
	}

	/// <summary>
	/// This function initializes our mesh, transform, and material
	/// </summary>
	public virtual void InitSprite3D()
	{	
		// Compute our new sprite transform, precomputed for performance
		spriteTransform = Matrix4x4.TRS(transform.position, transform.rotation, 
			new Vector3(spriteSize.x, spriteSize.y, 1));
		
		// Vertex positions are unit-sized; spriteTransform scales them to spriteSize, so a size
		// change needs InitSprite3D again to rebuild the matrix.
		BuildMesh();
	}

	void ClampV(float top, float bottom)
	{
		float v1 = 1-top;
		// v1 flips top, so top 0.2 with bottom 0 gives a quad from y 0 to 0.8 with UVs scaled the
		// same way.
		mesh.vertices = new Vector3[]{
			new Vector3(-0.5f, v1, 0),
			new Vector3(-0.5f, bottom, 0),
			new Vector3(0.5f, v1, 0),
			new Vector3(0.5f, bottom, 0)
		};
		mesh.uv = new Vector2[]{
			new Vector2(0, tileSize.y*v1),
			new Vector2(0, tileSize.y*bottom),
			new Vector2(tileSize.x, tileSize.y*v1),
			new Vector2(tileSize.x, tileSize.y*bottom)
		};
	}

	// Update is called once per frame
	public virtual void Update()
	{
		// The transform is cached, so moving the GameObject after InitSprite3D does not move the
		// drawn quad.
		Graphics.DrawMesh(mesh, spriteTransform, material, gameObject.layer);
	}

	/// <summary>
	/// This function builds our mesh
	/// </summary>
	public virtual void BuildMesh()
	{
		// Each call allocates a new Mesh, destroying the previous one.
		if (mesh)
		{
			Destroy(mesh);
		}
		mesh = new Mesh();

		// Instantiate a quad
		// Set the verts
		mesh.vertices = new Vector3[]{
				new Vector3(-0.5f, 1, 0),
				new Vector3(-0.5f, 0, 0),
				new Vector3(0.5f, 1, 0),
				new Vector3(0.5f, 0, 0)
		};
			
		// UVs run 0..tileSize on each axis, so tileSize 3 repeats the texture three times across
		// the quad, assuming the material's texture wraps.
		mesh.uv = new Vector2[]{
				new Vector2(0, tileSize.y),
				new Vector2(0, 0),
				new Vector2(tileSize.x, tileSize.y),
				new Vector2(tileSize.x, 0)
		};

		// Two triangles over the four corners: 0,2,1 and 1,2,3.
		mesh.triangles = new int[]{
						0, 2, 1, 1, 2, 3
					};
		
		mesh.RecalculateBounds();
	}

	void OnDestroy()
	{
		Destroy(mesh);
	}

	Bounds GetBounds(Rect r)
	{
		Vector3 center = new Vector3((r.xMin+r.xMax)*0.5f, (r.yMin+r.yMax)*0.5f, 0);
		Vector3 size = new Vector3(r.width, r.height, 1);

		return new Bounds(center, size);
	}
	
}
