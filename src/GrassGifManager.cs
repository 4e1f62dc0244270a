/*
 * Grows animated grass sprites along the ground path just ahead of a moving target and packs every
 * blade into one shared mesh, with one submesh per material, which is drawn each frame. Each blade
 * is a four-vertex quad. Update snaps the growth position to a grid and asks CanGrowing whether to
 * grow. MakeGrass appends a quad and stages new vertex, UV and triangle arrays; UpdateGrass then
 * animates the grow and idle frames into the same staged arrays, and Update pushes them into the
 * mesh in one pass. Static herbal methods pick which set of grass, butterfly and flower materials
 * is used, and a grass score of 300 switches to the set named "extra". ResetToX trims grass beyond
 * a position and recomputes the score.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections;

public class GrassGifManager : MonoBehaviour
{
	/// <summary>
	/// Frame layout of one grass type: materialNum selects the material and submesh, uvWidthHeight
	/// is the UV size of one frame, and each frame's uv is that frame's bottom-left corner in the
	/// texture.
	/// </summary>
	[Serializable]
	public class GrassGif
	{
		[Serializable]
		public class GrassFrame
		{
			public Vector2 uv;
		}
		public int materialNum;
		public Vector2 uvWidthHeight;
		public GrassFrame[] growFrame;
		public GrassFrame[] idleFrame;
	}

	/// <summary>
	/// Runtime state of one placed blade, kept in grasses in creation order.
	/// </summary>
	public class GrassEntity
	{
		/// <summary>
		/// Countdown to the next animation frame; a negative value means the current frame never
		/// changes.
		/// </summary>
		public float time;
		public int grass;
		/// <summary>
		/// Index of this blade's first vertex; its vertices are lt, lb, rt, rb at firstVertex to
		/// firstVertex+3.
		/// </summary>
		public int firstVertex;
		/// <summary>
		/// Slot in growList while the blade is still growing, and -1 once it has switched to idle
		/// frames.
		/// </summary>
		public int numInGrow;
		public int frame;
		public Vector3 pos;

		public float angle;
		public Vector2 size;

		/// <summary>
		/// Fractions in 0..1 by which the ground trims the quad: the bottom-left edge, the
		/// bottom-right edge, and the right side pulled toward the left.
		/// </summary>
		public float cutBL;
		public float cutBR;
		public float cutRight;

		public float grassPoint = 1;
	}

	/// <summary>
	/// Pooled timer for one growing blade; slots are reused rather than removed, so a blade's
	/// numInGrow stays valid while it grows.
	/// </summary>
	private class GrassGrowing
	{
		/// <summary>
		/// Marks a slot that GetGrowInstance may hand out again.
		/// </summary>
		public bool isEmpty;
		public float timeMax;
		public float timeLeft;
		public float offsetY;
		public float frameTime;
	}

	public FlowersManager flowers;
	public ButterflyManager butterfly;

	/// <summary>
	/// A selectable grass set. Only taken sets that are not disabled can be picked at random.
	/// </summary>
	[Serializable]
	public class HerbalSet
	{
		public string id = "usual";
		public float grassPoint = 1;
		/// <summary>
		/// Indices into grassList. MakeGrass reads entries 0 to 2, so each set needs at least
		/// three.
		/// </summary>
		public int[] grassIndices = new int[] { 0, 1, 2 };
		public Material butterflyMaterial;
		public int flowersMaterial = 0;
		public bool isTaken;
		public bool isDisable;
	}

	/// <summary>
	/// Looked up by id; index 0 is the fallback set everywhere.
	/// </summary>
	public HerbalSet[] herbals = new HerbalSet[] { new HerbalSet() };
	[NonSerialized]
	public int currentHerbal;

	public GrassGif[] grassList;

	public Material[] materials;
	private Mesh mesh;
	public Vector2 spriteSize = new Vector2(200, 200);
	/// <summary>
	/// Idle animation frames per second; Awake raises values of zero or below to 1 before computing
	/// frameTiming.
	/// </summary>
	public int grassFrameRate = 5;
	/// <summary>
	/// Each new blade sits one step further in z, and the offset wraps to 0 after passing
	/// zOffsetMax, so with 1 and 5 the offsets cycle through 0 to 5.
	/// </summary>
	public float zOffsetStep = 1;
	public float zOffsetMax = 5;
	public float grassStep = 80;
	public Vector3 grassOffset = new Vector3(40, -30, 2);
	public float grassDepth = 0.1f;

	public float grassGrowTimeMin = 0.8f;
	public float grassGrowTimeMax = 0.8f;

	/// <summary>
	/// The grow curves are sampled at timeLeft/timeMax, which runs from 1 down to 0, so key 1 is
	/// the start of growth and key 0 the final pose.
	/// </summary>
	public AnimationCurve growAngleAnimated = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, -1.4f) );
	public AnimationCurve growSizeAnimated = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 0.3f) );
	public AnimationCurve growOffsetYAnimated = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, -100) );

	public float minGrassY = -80;
	public float newGrassTimeOut = 10;
	public Color dropParticlesColorCommon = new Color(0, 1, 0, 0.4f);
	public Color dropParticlesColorExtra = new Color(1, 0, 1, 0.4f);

	/// <summary>
	/// Starts far to the left so the first distance check in CanGrowing passes.
	/// </summary>
	private float lastGrassPos = -1000;

	private ArrayList grasses = new ArrayList();
	private ArrayList growList = new ArrayList();

	/// <summary>
	/// Which of the first three grassIndices was used last; MakeGrass never picks the same one
	/// twice in a row.
	/// </summary>
	private int makeIndex;
	/// <summary>
	/// Weighted score; points are scaled by the level's grassPointScale only while it is below 300.
	/// </summary>
	private float grassCounter;
	private int grassCommonCounter;

	private float grassGrowingDelayLeft;

	private static GrassGifManager _singleton;
	/// <summary>
	/// Lazily finds the scene's manager when Awake has not yet set it.
	/// </summary>
	public static GrassGifManager instance
	{
		get
		{
			if (_singleton == null)
			{
				_singleton = FindObjectOfType(typeof(GrassGifManager)) as GrassGifManager;
			}
			return _singleton;
		}
	}
	/// <summary>
	/// Both are overwritten in Awake by looking up the "super" and "extra" sets, and become -1 when
	/// no set has that id.
	/// </summary>
	public static int superGrassIndex = 6;
	public static int extraGrassIndex = 7;

	private static int badGrassCount = 0;

	/// <summary>
	/// Counts nested calls so that the previous set is restored only after a matching number of
	/// TurnOffBadGrass calls.
	/// </summary>
	public static void TurnOnBadGrass()
	{
		badGrassCount++;
		SetCurrentHerbal("bad");
	}

	public static void TurnOffBadGrass()
	{
		badGrassCount--;
		// Setting index 0 first means the early return for index 1 in ChooseRandomHerbal cannot
		// keep the old set.
		if(badGrassCount <= 0)
		{
			SetCurrentHerbal(0);
			ChooseRandomHerbal();
		}
	}

	private float frameTiming;
	private float zCurOffset;

	public Transform target;
	public float randomOffset;
	public SpriteObject manHandGlowSprite;
	public Material manHandGlowMaterialCommon;
	public Material manHandGlowMaterialExtra;

	private bool growingIsActive;
	private float currentGrassPos;

	private PathTimeline earthPath;

	public float extraGrassSoundVolume = 1;
	public AudioClip extraGrassSound;

	/// <summary>
	/// Marks the named set as taken and pins it for newGrassTimeOut seconds, so ChooseRandomHerbal
	/// prefers it until the timer in Update runs out.
	/// </summary>
	public static void AddHerbal(string herbariumName)
	{
		GrassGifManager manager = GrassGifManager.instance;
		for(int x = 0; x < manager.herbals.Length; x++)
		{
			if(manager.herbals[x].id == herbariumName)
			{
				manager.herbals[x].isTaken = true;
				manager.fixedHerbariumIndex = x;
				manager.fixedHerbariumTimeLeft = manager.newGrassTimeOut;
				// The switch happens at once only when the current set is not index 1 and the
				// score is below 300, where the extra set takes over.
				if(manager.currentHerbal != 1)
				{
					if(manager.grassCounter < 300)
					{
						SetCurrentHerbal(x);
					}
				}
				AchievementCollector.AddGrassSeed(x);
				break;
			}
		}
	}

	public void DeleteHerbal(int herbalNum)
	{
		GrassGifManager manager = GrassGifManager.instance;
		manager.herbals[herbalNum].isTaken = false;
		if(manager.fixedHerbariumIndex == herbalNum)
		{
			manager.fixedHerbariumIndex = -1;
		}
	}

	/// <summary>
	/// Chooses in this order: keep index 1; extra once the score reaches 300; the pinned set while
	/// its timer lasts and it is enabled; a uniform pick among taken, enabled sets; otherwise index
	/// 0.
	/// </summary>
	public static void ChooseRandomHerbal()
	{
		GrassGifManager manager = GrassGifManager.instance;
		if (manager.currentHerbal == 1)
		{
			return;
		}
		if (manager.grassCounter >= 300 && GrassGifManager.extraGrassIndex >= 0)
		{
			if (manager.currentHerbal != GrassGifManager.extraGrassIndex)
			{
				SetCurrentHerbal(GrassGifManager.extraGrassIndex);
			}
			return;
		}
		if(manager.fixedHerbariumTimeLeft > 0 && manager.fixedHerbariumIndex >= 0)
		{
			if(!manager.herbals[manager.fixedHerbariumIndex].isDisable)
			{
				SetCurrentHerbal(manager.fixedHerbariumIndex);
				return;
			}
		}
		// The first pass counts the candidates, and the second pass walks to the candidate
		// numbered rand. For example, with taken sets 2, 4 and 5 and rand 1, index 4 is chosen.
		int takenCount = 0;
		for (int i = 0; i < manager.herbals.Length; i++)
		{
			if (manager.herbals[i].isTaken && !manager.herbals[i].isDisable)
			{
				takenCount++;
			}
		}

		// With no candidates, Range(0, 0) returns 0, no index matches, and the call falls through
		// to set 0.
		int rand = UnityEngine.Random.Range(0, takenCount);
		takenCount = 0;
		for (int i = 0; i < manager.herbals.Length; i++)
		{
			if (manager.herbals[i].isTaken && !manager.herbals[i].isDisable)
			{
				if (takenCount == rand)
				{
					SetCurrentHerbal(i);
					return;
				}
				takenCount++;
			}
		}
		SetCurrentHerbal(0);
	}

	public int GetHerbalIndexByName(string id)
	{
		for (int i = 0; i < herbals.Length; i++)
		{
			if (herbals[i].id == id)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// When no set has the id, nothing changes.
	/// </summary>
	private static void SetCurrentHerbal(string id)
	{
		GrassGifManager manager = GrassGifManager.instance;
		for (int i = 0; i < manager.herbals.Length; i++)
		{
			if (manager.herbals[i].id == id)
			{
				SetCurrentHerbal(i);
				break;
			}
		}
	}

	private static void SetCurrentHerbal(int herbalIndex)
	{
		GrassGifManager manager = GrassGifManager.instance;
		// The sound plays only on entering the extra set, not when it is chosen again.
		if (herbalIndex == extraGrassIndex && manager.currentHerbal != extraGrassIndex)
		{
			SoundEnvironment.Launch2DSound(manager.extraGrassSound, manager.extraGrassSoundVolume, 0f, -1f);
		}
		manager.currentHerbal = herbalIndex;
		manager.butterfly.SetMaterial(manager.herbals[herbalIndex].butterflyMaterial);
		manager.flowers.SetUsedFlowersMaterial(manager.herbals[herbalIndex].flowersMaterial);
	}

	/// <summary>
	/// Set that AddHerbal pinned, or -1; fixedHerbariumTimeLeft counts down in Update and may go
	/// negative.
	/// </summary>
	private int fixedHerbariumIndex = -1;
	private float fixedHerbariumTimeLeft;

	// Use this for initialization
	void Awake()
	{
		// Static state is reset here because it belongs to the class rather than to this object.
		_singleton = this;
		LevelAttributes attributes = LevelAttributes.instance;
		if (attributes == null)
		{
			attributes = FindObjectOfType(typeof(LevelAttributes)) as LevelAttributes;
		}
		g_nGrassLayer = gameObject.layer;

		badGrassCount = 0;
		earthPath = PathTimeline.instance;
		GameDataStorage.LoadGrassData();

		superGrassIndex = GetHerbalIndexByName("super");
		extraGrassIndex = GetHerbalIndexByName("extra");

		// Both clamps prevent division by zero in CalculateCurrentPos and in frameTiming.
		if (grassStep <= 0)
		{
			grassStep = 0.1f;
		}

		if (grassFrameRate <= 0)
		{
			grassFrameRate = 1;
		}

		frameTiming = 1.0f / grassFrameRate;

		grasses = new ArrayList();
		growList = new ArrayList();

		if (materials.Length == 0)
		{
			materials = new Material[] { new Material(Shader.Find("Unlit/Transparent Cutout")) };
		}

		// A material is drawn only once a blade has used it; nothing shown here sets these flags
		// back to false.
		materialUsed = new bool[materials.Length];
		for (int i = 0; i < materials.Length; i++)
		{
			materialUsed[i] = false;
		}

		// Создание меша
		mesh = new Mesh();
		// Starts with one dummy vertex and one degenerate triangle per submesh, so that
		// GetTriangles and SetTriangles work for every material index before any grass exists.
		mesh.vertices = new Vector3[1] { Vector3.zero };
		mesh.uv = new Vector2[1] { Vector2.zero };
		mesh.subMeshCount = materials.Length;
		for (int i = 0; i < materials.Length; i++)
		{
			mesh.SetTriangles(new int[3], i);
		}

		float xMin = attributes.bounds.xMin;
		float xMax = attributes.bounds.xMax;

		// Covers the level's full x range, with a tall fixed y range; flowers and butterflies get
		// the same box.
		levelBounds = new Bounds(
			new Vector3((xMin + xMax) * 0.5f, -100, 0),
			new Vector3((xMax - xMin), 1000, 1));
		mesh.bounds = levelBounds;

		flowers.InitFlowers(levelBounds);
		butterfly.InitButterfly(levelBounds);
	}

	void Start()
	{
		PlayerController.instance.SetParticleColor(this.dropParticlesColorCommon);
		if (this.manHandGlowSprite)
		{
			this.manHandGlowSprite.material = this.manHandGlowMaterialCommon;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// The position is snapped to the grass grid before any growth test.
		currentGrassPos = CalculateCurrentPos();
		fixedHerbariumTimeLeft -= Time.deltaTime;

		if (growingIsActive)
		{
			grassGrowingDelayLeft -= Time.deltaTime;

			if (CanGrowing())
			{
				MakeGrass();
				GuiGameHud.instance.SetGrassCounters(
					Mathf.FloorToInt(grassCounter),
					grassCommonCounter);
			}
		}
		else
		{
			// While growth is off, the delay is held at 0.2, so the first blade appears about 0.2
			// s after StartGrowing.
			grassGrowingDelayLeft = 0.2f;
		}

		float x = target.position.x;
		float h = earthPath.GetHeightByX(x);
		flowers.UpdateFlowers(x, growingIsActive);
		butterfly.UpdateButterfly(x, h, growingIsActive);
		if (grasses.Count > 0)
		{
			UpdateGrass();
		}

		// The vertices go in first, because triangles that refer to the four new vertices of a
		// quad would be out of range if set before the larger vertex array.
		if (updateVertices != null)
		{
			mesh.vertices = updateVertices;
		}

		if (updateUVs != null)
		{
			mesh.uv = updateUVs;
		}

		if (updateTriangles != null)
		{
			// Only one submesh's triangles can be staged per frame, namely the one that MakeGrass
			// chose in updateSubmesh.
			mesh.SetTriangles(updateTriangles, updateSubmesh);
		}

		if (updateVertices != null)
		{
			mesh.RecalculateBounds();
		}

		updateVertices = null;
		updateUVs = null;
		updateTriangles = null;

		// Each used material draws its own submesh of the same mesh, on the manager's layer.
		for (int i = 0; i < materials.Length; i++)
		{
			if (materialUsed[i])
			{
				Graphics.DrawMesh(mesh, Vector3.zero, Quaternion.identity, materials[i], GrassGifManager.g_nGrassLayer, null, i);
			}
		}

		flowers.DrawFlowers();
	}

	public void DrawGrassEnvironment()
	{
		butterfly.DrawButterflys();
	}

	public static int g_nGrassLayer; // На каком слое делать трансформ

	/// <summary>
	/// Removes blades from the end of the list while they lie beyond the current snapped position,
	/// freeing their grow slots. It then either replaces the mesh with an empty one or truncates
	/// the vertex and UV arrays after the last kept blade's quad, recomputes the score and the
	/// extra-mode visuals, and resets flowers and butterflies.
	/// </summary>
	public void ResetToX(float x)
	{
		// Возвращает список травинок и текст фона в недавнее состояние
		if (grasses == null)
		{
			// Первый раз, init все еще не вызвался
			return;
		}

		float currentGrassPos = CalculateCurrentPos();

		int i;
		for (i = grasses.Count - 1; i >= 0; i--)
		{
			GrassEntity grass = (GrassEntity)grasses[i];
			if (grass.pos.x <= currentGrassPos)
			{
				break;
			}
			if (grass.numInGrow >= 0)
			{
				((GrassGrowing)(growList[grass.numInGrow])).isEmpty = true;
			}
			grasses.RemoveAt(i);
		}

		// No blade was kept, so lastGrassPos returns to -1000 and the next blade can grow at once.
		if (i < 0)
		{
			updateVertices = null;
			updateUVs = null;
			updateTriangles = null;

			// Пустое состояние
			Destroy(mesh);
			mesh = new Mesh();
			mesh.vertices = new Vector3[1];
			mesh.uv = new Vector2[1];
			mesh.subMeshCount = materials.Length;
			float xMin = LevelAttributes.instance.bounds.xMin;
			float xMax = LevelAttributes.instance.bounds.xMax;
			mesh.bounds = new Bounds(new Vector3((xMin + xMax) * 0.5f, 0, 0), new Vector3(xMax - xMin, 0, 0));

			lastGrassPos = -1000;
			grassCounter = 0;
		}
		else
		{
			int j;
			int[] grassCounts = new int[materials.Length];

			// Устанавливаем массивы треугольников к нужному размеру
			for (j = 0; j < grasses.Count; j++)
			{
				int mat = grassList[((GrassEntity)(grasses[j])).grass].materialNum;

				grassCounts[mat]++;
			}

			for (j = 0; j < grassCounts.Length; j++)
			{
				int[] oldTriangles = mesh.GetTriangles(j);
				// Trims triangle lists only; each kept grass needs six indices.
				if (grassCounts[j] < oldTriangles.Length)
				{
					int numElements = grassCounts[j] * 6;
					int[] triangles = new int[numElements];
					for (int k = 0; k < numElements; k++)
					{
						triangles[k] = oldTriangles[k];
					}
					mesh.SetTriangles(triangles, j);
				}
			}

			updateTriangles = null;

			// Устанавливаем нужный размер вершин
			updateVertices = new Vector3[((GrassEntity)(grasses[i])).firstVertex + 4];
			updateUVs = new Vector2[((GrassEntity)(grasses[i])).firstVertex + 4];
			for (j = updateVertices.Length - 1; j >= 0; j--)
			{
				updateVertices[j] = mesh.vertices[j];
				updateUVs[j] = mesh.uv[j];
			}

			mesh.vertices = updateVertices;
			mesh.uv = updateUVs;

			lastGrassPos = ((GrassEntity)(grasses[i])).pos.x;
			grassCounter = 0;

			// Пересчитываем очки
			float scale = LevelAttributes.instance.grassPointScale;
			// The weighting from MakeGrass is repeated: with scale 2 and one point per blade,
			// blades add 2 until the score reaches 300 and then add 1 each.
			for (j = 0; j < grasses.Count; j++)
			{
				if (grassCounter < 300)
				{
					grassCounter += ((GrassEntity)(grasses[j])).grassPoint * scale;
				}
				else
				{
					grassCounter += ((GrassEntity)(grasses[j])).grassPoint;
				}
			}
		}

		GuiGameHud.instance.SetGrassCounters(
			Mathf.FloorToInt(grassCounter),
			grassCommonCounter);

		flowers.ResetToX(x);
		butterfly.ResetToX(x);

		if (grassCounter >= 300)
		{
			PlayerController.instance.SetParticleColor(this.dropParticlesColorExtra);
			if (this.manHandGlowSprite)
			{
				this.manHandGlowSprite.material = this.manHandGlowMaterialExtra;
			}
		}
		else
		{
			PlayerController.instance.SetParticleColor(this.dropParticlesColorCommon);
			if (this.manHandGlowSprite)
			{
				this.manHandGlowSprite.material = this.manHandGlowMaterialCommon;
			}
		}
	}

	/// <summary>
	/// Growth needs all of the following: at least grassStep travelled since the last blade, the
	/// start delay expired, ground at least minGrassY one sprite width ahead, a slope gentle
	/// enough, and no disableGrass layer here.
	/// </summary>
	bool CanGrowing()
	{
		// Проверяет все ли условия выполнены для роста травы
		if (currentGrassPos - lastGrassPos < grassStep)
		{
			return false;
		}

		if (grassGrowingDelayLeft >= 0)
		{
			return false;
		}

		float height = earthPath.GetHeightByX(currentGrassPos + spriteSize.x);

		if (height < minGrassY)
		{
			return false;
		}

		// With a 200x200 sprite, growth is refused when the ground heights one sprite width apart
		// differ by more than 100.
		if (Mathf.Abs(
			earthPath.GetHeightByX(currentGrassPos) - height)
			> spriteSize.y * 0.5f)
		{
			return false;
		}

		// Any disableGrass layer height above -5000 at this x blocks growth.
		if (earthPath.GetLayerHeight(ePathLayerID.disableGrass, currentGrassPos) > -5000.0f)
		{
			return false;
		}

		return true;
	}

	float CalculateCurrentPos()
	{
		// Определяет текущую позицию роста
		if (!target)
		{
			return grassOffset.x;
		}
		// Snaps down to multiples of grassStep; for example, target x 130 plus offset 40 gives
		// 170, which with a step of 80 becomes 160.
		float x = target.position.x + this.grassOffset.x;
		x = this.grassStep * Mathf.Floor(x / this.grassStep);
		return x;
	}

	void MakeGrass()
	{
		if (grassList.Length > 0)
		{
			// Range returns 0 or 1, and a repeat is bumped up by one, so makeIndex takes values 0
			// to 2 and never repeats. For example, the previous 1 and a roll of 1 give 2.
			int i = UnityEngine.Random.Range(0, 2);
			if (i == makeIndex)
			{
				i++;
			}
			makeIndex = i;
			int idx = herbals[currentHerbal].grassIndices[makeIndex];
			MakeGrass(idx, currentGrassPos + UnityEngine.Random.Range(-randomOffset, randomOffset),
				herbals[currentHerbal].grassPoint);
			lastGrassPos = currentGrassPos;
		}
	}

	/// <summary>
	/// Arrays staged for the next mesh upload in Update. They are null when nothing changed and are
	/// cleared after each upload.
	/// </summary>
	private int updateSubmesh;
	private Vector3[] updateVertices;
	private Vector2[] updateUVs;
	private int[] updateTriangles;
	private Bounds levelBounds;

	/// <summary>
	/// Adds one blade: it places the blade on the ground, takes a grow slot, appends four zero
	/// vertices and UVs plus two triangles to the staged arrays, and updates the score. Crossing
	/// 300 switches to the extra set and to the extra particle and glow visuals.
	/// </summary>
	private void MakeGrass(int idx, float x, float grassPoint)
	{
		// Метод непосредственного роста травы.
		if (WorldEvil.instance != null)
		{
			WorldEvil.instance.MakeGrowing();
		}

		// The new quad's vertices start at the current vertex count.
		int curVertex = mesh.vertexCount;

		updateSubmesh = grassList[idx].materialNum;
		materialUsed[updateSubmesh] = true;

		GrassEntity grass = new GrassEntity();
		grass.grassPoint = grassPoint;
		grass.time = -1;
		grass.grass = idx;
		grass.frame = 0;
		grass.pos.x = x;
		grass.pos.z = grassOffset.z + zCurOffset;
		zCurOffset += zOffsetStep;

		if (zCurOffset > zOffsetMax)
		{
			zCurOffset = 0;
		}

		grass.angle = growAngleAnimated.Evaluate(0);
		grass.size = spriteSize * growSizeAnimated.Evaluate(0);
		grass.pos.y = earthPath.GetHeightByX(x);
		
		// The blade moves to the lower of its two edge heights unless that lies 150 or more below
		// the ground at its center.
		float heightOnGraf = Mathf.Min(
			earthPath.GetHeightByX(x + grass.size.x * 0.5f),
			earthPath.GetHeightByX(x - grass.size.x * 0.5f));

		if (heightOnGraf > grass.pos.y - 150)
		{
			grass.pos.y = heightOnGraf;
		}

		grass.pos.y += grassOffset.y;

		grass.numInGrow = GetGrowInstance();
		// packing vertex
		grass.firstVertex = curVertex;
		GrassGrowing growing = (GrassGrowing)growList[grass.numInGrow];
		growing.timeMax = UnityEngine.Random.Range(grassGrowTimeMin, grassGrowTimeMax);
		growing.timeLeft = growing.timeMax;
		growing.offsetY = (growSizeAnimated.Evaluate(0) - growSizeAnimated.Evaluate(1)) * spriteSize.y;
		// The grow time is split evenly over the grow frames; for example, 0.8 s and 4 frames give
		// 0.2 s per frame. A single frame gets -1, so its UVs are written right here.
		if (grassList[idx].growFrame.Length > 1)
		{
			growing.frameTime = growing.timeMax / grassList[idx].growFrame.Length;
		}
		else
		{
			growing.frameTime = -1;
		}
		grass.time = growing.frameTime;

		grass.cutBL = 0;
		grass.cutBR = 0;
		grass.cutRight = 0;

		ArrayList alVertices = new ArrayList(mesh.vertices);
		alVertices.Add(Vector3.zero);
		alVertices.Add(Vector3.zero);
		alVertices.Add(Vector3.zero);
		alVertices.Add(Vector3.zero);

		ArrayList alUVs = new ArrayList(mesh.uv);
		alUVs.Add(Vector2.zero);
		alUVs.Add(Vector2.zero);
		alUVs.Add(Vector2.zero);
		alUVs.Add(Vector2.zero);

		updateVertices = alVertices.ToArray(typeof(Vector3)) as Vector3[];
		updateUVs = alUVs.ToArray(typeof(Vector2)) as Vector2[];

		// When grow frames animate, the UVs are first written by UpdateGrass when the frame timer
		// runs out.
		if (grass.time < 0)
		{
			UpdateUVs(grass);
		}

		int[] curTriangles = mesh.GetTriangles(updateSubmesh);
		int numTriangles = 0;
		if (curTriangles != null)
		{
			numTriangles = curTriangles.Length;
		}

		// The existing indices of the submesh are copied, then one quad is appended.
		int[] trianglesArray = new int[numTriangles + 6];

		for (int i = 0; i < numTriangles; i++)
		{
			trianglesArray[i] = curTriangles[i];
		}

		// Two triangles, (lt, rt, lb) and (lb, rt, rb), following the vertex order that
		// UpdateVertices writes.
		trianglesArray[numTriangles + 0] = curVertex + 0;
		trianglesArray[numTriangles + 1] = curVertex + 2;
		trianglesArray[numTriangles + 2] = curVertex + 1;

		trianglesArray[numTriangles + 3] = curVertex + 1;
		trianglesArray[numTriangles + 4] = curVertex + 2;
		trianglesArray[numTriangles + 5] = curVertex + 3;

		updateTriangles = trianglesArray;

		// packing vertexes

		grasses.Add(grass);

		int oldCounter = Mathf.FloorToInt(grassCounter);

		if (grassCounter < 300)
		{
			this.grassCounter += grassPoint * LevelAttributes.instance.grassPointScale;
		}
		else
		{
			this.grassCounter += grassPoint;
		}

		// Only the step across 300 fires. For example, 299 plus 1 triggers it once, and later
		// blades do not.
		if (oldCounter < 300 && this.grassCounter >= 300)
		{
			ChooseRandomHerbal();

			PlayerController.instance.SetParticleColor(this.dropParticlesColorExtra);
			if (this.manHandGlowSprite)
			{
				this.manHandGlowSprite.material = this.manHandGlowMaterialExtra;
			}
		}
		ScoreManager.UpdateScores();
	}

	/// <summary>
	/// For example, a score of 250.7 gives 2.
	/// </summary>
	int CalculateStarsQuantity()
	{
		return Mathf.FloorToInt(grassCounter) / 100;
	}

	/// <summary>
	/// Reuses the first free slot, or appends a new one; the list never shrinks, so indices stay
	/// stable.
	/// </summary>
	int GetGrowInstance()
	{
		int cnt = growList.Count;
		for (int i = 0; i < cnt; i++)
		{
			GrassGrowing result = growList[i] as GrassGrowing;
			if (result.isEmpty)
			{
				result.isEmpty = false;
				return i;
			}
		}
		growList.Add(new GrassGrowing());
		((GrassGrowing)(growList[cnt])).isEmpty = false;
		return cnt;
	}

	private bool[] materialUsed;

	/// <summary>
	/// Writes the quad's four corners into the staged vertex array and reports whether the ground
	/// trim changed, so the caller knows when the UVs must be rebuilt.
	/// </summary>
	bool UpdateVertices(GrassEntity grass)
	{
		int iv = grass.firstVertex;

		SpriteCorners corners;

		if (grass.numInGrow < 0)
		{
			corners = CalculateCorners(grass.pos, grass.size, 0, grass.angle);
		}
		else
		{
			GrassGrowing growing = (GrassGrowing)(growList[grass.numInGrow]);
			// With the default curves, a blade starts at angle -1.4 rad, 0.3 of the sprite size
			// and 100 units lower, and ends upright at full size.
			float t = growing.timeLeft / growing.timeMax;
			float angle = growAngleAnimated.Evaluate(t);
			Vector2 size = spriteSize * growSizeAnimated.Evaluate(t);
			float offsetY = growOffsetYAnimated.Evaluate(t);
			corners = CalculateCorners(grass.pos, size, offsetY, angle);
		}

		bool cut = CutSpriteByPath(grass, corners);

		if (updateVertices == null)
		{
			updateVertices = mesh.vertices;
		}

		updateVertices[iv] = new Vector3(corners.lt.x, corners.lt.y, grass.pos.z);
		iv++;
		updateVertices[iv] = new Vector3(corners.lb.x, corners.lb.y, grass.pos.z);
		iv++;
		updateVertices[iv] = new Vector3(corners.rt.x, corners.rt.y, grass.pos.z);
		iv++;
		updateVertices[iv] = new Vector3(corners.rb.x, corners.rb.y, grass.pos.z);
		iv++;

		return cut;
	}

	/// <summary>
	/// SpriteCorners is a class, so the corners moved here are the ones that UpdateVertices writes
	/// afterwards.
	/// </summary>
	bool CutSpriteByPath(GrassEntity grass, SpriteCorners corners)
	{
		// Функция только для элемнтов, которые на земле, летающие не подходят
		float oldCutBL = grass.cutBL;
		float oldCutBR = grass.cutBR;
		float oldCutRight = grass.cutRight;

		// When the ground at the top-left corner is above it, the whole top is buried and cutRight
		// 1 collapses the right side onto the left.
		if (earthPath.GetHeightByX(corners.lt.x) > corners.lt.y)
		{
			grass.cutRight = 1;
		}
		else
		{
			grass.cutRight = Mathf.Clamp01(
				earthPath.LineIntersect(
				corners.rt, corners.lt));
		}
		
		if (grass.cutRight > 0)
		{
			corners.rb = corners.rb + (corners.lb - corners.rb) * grass.cutRight;
			corners.rt = corners.rt + (corners.lt - corners.rt) * grass.cutRight;
		}

		// Subtracting grassDepth lets the base sink below ground before it is trimmed; for
		// example, an intersection of 0.3 with a depth of 0.1 trims 20% from that bottom edge.
		grass.cutBL = Mathf.Clamp01(
			earthPath.LineIntersect(
			corners.lb, corners.lt) - grassDepth);
		grass.cutBR = Mathf.Clamp01(
			earthPath.LineIntersect(
			corners.rb, corners.rt) - grassDepth);

		if (grass.cutBL > 0)
		{
			corners.lb = corners.lb + (corners.lt - corners.lb) * grass.cutBL;
		}
		if (grass.cutBR > 0)
		{
			corners.rb = corners.rb + (corners.rt - corners.rb) * grass.cutBR;
		}

		// Only changes in the trim are reported, so the UVs are rebuilt only when needed.
		return !Mathf.Approximately(oldCutBL, grass.cutBL) ||
			!Mathf.Approximately(oldCutBR, grass.cutBR) ||
			!Mathf.Approximately(oldCutRight, grass.cutRight);
	}

	/// <summary>
	/// Uses the grow frame set while the blade is growing and the idle set after that.
	/// </summary>
	void UpdateUVs(GrassEntity grass)
	{
		// Обновляем текстурные координаты кадра с учётом обрезки.
		GrassGif grassObj = grassList[grass.grass];
		int iv = grass.firstVertex;

		float u1, v1;
		if (grass.numInGrow < 0)
		{
			u1 = grassObj.idleFrame[grass.frame].uv.x;
			v1 = grassObj.idleFrame[grass.frame].uv.y;
		}
		else
		{
			u1 = grassObj.growFrame[grass.frame].uv.x;
			v1 = grassObj.growFrame[grass.frame].uv.y;
		}

		float u2 = u1 + grassObj.uvWidthHeight.x;
		float v2 = v1 + grassObj.uvWidthHeight.y;

		float v3;
		// The bottom V coordinate is raised by the same fraction that the bottom corner was
		// trimmed; for example, v1 0.5, a frame height of 0.25 and cutBL 0.2 give 0.55.
		if (grass.cutBL > 0)
		{
			v3 = v1 + grassObj.uvWidthHeight.y * grass.cutBL;
		}
		else
		{
			v3 = v1;
		}

		float v4;
		if (grass.cutBR > 0)
		{
			v4 = v1 + grassObj.uvWidthHeight.y * grass.cutBR;
		}
		else
		{
			v4 = v1;
		}

		if (grass.cutRight > 0)
		{
			u2 -= grassObj.uvWidthHeight.x * grass.cutRight;
		}

		if (updateUVs == null)
		{
			updateUVs = mesh.uv;
		}

		// The order lt, lb, rt, rb matches the vertex order.
		updateUVs[iv] = new Vector2(u1, v2); iv++;
		updateUVs[iv] = new Vector2(u1, v3); iv++;
		updateUVs[iv] = new Vector2(u2, v2); iv++;
		updateUVs[iv] = new Vector2(u2, v4); iv++;
	}

	/// <summary>
	/// The quad is anchored at its bottom-left corner and rotated by angle in radians, then shifted
	/// vertically by yOffset.
	/// </summary>
	SpriteCorners CalculateCorners(Vector2 pos, Vector2 size, float yOffset, float angle)
	{
		SpriteCorners result = new SpriteCorners();
		Vector2 sizeX = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		// The up axis is the right axis turned 90° counter-clockwise; at angle 0 and size 200x200
		// with pos (0,0) this gives lt (0,200), rt (200,200) and rb (200,0).
		Vector2 sizeY = new Vector2(-sizeX.y, sizeX.x);

		sizeX *= size.x;
		sizeY *= size.y;

		Vector2 sprPos = pos;
		sprPos.y += yOffset;

		result.lt = sprPos + sizeY;
		result.lb = sprPos;
		result.rt = sprPos + sizeX + sizeY;
		result.rb = sprPos + sizeX;

		return result;
	}
	
	void GrassVisibleInclude(int idx)
	{
	}

	void GrassVisibleExclude(int idx)
	{
	}

	/// <summary>
	/// For each blade this advances growth, switches finished blades to idle frames, and steps
	/// frame timers, then rebuilds the UVs when anything changed.
	/// </summary>
	public void UpdateGrass()
	{
		foreach (GrassEntity grass in grasses)
		{
			bool needRebuild = false;

			// Growth is handled first so that the frame timer below already uses the idle timing
			// on the frame where growth ends.
			if (grass.numInGrow >= 0)
			{
				// Сначала учитываем рост
				GrassGrowing growing = (GrassGrowing)growList[grass.numInGrow];
				growing.timeLeft -= Time.deltaTime;
				if (growing.timeLeft > 0)
				{
					needRebuild = UpdateVertices(grass);
				}
				else
				{
					// The blade gives back its grow slot and restarts at idle frame 0; a single
					// idle frame stops the timer.
					growing.isEmpty = true;
					grass.numInGrow = -1;

					grass.frame = 0;
					if (grassList[grass.grass].idleFrame.Length > 1)
					{
						grass.time = frameTiming;
					}
					else
					{
						grass.time = -1;
					}
					needRebuild = true;
				}
			}

			if (grass.time >= 0)
			{
				grass.time -= Time.deltaTime;
				if (grass.time < 0)
				{
					// Each pass adds one frame time (the grow frame time while growing, else
					// frameTiming), so a deltaTime of 0.5 with frameTiming 0.2 advances three frames
					// and leaves time at 0.1.
					while (grass.time < 0)
					{
						// Преход к следующему кадру
						grass.frame++;
						if (grass.frame >= (grass.numInGrow >= 0 ? grassList[grass.grass].growFrame : grassList[grass.grass].idleFrame).Length)
						{
							// Wraps to the first frame of the set UpdateUVs reads (grow frames while
							// growing, idle frames after); idle animation loops forever at
							// grassFrameRate, and the while loop catches up several frames after a
							// long deltaTime.
							grass.frame = 0;
						}
						grass.time += grass.numInGrow >= 0 ? ((GrassGrowing)growList[grass.numInGrow]).frameTime : frameTiming;
					}
					needRebuild = true;
				}
			}

			if (needRebuild)
			{
				UpdateUVs(grass);
			}
		}
	}

	/// <summary>
	/// Shows the minGrassY cutoff across the level's width.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		float xMin = LevelAttributes.instance.bounds.xMin;
		float xMax = LevelAttributes.instance.bounds.xMax;
		Gizmos.DrawLine(new Vector3(xMin, minGrassY, 0), new Vector3(xMax, minGrassY, 0));
	}

	/// <summary>
	/// A set is chosen each time growth starts.
	/// </summary>
	public void StartGrowing()
	{
		growingIsActive = true;
		ChooseRandomHerbal();
	}

	public void StopGrowing()
	{
		growingIsActive = false;
	}

	public bool IsGrowing()
	{
		return growingIsActive;
	}

	public int GetGrassCount()
	{
		return Mathf.FloorToInt(grassCounter);
	}

	/// <summary>
	/// A reference type, so CutSpriteByPath can move the corners for its caller.
	/// </summary>
	private class SpriteCorners
	{
		public Vector2 lt;
		public Vector2 lb;
		public Vector2 rt;
		public Vector2 rb;
	}
}
