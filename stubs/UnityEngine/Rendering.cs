// Stand-in for Unity 4's rendering types (renderers, materials, textures, meshes, text, particles): they keep their data and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode
	{
		Bilinear = 1
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader carrying the name, even one no shader has, where Unity's Find
		/// returns null.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Texture : Object
	{
		internal int texWidth;
		internal int texHeight;
		public FilterMode filterMode = FilterMode.Bilinear;

		public int width { get { return texWidth; } }
		public int height { get { return texHeight; } }
	}

	public class Texture2D : Texture
	{
		internal byte[] imageBytes;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

		/// <summary>
		/// Format and mipmap are ignored; only the size is kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			texWidth = width;
			texHeight = height;
		}

		// Keeps the bytes; a PNG header gives the size.
		public bool LoadImage(byte[] data)
		{
			imageBytes = data;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				texWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				texHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			// Reports success for any bytes, where Unity returns false for data it cannot decode.
			return true;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
			colors["_Color"] = Color.white;
			textures["_MainTex"] = null;
		}

		internal Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}

		internal void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }

		internal Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		internal Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public bool SetPass(int pass)
		{
			// Always true and binds nothing, where Unity returns false for a pass that should not
			// be rendered.
			return true;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] shared = new Material[0];
		Material[] owned = new Material[0];

		internal Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set
			{
				shared = value != null ? (Material[])value.Clone() : new Material[0];
				owned = new Material[shared.Length];
			}
		}

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set
			{
				if (shared.Length == 0)
					sharedMaterials = new Material[1];
				shared[0] = value;
			}
		}

		// The per-renderer copy, made on first use.
		Material Instance(int index)
		{
			if (shared[index] != null && (object)owned[index] != (object)shared[index])
			{
				owned[index] = new Material(shared[index]);
				owned[index].name = shared[index].name + " (Instance)";
				shared[index] = owned[index];
			}
			return shared[index];
		}

		public Material material
		{
			get { return shared.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				Material[] result = new Material[shared.Length];
				for (int i = 0; i < shared.Length; i++)
					result[i] = Instance(i);
				return result;
			}
			set { sharedMaterials = value; }
		}

		internal override void OnInstantiated()
		{
			owned = new Material[shared.Length];
		}
	}

	public class MeshRenderer : Renderer {}

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		Vector3[] meshVertices = new Vector3[0];
		Vector2[] meshUv = new Vector2[0];
		Color[] meshColors = new Color[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		public Bounds bounds;

		public Mesh() {}

		internal Mesh(Mesh source)
		{
			name = source.name + " Instance";
			meshVertices = source.meshVertices;
			meshUv = source.meshUv;
			meshColors = source.meshColors;
			subMeshes = new List<int[]>(source.subMeshes);
			bounds = source.bounds;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])meshVertices.Clone(); }
			set { meshVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])meshUv.Clone(); }
			set { meshUv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		/// <summary>
		/// Write-only here, as is subMeshCount; Unity can read both.
		/// </summary>
		public Color[] colors
		{
			set { meshColors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public int vertexCount { get { return meshVertices.Length; } }

		public int subMeshCount
		{
			set
			{
				while (subMeshes.Count > value && subMeshes.Count > 1)
					subMeshes.RemoveAt(subMeshes.Count - 1);
				while (subMeshes.Count < value)
					subMeshes.Add(new int[0]);
			}
		}

		// All submeshes together; setting makes one submesh and recalculates the bounds.
		public int[] triangles
		{
			// Write-only here; Unity's triangles can also be read.
			set
			{
				subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				RecalculateBounds();
			}
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])subMeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			subMeshCount = System.Math.Max(subMeshes.Count, submesh + 1);
			subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
		}

		public void Clear()
		{
			meshVertices = new Vector3[0];
			meshUv = new Vector2[0];
			meshColors = new Color[0];
			subMeshes = new List<int[]> { new int[0] };
		}

		public void RecalculateBounds()
		{
			if (meshVertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 lo = meshVertices[0], hi = meshVertices[0];
			foreach (Vector3 v in meshVertices)
			{
				lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
				hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}

		// Into one submesh.
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int> merged = new List<int>();
			bool anyUv = false, anyColor = false;
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
					continue;
				Mesh m = ci.mesh;
				int offset = verts.Count;
				foreach (Vector3 v in m.meshVertices)
					verts.Add(ci.transform.MultiplyPoint(v));
				for (int i = 0; i < m.meshVertices.Length; i++)
				{
					uvs.Add(i < m.meshUv.Length ? m.meshUv[i] : Vector2.zero);
					cols.Add(i < m.meshColors.Length ? m.meshColors[i] : Color.white);
				}
				anyUv |= m.meshUv.Length > 0;
				anyColor |= m.meshColors.Length > 0;
				int[] tris = ci.subMeshIndex < m.subMeshes.Count ? m.subMeshes[ci.subMeshIndex] : new int[0];
				foreach (int i in tris)
					merged.Add(i + offset);
			}
			meshVertices = verts.ToArray();
			meshUv = anyUv ? uvs.ToArray() : new Vector2[0];
			meshColors = anyColor ? cols.ToArray() : new Color[0];
			subMeshes = new List<int[]> { merged.ToArray() };
			RecalculateBounds();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		Mesh owned;

		// The per-filter copy of sharedMesh, made on first use.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
					sharedMesh = owned = new Mesh();
				else if ((object)owned != (object)sharedMesh)
					sharedMesh = owned = new Mesh(sharedMesh);
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}

		internal override void OnInstantiated()
		{
			owned = null;
		}
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) {}
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex) {}
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) {}
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) {}
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) {}
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) {}
	}

	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) {}
	}

	public class TextAsset : Object
	{
		byte[] data;

		// Host only: an asset holding these bytes.
		public TextAsset(byte[] bytes)
		{
			data = bytes ?? new byte[0];
		}

		public byte[] bytes { get { return data; } }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public float characterSize = 1f;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		Material fontMaterial;

		public Material material
		{
			get
			{
				if (fontMaterial == null)
					fontMaterial = new Material((Shader)null);
				return fontMaterial;
			}
		}
	}

	public class ParticleSystem : Component
	{
		public float time;

		/// <summary>
		/// These do nothing: time stays as set, where Unity's Play advances it each frame.
		/// </summary>
		public void Play() {}
		public void Stop() {}
		public void Clear() {}
	}

	public class ParticleEmitter : Component
	{
		public bool enabled = true;
	}

	public class ParticleAnimator : Component
	{
		public Color[] colorAnimation = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white };
	}
}
