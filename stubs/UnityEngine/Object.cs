// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and the
// scene. Unity itself can't be had here; this keeps the plain state its callers read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum FindObjectsSortMode { None, InstanceID }

	public class Object
	{
		private static int nextId = 1;
		private int instanceId = nextId++;
		internal bool destroyed;
		private string objectName = "";
		public virtual string name { get => objectName; set => objectName = value; }

		public int GetInstanceID() => instanceId;
		internal void Renumber() => instanceId = nextId++;
		public override string ToString() => name;

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => instanceId;

		/// <summary>
		/// The delay t is ignored and the object goes at once, unlike Unity, which waits t seconds
		/// and destroys no sooner than the end of the frame.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) => DestroyImmediate(obj);

		public static void DestroyImmediate(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c) c.gameObject.RemoveComponent(c);
			else obj.destroyed = true;
		}

		/// <summary>
		/// This does nothing here, while Unity keeps the target alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation, null);

		/// <summary>
		/// sortMode is ignored, so results come in the order of GameObject.All and then component
		/// order, while Unity sorts them by instance ID when InstanceID is asked for.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in GameObject.All.ToArray())
			{
				if (go.isAsset || !go.activeInHierarchy) continue;
				if (typeof(GameObject) == typeof(T)) { found.Add(go as T); continue; }
				found.AddRange(go.components.OfType<T>());
			}
			return found.ToArray();
		}

		/// <summary>
		/// Copies a game object with its children and components, the way the engine instantiates a
		/// prefab: fields that point into the copied hierarchy are pointed at the copies, and the
		/// copies wake once the whole hierarchy stands.
		/// </summary>
		private static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) throw new ArgumentException("Instantiate needs a GameObject or a Component");
			var map = new Dictionary<Object, Object>();
			GameObject copy = source.CopyTree(map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Value is Component component)
					RemapFields(component, map);
			if (parent != null) copy.transform.SetParent(parent, false);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			copy.WakeTree();
			return original is Component c ? map[c] : copy;
		}

		private static void RemapFields(Component component, Dictionary<Object, Object> map)
		{
			for (Type t = component.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
						field.SetValue(component, mapped);
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> All = new();
		internal readonly List<Component> components = new();
		private bool active = true;
		/// <summary>An asset (a bundle's prefab) is not in the scene and never wakes.</summary>
		internal bool assetRoot;
		internal bool isAsset => assetRoot || (transform.parent != null && transform.parent.gameObject.isAsset);

		public int layer { get; set; }
		/// <summary>
		/// Any string is taken as a tag here, while Unity throws when a tag that is not defined in
		/// the project is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Transform transform { get; internal set; }
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			this.components.Add(transform);
			All.Add(this);
			foreach (Type type in components) AddComponent(type);
		}

		/// <summary>
		/// Deactivating runs nothing on the scripts here, whereas Unity calls OnDisable on them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetActive(bool value)
		{
			if (active == value) return;
			bool wasActive = activeInHierarchy;
			active = value;
			if (!wasActive && activeInHierarchy) WakeTree();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			if (typeof(RectTransform).IsAssignableFrom(type) || RequiresRectTransform(type))
			{
				if (!(transform is RectTransform))
				{
					var rect = new RectTransform();
					transform.ReplaceWith(rect);
					components[components.IndexOf(transform)] = rect;
					transform = rect;
				}
				if (typeof(RectTransform).IsAssignableFrom(type)) return transform;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.Attach(this);
			components.Add(component);
			if (!isAsset && activeInHierarchy) component.Wake();
			return component;
		}

		private static bool RequiresRectTransform(Type type) => type.Namespace == "UnityEngine.UI" || type == typeof(Canvas) || type == typeof(CanvasGroup);

		internal void RemoveComponent(Component c)
		{
			if (!components.Remove(c)) return;
			c.Dispose();
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		private void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Collect(found, includeInactive);
		}

		/// <summary>
		/// Only a whole-name match counts here, while Unity also takes a path with slashes down the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) => All.FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.isAsset);

		internal GameObject CopyTree(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name) { active = active, layer = layer, tag = tag };
			map[this] = copy;
			map[transform] = copy.transform;
			if (transform is RectTransform)
			{
				var rect = new RectTransform();
				copy.transform.ReplaceWith(rect);
				copy.components[0] = rect;
				copy.transform = rect;
				map[transform] = rect;
			}
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components)
			{
				if (c is Transform) continue;
				var clone = c.Copy();
				clone.Attach(copy);
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in transform.children)
				child.gameObject.CopyTree(map).transform.SetParent(copy.transform, false);
			return copy;
		}

		internal void WakeTree()
		{
			if (isAsset || !activeInHierarchy) return;
			foreach (Component c in components.ToArray()) c.Wake();
			foreach (Transform child in transform.children.ToArray()) child.gameObject.WakeTree();
		}

		internal void DestroyTree()
		{
			if (destroyed) return;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
			foreach (Component c in components.ToArray()) c.Dispose();
			components.Clear();
			transform.SetParent(null);
			destroyed = true;
			All.Remove(this);
		}
	}

	public class Component : Object
	{
		private GameObject owner;
		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;
		public string tag { get => owner.tag; set => owner.tag = value; }

		internal virtual void Attach(GameObject go) => owner = go;
		internal virtual void Wake() { }
		internal virtual void Dispose() => destroyed = true;
		/// <summary>
		/// Copies the component as the engine's instantiation does. A script keeps what its prefab
		/// sets in public fields and properties; its other state (handlers, coroutines, timers) starts
		/// fresh, as the engine doesn't carry it over. The engine's own components keep all their state.
		/// </summary>
		internal Component Copy()
		{
			if (!(this is MonoBehaviour))
			{
				var copy = (Component)MemberwiseClone();
				copy.Renumber();
				return copy;
			}
			var script = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
			const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
			for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(declared))
					if (!field.IsInitOnly) field.SetValue(script, field.GetValue(this));
				foreach (PropertyInfo property in t.GetProperties(declared))
					if (property.GetSetMethod() != null && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
						property.SetValue(script, property.GetValue(this));
			}
			script.enabled = ((Behaviour)this).enabled;
			return script;
		}

		public override string name { get => owner?.name ?? ""; set { if (owner != null) owner.name = value; } }
		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
		public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
	}
}
