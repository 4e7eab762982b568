// Stand-in for the library PieceManager, which plug-ins carry inside themselves: build pieces
// loaded from an asset bundle, with their names, recipes, categories, tools, stations and special
// properties. The pieces reach the game when its scene (ZNetScene.Awake) and its object database
// (ObjectDB.Awake) wake. Only the members the project calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace PieceManager
{
	public enum BuildPieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, All = 100, Custom = 99 }

	public enum CraftingTable { None, Workbench, Cauldron, Forge, ArtisanTable, StoneCutter, MageTable, BlackForge, Custom }

	public class LocalizeKey
	{
		public string Text { get; private set; } = "";
		public LocalizeKey English(string text)
		{
			Text = text;
			return this;
		}
	}

	public struct Requirement
	{
		public string itemName;
		public int amount;
		public bool recover;
	}

	public class RequiredResourcesList
	{
		public readonly List<Requirement> Requirements = new();
		public void Add(string itemName, int amount, bool recover) => Requirements.Add(new Requirement { itemName = itemName, amount = amount, recover = recover });
	}

	public class BuildingPieceCategory
	{
		public BuildPieceCategory Category = BuildPieceCategory.Misc;
		public string custom = "";

		public void Set(BuildPieceCategory category)
		{
			Category = category;
			custom = "";
		}

		public void Set(string customCategory)
		{
			Category = BuildPieceCategory.Custom;
			custom = customCategory;
		}
	}

	public class PieceTool
	{
		public readonly HashSet<string> Tools = new();
		public void Add(string tool) => Tools.Add(tool);
	}

	public struct CraftingStationConfig
	{
		public CraftingTable Table;
		public string custom;
	}

	public class CraftingStationList
	{
		public readonly List<CraftingStationConfig> Stations = new();
	}

	public struct ExtensionConfig
	{
		public CraftingTable Table;
		public float maxStationDistance;
		public string custom;
	}

	public class ExtensionList
	{
		public readonly List<ExtensionConfig> ExtensionStations = new();
	}

	public struct SpecialProperties
	{
		public bool AdminOnly;
	}

	public class BuildPiece
	{
		internal static readonly List<BuildPiece> registeredPieces = new();
		/// <summary>When true the library would make config entries for each piece; this stand-in makes none either way.</summary>
		public static bool ConfigurationEnabled = true;

		public readonly GameObject Prefab;
		public readonly LocalizeKey Name = new();
		public readonly LocalizeKey Description = new();
		public readonly RequiredResourcesList RequiredItems = new();
		public readonly BuildingPieceCategory Category = new();
		public readonly PieceTool Tool = new();
		public readonly CraftingStationList Crafting = new();
		public readonly ExtensionList Extension = new();
		public SpecialProperties SpecialProperties;

		public BuildPiece(string assetBundleFileName, string prefabName, string folderName = "assets")
			: this(ItemManager.PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName), prefabName) { }

		public BuildPiece(AssetBundle bundle, string prefabName)
		{
			Prefab = bundle.LoadAsset<GameObject>(prefabName) ?? throw new ArgumentException($"The bundle has no prefab {prefabName}");
			registeredPieces.Add(this);
		}

		/// <summary>Puts the piece's settings on its Piece (where the prefab has one) and the piece in its tools' tables.</summary>
		internal void Apply(ObjectDB db)
		{
			if (Prefab.GetComponent<Piece>() is Piece piece)
			{
				if (Name.Text != "") piece.m_name = Name.Text;
				if (Description.Text != "") piece.m_description = Description.Text;
				piece.m_resources = RequiredItems.Requirements
					.Select(r => new Piece.Requirement { m_resItem = db.GetItemPrefab(r.itemName)?.GetComponent<ItemDrop>(), m_amount = r.amount, m_recover = r.recover })
					.Where(r => r.m_resItem != null).ToArray();
				piece.m_category = Category.Category == BuildPieceCategory.Custom
					? PiecePrefabManager.GetCategory(Category.custom)
					: (Piece.PieceCategory)Category.Category;
			}
			foreach (string tool in Tool.Tools.Count > 0 ? Tool.Tools : new HashSet<string> { "Hammer" })
			{
				List<GameObject> pieces = db.GetItemPrefab(tool)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces?.m_pieces;
				if (pieces != null && !pieces.Contains(Prefab)) pieces.Add(Prefab);
			}
		}
	}

	public static class PiecePrefabManager
	{
		private static readonly List<GameObject> prefabs = new();
		private static readonly Dictionary<string, Piece.PieceCategory> customCategories = new();
		/// <summary>Set when the build menu's tabs must be made anew.</summary>
		public static bool CategoryRefreshNeeded;

		public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName = "assets")
		{
			GameObject prefab = ItemManager.PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName);
			if (prefab != null && !prefabs.Contains(prefab)) prefabs.Add(prefab);
			return prefab;
		}

		/// <summary>The category of that name: a built-in one, or a custom one numbered after them.</summary>
		public static Piece.PieceCategory GetCategory(string name)
		{
			if (Enum.TryParse(name, out Piece.PieceCategory builtIn)) return builtIn;
			if (!customCategories.TryGetValue(name, out Piece.PieceCategory category))
				customCategories[name] = category = Piece.PieceCategory.Max + customCategories.Count;
			return category;
		}

		/// <summary>The build menu's tabs are drawn by the game's UI, which is not rebuilt here: a refresh only clears the flag.</summary>
		public static void CreateCategoryTabs() => CategoryRefreshNeeded = false;

		[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
		private static class AddToScene
		{
			private static void Postfix(ZNetScene __instance)
			{
				foreach (GameObject prefab in BuildPiece.registeredPieces.Select(p => p.Prefab).Concat(prefabs))
				{
					if (!__instance.m_prefabs.Contains(prefab)) __instance.m_prefabs.Add(prefab);
					__instance.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
				}
			}
		}

		[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
		private static class AddToObjectDB
		{
			private static void Postfix(ObjectDB __instance)
			{
				foreach (BuildPiece piece in BuildPiece.registeredPieces) piece.Apply(__instance);
			}
		}
	}
}
