using UnityEngine;

/// <summary>
/// Rain drawn as one mesh of camera-relative quads, rebuilt every frame after the camera has moved.
/// </summary>
public class Rain : AfterCameraUpdated
{
	//Drop entity for drawing and animating
	public class DropEntity
	{
		public DropEntity next;						//next entity in linear list
		public int frame = 0;						//current frame of sprite
		
		public Vector2 pos = Vector2.zero;			//current pos of sprite
		public float xOffset = 0.0f;				//drop direction offset
	}
	
	#region Variables in Inspector
	public Vector2 dropHalfSize = new Vector2(3, 48);			//half size of drop
	public float zPlane = 1000;										//Z coordinate of drop mesh rendering in world
	public float dropBornY = 400.0f;								//earlier drop birth height line
	public float dropBornYRand = 100.0f;							//random birth height of drops
	public Material dropMaterial;
	public float dropKillY = -350.0f;							//drop removing line
	public Vector2 dropSpeed = new Vector2(-1000, -1600);	//speed of drops
	public Vector2[] dropSpeedArray = new Vector2[]{new Vector2(-700, -300),
															new Vector2(-500, -200),
															new Vector2(-300, -150),
															new Vector2(-150, -250),
															new Vector2(-100, -300),
															new Vector2(-50, -300),
															new Vector2(0, -300),
															new Vector2(50, -300),};
	public float leftBornBound = -150.0f;							//left X bound coordinates of drop birth
	public float rightBornBound = 700.0f;							//right x bound coordinates of drop birth
	public float bornTimeDelay = 0.1f;							//time delay before drop spawning
	public int bornQuantity = 5;									//drop borns at time
	public float camVelocityRelation = 0.03f;					//how much camera movement software drops
	public float xOffsetMin = 40.0f;
	public float xOffsetMax = 50.0f;
	
	#endregion (Variables in Inspector)
	
	#region Public Variables
	#endregion (Public Variables)
	
	#region Protected Variables
	#endregion (Protected Variables)
	
	#region Private Variables
	private float bornTimeLeft = 0.0f;				//deadline for time of drop spawn
	private Mesh dropMesh = null;					//mesh for drawing drops
	private DropEntity rootDrop = null;				//root of drop entity linear list 
	int dropQuantity = 0;							//size of drop array
	
	private Transform camTransform = null;
	#endregion (Private Variables)
	
	#region MonoBehaviour Functions
	//call function 
	public override void AwakeAfterCamera(Transform relationCamera)
	{
		dropMesh = new Mesh();
		
		//clear drop list
		camTransform = relationCamera;
		dropQuantity = 0;
		bornTimeLeft = 0.0f;
		rootDrop = null;
	}
	//update drop mesh from drop list
	private void UpdateDropMesh()
	{
		dropMesh.Clear();
		if(dropQuantity > 0)
		{
			Vector3[] vertices = new Vector3[dropQuantity * 4];
			Vector2[] uv = new Vector2[dropQuantity * 4];
			int[] triangles = new int[dropQuantity * 6];
			
			// Camera speed shears each drop sideways so rain seems to streak against camera
			// movement; the clamp caps the effect, e.g. velocity 2000 gives 1000 * 0.03 = 30
			// units.
			float camVelocity = Mathf.Clamp(camTransform.camera.velocity.x, -200.0f, 1000.0f) * camVelocityRelation;
            int ind = 0,
	        	tri = 0;
			for(DropEntity iter = rootDrop; iter != null; iter = iter.next)
			{
				float left = iter.pos.x - dropHalfSize.x,
						right = iter.pos.x + dropHalfSize.x,
						top = iter.pos.y + dropHalfSize.y;
				vertices[ind] =		new Vector3(left, top, 0.0f);
				vertices[ind+1] =	new Vector3(right, top, 0.0f);
				
				float bottom = iter.pos.y - dropHalfSize.y;
				// Only the bottom edge is shifted, so a quad becomes a slanted streak while its
				// top stays at the drop position.
				left -= camVelocity + iter.xOffset;
				right -= camVelocity + iter.xOffset;
				
				
				vertices[ind+2] = new Vector3(left, bottom, 0.0f);
				vertices[ind+3] = new Vector3(right, bottom, 0.0f);
				
				// The drop texture holds two frames side by side; frame 0 samples the left half of
				// U, frame 1 the right half.
				float xCoordStart = iter.frame == 0 ? 0.0f : 0.5f,
						xCoordEnd = xCoordStart + 0.5f;
				uv[ind] = new Vector2(xCoordStart, 1.0f);
				uv[ind+1] = new Vector2(xCoordEnd, 1.0f);
				uv[ind+2] = new Vector2(xCoordStart, 0.0f);
				uv[ind+3] = new Vector2(xCoordEnd, 0.0f);
				
				
				// Two triangles per quad, four vertices and six indices per drop, matching the
				// array sizes above.
				triangles[tri] = ind;
                triangles[tri + 1] = ind + 1;
                triangles[tri + 2] = ind + 2;
                triangles[tri + 3] = ind + 2;
                triangles[tri + 4] = ind + 1;
                triangles[tri + 5] = ind + 3;
				
				
				ind += 4;
				tri += 6;
			}//of for
			
			dropMesh.vertices = vertices;
			dropMesh.uv = uv;
			dropMesh.triangles = triangles;
		}//of if
		
		
		// Bounds must be recalculated after the vertices change, including when the mesh is left
		// empty.
		dropMesh.RecalculateBounds();
	}
	
