// Stand-in for the game Valheim: its network objects (ZDO, ZNetView, ZNetScene, ZNet, ZDOMan,
// ZRoutedRpc) and zones. The network is plain: one process, RPCs delivered to the handlers
// registered in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
	/// <summary>A hash that stays the same across runs (FNV-1a over the characters).</summary>
	public static int GetStableHashCode(this string str)
	{
		unchecked
		{
			uint hash = 2166136261;
			foreach (char c in str) hash = (hash ^ c) * 16777619;
			return (int)hash;
		}
	}
}

public static class Utils
{
	/// <summary>Depth-first search below the parent for a transform of that name.</summary>
	public static Transform FindChild(Transform aParent, string aName)
	{
		foreach (Transform child in aParent)
		{
			if (child.name == aName) return child;
			Transform found = FindChild(child, aName);
			if (found != null) return found;
		}
		return null;
	}
}

public struct Vector2i : IEquatable<Vector2i>
{
	public int x, y;
	public Vector2i(int x, int y) { this.x = x; this.y = y; }
	public bool Equals(Vector2i other) => x == other.x && y == other.y;
	public override bool Equals(object o) => o is Vector2i v && Equals(v);
	public override int GetHashCode() => (x, y).GetHashCode();
	public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
	public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
	public override string ToString() => $"({x}, {y})";
}

public struct ZDOID : IEquatable<ZDOID>
{
	public static readonly ZDOID None = new(0, 0);
	public long UserID { get; }
	public uint ID { get; }
	public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
	public bool IsNone() => UserID == 0 && ID == 0;
	public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
	public override bool Equals(object o) => o is ZDOID z && Equals(z);
	public override int GetHashCode() => (UserID, ID).GetHashCode();
	public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
	public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
	public override string ToString() => $"{UserID}:{ID}";
}

public static class ZDOVars
{
	public static readonly int s_tag = "tag".GetStableHashCode();
}

public static class ZDOExtraData
{
	public enum ConnectionType : byte { None, Portal, SyncTransform, Spawned }
}

/// <summary>A networked object's data: position, rotation, prefab, owner, connections and keyed values.</summary>
public class ZDO
{
	private readonly Dictionary<int, object> values = new();
	private readonly Dictionary<ZDOExtraData.ConnectionType, ZDOID> connections = new();
	public ZDOID m_uid;
	public Vector3 m_position;
	/// <summary>Euler angles, as the game keeps them.</summary>
	public Vector3 m_rotation;
	public int m_prefab;
	private long owner;
	internal bool valid = true;

	public bool IsValid() => valid;
	public Vector3 GetPosition() => m_position;
	public void SetPosition(Vector3 pos) => m_position = pos;
	public Quaternion GetRotation() => Quaternion.Euler(m_rotation);
	public void SetRotation(Quaternion rot) => m_rotation = rot.eulerAngles;
	public int GetPrefab() => m_prefab;
	public void SetOwner(long uid) => owner = uid;
	public bool IsOwner() => owner == ZDOMan.GetSessionID();

	public void Set(string name, int value) => values[name.GetStableHashCode()] = value;
	public void Set(string name, string value) => values[name.GetStableHashCode()] = value;
	public void Set(int hash, int value) => values[hash] = value;
	public void Set(int hash, string value) => values[hash] = value;
	public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
	public int GetInt(int hash, int defaultValue = 0) => values.TryGetValue(hash, out object v) && v is int i ? i : defaultValue;
	public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
	public string GetString(int hash, string defaultValue = "") => values.TryGetValue(hash, out object v) && v is string s ? s : defaultValue;

	public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type) => connections.TryGetValue(type, out ZDOID id) ? id : ZDOID.None;
	public void SetConnection(ZDOExtraData.ConnectionType type, ZDOID target) => connections[type] = target;

	public void UpdateConnection(ZDOExtraData.ConnectionType type, ZDOID target)
	{
		if (GetConnectionZDOID(type) != target) SetConnection(type, target);
	}
}

/// <summary>Keeps every ZDO of the world, by id and by zone.</summary>
public class ZDOMan
{
	public static ZDOMan instance;
	private static long sessionId = 1;
	private readonly Dictionary<ZDOID, ZDO> objects = new();
	private static uint nextId = 1;

