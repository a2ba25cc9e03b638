// Stand-in for the Unity engine's rendering, physics and audio types. Nothing is drawn or heard:
// meshes, materials and textures keep their data, cameras map between screen and world, colliders
// answer raycasts as world-aligned boxes, Rigidbody2D integrates its forces, AudioSource keeps
// its play state.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
	/// <summary>
	/// Keeps mesh, material and texture data without drawing anything, maps between screen and
	/// world through cameras, answers raycasts against world-aligned collider boxes and steps
	/// Rigidbody2D motion.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		public Vector2[] uv = new Vector2[0];
		public Bounds bounds;

		public Vector3[] vertices
		{
			get { return verts; }
			set
			{
				verts = value;
				bounds = new Bounds(value.Length > 0 ? value[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 v in value) bounds.Encapsulate(v);
			}
		}

		public int subMeshCount
		{
			get { return subMeshes.Count; }
			// The count can only grow here, while Unity can also lower it.
			set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); }
		}

		/// <summary>
		/// Indices are not checked against the vertex count, unlike Unity, which logs an error for
		/// indices that are out of range.
		/// </summary>
		public void SetTriangles(int[] triangles, int subMesh) { subMeshCount = subMesh + 1; subMeshes[subMesh] = triangles; }
		public int[] GetTriangles(int subMesh) { return subMeshes[subMesh]; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; subMeshes = new List<int[]> { new int[0] }; }
		/// <summary>
		/// Both bodies are empty, so no normals are computed, unlike Unity's RecalculateNormals.
		/// </summary>
		public void Optimize() { }
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
	}

	public class Texture : Object
	{
		public int width, height, anisoLevel;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Decodes a PNG or JPEG and takes its size.</summary>
		public bool LoadImage(byte[] data)
		{
			try
			{
				// Only the header is read here, so the size is set but no pixels are kept, whereas
				// Unity decodes the whole image.
				ImageInfo? info = ImageInfo.FromStream(new System.IO.MemoryStream(data));
				if (info == null) return false;
				width = info.Value.Width;
				height = info.Value.Height;
				return true;
			}
			catch (Exception) { return false; }
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Material : Object
	{
		readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		public Color color = new Color(1, 1, 1);
		public Material() { name = "Material"; }
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			foreach (var t in source.textures) textures[t.Key] = t.Value;
		}
		public Texture mainTexture { get { return GetTexture(0); } set { SetTexture(0, value); } }
		public void SetTexture(int id, Texture texture) { textures[id] = texture; }
		public Texture GetTexture(int id) { return textures.TryGetValue(id, out Texture t) ? t : null; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		[NonSerialized] HashSet<Material> owned = new HashSet<Material>();

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		Material Own(int i)
		{
			if (owned == null) owned = new HashSet<Material>();
			Material m = sharedMaterials[i];
			if (m == null || !owned.Contains(m)) owned.Add(sharedMaterials[i] = m == null ? new Material() : new Material(m));
			return sharedMaterials[i];
		}

		/// <summary>This renderer's own copy of its first material.</summary>
		public Material material
		{
			get
			{
				if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
				return Own(0);
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < sharedMaterials.Length; i++) Own(i);
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = (Material[])value.Clone(); }
		}

		/// <summary>World-aligned bounds of the mesh, or of the position where there is none.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				return Physics.WorldBox(transform, mf.sharedMesh.bounds.center, mf.sharedMesh.bounds.size);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public bool orthographic;
		public float orthographicSize = 5;
		public RenderTexture targetTexture;
		float _aspect = -1;

		/// <summary>
		/// The screen size is used even when targetTexture is set, whereas Unity then takes the
		/// texture's proportions.
		/// </summary>
		public float aspect { get { return _aspect > 0 ? _aspect : (float)Screen.width / Screen.height; } set { _aspect = value; } }

		/// <summary>The first active camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
				return null;
			}
		}

		Vector2 HalfExtent(float depth)
		{
			float h = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector2(h * aspect, h);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector2 n = new Vector2(p.x / Screen.width * 2 - 1, p.y / Screen.height * 2 - 1);
			Vector2 e = HalfExtent(1);
			Quaternion r = transform.rotation;
			if (orthographic) return new Ray(transform.position + r * new Vector3(n.x * e.x, n.y * e.y, 0), r * Vector3.forward);
			return new Ray(transform.position, r * new Vector3(n.x * e.x, n.y * e.y, 1));
		}

		/// <summary>Screen x and y in pixels, z the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			Vector2 e = HalfExtent(orthographic ? 1 : local.z);
			return new Vector3((local.x / e.x + 1) / 2 * Screen.width, (local.y / e.y + 1) / 2 * Screen.height, local.z);
		}

		internal bool Sees(Vector3 world)
		{
			Vector3 s = WorldToScreenPoint(world);
			return s.z > 0 && s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void OnAdded()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf == null || mf.sharedMesh == null) return;
			center = mf.sharedMesh.bounds.center;
			size = mf.sharedMesh.bounds.size;
		}

		public override Bounds bounds { get { return Physics.WorldBox(transform, center, size); } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
			return b;
		}

		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }

		/// <summary>The nearest active collider in the mask along the ray; one the ray starts in is passed over.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit();
			float best = maxDistance;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				// Colliders are treated as world-aligned boxes here, so a rotated box can catch
				// rays that Unity, which tests the oriented shape, would not.
				Bounds b = c.bounds;
				if (b.Contains(ray.origin)) continue;
				float near = 0, far = float.PositiveInfinity;
				bool miss = false;
				for (int a = 0; a < 3 && !miss; a++)
				{
					float o = ray.origin[a], d = ray.direction[a], lo = b.min[a], hi = b.max[a];
					if (Math.Abs(d) < 1e-9f) { miss = o < lo || o > hi; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
					miss = near > far;
				}
				if (miss || near > best) continue;
				best = near;
				hit.collider = c;
				hit.distance = near;
				hit.point = ray.GetPoint(near);
			}
			return hit.collider != null;
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1;
		Vector2 force;

		public void AddForce(Vector2 f) { force += f; }

		internal void Integrate(float dt)
		{
			// No gravity, drag or collision is applied here, unlike Unity.
			velocity += force / mass * dt;
			force = Vector2.zero;
			transform.position += (Vector3)(velocity * dt);
		}
	}

	public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

	public class AudioClip : Object
	{
		public byte[] data;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool mute;
		public bool isPlaying { get; private set; }
		public float playDelay;
		/// <summary>
		/// isPlaying stays true until Stop is called, whereas in Unity it turns false when the clip
		/// ends.
		/// </summary>
		public void Play() { isPlaying = true; playDelay = 0; }
		public void PlayDelayed(float delay) { isPlaying = true; playDelay = delay; }
		public void Stop() { isPlaying = false; }
	}
}
