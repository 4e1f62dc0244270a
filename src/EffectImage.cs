/*
 * Draws one shared mesh every frame at this object's pose, once per entry of images, using that
 * entry's material on layer drawLevel.
 */
using System;
using UnityEngine;

public class EffectImage : MonoBehaviour {
	public int drawLevel = 10;
	public EffectImageDescribe [] images;
	
	private Mesh mesh;

	void Awake()
	{
		BuildMesh();
	}

	void Update()
	{
		foreach (EffectImageDescribe d in images) {
			Graphics.DrawMesh(mesh, transform.position, transform.rotation, d.material, drawLevel);
		}
	}
	
	void BuildMesh()
	{
		mesh = new Mesh();
		// Four vertex and UV slots are reserved per image entry.
		mesh.vertices = new Vector3[4 * images.Length];
		mesh.uv = new Vector2[4 * images.Length];
		mesh.triangles = new int[6];
	}

	/// <summary>
	/// Per-image settings; only material is read in this class.
	/// </summary>
	[System.Serializable]
	public class EffectImageDescribe
	{
		public Material material;
		public float lifeTime;
		public float delayTime;
		public float startSize;
		public float endSize;
		public float startAngle;
		public float endAngle;
	}
}