	public ZDOMan(long sessionID)
	{
		sessionId = sessionID;
		instance = this;
	}

	public static long GetSessionID() => sessionId;

	public ZDO CreateNewZDO(Vector3 position, int prefabHash)
	{
		var zdo = new ZDO { m_uid = new ZDOID(sessionId, nextId++), m_position = position, m_prefab = prefabHash };
		zdo.SetOwner(sessionId);
		objects[zdo.m_uid] = zdo;
		return zdo;
	}

	public ZDO GetZDO(ZDOID id) => id.IsNone() ? null : objects.TryGetValue(id, out ZDO zdo) ? zdo : null;
	/// <summary>In one process every ZDO is here already: there is nothing to ask for or push.</summary>
	public void RequestZDO(ZDOID id) { }
	public void ForceSendZDO(ZDOID id) { }

	/// <summary>Every ZDO whose prefab is a portal (has a TeleportWorld), in creation order.</summary>
	public List<ZDO> GetPortals() => objects.Values
		.Where(z => ZNetScene.instance?.GetPrefab(z.GetPrefab())?.GetComponent<TeleportWorld>() != null)
		.ToList();

	/// <summary>Adds the ZDOs in the sectors around the given one: within area to the first list, in the ring up to distantArea beyond it to the second.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void FindSectorObjects(Vector2i sector, int area, int distantArea, List<ZDO> sectorObjects, List<ZDO> distantSectorObjects = null)
	{
		foreach (ZDO zdo in objects.Values)
		{
			Vector2i zone = ZoneSystem.GetZone(zdo.m_position);
			int d = Math.Max(Math.Abs(zone.x - sector.x), Math.Abs(zone.y - sector.y));
			List<ZDO> list = d <= area ? sectorObjects : d <= area + distantArea ? distantSectorObjects : null;
			if (list != null && !list.Contains(zdo)) list.Add(zdo);
		}
	}
}

/// <summary>The routed RPCs of the game's network, delivered in this process to every handler registered for the method.</summary>
public class ZRoutedRpc
{
	public const long Everybody = 0;
	public static ZRoutedRpc instance;
	private readonly Dictionary<string, List<Action<long, object[]>>> handlers = new();
	private readonly long id;

	public ZRoutedRpc(long sessionID)
	{
		id = sessionID;
		instance = this;
	}

	public void Register<T, U>(string name, Action<long, T, U> f) => Add(name, (s, p) => f(s, (T)p[0], (U)p[1]));

	private void Add(string name, Action<long, object[]> handler)
	{
		if (!handlers.TryGetValue(name, out var list)) handlers[name] = list = new List<Action<long, object[]>>();
		list.Add(handler);
	}

	public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) => Deliver(id, methodName, parameters);

	/// <summary>Hands a call that arrived from the given peer to this process's handlers.</summary>
	public void Deliver(long sender, string methodName, params object[] parameters)
	{
		if (!handlers.TryGetValue(methodName, out var list)) return;
		foreach (var handler in list.ToArray()) handler(sender, parameters);
	}
}

public class ZNetView : MonoBehaviour
{
	public const long Everybody = 0;
	/// <summary>Set while the game builds objects that must not join the network, such as placement ghosts.</summary>
	public static bool m_forceDisableInit;
	public ZDO m_zdo;
	private readonly Dictionary<string, Action<long, object[]>> rpcs = new();

	/// <summary>Makes the object's ZDO, with the prefab's name hash, its position and rotation, and enters it in the scene.</summary>
	private void Awake()
	{
		if (m_forceDisableInit || ZDOMan.instance == null) return;
		string prefabName = gameObject.name.Replace("(Clone)", "").Trim();
		m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, prefabName.GetStableHashCode());
		m_zdo.SetRotation(transform.rotation);
		if (ZNetScene.instance != null) ZNetScene.instance.m_instances[m_zdo] = this;
	}

	private void OnDestroy()
	{
		if (m_zdo != null && ZNetScene.instance != null) ZNetScene.instance.m_instances.Remove(m_zdo);
	}

	public ZDO GetZDO() => m_zdo;
	public bool IsValid() => m_zdo != null && m_zdo.IsValid();
	public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

	public void Register<T>(string name, Action<long, T> f) => rpcs[name] = (s, p) => f(s, (T)p[0]);

	/// <summary>Calls the handler registered on this object; in one process every target, Everybody too, is here.</summary>
	public void InvokeRPC(long targetID, string method, params object[] parameters)
	{
		if (rpcs.TryGetValue(method, out var handler)) handler(ZDOMan.GetSessionID(), parameters);
	}
}

