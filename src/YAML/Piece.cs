/*
 * Keeps a per-prefab table of build-piece settings, merges it with a YAML file in the config
 * folder, applies it to the game's prefabs and shares it from server to clients. Pieces are
 * registered first with their defaults. FinalizeAndSave then overlays the file, fills gaps from
 * those defaults, creates the synced value and writes the file back. ReloadAndApply re-reads the
 * file and applies it, and on a server publishes the new text. OnYamlDataChanged takes text
 * arriving through the synced value, replaces the table, rewrites the local file and applies it.
 * Every apply path goes through ApplyPieceConfig, which only changes properties that are set in a
 * piece's entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using PieceManager;
using ServerSync;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using static PortalPlane.YAML.Utils.Reload;
using static PortalPlane.YAML.Utils.YamlHelper;
using static PortalPlanePlugin;

namespace PortalPlane.YAML;

public static class Piece
{
  /// <summary>
  /// The file lives under the BepInEx config folder in a WelriDor/PortalPlane subfolder, which
  /// SaveConfig creates if it is missing.
  /// </summary>
  private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "PortalPlane");
  private static readonly string ConfigFileName = "Pieces.yml";
  private static readonly string ConfigFilePath = Path.Combine(ConfigFolderPath, ConfigFileName);
  /// <summary>
  /// Holds only pieces registered with a BuildPiece, so ApplyPieceConfig can also update that
  /// BuildPiece's category, tool and admin-only settings. Vanilla entries exist only in
  /// _pieceConfigs.
  /// </summary>
  private static readonly Dictionary<string, BuildPiece> _registeredPieces = new();
  /// <summary>
  /// Used only for the text sent through the synced value; the file on disk is written by
  /// GenerateFormattedYaml instead. The underscored convention maps AshDamageImmune to
  /// ash_damage_immune, matching the keys the formatted file uses.
  /// </summary>
  private static ISerializer _serializer = CreateSerializerBuilder()
    .WithNamingConvention(UnderscoredNamingConvention.Instance)
    .Build();

  /// <summary>
  /// Unknown keys in the file or the synced text are skipped rather than failing the whole parse.
  /// </summary>
  private static IDeserializer _deserializer = CreateDeserializerBuilder()
    .WithNamingConvention(UnderscoredNamingConvention.Instance)
    .IgnoreUnmatchedProperties()
    .Build();

  /// <summary>
  /// Keyed by prefab name. Loading the file or a synced update swaps in a new dictionary rather
  /// than editing the old one.
  /// </summary>
  private static Dictionary<string, PieceConfig> _pieceConfigs = new();
  /// <summary>
  /// Stays null until FinalizeAndSave runs with a ConfigSync set, so every use checks for null
  /// first.
  /// </summary>
  private static CustomSyncedValue<string> _syncedYamlData = null!;
  /// <summary>
  /// SaveConfig skips publishing while this is raised. ReloadAndApply and OnYamlDataChanged raise
  /// it around their work and clear it in a finally block.
  /// </summary>
  private static bool _isUpdatingFromSync;
  private static ConfigSync _configSync = null!;

  /// <summary>
  /// Raised after configs have been applied, by ReloadAndApply, ApplyDeferredConfigs and a synced
  /// update that was applied.
  /// </summary>
  public static event Action? OnConfigReloaded;

  /// <summary>
  /// Must be called before FinalizeAndSave. Without it, no synced value is created and the table
  /// stays local.
  /// </summary>
  public static void Initialize(ConfigSync configSync)
  {
    _configSync = configSync;
  }

  /// <summary>
  /// The first registration for a prefab name wins. Later calls with the same name, including calls
  /// from RegisterVanillaPiece, are ignored. Registrations must happen before FinalizeAndSave,
  /// which snapshots this table as the defaults.
  /// </summary>
  public static void RegisterPiece(BuildPiece piece, PieceConfig config)
  {
    string prefabName = piece.Prefab.name;
    if (!_pieceConfigs.ContainsKey(prefabName))
    {
      _pieceConfigs[prefabName] = config;
      _registeredPieces[prefabName] = piece;
    }
  }

  /// <summary>
  /// Uses the same first-wins rule as RegisterPiece, but keeps no BuildPiece. For this entry, only
  /// the prefab's own components are changed.
  /// </summary>
  public static void RegisterVanillaPiece(string prefabName, PieceConfig config)
  {
    if (!_pieceConfigs.ContainsKey(prefabName))
    {
      _pieceConfigs[prefabName] = config;
    }
  }

  /// <summary>
  /// Does nothing when no piece was registered, so in that case no file and no synced value are
  /// created.
  /// </summary>
  public static void FinalizeAndSave()
  {
    if (_pieceConfigs.Count > 0)
    {
      // Snapshot of the registered defaults, taken before _pieceConfigs is replaced by the file's
      // contents.
      Dictionary<string, PieceConfig> registeredConfigs = new(_pieceConfigs);

      if (File.Exists(ConfigFilePath))
      {
        string existingYaml = File.ReadAllText(ConfigFilePath);
        try
        {
          Dictionary<string, PieceConfig>? existing =
            _deserializer.Deserialize<Dictionary<string, PieceConfig>>(existingYaml);
          // A null or empty parse result empties the table, so only the registered defaults are
          // merged back in below.
          if (existing != null && existing.Count > 0)
          {
            _pieceConfigs = existing;
          }
          else
          {
            _pieceConfigs = new Dictionary<string, PieceConfig>();
          }
        }
        catch (YamlException ex)
        {
          // A parse error returns before merging and saving. The file is left untouched, the table
          // keeps the registered defaults, and no synced value is created.
          PortalPlaneLogger.LogError("[Piece.yml] YAML PARSE ERROR!");
          PortalPlaneLogger.LogError($"[Piece.yml] File: {ConfigFilePath}");
          // The position is only reported when the exception carries one.
          if (ex.Start.Line > 0)
            PortalPlaneLogger.LogError(
              $"[Piece.yml] Location: Line {ex.Start.Line}, Column {ex.Start.Column}");
          PortalPlaneLogger.LogError($"[Piece.yml] Error: {ex.Message}");
          return;
        }
        catch (Exception e)
        {
          PortalPlaneLogger.LogError("[Piece.yml] Error loading config!");
          PortalPlaneLogger.LogError($"[Piece.yml] File: {ConfigFilePath}");
          PortalPlaneLogger.LogError($"[Piece.yml] Error: {e.Message}");
          return;
        }
      }

      // Prefabs missing from the file get their registered entry whole. For prefabs in the file,
      // each property left null there is filled from the registered default. For example, a file
      // entry with health 500 and no comfort, merged with defaults Health 1000 and Comfort 2, ends
      // with Health 500 and Comfort 2. File entries with no registered piece stay as they are.
      foreach (KeyValuePair<string, PieceConfig> kvp in registeredConfigs)
      {
        if (!_pieceConfigs.TryGetValue(kvp.Key, out PieceConfig? existingConfig))
        {
          _pieceConfigs[kvp.Key] = kvp.Value;
          continue;
        }

        PieceConfig registeredConfig = kvp.Value;
        existingConfig.Name ??= registeredConfig.Name;
        existingConfig.Description ??= registeredConfig.Description;
        existingConfig.AdminOnly ??= registeredConfig.AdminOnly;
        existingConfig.Comfort ??= registeredConfig.Comfort;
        existingConfig.Health ??= registeredConfig.Health;
        existingConfig.DamageModifiers ??= registeredConfig.DamageModifiers;
        existingConfig.MaterialType ??= registeredConfig.MaterialType;
        existingConfig.NoRoofWear ??= registeredConfig.NoRoofWear;
        existingConfig.NoSupportWear ??= registeredConfig.NoSupportWear;
        existingConfig.AshDamageImmune ??= registeredConfig.AshDamageImmune;
        existingConfig.AshDamageResist ??= registeredConfig.AshDamageResist;
        existingConfig.Burnable ??= registeredConfig.Burnable;
        existingConfig.Supports ??= registeredConfig.Supports;
        existingConfig.MinToolTier ??= registeredConfig.MinToolTier;
        existingConfig.Tools ??= registeredConfig.Tools;
        existingConfig.Category ??= registeredConfig.Category;
        existingConfig.CustomCategory ??= registeredConfig.CustomCategory;
        existingConfig.CraftingStation ??= registeredConfig.CraftingStation;
        existingConfig.CustomCraftingStation ??= registeredConfig.CustomCraftingStation;
        existingConfig.RequiredItems ??= registeredConfig.RequiredItems;
        existingConfig.ExtendsStation ??= registeredConfig.ExtendsStation;
        existingConfig.CustomExtendStation ??= registeredConfig.CustomExtendStation;
        existingConfig.MaxStationDistance ??= registeredConfig.MaxStationDistance;
      }

      // The null check means a second FinalizeAndSave adds no second synced value or handler. The
      // initial text is the merged table.
      if (_syncedYamlData == null && _configSync != null)
      {
        string yamlContent = _serializer.Serialize(_pieceConfigs);
        _syncedYamlData = new CustomSyncedValue<string>(_configSync, "PieceConfigYaml", yamlContent);
        _syncedYamlData.ValueChanged += OnYamlDataChanged;
      }

      // Writes the merged table back, so properties filled from defaults and newly registered
      // pieces appear in the file.
      SaveConfig();
    }
  }

  /// <summary>
  /// A connected client returns at once, because its table comes from the server through
  /// OnYamlDataChanged. When no ZNet instance exists yet, the file is still read and applied.
  /// </summary>
  public static void ReloadAndApply()
  {
    if (ZNet.instance != null && !ZNet.instance.IsServer())
      return;

    LoadConfig();
    ApplyAllConfigs();

    // On a server, the re-read table is serialized and published to clients. The flag is raised
    // for the assignment and cleared in finally, even if serializing throws.
    if (ZNet.instance != null && ZNet.instance.IsServer() && _syncedYamlData != null)
    {
      _isUpdatingFromSync = true;
      try
      {
        string yamlContent = _serializer.Serialize(_pieceConfigs);
        _syncedYamlData.Value = yamlContent;
      }
      finally
      {
        _isUpdatingFromSync = false;
      }
    }

    // Calls SetPlaceMode again with the player's current piece table, so placement state is
    // rebuilt from the updated prefabs.
    if (Player.m_localPlayer != null && Player.m_localPlayer.m_buildPieces != null)
    {
      Player.m_localPlayer.SetPlaceMode(Player.m_localPlayer.m_buildPieces);
    }

    OnConfigReloaded?.Invoke();

    if (PlayerHasSpawned && !_isUpdatingFromSync)
    {
      PortalPlaneLogger.LogInfo("[Pieces.yml] ✔ Config reloaded successfully");
    }
  }

  /// <summary>
  /// Does nothing until ZNetScene exists. Entries whose prefab name is not found are skipped
  /// silently, so a misspelled key in the file has no effect.
  /// </summary>
  private static void ApplyAllConfigs()
  {
    if (ZNetScene.instance == null)
      return;

    foreach (KeyValuePair<string, PieceConfig> kvp in _pieceConfigs)
    {
      string prefabName = kvp.Key;
      PieceConfig config = kvp.Value;

      GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
      if (prefab == null)
      {
        continue;
      }

      ApplyPieceConfig(prefab, config);
    }
  }

  /// <summary>
  /// Public entry point for the same pass over every entry.
  /// </summary>
  public static void ApplyAllConfigsPublic()
  {
    ApplyAllConfigs();
  }

  /// <summary>
  /// Applies only once ZNetScene can return the "_ZoneCtrl" prefab, the same check
  /// OnYamlDataChanged uses before applying. Otherwise it does nothing.
  /// </summary>
  public static void ApplyDeferredConfigs()
  {
    if (ZNetScene.instance?.GetPrefab("_ZoneCtrl") != null)
    {
      ApplyAllConfigs();
      OnConfigReloaded?.Invoke();
    }
  }

  /// <summary>
  /// Each setting is written only when present (non-null, non-empty, or parsed as a valid enum
  /// name), so an omitted key keeps the prefab's current value rather than resetting it. Enum names
  /// go through Enum.TryParse without ignoreCase, so they must match the member's case, and a value
  /// that fails to parse is ignored.
  /// </summary>
  private static void ApplyPieceConfig(GameObject prefab, PieceConfig config)
  {
    // A prefab without a Piece component is left unchanged entirely.
    global::Piece piece = prefab.GetComponent<global::Piece>();
    if (piece == null) return;

    if (!string.IsNullOrEmpty(config.Name)) piece.m_name = config.Name;
    if (!string.IsNullOrEmpty(config.Description)) piece.m_description = config.Description;
    if (config.Comfort.HasValue) piece.m_comfort = config.Comfort.Value;

    // Health, material, wear and damage settings need a WearNTear component. Without one they are
    // skipped, and the rest still applies.
    WearNTear? wnt = prefab.GetComponent<WearNTear>();
    if (wnt != null)
    {
      if (config.Health.HasValue) wnt.m_health = config.Health.Value;

      if (!string.IsNullOrEmpty(config.MaterialType) &&
          Enum.TryParse(config.MaterialType, out WearNTear.MaterialType materialType))
        wnt.m_materialType = materialType;

      if (config.NoRoofWear.HasValue) wnt.m_noRoofWear = config.NoRoofWear.Value;
      if (config.NoSupportWear.HasValue) wnt.m_noSupportWear = config.NoSupportWear.Value;
      if (config.AshDamageImmune.HasValue) wnt.m_ashDamageImmune = config.AshDamageImmune.Value;
      if (config.AshDamageResist.HasValue) wnt.m_ashDamageResist = config.AshDamageResist.Value;
      if (config.Burnable.HasValue) wnt.m_burnable = config.Burnable.Value;
      if (config.Supports.HasValue) wnt.m_supports = config.Supports.Value;
      if (config.MinToolTier.HasValue) wnt.m_minToolTier = config.MinToolTier.Value;

      // Keys are matched case-sensitively against the ten listed damage types. Unknown keys or
      // unparsable values are skipped, and types not in the map keep their current modifier. For
      // example, {Fire: Resistant, fire: Weak} changes only m_fire.
      if (config.DamageModifiers != null)
      {
        foreach (KeyValuePair<string, string> kvp in config.DamageModifiers)
        {
          if (Enum.TryParse(kvp.Value, out HitData.DamageModifier modifier))
          {
            switch (kvp.Key)
            {
              case "Blunt":
                wnt.m_damages.m_blunt = modifier;
                break;
              case "Slash":
                wnt.m_damages.m_slash = modifier;
                break;
              case "Pierce":
                wnt.m_damages.m_pierce = modifier;
                break;
              case "Chop":
                wnt.m_damages.m_chop = modifier;
                break;
              case "Pickaxe":
                wnt.m_damages.m_pickaxe = modifier;
                break;
              case "Fire":
                wnt.m_damages.m_fire = modifier;
                break;
              case "Frost":
                wnt.m_damages.m_frost = modifier;
                break;
              case "Lightning":
                wnt.m_damages.m_lightning = modifier;
                break;
              case "Poison":
                wnt.m_damages.m_poison = modifier;
                break;
              case "Spirit":
                wnt.m_damages.m_spirit = modifier;
                break;
            }
          }
        }
      }
    }

    if (!string.IsNullOrEmpty(config.CraftingStation))
    {
      // With "Custom" in any case, the station is looked up by prefab name. If that prefab is
      // missing or has no CraftingStation, the piece ends up with no station. "Custom" without a
      // custom name falls through to the enum parse below.
      if (config.CraftingStation.Equals("Custom", StringComparison.OrdinalIgnoreCase) &&
          !string.IsNullOrEmpty(config.CustomCraftingStation))
      {
        GameObject? customStationPrefab = ZNetScene.instance?.GetPrefab(config.CustomCraftingStation);
        piece.m_craftingStation = customStationPrefab?.GetComponent<CraftingStation>();
      }
      else if (Enum.TryParse(config.CraftingStation, out CraftingTable table))
      {
        // None clears the requirement. A named station replaces the current one only when its
        // prefab is found.
        if (table == CraftingTable.None)
        {
          piece.m_craftingStation = null;
        }
        else
        {
          GameObject? stationPrefab = ZNetScene.instance?.GetPrefab(GetCraftingStationName(table));
          if (stationPrefab != null) piece.m_craftingStation = stationPrefab.GetComponent<CraftingStation>();
        }
      }
    }

    // Skipped until ObjectDB exists. When present, the map replaces the whole resource list: names
    // with no item prefab are dropped, and an empty map leaves the piece with no cost. Every
    // requirement is marked recoverable.
    if (config.RequiredItems != null && ObjectDB.instance != null)
    {
      List<global::Piece.Requirement> reqs = new();
      foreach (KeyValuePair<string, int> kvp in config.RequiredItems)
      {
        GameObject itemPrefab = ObjectDB.instance.GetItemPrefab(kvp.Key);
        if (itemPrefab != null)
        {
          reqs.Add(new global::Piece.Requirement
          {
            m_resItem = itemPrefab.GetComponent<ItemDrop>(),
            m_amount = kvp.Value,
            m_recover = true
          });
        }
      }

      piece.m_resources = reqs.ToArray();
    }

    // Follows the same Custom, enum and None rules as the crafting station above, but only for
    // prefabs that have a StationExtension.
    StationExtension? stationExtension = prefab.GetComponent<StationExtension>();
    if (stationExtension != null)
    {
      if (!string.IsNullOrEmpty(config.ExtendsStation))
      {
        if (config.ExtendsStation.Equals("Custom", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrEmpty(config.CustomExtendStation))
        {
          GameObject? customExtPrefab = ZNetScene.instance?.GetPrefab(config.CustomExtendStation);
          stationExtension.m_craftingStation = customExtPrefab?.GetComponent<CraftingStation>();
        }
        else if (Enum.TryParse(config.ExtendsStation, out CraftingTable table))
        {
          if (table == CraftingTable.None)
          {
            stationExtension.m_craftingStation = null;
          }
          else
          {
            GameObject? extStationPrefab = ZNetScene.instance?.GetPrefab(GetCraftingStationName(table));
            if (extStationPrefab != null)
              stationExtension.m_craftingStation = extStationPrefab.GetComponent<CraftingStation>();
          }
        }
      }

      if (config.MaxStationDistance.HasValue)
        stationExtension.m_maxStationDistance = config.MaxStationDistance.Value;
    }

    // Tool and category changes need ObjectDB because the build lists live on the tool items'
    // shared data.
    if (ObjectDB.instance != null)
    {
      // Either tools: None or category: None takes the piece out of the build list of each tool in
      // buildTools.
      bool shouldRemove = (!string.IsNullOrEmpty(config.Tools) &&
                           config.Tools.Equals("None", StringComparison.OrdinalIgnoreCase)) ||
                          (config.Category != null && config.Category.Equals("None", StringComparison.OrdinalIgnoreCase));
      string[] buildTools = ["Hammer", "Hoe", "Cultivator"];

      if (shouldRemove)
      {
        foreach (string tool in buildTools)
        {
          GameObject? toolPrefab = ObjectDB.instance.GetItemPrefab(tool);
          if (toolPrefab != null)
          {
            ItemDrop? toolItem = toolPrefab.GetComponent<ItemDrop>();
            if (toolItem?.m_itemData?.m_shared?.m_buildPieces?.m_pieces != null)
            {
              toolItem.m_itemData.m_shared.m_buildPieces.m_pieces.Remove(prefab);
            }
          }
        }
      }
      else if (!string.IsNullOrEmpty(config.Tools))
      {
        // The comma list is trimmed and blank parts are dropped, so "Hammer, ,Hoe" gives Hammer
        // and Hoe. The piece is first removed from all three build tools, then added to each
        // listed tool not already holding it. Afterwards, Hammer, Hoe and Cultivator offer it only
        // if listed. A listed name with no item prefab is skipped.
        string[] newTools = config.Tools.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
        if (newTools.Length > 0)
        {
          foreach (string tool in buildTools)
          {
            GameObject? toolPrefab = ObjectDB.instance.GetItemPrefab(tool);
            if (toolPrefab != null)
            {
              ItemDrop? toolItem = toolPrefab.GetComponent<ItemDrop>();
              if (toolItem?.m_itemData?.m_shared?.m_buildPieces?.m_pieces != null)
              {
                toolItem.m_itemData.m_shared.m_buildPieces.m_pieces.Remove(prefab);
              }
            }
          }

          foreach (string newTool in newTools)
          {
            GameObject? toolPrefab = ObjectDB.instance.GetItemPrefab(newTool);
            if (toolPrefab != null)
            {
              ItemDrop? toolItem = toolPrefab.GetComponent<ItemDrop>();
              if (toolItem?.m_itemData?.m_shared?.m_buildPieces != null)
              {
                if (!toolItem.m_itemData.m_shared.m_buildPieces.m_pieces.Contains(prefab))
                {
                  toolItem.m_itemData.m_shared.m_buildPieces.m_pieces.Add(prefab);
                }
              }
            }
          }
        }
      }

      // Custom categories are resolved by name through PieceManager. Enum names are converted to
      // the game's category by numeric value.
      if (!string.IsNullOrEmpty(config.Category) &&
          !config.Category.Equals("None", StringComparison.OrdinalIgnoreCase))
      {
        if (config.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrEmpty(config.CustomCategory))
        {
          piece.m_category = PiecePrefabManager.GetCategory(config.CustomCategory);
        }
        else if (Enum.TryParse(config.Category, out BuildPieceCategory category))
        {
          piece.m_category = (global::Piece.PieceCategory)category;
        }
      }

      // PieceManager keeps its own category, tools and admin-only values for pieces it built, so
      // these are updated to match what was just written to the prefab.
      if (_registeredPieces.TryGetValue(prefab.name, out BuildPiece? registeredPiece))
      {
        if (!string.IsNullOrEmpty(config.Category) &&
            !config.Category.Equals("None", StringComparison.OrdinalIgnoreCase))
        {
          if (config.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase) &&
              !string.IsNullOrEmpty(config.CustomCategory))
          {
            registeredPiece.Category.Set(config.CustomCategory);
          }
          else if (Enum.TryParse(config.Category, out BuildPieceCategory category))
          {
            registeredPiece.Category.Set(category);
          }
        }

        if (!string.IsNullOrEmpty(config.Tools) &&
            !config.Tools.Equals("None", StringComparison.OrdinalIgnoreCase))
        {
          string[] tools = config.Tools.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
          if (tools.Length > 0)
          {
            // The list is cleared before re-adding, so tools no longer named do not remain.
            registeredPiece.Tool.Tools.Clear();
            foreach (string tool in tools) registeredPiece.Tool.Add(tool);
          }
        }

        if (config.AdminOnly.HasValue) registeredPiece.SpecialProperties.AdminOnly = config.AdminOnly.Value;
      }
    }
  }

  /// <summary>
  /// Maps the enum to the prefab name looked up in ZNetScene.
  /// </summary>
  private static string GetCraftingStationName(CraftingTable table)
  {
    return table switch
    {
      CraftingTable.Workbench => "piece_workbench",
      CraftingTable.Forge => "forge",
      CraftingTable.Cauldron => "piece_cauldron",
      CraftingTable.ArtisanTable => "piece_artisanstation",
      CraftingTable.BlackForge => "blackforge",
      _ => "",
    };
  }

  /// <summary>
  /// A missing file, empty text, a null or empty parse, or an exception all keep the current table.
  /// Only a non-empty parse replaces it.
  /// </summary>
  private static void LoadConfig()
  {
    try
    {
      if (!File.Exists(ConfigFilePath)) return;

      string content = "";
      const int maxRetries = 3;
      // Reads the file up to three times, 100 ms apart, stopping early once the text is longer
      // than 100000 characters. The text from the last read is the one parsed.
      for (int attempt = 0; attempt < maxRetries; attempt++)
      {
        content = File.ReadAllText(ConfigFilePath);
        if (content.Length > 100000) break;
        if (attempt < maxRetries - 1) Thread.Sleep(100);
      }

      if (content.Length == 0) return;

      Dictionary<string, PieceConfig>? loaded = _deserializer.Deserialize<Dictionary<string, PieceConfig>>(content);
      if (loaded != null && loaded.Count > 0)
      {
        _pieceConfigs = loaded;
      }
    }
    catch (Exception e)
    {
      PortalPlaneLogger.LogError($"[Piece.yml] Error loading config: {e.Message}");
      PortalPlaneLogger.LogError($"[Piece.yml] Stack trace: {e.StackTrace}");
    }
  }

  /// <summary>
  /// Writes the formatted text, not the serializer output, so the file on disk keeps its section
  /// headers and inline comments.
  /// </summary>
  private static void SaveConfig()
  {
    try
    {
      if (!Directory.Exists(ConfigFolderPath)) Directory.CreateDirectory(ConfigFolderPath);

      string content = GenerateFormattedYaml();
      // FileMode.Create truncates any existing file, and FileShare.None blocks other opens during
      // the write. Flush(true) asks the OS to commit the bytes to disk before the stream closes.
      using (FileStream fs = new(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
      using (StreamWriter sw = new(fs))
      {
        sw.Write(content);
        sw.Flush();
        fs.Flush(true);
      }

      // Publishes only on a server, and not while a synced update is being handled. Clients, and
      // runs without a ZNet instance, keep the change local.
      if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance != null && ZNet.instance.IsServer())
      {
        string yamlContent = _serializer.Serialize(_pieceConfigs);
        _syncedYamlData.Value = yamlContent;
      }
    }
    catch (Exception e)
    {
      PortalPlaneLogger.LogError($"Error saving piece config: {e.Message}");
    }
  }

  /// <summary>
  /// Pads so the trailing comment starts at a fixed column. For example, "  comfort: 2" (12
  /// characters) gets 88 spaces to reach column 100. Text already at or past the column gets a
  /// single space.
  /// </summary>
  private static string PadToColumn(string text, int column)
  {
    return text.Length < column ? text + new string(' ', column - text.Length) : text + " ";
  }

  /// <summary>
  /// Numbers use the invariant culture, so 1.5 never becomes "1,5". Booleans become lowercase true
  /// or false, and null becomes an empty string.
  /// </summary>
  private static string F(object? value)
  {
    return value switch
    {
      null => "",
      float f => f.ToString(CultureInfo.InvariantCulture),
      double d => d.ToString(CultureInfo.InvariantCulture),
      decimal dec => dec.ToString(CultureInfo.InvariantCulture),
      bool b => b.ToString().ToLower(),
      _ => value.ToString() ?? "",
    };
  }

  /// <summary>
  /// Null is written as false.
  /// </summary>
  private static string FB(bool? value)
  {
    return value?.ToString().ToLower() ?? "false";
  }

  /// <summary>
  /// Null is written as 0; other values use invariant-culture formatting.
  /// </summary>
  private static string FN(float? value)
  {
    return value?.ToString(CultureInfo.InvariantCulture) ?? "0";
  }

  /// <summary>
  /// Builds the on-disk file by hand, one block per prefab sorted by name, each value followed by a
  /// comment padded to column 100. Each "Default:" comment repeats the entry's current value.
  /// </summary>
  private static string GenerateFormattedYaml()
  {
    System.Text.StringBuilder sb = new();

    sb.AppendLine("# ========================================");
    sb.AppendLine("# PortalPlane - Piece Configuration");
    sb.AppendLine("# ========================================");
    sb.AppendLine("# Configure crafting requirements and piece properties");
    sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
    sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
    sb.AppendLine();

    foreach (KeyValuePair<string, PieceConfig> kvp in _pieceConfigs.OrderBy(x => x.Key))
    {
      sb.AppendLine($"{kvp.Key}:");
      PieceConfig cfg = kvp.Value;

      sb.AppendLine("  # ===== DISPLAY =====");
      sb.AppendLine(PadToColumn($"  name: {Quote(cfg.Name)}", 100) + $"# Default: {F(cfg.Name)} | Display name for this piece");
      sb.AppendLine(PadToColumn($"  description: {Quote(cfg.Description)}", 100) + $"# Default: {F(cfg.Description)} | Description for this piece");
      sb.AppendLine();

      sb.AppendLine("  # ===== SPECIAL PROPERTIES =====");
      sb.AppendLine(PadToColumn($"  admin_only: {F(cfg.AdminOnly)}", 100) + $"# Default: {F(cfg.AdminOnly)} | Options: true, false | Only admins can build this piece");
      sb.AppendLine();

      // Comfort is written only when above zero, so a zero comfort is absent from the file.
      if (cfg.Comfort.HasValue && cfg.Comfort.Value > 0)
      {
        sb.AppendLine("  # ===== COMFORT =====");
        sb.AppendLine(PadToColumn($"  comfort: {F(cfg.Comfort)}", 100) + $"# Default: {F(cfg.Comfort)} | Comfort value");
        sb.AppendLine();
      }

      // Wear fields are written only when set. Unset ones stay absent, so on apply the prefab
      // keeps its own value.
      sb.AppendLine("  # ===== WEAR AND TEAR =====");
      if (cfg.Health.HasValue) sb.AppendLine(PadToColumn($"  health: {F(cfg.Health)}", 100) + $"# Default: {F(cfg.Health)} | Piece health");
      if (!string.IsNullOrEmpty(cfg.MaterialType)) sb.AppendLine(PadToColumn($"  material_type: {cfg.MaterialType}", 100) + $"# Default: {cfg.MaterialType} | Options: Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient, BlackMarble | Material type for damage calculation");
      if (cfg.NoRoofWear.HasValue) sb.AppendLine(PadToColumn($"  no_roof_wear: {F(cfg.NoRoofWear)}", 100) + $"# Default: {F(cfg.NoRoofWear)} | Options: true, false | Immune to rain damage when exposed");
      if (cfg.NoSupportWear.HasValue) sb.AppendLine(PadToColumn($"  no_support_wear: {F(cfg.NoSupportWear)}", 100) + $"# Default: {F(cfg.NoSupportWear)} | Options: true, false | Immune to damage from lack of support");
      if (cfg.AshDamageImmune.HasValue) sb.AppendLine(PadToColumn($"  ash_damage_immune: {F(cfg.AshDamageImmune)}", 100) + $"# Default: {F(cfg.AshDamageImmune)} | Options: true, false | Immune to ashlands damage");
      if (cfg.AshDamageResist.HasValue) sb.AppendLine(PadToColumn($"  ash_damage_resist: {F(cfg.AshDamageResist)}", 100) + $"# Default: {F(cfg.AshDamageResist)} | Options: true, false | Resists ashlands damage");
      if (cfg.Burnable.HasValue) sb.AppendLine(PadToColumn($"  burnable: {F(cfg.Burnable)}", 100) + $"# Default: {F(cfg.Burnable)} | Options: true, false | Can catch fire");
      if (cfg.Supports.HasValue) sb.AppendLine(PadToColumn($"  supports: {F(cfg.Supports)}", 100) + $"# Default: {F(cfg.Supports)} | Options: true, false | Provides structural support");
      if (cfg.MinToolTier.HasValue) sb.AppendLine(PadToColumn($"  min_tool_tier: {F(cfg.MinToolTier)}", 100) + $"# Default: {F(cfg.MinToolTier)} | Minimum tool tier required to damage");

      if (cfg.DamageModifiers != null && cfg.DamageModifiers.Count > 0)
      {
        sb.AppendLine(PadToColumn("  damage_modifiers:", 100) + "# Damage Resistances");
        foreach (KeyValuePair<string, string> dm in cfg.DamageModifiers)
        {
          // Each damage type is a key of the damage_modifiers map that the deserializer reads, for
          // example "Fire: Resistant".
          sb.AppendLine(PadToColumn($"    {dm.Key}: {dm.Value}", 100) + $"# Default: {dm.Value} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Damage modifier for {dm.Key}");
        }
      }
      sb.AppendLine();

      sb.AppendLine("  # ===== TOOLS =====");
      // A null tools, category or crafting station is written as Hammer, Misc or Workbench. Once
      // the file is read back, those values are set explicitly and applied.
      sb.AppendLine(PadToColumn($"  tools: {cfg.Tools ?? "Hammer"}", 100) + $"# Default: {cfg.Tools ?? "Hammer"} | Options: Hammer, Hoe, Cultivator, None | Comma-separated list of tools that can build this piece");
      sb.AppendLine();

      sb.AppendLine("  # ===== BUILD CATEGORY =====");
      sb.AppendLine(PadToColumn($"  category: {cfg.Category ?? "Misc"}", 100) + $"# Default: {cfg.Category ?? "Misc"} | Options: Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, All, Custom | Build menu category");
      if (!string.IsNullOrEmpty(cfg.CustomCategory)) sb.AppendLine(PadToColumn($"  custom_category: {cfg.CustomCategory}", 100) + $"# Default: {cfg.CustomCategory} | Custom category name");
      sb.AppendLine();

      sb.AppendLine("  # ===== CRAFTING STATION =====");
      sb.AppendLine(PadToColumn($"  crafting_station: {cfg.CraftingStation ?? "Workbench"}", 100) + $"# Default: {cfg.CraftingStation ?? "Workbench"} | Options: None, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, BlackForge, Custom | Required crafting station to build");
      if (!string.IsNullOrEmpty(cfg.CustomCraftingStation)) sb.AppendLine(PadToColumn($"  custom_crafting_station: {cfg.CustomCraftingStation}", 100) + $"# Default: {cfg.CustomCraftingStation} | Custom crafting station prefab name");
      sb.AppendLine();

      sb.AppendLine("  # ===== CRAFTING REQUIREMENTS =====");
      // A missing or empty list is written as {}, which reads back as an empty map rather than
      // null.
      if (cfg.RequiredItems != null && cfg.RequiredItems.Count > 0)
      {
        sb.AppendLine(PadToColumn("  required_items:", 100) + "# Materials needed to build this piece");
        foreach (KeyValuePair<string, int> item in cfg.RequiredItems) sb.AppendLine(PadToColumn($"    {item.Key}: {item.Value}", 100) + $"# Default: {item.Value} | Amount required");
      }
      else
      {
        sb.AppendLine(PadToColumn("  required_items: {}", 100) + "# Default: {} | Materials needed to build this piece");
      }

      sb.AppendLine();

      // The station extension block is emitted only when extends_station is set.
      if (!string.IsNullOrEmpty(cfg.ExtendsStation))
      {
        sb.AppendLine("  # ===== STATION EXTENSION =====");
        sb.AppendLine(PadToColumn($"  extends_station: {cfg.ExtendsStation}", 100) + $"# Default: {cfg.ExtendsStation} | Options: None, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, BlackForge, Custom | Station this extends");
        if (!string.IsNullOrEmpty(cfg.CustomExtendStation)) sb.AppendLine(PadToColumn($"  custom_extend_station: {cfg.CustomExtendStation}", 100) + $"# Default: {cfg.CustomExtendStation} | Custom station prefab name");
        if (cfg.MaxStationDistance.HasValue) sb.AppendLine(PadToColumn($"  max_station_distance: {F(cfg.MaxStationDistance)}", 100) + $"# Default: {F(cfg.MaxStationDistance)} | Maximum distance from station");
        sb.AppendLine();
      }
    }

    return sb.ToString();
  }

  /// <summary>
  /// Runs when the synced value changes. Empty text, or a parse giving no entries, leaves the table
  /// and the file alone.
  /// </summary>
  private static void OnYamlDataChanged()
  {
    if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value))
      return;

    try
    {
      _isUpdatingFromSync = true;
      Dictionary<string, PieceConfig> loaded = _deserializer.Deserialize<Dictionary<string, PieceConfig>>(_syncedYamlData.Value) ?? new Dictionary<string, PieceConfig>();
      if (loaded.Count == 0) return;

      // Replaces the table and rewrites the local file so it mirrors the received configuration.
      _pieceConfigs = loaded;

      string yamlContent = GenerateFormattedYaml();
      File.WriteAllText(ConfigFilePath, yamlContent);

      // Prefabs are patched only once "_ZoneCtrl" can be found in ZNetScene. Until then, the new
      // table waits for ApplyDeferredConfigs.
      if (ZNetScene.instance?.GetPrefab("_ZoneCtrl") != null)
      {
        ApplyAllConfigs();
        OnConfigReloaded?.Invoke();
      }
    }
    catch (Exception e)
    {
      PortalPlaneLogger.LogError($"Error applying synced piece config: {e.Message}");
    }
    finally
    {
      // Cleared on every exit, including the early return on an empty parse and any exception.
      _isUpdatingFromSync = false;
    }
  }
}
