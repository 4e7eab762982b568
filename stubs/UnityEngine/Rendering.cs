// Stand-in for the Unity engine (UnityEngine): cameras, renderers, materials and textures.
// Rendering itself is a plain stand-in: Camera.Render paints the target with a gradient worked out
// from the camera's facing, so the pixels read back and encoded are real data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Shader : Object
	{
		internal readonly HashSet<string> properties;

		/// <summary>A shader with the material properties it declares.</summary>
		public Shader(string name, params string[] properties)
		{
			this.name = name;
			this.properties = new HashSet<string>(properties);
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new();
		private readonly Dictionary<string, Texture> textures = new();
		public Shader shader { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader?.name ?? "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public bool HasProperty(string n) => shader != null && shader.properties.Contains(n);
		public void SetColor(string n, Color value) => colors[n] = value;
		public Color GetColor(string n) => colors.TryGetValue(n, out Color c) ? c : default;
		public void SetTexture(string n, Texture value) => textures[n] = value;
		public Texture GetTexture(string n) => textures.TryGetValue(n, out Texture t) ? t : null;
	}

	public class Renderer : Component
	{
		private Material[] shared = Array.Empty<Material>();
		private bool instanced;
		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get => shared.FirstOrDefault(); set { shared = new[] { value }; instanced = false; } }
		public Material[] sharedMaterials { get => shared; set { shared = value; instanced = false; } }

		/// <summary>The first read makes this renderer its own copies of its materials, named "(Instance)".</summary>
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
					instanced = true;
				}
				return shared.ToArray();
			}
			set { shared = value; instanced = true; }
		}

		public Material material
		{
			get
			{
				if (shared.Length == 0) { shared = new[] { new Material((Shader)null) }; instanced = true; }
				return materials[0];
			}
			set => materials = new[] { value };
		}
	}

	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
		public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();
		public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
		public int[] triangles { get; set; } = Array.Empty<int>();
		public Bounds bounds { get; private set; }
		/// <summary>
		/// Every normal is set to Vector3.back whatever the triangles, while Unity works each one
		/// out from the faces around its vertex.
		/// </summary>
		public void RecalculateNormals() => normals = vertices.Select(_ => Vector3.back).ToArray();

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = default; return; }
			var min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
			var max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class Texture : Object
	{
		internal Color32[] pixels = Array.Empty<Color32>();
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		/// <summary>Counts the times the texture's content changed.</summary>
		public uint updateCount { get; internal set; }

		protected void Allocate(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
		}
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// mipChain is ignored and no mip levels are kept, unlike Unity, which gives the texture a
		/// mip chain when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Allocate(width, height);
		}

		public bool Reinitialize(int w, int h)
		{
			Allocate(w, h);
			return true;
		}

		/// <summary>Copies pixels from the active render texture, rows counted from the bottom as in the engine.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active RenderTexture");
			for (int y = 0; y < (int)source.height; y++)
			for (int x = 0; x < (int)source.width; x++)
			{
				int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
				if (sx < from.width && sy < from.height && dx < width && dy < height)
					pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
			}
		}

		/// <summary>
		/// This only counts the change here, while Unity also uploads the pixels to the graphics
		/// card.
		/// </summary>
		public void Apply() => updateCount++;
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture size");
			colors.CopyTo(pixels, 0);
		}
	}

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> pool = new();
		public static RenderTexture active { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public int depth { get; }

		public RenderTexture(int width, int height, int depth)
		{
			this.depth = depth;
			Allocate(width, height);
		}

		/// <summary>
		/// A pooled texture matches on size and depth alone, while Unity also matches format and
		/// antialiasing and frees pooled textures left unused for a few frames.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
		{
			RenderTexture rt = pool.FirstOrDefault(t => t.width == width && t.height == height && t.depth == depthBuffer);
			if (rt == null) return new RenderTexture(width, height, depthBuffer);
			pool.Remove(rt);
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !pool.Contains(temp)) pool.Add(temp);
		}

		internal void Paint(Func<int, int, Color32> paint)
		{
			for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				pixels[y * width + x] = paint(x, y);
			updateCount++;
		}
	}

	public class Camera : Behaviour
	{
		internal static readonly List<Camera> All = new();
		public RenderTexture targetTexture { get; set; }
		public int cullingMask { get; set; } = -1;
		public bool useOcclusionCulling { get; set; } = true;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main => All.FirstOrDefault(c => c && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera" && !c.gameObject.isAsset);

		internal override void Attach(GameObject go) { base.Attach(go); All.Add(this); }
		internal override void Dispose() { All.Remove(this); base.Dispose(); }

		/// <summary>Copies the other camera's settings and its position and rotation.</summary>
		public void CopyFrom(Camera other)
		{
			cullingMask = other.cullingMask;
			useOcclusionCulling = other.useOcclusionCulling;
			clearFlags = other.clearFlags;
			depthTextureMode = other.depthTextureMode;
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			depth = other.depth;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		/// <summary>
		/// Paints the target texture: the hue follows the camera's heading, the brightness its height
		/// in the picture, so each view direction gives its own picture.
		/// </summary>
		public void Render()
		{
			// cullingMask, clearFlags, fieldOfView and the clip planes have no effect on the
			// picture here, unlike Unity, where they shape what is drawn.
			RenderTexture target = targetTexture;
			if (target == null) return;
			Vector3 euler = transform.rotation.eulerAngles;
			byte heading = (byte)(euler.y / 360f * 255f);
			byte pitch = (byte)(euler.x / 360f * 255f);
			target.Paint((x, y) => new Color32(heading, (byte)(y * 255 / Math.Max(1, target.height - 1)), pitch, 255));
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
