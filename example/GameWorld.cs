// The host's part: a small game world, built the way the game builds its scene, with the
// plug-in started the way the loader starts it.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PortalPlane.Example;

public sealed class GameWorld : IDisposable
{
	private readonly List<GameObject> objects = new();
	public readonly GameObject Prefabs;
	public readonly ZNet Net;
	public readonly ZNetScene Scene;
	public readonly ObjectDB Db;
	public readonly Game Game;
	public readonly Player Player;
	public readonly Camera MainCamera;

	/// <summary>As the loader: a GameObject with the plug-in on it, which wakes it.</summary>
	public static PortalPlanePlugin StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<PortalPlanePlugin>();

	/// <summary>As the game: network, scene with the game's portals, items with the Hammer, zones, screens, the portal-connect loop and a local player.</summary>
	public GameWorld(bool server = true)
	{
		Prefabs = Keep(new GameObject("Prefabs"));
		Prefabs.SetActive(false);
		Net = Add<ZNet>("_ZNet");
		Net.m_isServer = server;
		ZNet.m_world = new global::World { m_name = "Example", m_seedName = "ExampleSeed" };
		Add<ZoneSystem>("_ZoneSystem");
		Scene = Add<ZNetScene>("_NetScene", s => s.m_prefabs.AddRange(new[] { GamePortal("portal_wood"), GamePortal("portal_stone"), Prefab("_ZoneCtrl") }));
		Db = Add<ObjectDB>("_ObjectDB", db =>
		{
			foreach (string item in new[] { "Wood", "Stone", "Coal", "Coins", "GreydwarfEye", "FineWood", "SurtlingCore", "Grausten", "MoltenCore" })
				db.m_items.Add(Item(item, true));
			foreach (string tool in new[] { "Hammer", "Hoe", "Cultivator" })
			{
				GameObject prefab = Item(tool, true);
				prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = prefab.AddComponent<PieceTable>();
				db.m_items.Add(prefab);
			}
		});
		foreach (Type screen in new[] { typeof(MessageHud), typeof(Hud), typeof(InventoryGui), typeof(TextInput), typeof(Chat), typeof(Menu), typeof(StoreGui), typeof(Minimap), typeof(global::Console) })
			Keep(new GameObject(screen.Name, screen));
		MainCamera = Add<Camera>("Main Camera");
		MainCamera.tag = "MainCamera";
		Player = Add<Player>("Player");
		Game = Add<Game>("_GameMain");
	}

	private GameObject Keep(GameObject go)
	{
		objects.Add(go);
		return go;
	}

	/// <summary>Adds a component to a new object, with its fields set before it wakes, as a scene object has them.</summary>
	private T Add<T>(string name, Action<T> setup = null) where T : Component
	{
		GameObject go = Keep(new GameObject(name));
		go.SetActive(false);
		T component = go.AddComponent<T>();
		setup?.Invoke(component);
		go.SetActive(true);
		return component;
	}

	/// <summary>A prefab under the inactive Prefabs object; its components are added there, so they never wake.</summary>
	public GameObject Prefab(string name, params Type[] components)
	{
		var prefab = new GameObject(name);
		prefab.transform.SetParent(Prefabs.transform, false);
		foreach (Type component in components) prefab.AddComponent(component);
		return prefab;
	}

	private GameObject Item(string name, bool teleportable)
	{
		GameObject prefab = Prefab(name, typeof(ItemDrop));
		ItemDrop.ItemData data = prefab.GetComponent<ItemDrop>().m_itemData;
		data.m_dropPrefab = prefab;
		data.m_shared.m_name = "$item_" + name.ToLower();
		data.m_shared.m_maxStackSize = 50;
		data.m_shared.m_teleportable = teleportable;
		return prefab;
	}

	/// <summary>A stack of the item, as it lies in an inventory.</summary>
	public ItemDrop.ItemData Stack(string item, int amount)
	{
		ItemDrop.ItemData data = Db.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.Clone();
		data.m_stack = amount;
		return data;
	}

	/// <summary>The game's own portal: a networked TeleportWorld with a Piece and its rune material.</summary>
	private GameObject GamePortal(string name)
	{
		GameObject prefab = Prefab(name, typeof(ZNetView), typeof(Piece), typeof(WearNTear), typeof(TeleportWorld));
		prefab.GetComponent<Piece>().m_name = "$piece_" + name;
		var runes = new GameObject("Runes", typeof(MeshRenderer));
		runes.transform.SetParent(prefab.transform, false);
		runes.GetComponent<MeshRenderer>().sharedMaterial = new Material(new Shader("Custom/Runes", "_EmissionColor", "_Color")) { name = "PortalRunes" };
		return prefab;
	}

	/// <summary>
	/// Places a portal plane, its tag in its ZDO. The bundle's art is missing, so a plane's prefab is
	/// blank: it gets what its art carries (network view, piece, portal; the special plane also a View
	/// with a MeshRenderer and a Camera under it) before the first one is placed.
	/// </summary>
	public TeleportWorld Place(string prefabName, Vector3 position, float yaw, string tag)
	{
		GameObject prefab = Scene.GetPrefab(prefabName);
		if (prefab.GetComponent<TeleportWorld>() == null)
		{
			prefab.AddComponent<ZNetView>();
			prefab.AddComponent<Piece>();
			prefab.AddComponent<WearNTear>();
			prefab.AddComponent<TeleportWorld>();
			if (prefabName == "pp_plane_special")
			{
				var view = new GameObject("View", typeof(MeshRenderer));
				view.transform.SetParent(prefab.transform, false);
				var camera = new GameObject("Camera", typeof(Camera));
				camera.transform.SetParent(view.transform, false);
			}
		}
		GameObject placed = Keep(Object.Instantiate(prefab, position, Quaternion.Euler(0f, yaw, 0f)));
		TeleportWorld portal = placed.GetComponent<TeleportWorld>();
		portal.SetText(tag);
		return portal;
	}

	public static bool Linked(TeleportWorld a, TeleportWorld b) =>
		a.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) == b.m_nview.GetZDO().m_uid &&
		b.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) == a.m_nview.GetZDO().m_uid;

	public void Dispose()
	{
		foreach (GameObject go in objects) Object.Destroy(go);
		objects.Clear();
	}
}
