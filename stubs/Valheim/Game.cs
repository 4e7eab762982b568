// Stand-in for the game Valheim: the game loop's portal pairing and respawn, characters and the
// player, tames, inventories, items, containers and portals, each with the plain behaviour that
// the plug-in's patches run through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
	public static Game instance;
	public bool m_firstSpawn = true;
	private float respawnAt = -1f;

	private void Awake()
	{
		instance = this;
		StartCoroutine(ConnectPortalsCoroutine());
	}

	/// <summary>Pairs the portals, then waits five seconds, for as long as the game runs.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public IEnumerator ConnectPortalsCoroutine()
	{
		while (true)
		{
			ConnectPortals();
			yield return new WaitForSeconds(5f);
		}
	}

	/// <summary>The game's own pairing: an unlinked portal links to the first unlinked one with the same tag.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ConnectPortals()
	{
		List<ZDO> portals = ZDOMan.instance.GetPortals();
		foreach (ZDO portal in portals)
		{
			string tag = portal.GetString(ZDOVars.s_tag);
			if (!portal.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone() || tag == "") continue;
			ZDO other = portals.FirstOrDefault(p => p != portal && p.GetString(ZDOVars.s_tag) == tag && p.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone());
			if (other == null) continue;
			portal.SetConnection(ZDOExtraData.ConnectionType.Portal, other.m_uid);
			other.SetConnection(ZDOExtraData.ConnectionType.Portal, portal.m_uid);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RequestRespawn(float delay, bool afterDeath = false) => respawnAt = Time.time + delay;

	/// <summary>
	/// When the delay runs out, this only clears m_firstSpawn and spawns no player, unlike the
	/// game, which spawns the local player at that point.
	/// </summary>
	private void Update()
	{
		if (respawnAt < 0 || Time.time < respawnAt) return;
		respawnAt = -1f;
		m_firstSpawn = false;
	}
}

public class Character : MonoBehaviour
{
	private static readonly List<Character> s_characters = new();
	public ZNetView m_nview;
	public bool m_tamed;

	protected virtual void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		s_characters.Add(this);
	}

	protected virtual void OnDestroy() => s_characters.Remove(this);

	public static List<Character> GetAllCharacters() => s_characters;
	public bool IsTamed() => m_tamed;
}

public class Humanoid : Character
{
	public Inventory m_inventory = new("Inventory", null, 8, 4);
	public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
	public static Player m_localPlayer;
	private static readonly List<Player> s_players = new();
	public long m_playerID = 1;
	public PieceTable m_buildPieces;
	public GameObject m_placementGhost;

	public Vector3 m_moveDir;
	public bool m_attack, m_attackHold, m_secondaryAttack, m_secondaryAttackHold, m_blocking, m_blockHold, m_jump, m_crouch, m_run, m_autoRun, m_dodge;

	private bool m_teleporting;
	private bool m_distantTeleport;
	private float m_teleportTimer;
	private Vector3 m_teleportTargetPos;
	private Quaternion m_teleportTargetRot;

	protected override void Awake()
	{
		base.Awake();
		s_players.Add(this);
		if (m_localPlayer == null) m_localPlayer = this;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		s_players.Remove(this);
		if (m_localPlayer == this) m_localPlayer = null;
	}

	public static List<Player> GetAllPlayers() => s_players;

	public static Player GetClosestPlayer(Vector3 point, float maxRange)
	{
		Player closest = null;
		float best = float.MaxValue;
		foreach (Player player in s_players)
		{
			float d = Vector3.Distance(player.transform.position, point);
			if (d < best && d < maxRange) { best = d; closest = player; }
		}
		return closest;
	}

	public long GetPlayerID() => m_playerID;

	public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
		MessageHud.instance?.ShowMessage(type, msg, amount, icon);

	/// <summary>The game's own item rule: every carried item must be teleportable.</summary>
	public bool IsTeleportable() => m_inventory.GetAllItems().All(item => item.m_shared.m_teleportable);

	/// <summary>Starts a teleport; a distant one takes two seconds while the area loads, a near one a frame.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
	{
		if (IsTeleporting()) return false;
		m_teleporting = true;
		m_distantTeleport = distantTeleport;
		m_teleportTimer = 0f;
		m_teleportTargetPos = pos;
		m_teleportTargetRot = rot;
		return true;
	}

	public bool IsTeleporting() => m_teleporting;

	private void Update()
	{
		if (!m_teleporting) return;
		m_teleportTimer += Time.deltaTime;
		if (m_distantTeleport && m_teleportTimer < 2f) return;
		transform.position = m_teleportTargetPos;
		transform.rotation = m_teleportTargetRot;
		m_nview?.GetZDO()?.SetPosition(m_teleportTargetPos);
		m_teleporting = false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
		bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
	{
		m_moveDir = movedir;
		m_attack = attack;
		m_attackHold = attackHold;
		m_secondaryAttack = secondaryAttack;
		m_secondaryAttackHold = secondaryAttackHold;
		m_blocking = block;
		m_blockHold = blockHold;
		m_jump = jump;
		m_crouch = crouch;
		m_run = run;
		m_autoRun = autoRun;
		m_dodge = dodge;
	}

	public void SetPlaceMode(PieceTable buildPieces)
	{
		m_buildPieces = buildPieces;
		SetupPlacementGhost();
	}

	/// <summary>Replaces the ghost with a copy of the selected piece, kept off the network.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetupPlacementGhost()
	{
		if (m_placementGhost) Destroy(m_placementGhost);
		m_placementGhost = null;
		GameObject prefab = m_buildPieces?.GetSelectedPrefab();
		if (prefab == null) return;
		ZNetView.m_forceDisableInit = true;
		m_placementGhost = Instantiate(prefab);
		ZNetView.m_forceDisableInit = false;
		m_placementGhost.name = prefab.name;
	}
}

public class Tameable : MonoBehaviour
{
	public Character m_character;
	private void Awake() => m_character = GetComponent<Character>();
}

public class MonsterAI : MonoBehaviour
{
	private GameObject m_follow;
	public GameObject GetFollowTarget() => m_follow;
	public void SetFollowTarget(GameObject go) => m_follow = go;
}

public class ItemDrop : MonoBehaviour
{
	public ItemData m_itemData = new();

