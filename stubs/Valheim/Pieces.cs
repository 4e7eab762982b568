// Stand-in for the game Valheim: build pieces, their tables, wear and damage settings, crafting
// stations, the object database and localization.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Piece : MonoBehaviour
{
	public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Max = 5, All = 100 }

	public string m_name = "";
	public string m_description = "";
	public int m_comfort;
	public PieceCategory m_category;
	public Requirement[] m_resources = new Requirement[0];
	public CraftingStation m_craftingStation;

	public class Requirement
	{
		public ItemDrop m_resItem;
		public int m_amount = 1;
		public bool m_recover = true;
	}
}

public class PieceTable : MonoBehaviour
{
	public List<GameObject> m_pieces = new();
	public int m_selectedPiece;
	public GameObject GetSelectedPrefab() => m_selectedPiece >= 0 && m_selectedPiece < m_pieces.Count ? m_pieces[m_selectedPiece] : null;
}

public class HitData
{
	public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak }

	public struct DamageModifiers
	{
		public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
	}
}

public class WearNTear : MonoBehaviour
{
	public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient, BlackMarble }

	public float m_health = 100f;
	public MaterialType m_materialType;
	public bool m_noRoofWear, m_noSupportWear, m_ashDamageImmune, m_ashDamageResist, m_burnable = true, m_supports = true;
	public int m_minToolTier;
	public HitData.DamageModifiers m_damages;
}

public class CraftingStation : MonoBehaviour
{
	public string m_name = "";
}

public class StationExtension : MonoBehaviour
{
	public CraftingStation m_craftingStation;
	public float m_maxStationDistance = 5f;
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();

	/// <summary>
	/// Awake only sets instance here; the game's ObjectDB also builds its item lookup by hash,
	/// whereas GetItemPrefab below scans m_items on every call.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake() => instance = this;

	public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);
	public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i != null && i.name.GetStableHashCode() == hash);
}

/// <summary>Replaces each $token with its English text; a token with none stays as it is.</summary>
public class Localization
{
	private static Localization s_instance;
	private readonly Dictionary<string, string> m_translations = new();

	public static Localization instance => s_instance ??= new Localization();

	public void AddWord(string key, string value) => m_translations[key.TrimStart('$')] = value;

	public string Localize(string text) =>
		Regex.Replace(text ?? "", @"\$([\w.]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