public class ZNetScene : MonoBehaviour
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new();
	public readonly Dictionary<int, GameObject> m_namedPrefabs = new();
	public readonly Dictionary<ZDO, ZNetView> m_instances = new();
	public readonly List<ZDO> m_tempCurrentObjects = new();
	public readonly List<ZDO> m_tempCurrentDistantObjects = new();

	/// <summary>Indexes the prefabs it was given by their name hash.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake()
	{
		instance = this;
		foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
	}

	/// <summary>Finds the objects that should exist around the local player.</summary>
	private void Update()
	{
		if (ZDOMan.instance == null || ZoneSystem.instance == null || !Player.m_localPlayer) return;
		m_tempCurrentObjects.Clear();
		m_tempCurrentDistantObjects.Clear();
		ZDOMan.instance.FindSectorObjects(ZoneSystem.GetZone(Player.m_localPlayer.transform.position), ZoneSystem.instance.m_activeArea,
			ZoneSystem.instance.m_activeDistantArea, m_tempCurrentObjects, m_tempCurrentDistantObjects);
	}

	public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
	public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
	public ZNetView FindInstance(ZDO zdo) => zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) && view ? view : null;
}

public class World
{
	public string m_name = "";
	public string m_seedName = "";
}

public class ZNet : MonoBehaviour
{
	public static ZNet instance;
	public static World m_world;
	/// <summary>True for the server or a local game; a client sets it false.</summary>
	public bool m_isServer = true;
	public long m_sessionId = 1;

	private void Awake()
	{
		instance = this;
		m_world ??= new World { m_name = "World", m_seedName = "Seed" };
		new ZDOMan(m_sessionId);
		new ZRoutedRpc(m_sessionId);
	}

	public bool IsServer() => m_isServer;

	/// <summary>A client with this peer id joins the server; the host calls it in the server's process.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RPC_PeerInfo(long peerID) { }
}

/// <summary>Zones are 64 m squares; the zones around the local player, and those asked for, are loaded.</summary>
public class ZoneSystem : MonoBehaviour
{
	public static ZoneSystem instance;
	public const float c_ZoneSize = 64f;
	public int m_activeArea = 2;
	public int m_activeDistantArea = 1;
	public readonly HashSet<Vector2i> m_loadedZones = new();

	private void Awake() => instance = this;

	private void Update()
	{
		if (Player.m_localPlayer) CreateLocalZones(Player.m_localPlayer.transform.position);
	}

	public static Vector2i GetZone(Vector3 point) =>
		new(Mathf.FloorToInt((point.x + c_ZoneSize / 2f) / c_ZoneSize), Mathf.FloorToInt((point.z + c_ZoneSize / 2f) / c_ZoneSize));

	/// <summary>Loads the zones within the active area around the point; true when any was new.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool CreateLocalZones(Vector3 refPoint)
	{
		Vector2i center = GetZone(refPoint);
		bool created = false;
		for (int y = center.y - m_activeArea; y <= center.y + m_activeArea; y++)
		for (int x = center.x - m_activeArea; x <= center.x + m_activeArea; x++)
			created |= m_loadedZones.Add(new Vector2i(x, y));
		return created;
	}

	public bool IsZoneLoaded(Vector2i zone) => m_loadedZones.Contains(zone);

	/// <summary>True when the zones around the local player are loaded (always, with no player).</summary>
	public bool IsActiveAreaLoaded()
	{
		if (!Player.m_localPlayer) return true;
		Vector2i center = GetZone(Player.m_localPlayer.transform.position);
		for (int y = center.y - m_activeArea; y <= center.y + m_activeArea; y++)
		for (int x = center.x - m_activeArea; x <= center.x + m_activeArea; x++)
			if (!m_loadedZones.Contains(new Vector2i(x, y))) return false;
		return true;
	}
}
