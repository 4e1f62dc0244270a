/*
 * Renders flower sprites placed along x as one dynamic mesh, with one submesh per material. The
 * caller runs InitFlowers first, then UpdateFlowers every frame with the current x, and
 * DrawFlowers to submit the mesh; ResetToX and InsertBadFlowers add flowers directly. visibleList
 * holds the shown flowers in sprite order, lastInclude is the next sprite index not yet added, and
 * isMeshNeedRebuild tells UpdateFlowers to rebuild vertices, colors and per-material triangles.
 * The forward scans and the binary search treat sprites as sorted by ascending pos.x.
 */
using UnityEngine;

[System.Serializable]
public class FlowersManager
{
	[System.Serializable]
	public class FlowerSprite
	{
		public Vector2 pos;
		public float angle;
		public float halfSize = 50.0f; // half size of sprite
	};
	
	/// <summary>
	/// One shown flower: its sprite index, the time left before it is fully grown, which half of
	/// the texture it uses (0 or 1), its random peak alpha, and the submesh it goes to.
	/// </summary>
	class FlowersVisible
	{
		public int		index;
		public float	growTimeLeft;
		public int      frame;
		public float	maxAlpha;
		public int		materialIndex;
	};
	
	/// <summary>
	/// Index list for one submesh. Set indices to an array of quantity ints before calling
	/// InsertSquare; each call writes 6 more ints.
	/// </summary>
	class FlowersTriangles
	{
		public int 		quantity;
		public int[]	indices;
		
		private int		curIndex;
		
		public FlowersTriangles()
		{
			quantity = 0;
			curIndex = 0;
		}
		
		/// <summary>
		/// Two triangles over the quad whose four vertices start at i: (i, i+2, i+1) and (i+1, i+2,
		/// i+3), matching the vertex order written in UpdateFlowers.
		/// </summary>
		public void InsertSquare(int i)
		{
			indices[curIndex++] = i;
			indices[curIndex++] = i+2;
			indices[curIndex++] = i+1;
			
			indices[curIndex++] = i+1;
			indices[curIndex++] = i+2;
			indices[curIndex++] = i+3;
		}
	};
	
	public float				offsetX;
	public float				rangeX = 200;
	public float				offsetZ = -0.5f;
	public float				growingTime = 0.3f;
	public float				growingDelay = 0.5f;
	public float				minAlpha = 0.2f;
	public float				maxAlpha = 1.0f;
	public FlowerSprite[] 		sprites;
	
	/// <summary>
	/// Ordered by sprite index: includes append at the end and ExcludeFlowers drops from the front.
	/// null means no flower is shown.
	/// </summary>
	FlowersVisible[]			visibleList = null;
	int							lastInclude = 0;
	Mesh						mesh = null;
	public Material[]			materials;
	Bounds						meshBounds;
	bool						isMeshNeedRebuild = false;
	int							currentFlowersMaterial = 0;
	bool[]						materialUses;

	/// <summary>
	/// Must run before UpdateFlowers or DrawFlowers, because it creates the mesh. The level bounds
	/// become the mesh bounds, so culling does not depend on where the flowers are.
	/// </summary>
	public void	InitFlowers(Bounds levelBounds)
	{
		meshBounds = levelBounds;
		mesh = new Mesh();
		mesh.bounds = meshBounds;
		mesh.subMeshCount = materials.Length;
		visibleList = null;
		lastInclude = 0;
		isMeshNeedRebuild = false;
		materialUses = (materials == null || materials.Length <= 0) ? null : new bool[materials.Length];
	}

	public void SetUsedFlowersMaterial(int matIndex)
	{
		currentFlowersMaterial = matIndex;
	}
	
