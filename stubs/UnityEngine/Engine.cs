// Stand-in for the Unity engine (UnityEngine): logging, keyboard input, physics raycasts against
// box colliders, particle systems, audio sources and asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>Where the engine's log goes; the console by default.</summary>
		public static Action<string> Sink = Console.WriteLine;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Log(object message) => Sink(message?.ToString() ?? "Null");
		public static void LogException(Exception exception) => Sink("Exception: " + exception);
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Key state is set by the host; a key pressed this frame counts as down until the frame ends.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new();
		private static readonly HashSet<KeyCode> down = new();

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			if (!pressed) held.Remove(key);
		}

		internal static void EndFrame() => down.Clear();
	}

	public struct LayerMask
	{
		private static readonly string[] layers =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character",
			"piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid",
			"character_net", "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon",
			"blocker", "pathblocker", "viewblock", "character_noenv", "vehicle", "", "", "smoke"
		};

		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds => new(transform.position, Vector3.zero);
		internal static readonly List<Collider> All = new();
		internal override void Attach(GameObject go) { base.Attach(go); All.Add(this); }
		internal override void Dispose() { All.Remove(this); base.Dispose(); }
	}

	/// <summary>An axis-aligned box around its transform's position (rotation is not applied).</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => new(transform.position + center, size);
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(origin, direction, out _, maxDistance, layerMask);

		/// <summary>Slab test of the ray against every enabled, active, non-trigger collider on a layer in the mask; the nearest hit wins.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			float best = float.PositiveInfinity;
			foreach (Collider collider in Collider.All)
			{
				if (!collider || !collider.enabled || collider.isTrigger || !collider.gameObject.activeInHierarchy || collider.gameObject.isAsset) continue;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
				if (!Intersect(origin, dir, collider.bounds, out float distance, out Vector3 normal)) continue;
				if (distance > maxDistance || distance >= best) continue;
				best = distance;
				hitInfo = new RaycastHit { distance = distance, point = origin + dir * distance, normal = normal, collider = collider };
			}
			return best < float.PositiveInfinity;
		}

		private static bool Intersect(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
		{
			// tMin starts at 0, so a ray that starts inside a box hits it at distance 0 with a
			// zero normal. Unity does not report a collider that contains the ray's origin.
			float tMin = 0f, tMax = float.PositiveInfinity;
			normal = Vector3.zero;
			float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
			float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
			for (int axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(d[axis]) < 1e-8f)
				{
					if (o[axis] < min[axis] || o[axis] > max[axis]) { distance = 0; return false; }
					continue;
				}
				float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > tMin)
				{
					tMin = t1;
					var n = new float[3];
					n[axis] = d[axis] > 0 ? -1 : 1;
					normal = new Vector3(n[0], n[1], n[2]);
				}
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) { distance = 0; return false; }
			}
			distance = tMin;
			return true;
		}
	}

	public class ParticleSystem : Component
	{
		private bool emitting;
		public bool isPlaying { get; private set; }
		public EmissionModule emission => new(this);
		public void Play() => isPlaying = true;

		public struct EmissionModule
		{
			private readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) => this.system = system;
			public bool enabled { get => system.emitting; set => system.emitting = value; }
		}
	}

	public class AudioSource : Behaviour
	{
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
	}

	/// <summary>
	/// An asset bundle. The project's art is missing, so a bundle's file is a blank placeholder:
	/// each prefab asked for by name is a blank game object of that name, made on the first request
	/// and given back as the same object after that.
	/// </summary>
	public class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> assets = new();

		/// <summary>
		/// Any non-null stream gives a bundle here, whatever it holds. Unity reads the stream and
		/// gives null when the data is not a valid bundle.
		/// </summary>
		public static AssetBundle LoadFromStream(Stream stream) => stream == null ? null : new AssetBundle();

		public T LoadAsset<T>(string n) where T : Object
		{
			if (!assets.TryGetValue(n, out Object asset) && typeof(T).IsAssignableFrom(typeof(GameObject)))
				assets[n] = asset = new GameObject(n) { assetRoot = true };
			return asset as T;
		}

		/// <summary>
		/// Only prefabs already requested through LoadAsset come back here. Unity returns every
		/// asset stored in the bundle.
		/// </summary>
		public T[] LoadAllAssets<T>() where T : Object => assets.Values.OfType<T>().ToArray();
	}
}