	public override void UpdateAfterCamera()
	{
		DropEntity prevDrop = null;
		int dropSpeedArrayLen = dropSpeedArray.Length;
		// With a speed table each drop takes the next entry in list order, so neighbouring drops
		// fall at different speeds; with an empty table every drop uses dropSpeed.
		int curDropSpeedIndex = dropSpeedArrayLen > 0 ? 0 : -1;
	
		//move all drops
		for(DropEntity iter = rootDrop; iter != null; iter = iter.next)
		{
			if(curDropSpeedIndex >= 0)
			{
				if(++curDropSpeedIndex >= dropSpeedArrayLen)
					curDropSpeedIndex = 0;
				iter.pos += Time.deltaTime * dropSpeedArray[curDropSpeedIndex];
			}
			else
			{
				iter.pos += Time.deltaTime * dropSpeed;
			}
			
			// Unlinks the drop while the loop still reaches its successor through iter.next;
			// prevDrop stays put so the next survivor links to the right node.
			if(iter.pos.y <= dropKillY)
			{
				if(prevDrop != null)
				{
					prevDrop.next = iter.next;
				}
				else
				{
					rootDrop = iter.next;
				}
				dropQuantity--;
			}
			else
			{
				prevDrop = iter;
			}
		}//of for
		
		//decrease bornTimeLeft
		bornTimeLeft -= Time.deltaTime;
		if(bornTimeLeft <= 0.0f)
		{
			//spawn entities
			for(int i = 0 ; i < bornQuantity; ++i)
			{
				float xPos = Random.Range(leftBornBound, rightBornBound);
				
				DropEntity newDrop = new DropEntity();
				newDrop.frame = Random.Range(0, 2);
				newDrop.pos = new Vector2(xPos, dropBornY + Random.Range(0.0f, dropBornYRand));
				newDrop.xOffset = Random.Range(xOffsetMin, xOffsetMax);
				
				// New drops go at the head of the list, so they are not moved until the next
				// frame.
				newDrop.next = rootDrop;
				rootDrop = newDrop;
				dropQuantity++;
			}
			
			bornTimeLeft = bornTimeDelay;
		}
		
		//update drop mesh
		UpdateDropMesh();
	}
		
	public override void RenderByOrder()
	{
		if(dropQuantity > 0)
		{
			dropMaterial.SetPass(0);
			// DrawMeshNow draws immediately with the pass just set, placed at the camera position
			// pushed zPlane units forward.
			Graphics.DrawMeshNow(dropMesh, new Vector3(camTransform.position.x, camTransform.position.y, camTransform.position.z + zPlane), Quaternion.identity);
		}
	}
	#endregion (MonoBehaviour Functions)
}