	/// <summary>
	/// Adds flowers with submesh 1 for sprites from lastInclude up to the first sprite at or past
	/// toX. fromInclude moves at most one step per loop pass and skips sprites left of fromX. Those
	/// flowers grow in with a delay, like flowers added by UpdateFlowers.
	/// </summary>
	public void	InsertBadFlowers(float fromX, float toX)
	{
		int 	fromInclude = lastInclude;
		int 	toInclude = lastInclude;
		for (; toInclude < sprites.Length; ++toInclude)
		{
			if (sprites[fromInclude].pos.x < fromX)
				++fromInclude;
			if (sprites[toInclude].pos.x >= toX)		// нашли первый спрайт который ещё не светится
				break;
		}
		IncludeFlowers(fromInclude, toInclude, false, 1);
	}

	/// <summary>
	/// Each frame: adds sprites up to x + offsetX (plus rangeX while active), drops flowers left of
	/// the camera, and rebuilds the mesh when flagged. New flowers are added only while isActive is
	/// true.
	/// </summary>
	public void	UpdateFlowers(float x, bool isActive)
	{
		float 	toDraw = x + offsetX;
		if (isActive)
			toDraw += rangeX;

		int 	toInclude = lastInclude;
		for (; toInclude < sprites.Length; ++toInclude)
		{
			if (sprites[toInclude].pos.x >= toDraw)		// нашли первый спрайт который ещё не светится
				break;
		}
		
		// Leading entries whose sprite lies at or left of the camera's left edge minus a margin
		// are counted, then removed in one call.
		float 	toCutOff = CalculateLeftVisibleBound();
		int 	toExclude = 0;
		if(visibleList != null)
		{
			for (;toExclude < visibleList.Length; ++toExclude)
			{
				if (sprites[visibleList[toExclude].index].pos.x > toCutOff)
					break;
			}
		}
		
		// сперва убираем ненужные
		ExcludeFlowers(toExclude);
		
		if (isActive)
		{
			IncludeFlowers(lastInclude, toInclude, false, currentFlowersMaterial);
		}

		// перестраиваем меш цветочков
		if (isMeshNeedRebuild)
		{
			isMeshNeedRebuild = false;
			mesh.Clear();
			mesh.subMeshCount = materials.Length;
			if(visibleList != null)
			{
				// Four vertices per flower. Triangle counts are first summed per material so that
				// each index array can be allocated at its exact size before it is filled.
				int 			meshSize = visibleList.Length * 4;
				Vector3[] 		verts = new Vector3[meshSize];
				Vector2[] 		uvs = new Vector2[meshSize];
				Color[] 		colors = new Color[meshSize];
				FlowersTriangles[]		triangles = new FlowersTriangles[materials.Length];
				for (int i = 0; i < materials.Length; i++)
				{
					triangles[i] = new FlowersTriangles();
				}

				for (int i = 0; i < visibleList.Length; ++i)
				{
					triangles[visibleList[i].materialIndex].quantity += 6;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					triangles[i].indices = (triangles[i].quantity > 0) ? new int[triangles[i].quantity] : null;
				}
				
				// Inverse of growingTime, e.g. 0.3 gives about 3.33, so growFraction rises from 0 to 1
				// over the last growingTime seconds.
				float	invGrowingTime = 1.0f / growingTime;
				int 	iCurrentInScene = 0;
				for (int i = 0; i < visibleList.Length; ++i)
				{
					FlowerSprite	flower = sprites[visibleList[i].index];
					Color 			sprite_color;
					float			square_size;
					float			maxAlphaFlower = visibleList[i].maxAlpha;
					// A flower stays invisible and zero-sized while growTimeLeft > growingTime,
					// which is the random delay phase. For example, growingTime 0.3 and
					// growTimeLeft 0.15 give a fraction of 0.5, alpha 0.5 × maxAlpha and half-size
					// 25 from the default 50.
					if (visibleList[i].growTimeLeft > 0.0f)
					{
						// Keeps the rebuild flag set so that the next frame rebuilds again while
						// any flower is still growing.
						isMeshNeedRebuild = true;
						if (visibleList[i].growTimeLeft > growingTime)
						{
							sprite_color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
							square_size = 0.0f;
						}
						else
						{
							float growFraction = 1.0f - visibleList[i].growTimeLeft * invGrowingTime;
							sprite_color = new Color(0.0f, 0.0f, 0.0f, growFraction*maxAlphaFlower);
							square_size = growFraction * flower.halfSize;
						}
					}
					else
					{
						sprite_color = new Color(0.0f, 0.0f, 0.0f, maxAlphaFlower);
						square_size = flower.halfSize;
					}
					
					Vector3	center = new Vector3(flower.pos.x, flower.pos.y, offsetZ);
					float	fcos = Mathf.Cos(flower.angle);
					float	fsin = Mathf.Sin(flower.angle);
					Vector3	vx = new Vector3(fcos, fsin, 0) * square_size;
					// Perpendicular of vx with the same length, so the quad is a square rotated by
					// angle (radians).
					Vector3	vy = new Vector3(-vx.y, vx.x, 0);
					
					verts[iCurrentInScene] = center - vx + vy;
					verts[iCurrentInScene + 1] = center - vx - vy;
					verts[iCurrentInScene + 2] = center + vx + vy;
					verts[iCurrentInScene + 3] = center + vx - vy;

					// Frame 0 maps to u 0 to 0.5 and frame 1 to u 0.5 to 1, so each flower shows
					// one half of the texture.
					float uvx = 0;
					switch (visibleList[i].frame)
					{
						case 0:	uvx = 0.0f; break;
						case 1: uvx = 0.5f; break;
					}
					uvs[iCurrentInScene]   = new Vector2(uvx, 0);
					uvs[iCurrentInScene+1] = new Vector2(uvx, 1);
					uvx += 0.5f;
					uvs[iCurrentInScene+2] = new Vector2(uvx, 0);
					uvs[iCurrentInScene+3] = new Vector2(uvx, 1);
						
					// Only the alpha carries information: RGB is always 0.
					colors[iCurrentInScene]     = sprite_color;
					colors[iCurrentInScene+1]   = sprite_color;
					colors[iCurrentInScene+2]   = sprite_color;
					colors[iCurrentInScene+3]   = sprite_color;
					triangles[visibleList[i].materialIndex].InsertSquare(iCurrentInScene);
					
					iCurrentInScene += 4;
					// Growth advances only on frames that rebuild, which the flag above guarantees
					// while growing lasts.
					visibleList[i].growTimeLeft -= Time.deltaTime;
				}
				
				// присваиваем координаты спрайтам
				mesh.vertices = verts;
				mesh.uv = uvs;
				mesh.colors = colors;
				// vertices must be assigned before SetTriangles, which checks indices against the
				// vertex count.
				mesh.bounds = meshBounds;
				
				// присваиваем индексы треугольников
				for (int i = 0; i < materials.Length; i++)
				{
					if (triangles[i].quantity > 0)
					{
						// DrawFlowers skips submeshes that have no triangles.
						materialUses[i] = true;
						mesh.SetTriangles(triangles[i].indices, i);
					}
					else
					{
						materialUses[i] = false;
					}
				}
			}
		}
	}
	
