/*
 * Animates up to six short-lived sprite quads in one shared mesh that is rebuilt each frame.
 * InitButterfly must run first: it creates the mesh, caches the inverse of flyTime and resets the
 * timers. While UpdateButterfly is called with isActive true, it spawns a butterfly into a free
 * slot every timeRisePeriod seconds and writes that slot's UVs. It then moves every live quad
 * along its FlyTrack curves, or collapses it to the origin when its time runs out. DrawButterflys
 * renders the mesh immediately with the material's first pass.
 */
using UnityEngine;

[System.Serializable]
public class ButterflyManager
{
	#region variables
	private float divFlyTime;
	private float timeLastRise;
	private float timeActive;
	
	private Mesh mesh;

	public Material material;

	public Vector3 offset = new Vector3 (0, 0, 0);
	public float ranomOffsetX = 30; 

	public float flyTime = 1.5f;
	public float timeRisePeriod = 1;
	public float timeRiseVariable = 0.2f;
	public float timeVariableLength = 2.0f;
	public float timeStartDelay = 1;
	
	/// <summary>
	/// UpdateButterfly picks track 0 or 1 at random.
	/// </summary>
	public FlyTrack[] tracks = new FlyTrack[2]; 
	
	/// <summary>
	/// Slot i owns mesh vertices i*4 to i*4+3; a null slot is free.
	/// </summary>
	private Butterfly[] butterflys = new Butterfly[6];
	
	private int lastButterflySprite = -1;
	#endregion

	public void SetMaterial (Material mat)
	{
		material = mat;
	}

	public void InitButterfly (Bounds bounds)
	{
		mesh = new Mesh();
		// All 24 vertices start at zero, so every quad is degenerate and invisible until a
		// butterfly takes its slot.
		mesh.vertices = new Vector3[6 * 4];
		mesh.uv = new Vector2[6 * 4];
		mesh.SetTriangles(new int[]{0, 2, 1, 1, 2, 3,
									4, 6, 5, 5, 6, 7,
									8, 10, 9, 9, 10, 11,
									12, 14, 13, 13, 14, 15,
									16, 18, 17, 17, 18, 19,
									20, 22, 21, 21, 22, 23},0);
		
		// Cached so UpdateButterfly can normalise remaining time with a multiply.
		divFlyTime = 1/flyTime;
		timeLastRise = 0;
		timeActive = 0;

		mesh.bounds = bounds;
	}
	
	/// <summary>
	/// zAngle is read as radians but xAngle as degrees. The cosine of xAngle narrows only the x
	/// components, so 60 degrees halves the quad's width.
	/// </summary>
	private void GetCornersFromTrack (float time, int nTrack, Vector2 pos, Vector3[] corners)
	{
		FlyTrack track = tracks[nTrack];
		Vector3 newCenter = new Vector3 (pos.x + track.xPos.Evaluate(time), pos.y + track.yPos.Evaluate(time), offset.z);
		float zAngle = track.zAngle.Evaluate(time); 
		float scale = track.scale.Evaluate(time); 

		float cosZ = Mathf.Cos(zAngle);
		float sinZ = Mathf.Sin(zAngle);
		
		Vector3 forward = new Vector3(-sinZ * scale, cosZ * scale, 0);

		Vector3 right = new Vector3(forward.y, -forward.x, 0);

		float xScale = Mathf.Cos(track.xAngle.Evaluate(time) * Mathf.Deg2Rad);

		right.x *= xScale;
		forward.x *= xScale;


		corners[0] = newCenter - right + forward;
		corners[1] = newCenter - right - forward;
		corners[2] = newCenter + right + forward;
		corners[3] = newCenter + right - forward;
	}
	
