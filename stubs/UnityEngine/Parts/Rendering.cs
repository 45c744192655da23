// Stand-in for Unity's renderers, materials, shaders, textures and meshes: they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _material;

		public bool enabled = true;
		public Material sharedMaterial;

		public Material material {
			get {
				if (_material == null) {
					_material = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
					sharedMaterial = _material;
				}
				return _material;
			}
			set { _material = value; sharedMaterial = value; }
		}

		// The box of its object's mesh (from the MeshFilter), or a point at its position without one.
		public Bounds bounds { get { return Physics.Box(this, GetComponent<MeshFilter>()?.sharedMesh); } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;

		public Mesh sharedMesh;

		/// <summary>
		/// On first read this stub gives a new empty mesh even when sharedMesh is set, while Unity
		/// gives a copy of sharedMesh.
		/// </summary>
		public Mesh mesh {
			get {
				if (_mesh == null) {
					_mesh = new Mesh();
					sharedMesh = _mesh;
				}
				return _mesh;
			}
			set { _mesh = value; sharedMesh = value; }
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Shader shader;

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
		}

		T Get<T>(string key, T fallback) {
			object v;
			return props.TryGetValue(key, out v) ? (T)v : fallback;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST.offset", Vector2.zero); } set { props["_MainTex_ST.offset"] = value; } }

		public void SetColor(string propertyName, Color value) { props[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetTexture(string propertyName, Texture value) { props[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public int maximumLOD = -1;

		public bool isSupported { get { return true; } }

		/// <summary>
		/// This stub makes a shader for any name, while Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) {
			Shader s;
			if (!shaders.TryGetValue(name, out s)) {
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv1 = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public BoneWeight[] boneWeights = new BoneWeight[0];
		public Matrix4x4[] bindposes = new Matrix4x4[0];
		/// <summary>
		/// Set only by assignment in this stub and never derived from vertices, while Unity
		/// recalculates it when triangles are assigned.
		/// </summary>
		public Bounds bounds;

		public void Clear() {
			vertices = new Vector3[0];
			normals = new Vector3[0];
			triangles = new int[0];
			uv = uv1 = uv2 = new Vector2[0];
			colors = new Color[0];
			boneWeights = new BoneWeight[0];
		}

		public void RecalculateNormals() {
			normals = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				normals[triangles[i]] += n;
				normals[triangles[i + 1]] += n;
				normals[triangles[i + 2]] += n;
			}
			for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
		}

	}

	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) {
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
		}
	}

	public class LODGroup : Component
	{
		public bool enabled = true;
		public LOD[] lods = new LOD[0];
		public int forcedLOD = -1;

		public void SetLODS(LOD[] scriptingLODs) { lods = scriptingLODs; }
		public void ForceLOD(int index) { forcedLOD = index; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Does nothing in this stub, while Unity copies source into dest.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class QualitySettings
	{
		static int level = 5;

		public static int masterTextureLimit;

		/// <summary>
		/// Always 5 in this stub, while Unity returns the level currently set.
		/// </summary>
		public static int GetQualityLevel() { return level; }
	}
}