	public void	DrawFlowers()
	{
		if (mesh && mesh.vertexCount > 0)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				if (materialUses[i])
					Graphics.DrawMesh(mesh, Vector3.zero, Quaternion.identity, materials[i], GrassGifManager.g_nGrassLayer, null, i);
			}
		}
	}
	
	/// <summary>
	/// Returns the world x of the left screen edge at mid-height, minus 100 world units of margin.
	/// The depth -z is the distance to the z = 0 plane for a camera that sits at negative z and
	/// looks down +z.
	/// </summary>
	float CalculateLeftVisibleBound()
	{
		Vector3 limit = new Vector3(0.0f, 0.5f, - Camera.main.transform.position.z);
		return Camera.main.ViewportToWorldPoint(limit).x - 100;
	}
	
	/// <summary>
	/// Removes the first nTillExclude entries and keeps the order of the rest. If no entries
	/// remain, visibleList becomes null.
	/// </summary>
	void	ExcludeFlowers(int nTillExclude)
	{
		if (nTillExclude > 0)
		{
			isMeshNeedRebuild = true;
			int thisamount = (visibleList != null) ? visibleList.Length : 0;
			thisamount -= nTillExclude;			
			if (thisamount > 0)
			{
				FlowersVisible[]	newVisList = new FlowersVisible[thisamount];
				for (int i = 0; i < thisamount; ++i)
				{
					newVisList[i] = visibleList[i + nTillExclude];
				}
				visibleList = newVisList;
			}
			else
			{
				visibleList = null;
			}
		}
	}
	
	/// <summary>
	/// Appends flowers for sprites nFrom to nTill-1. If isFullGrowing is false, growTimeLeft is
	/// growingTime plus a random delay; with the defaults it lies between 0.3 and 0.8 s.
	/// lastInclude moves forward to nTill even when nothing is added.
	/// </summary>
	void	IncludeFlowers(int nFrom, int nTill, bool isFullGrowing, int matIndex)
	{
		if (nFrom < nTill)
		{
			isMeshNeedRebuild = true;
			int			thisamount = (visibleList != null) ? visibleList.Length : 0;
			int			allamount = thisamount + nTill - nFrom;
			FlowersVisible[]	newVisList = new FlowersVisible[allamount];
			for (int i = 0; i < thisamount; ++i)
			{
				newVisList[i] = visibleList[i];
			}
			int			nCurrentInScene = thisamount;
			for (;nFrom < nTill; ++nFrom)
			{
				FlowersVisible	visible = new FlowersVisible();
				visible.index = nFrom;
				if (isFullGrowing)
				{
					visible.growTimeLeft = 0.0f;
				}
				else
				{
					visible.growTimeLeft = growingTime + Random.Range(0.0f, growingDelay);
				}
				// Random.Range(int, int) excludes its upper bound, so frame is 0 or 1.
				visible.frame = Random.Range(0, 2);
				visible.maxAlpha = Random.Range(minAlpha, maxAlpha);
				visible.materialIndex = matIndex;
				newVisList[nCurrentInScene++] = visible;
			}
			visibleList = newVisList;
		}
		
		if (lastInclude < nTill)
		{
			lastInclude = nTill;
		}
	}
	
	/// <summary>
	/// Binary search for the first sprite with pos.x strictly greater than x. Returns -1 for an
	/// empty array or when x is at or past the last sprite. For xs {10, 20, 30}: x = 15 gives l=0,
	/// r=2, m=1; 15 &lt; 20 sets r=1 and the result is 1. x = 35 moves l to 1, fails 35 &lt; 30 and
	/// returns -1.
	/// </summary>
	int FindSpriteIndexFromX(float x)
	{
		if (sprites.Length == 0)
			return -1;
		if (x < sprites[0].pos.x)
			return 0;
		
		int l = 0;
		int r = sprites.Length - 1;
		while (r > l + 1)
		{
			int m = (l+r)/2;
			if (x < sprites[m].pos.x)
				r = m;
			else
				l = m;
		}
		
		if (x < sprites[r].pos.x)
			return r;
		
		return -1;
	}
	
	/// <summary>
	/// Rebuilds the visible set from scratch: fully grown flowers from the first sprite right of
	/// the camera bound up to x + offsetX. If no sprite lies right of the bound, nothing is shown
	/// and lastInclude is unchanged.
	/// </summary>
	public void ResetToX(float x)
	{
		visibleList = null;
		isMeshNeedRebuild = true;
		int		from = FindSpriteIndexFromX(CalculateLeftVisibleBound());
		if (from < 0)
			return;
		float 	to = x + offsetX;
		int 	nFrom = from;
		for (; nFrom < sprites.Length; ++nFrom)
		{
			if (sprites[nFrom].pos.x >= to)		// нашли первый спрайт который ещё не светится
				break;
		}
		IncludeFlowers(from, nFrom, true, currentFlowersMaterial);
		// Set directly, so lastInclude can move back compared with its value before the reset.
		lastInclude = nFrom;
	}
}