	public class ItemData
	{
		public int m_stack = 1;
		public GameObject m_dropPrefab;
		public SharedData m_shared = new();

		public ItemData Clone() => (ItemData)MemberwiseClone();

		public class SharedData
		{
			public string m_name = "";
			public int m_maxStackSize = 1;
			public bool m_teleportable = true;
			public PieceTable m_buildPieces;
		}
	}
}

/// <summary>A grid of item stacks. Adding fills stacks of the same item, then empty slots; a change calls m_onChanged.</summary>
public class Inventory
{
	public string m_name;
	public int m_width;
	public int m_height;
	public Sprite m_bkg;
	private readonly List<ItemDrop.ItemData> m_inventory = new();
	public Action m_onChanged;

	public Inventory(string name, Sprite bkg, int w, int h)
	{
		m_name = name;
		m_bkg = bkg;
		m_width = w;
		m_height = h;
	}

	public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool AddItem(ItemDrop.ItemData item)
	{
		int left = item.m_stack;
		foreach (ItemDrop.ItemData stack in m_inventory.Where(i => i.m_dropPrefab == item.m_dropPrefab && i.m_dropPrefab != null))
		{
			int room = Math.Min(left, stack.m_shared.m_maxStackSize - stack.m_stack);
			stack.m_stack += Math.Max(room, 0);
			left -= Math.Max(room, 0);
		}
		// Stacks only count against width times height and get no grid position, unlike the game,
		// which puts each stack in a cell of the grid.
		while (left > 0 && m_inventory.Count < m_width * m_height)
		{
			ItemDrop.ItemData copy = item.Clone();
			copy.m_stack = Math.Min(left, Math.Max(1, item.m_shared.m_maxStackSize));
			m_inventory.Add(copy);
			left -= copy.m_stack;
		}
		bool added = left < item.m_stack;
		item.m_stack = left;
		if (added) Changed();
		return left == 0;
	}

	public bool RemoveItem(ItemDrop.ItemData item)
	{
		if (!m_inventory.Remove(item)) return false;
		Changed();
		return true;
	}

	public bool RemoveItem(ItemDrop.ItemData item, int amount)
	{
		if (!m_inventory.Contains(item)) return false;
		item.m_stack -= Math.Min(amount, item.m_stack);
		if (item.m_stack <= 0) m_inventory.Remove(item);
		Changed();
		return true;
	}

	public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name || i.m_dropPrefab?.name == name).Sum(i => i.m_stack);
	public void Changed() => m_onChanged?.Invoke();
}

public class Container : MonoBehaviour
{
	public string m_name = "Container";
	public int m_width = 3;
	public int m_height = 2;
	public Inventory m_inventory;
	public ZNetView m_nview;

	private void Awake() => m_nview = GetComponent<ZNetView>();

	/// <summary>Makes the inventory from m_name, m_width and m_height when it doesn't exist yet.</summary>
	public bool Load()
	{
		if (m_inventory != null) return false;
		m_inventory = new Inventory(m_name, null, m_width, m_height);
		m_inventory.m_onChanged += OnContainerChanged;
		return true;
	}

	public Inventory GetInventory() => m_inventory;

	/// <summary>Opens the container in the inventory screen.</summary>
	public bool Interact(Humanoid character, bool hold, bool alt)
	{
		if (hold) return false;
		Load();
		InventoryGui.instance?.Show(this);
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnContainerChanged() { }
}

/// <summary>A portal: links by the tag in its ZDO, updates on a timer, and sends a player to its partner.</summary>
public class TeleportWorld : MonoBehaviour, TextReceiver
{
	public ZNetView m_nview;
	public float m_activationRange = 5f;
	public float m_exitDistance = 1f;
	public bool m_allowAllItems;
	public bool m_hadTarget;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		if (m_nview == null || m_nview.GetZDO() == null)
		{
			enabled = false;
			return;
		}
		InvokeRepeating(nameof(UpdatePortal), 0.5f, 0.5f);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UpdatePortal()
	{
		if (!m_nview.IsValid()) return;
		m_hadTarget = TargetFound();
	}

	public bool TargetFound() => m_nview.IsValid() && !m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public string GetHoverText() => $"Portal \"{GetText()}\"\n[E] Set tag";

	/// <summary>Using the portal opens the tag input.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Interact(Humanoid human, bool hold, bool alt)
	{
		if (hold) return false;
		TextInput.instance?.RequestText(this, "$piece_portal_tag", 10);
		return true;
	}

	public string GetText() => m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tag) : "";
	public void SetText(string text) { if (m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_tag, text); }

	/// <summary>Sends the player to the linked portal, in front of it, when the items allow it.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Teleport(Player player)
	{
		if (!TargetFound()) return;
		if (!m_allowAllItems && !player.IsTeleportable())
		{
			player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
			return;
		}
		ZDO target = ZDOMan.instance.GetZDO(m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
		if (target == null) return;
		Quaternion rotation = target.GetRotation();
		Vector3 position = target.GetPosition() + rotation * Vector3.forward * m_exitDistance + Vector3.up;
		player.TeleportTo(position, rotation, true);
	}
}

public interface TextReceiver
{
	string GetText();
	void SetText(string text);
}