	public void UpdateButterfly (float x, float y, bool isActive)
	{
		Vector3[] newVerts = mesh.vertices;

		Vector2[] newUvs = null;

		timeLastRise += Time.deltaTime;

		int position;
		if (isActive) {
			timeActive += Time.deltaTime;

			if (timeLastRise >= timeRisePeriod) {

				float progress = timeActive / timeVariableLength;

				// Mathf.Lerp clamps its t, so for progress up to 1 the next spawn waits an extra
				// timeRiseVariable. At progress 1.414 the log is 0.5, which gives -0.1 with the
				// defaults. From progress 2 on, the extra wait is 0.
				timeLastRise = Mathf.Lerp(-timeRiseVariable, 0, Mathf.Log(progress, 2)); 

				int nextSlot = FindEmptyButterflySlot();

				if (nextSlot >= 0) //if we found a slot, use it
				{
					Butterfly newButterfly = new Butterfly();
					
					newButterfly.spriteNum = Random.Range(0, 2);

					// Random.Range(0, 2) yields only 0 or 1, so a repeat is bumped to the next
					// sprite. This makes sprite 2 reachable and keeps two spawns in a row from
					// sharing a sprite.
					if(lastButterflySprite == newButterfly.spriteNum)
					{
						newButterfly.spriteNum++;
					}

					lastButterflySprite = newButterfly.spriteNum;

					newButterfly.trackNum = Random.Range(0, 2);
					// The extra deltaTime offsets the decrement that the loop below applies in
					// this same frame.
					newButterfly.flyTimeLeft = flyTime + Time.deltaTime;
					
					newButterfly.pos = new Vector2(x + offset.x + Random.Range(0, ranomOffsetX), y + offset.y);
					
					butterflys[nextSlot] = newButterfly;
						
					position = nextSlot * 4; 
				
					newUvs = mesh.uv;

					float u = 0;
					float v = 0.5f;
					// Each sprite is one quarter of the texture: 0 is top-left, 1 is top-right and
					// 2 is bottom-left.
					if(newButterfly.spriteNum == 2) v = 0;
					if(newButterfly.spriteNum == 1) u = 0.5f;

					newUvs [position++] = new Vector2 (u, v + 0.5f);
					newUvs [position++] = new Vector2 (u, v);
					newUvs [position++] = new Vector2 (u + 0.5f, v + 0.5f);
					newUvs [position++] = new Vector2 (u + 0.5f, v);
				}
			}
		} else {

			// When inactive, the first spawn after activation waits timeStartDelay plus
			// timeRisePeriod.
			timeLastRise = -timeStartDelay;
			timeActive = 0.0f;
		}
		
		Vector3[] corners = new Vector3[4];
		for(int i = 0; i < butterflys.Length; i++)
		{
			Butterfly butterfly = butterflys[i];
			if(butterfly == null) continue;
			
			position = i * 4;

			butterfly.flyTimeLeft -= Time.deltaTime;
				
			if(butterfly.flyTimeLeft <= 0)
			{
				butterflys[i] = null;

				newVerts[position++] = Vector3.zero;
				newVerts[position++] = Vector3.zero;
				newVerts[position++] = Vector3.zero;
				newVerts[position++] = Vector3.zero;
			}
			else
			{
				// Track time runs from 0 at spawn to 1 at expiry. For example, with flyTime 1.5
				// and 0.5 seconds left, it is 1 - 0.5/1.5, about 0.67.
				GetCornersFromTrack(Mathf.Clamp01(1 - butterfly.flyTimeLeft * divFlyTime), butterfly.trackNum, butterfly.pos, corners);
				newVerts[position++] = corners[0];
				newVerts[position++] = corners[1];
				newVerts[position++] = corners[2];
				newVerts[position++] = corners[3];
			}
		}
		
		mesh.vertices = newVerts;

		if(newUvs != null)
			mesh.uv = newUvs;
	}	
	
	public void DrawButterflys ()
	{
		// The mesh check guards against calls made before InitButterfly.
		if(mesh && mesh.vertexCount > 0) {
			material.SetPass(0);
			Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
		}
	}
	
	private int FindEmptyButterflySlot()
	{
		for(int i = 0; i < butterflys.Length; i++)
		{
			if(butterflys[i] == null) 
			{
				return i;
			}
		}
		return -1;
	}

	public void ResetToX (float x)
	{
	}
	
	[System.Serializable]
	public class FlyTrack
	{
		public AnimationCurve xPos;
		public AnimationCurve yPos;
		public AnimationCurve zAngle;
		public AnimationCurve xAngle;
		public AnimationCurve scale;
	}

	private class Butterfly
	{
		public int spriteNum;
		public int trackNum;
		public float flyTimeLeft;
		public Vector2 pos;
	}
}
