/*
 * Keeps one PortalConfig per portal prefab name, stores them in a commented YAML file and mirrors
 * them to multiplayer clients through a ServerSync string value. Portal types call RegisterPortal
 * with their defaults. FinalizeAndSave then reads the file, lets file values win, fills each
 * missing property from the registered default, creates the synced value and rewrites the file.
 * ReloadAndApply rereads the file on the server or in single player and pushes plain YAML to
 * clients. OnYamlDataChanged replaces the dictionary from that text and rewrites the local file.
 * Live portals are told to re-read their settings through OnConfigReloaded, raised by
 * ReloadAndApply, OnYamlDataChanged and ApplyDeferredConfigs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PortalPlane.YAML.Utils;
using BepInEx;
using ServerSync;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PortalPlane.YAML
{
    /// <summary>
    /// All state is static and shared across the process, so the dictionary seen by GetPortalConfig
    /// is whichever one the last load, merge or sync put in place.
    /// </summary>
    public static class Portal
    {
        /// <summary>
        /// The folder sits under the BepInEx config path; SaveConfig creates it on first write when
        /// it does not exist yet.
        /// </summary>
        private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "PortalPlane");
        private static readonly string ConfigFileName = "Portals.yml";
        /// <summary>
        /// One file holds every portal: each top-level YAML key is a prefab name and its value is
        /// that portal's settings block.
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(ConfigFolderPath, ConfigFileName);

        /// <summary>
        /// Not readonly because loads and sync updates replace the whole dictionary rather than
        /// editing it. A PortalConfig fetched before a replacement keeps its old values, so holders
        /// should fetch again after OnConfigReloaded.
        /// </summary>
        private static Dictionary<string, PortalConfig> _portalConfigs = new Dictionary<string, PortalConfig>();
        /// <summary>
        /// Names are appended here only on their first registration, in call order, alongside the
        /// dictionary entry.
        /// </summary>
        private static readonly List<string> _registrationOrder = new List<string>();

        // ServerSync for multiplayer synchronization
        private static CustomSyncedValue<string> _syncedYamlData;
        /// <summary>
        /// Raised while a sync value is being assigned or applied; SaveConfig checks it before
        /// pushing YAML to clients. Both places that set it clear it again in a finally block.
        /// </summary>
        private static bool _isUpdatingFromSync = false; // Flag to prevent circular updates
        /// <summary>
        /// Stays null until Initialize runs. Without it FinalizeAndSave skips creating the synced
        /// value, and nothing is broadcast or received.
        /// </summary>
        private static ConfigSync _configSync; // Stored ConfigSync instance

        // YAML serializer/deserializer with underscored naming convention
        private static readonly ISerializer _serializer = YamlHelper.CreateSerializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .Build();

        // Deserializer ignores unknown properties for backward compatibility with old YAML files
        private static readonly IDeserializer _deserializer = YamlHelper.CreateDeserializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();

        
        /// <summary>
        /// Event that fires when YAML config is loaded/reloaded.
        /// Subscribe to this to handle deferred config application (e.g., for portals spawned before config loads).
        /// </summary>
        public static event Action OnConfigReloaded;
        
        /// <summary>
        /// Initialize the Portal YAML config system with ServerSync.
        /// Must be called before any portals are registered.
        /// </summary>
        public static void Initialize(ConfigSync configSync)
        {
            // The file is read in FinalizeAndSave, once every portal has registered, so the
            // registered default of each name reaches the merge there.
            _configSync = configSync;
        }
        
        /// <summary>
        /// Register a portal config - called by each portal type
        /// </summary>
        public static void RegisterPortal(string prefabName, PortalConfig config)
        {
            // The first registration of a name wins; later calls with the same name are ignored
            // and do not replace the stored default. Keys are stored exactly as given, without the
            // "(Clone)" stripping the lookups apply.
            if (!_portalConfigs.ContainsKey(prefabName))
            {
                // Before FinalizeAndSave runs, this entry is the only config for the name. After
                // the merge it may be replaced by the object read from the file.
                _portalConfigs[prefabName] = config;
                _registrationOrder.Add(prefabName);
            }
        }
        
        /// <summary>
        /// Get config for a specific portal
        /// </summary>
        public static PortalConfig GetPortalConfig(string prefabName)
        {
            // Spawned instances carry a "(Clone)" suffix, so "pp_plane(Clone)" is looked up as
            // "pp_plane". Every occurrence of the suffix is removed before surrounding spaces are
            // trimmed. A null name throws here, and an unknown name returns null.
            string cleanPrefabName = prefabName.Replace("(Clone)", "").Trim();
            return _portalConfigs.TryGetValue(cleanPrefabName, out var config) ? config : null;
        }
        
        /// <summary>
        /// Apply deferred configs for portals that were registered after initial load.
        /// Only runs once zones are ready (_ZoneCtrl prefab exists).
        /// </summary>
        public static void ApplyDeferredConfigs()
        {
            // Before the scene exists, or before it holds the _ZoneCtrl prefab, the method returns
            // silently and nothing is raised. Callers can simply call it again later.
            ZNetScene sceneInstance = ZNetScene.instance;
            if (sceneInstance == null || sceneInstance.GetPrefab("_ZoneCtrl") == null)
                return;
            
            // Raises the same event a reload raises, so subscribers apply whatever configs are
            // currently in the dictionary.
            OnConfigReloaded?.Invoke();
        }
        
        /// <summary>
        /// Check if a portal is registered
        /// </summary>
        public static bool HasConfig(string prefabName)
        {
            // Uses the same "(Clone)" stripping as GetPortalConfig, so both answer consistently
            // for a spawned instance name.
            string cleanPrefabName = prefabName.Replace("(Clone)", "").Trim();
            return _portalConfigs.ContainsKey(cleanPrefabName);
        }

        /// <summary>
        /// Called after all portal registrations are complete.
        /// Merges with existing config file, adds new portals, and saves.
        /// </summary>
        public static void FinalizeAndSave()
        {
            // With nothing registered, the method reads no file, sets up no sync and writes
            // nothing.
            if (_portalConfigs.Count > 0)
            {
                // A snapshot of the registered defaults is taken because _portalConfigs is about
                // to be replaced by the file's contents, and the defaults are still needed for the
                // merge below.
                Dictionary<string, PortalConfig> registeredConfigs = new Dictionary<string, PortalConfig>(_portalConfigs);
                if (File.Exists(ConfigFilePath))
                {
                    // When no file exists, the registered defaults stay in place unchanged and are
                    // written out by SaveConfig below.
                    string content = File.ReadAllText(ConfigFilePath);
                    try
                    {
                        // Property names are matched with the underscored convention, so
                        // activation_range fills ActivationRange. Unknown keys are skipped, and
                        // keys missing from the YAML stay null in the resulting object.
                        Dictionary<string, PortalConfig> fileConfigs = _deserializer.Deserialize<Dictionary<string, PortalConfig>>(content);
                        if (fileConfigs != null && fileConfigs.Count > 0)
                        {
                            // From here on, the file's objects are the live configs. Names present
                            // in the file but never registered are kept as they are.
                            _portalConfigs = fileConfigs;
                        }
                        else
                        {
                            // An empty or null parse starts from an empty dictionary, so the merge
                            // below adds every registered default as a new entry.
                            _portalConfigs = new Dictionary<string, PortalConfig>();
                        }
                    }
                    catch (YamlDotNet.Core.YamlException yamlEx)
                    {
                        PortalPlanePlugin.PortalPlaneLogger.LogError("[Portal.yml] YAML PARSE ERROR!");
                        PortalPlanePlugin.PortalPlaneLogger.LogError($"[Portal.yml] File: {ConfigFilePath}");
                        // The location is logged only when the exception carries a positive line
                        // number.
                        if (yamlEx.Start.Line > 0)
                            PortalPlanePlugin.PortalPlaneLogger.LogError($"[Portal.yml] Location: Line {yamlEx.Start.Line}, Column {yamlEx.Start.Column}");
                        PortalPlanePlugin.PortalPlaneLogger.LogError($"[Portal.yml] Error: {yamlEx.Message}");
                        // Returning here skips the synced value and SaveConfig, so a malformed
                        // file is left on disk exactly as written. Memory keeps the registered
                        // defaults.
                        return;
                    }
                    catch (Exception ex)
                    {
                        PortalPlanePlugin.PortalPlaneLogger.LogError("[Portal.yml] Error loading config!");
                        PortalPlanePlugin.PortalPlaneLogger.LogError($"[Portal.yml] File: {ConfigFilePath}");
                        PortalPlanePlugin.PortalPlaneLogger.LogError($"[Portal.yml] Error: {ex.Message}");
                        return;
                    }
                    
                    // A registered name absent from the file is added whole, with its default
                    // object. A name present in both is merged field by field below.
                    foreach (var kvp in registeredConfigs)
                    {
                        if (!_portalConfigs.ContainsKey(kvp.Key))
                        {
                            _portalConfigs[kvp.Key] = kvp.Value;
                        }
                        else
                        {
                            // Each property the file left null takes the registered value, and
                            // each value the file set is kept. Example: the file has
                            // activation_range: 3 and no exit_distance line, so ActivationRange
                            // stays 3 and ExitDistance becomes the registered default.
                            var existing = _portalConfigs[kvp.Key];
                            var registered = kvp.Value;
                            // A new nullable property on PortalConfig needs its own line in this
                            // list; without one, a file that omits it leaves it null even when a
                            // default was registered.
                            existing.ActivationRange ??= registered.ActivationRange;
                            existing.ExitDistance ??= registered.ExitDistance;
                            existing.ReconnectInterval ??= registered.ReconnectInterval;
                            existing.RequiresFuel ??= registered.RequiresFuel;
                            existing.FuelItem ??= registered.FuelItem;
                            existing.FuelConsumptionRate ??= registered.FuelConsumptionRate;
                            existing.FuelConsumptionInterval ??= registered.FuelConsumptionInterval;
                            existing.FuelCapacity ??= registered.FuelCapacity;
                            existing.AllowTames ??= registered.AllowTames;
                            existing.TameTransportRadius ??= registered.TameTransportRadius;
                            // List properties are merged the same way: only a null list is
                            // replaced. A list the YAML gives as [] is not null and so stays
                            // empty.
                            existing.TameWhitelist ??= registered.TameWhitelist;
                            existing.TameBlacklist ??= registered.TameBlacklist;
                            existing.TameFuelCostItem ??= registered.TameFuelCostItem;
                            existing.TameFuelCostAmount ??= registered.TameFuelCostAmount;
                            existing.AllowAllItems ??= registered.AllowAllItems;
                            existing.ItemWhitelist ??= registered.ItemWhitelist;
                            existing.ItemBlacklist ??= registered.ItemBlacklist;
                            existing.TerrainDistanceEnabled ??= registered.TerrainDistanceEnabled;
                            existing.MinHorizontalTerrainDistance ??= registered.MinHorizontalTerrainDistance;
                            existing.MaxHorizontalTerrainDistance ??= registered.MaxHorizontalTerrainDistance;
                            existing.MinVerticalTerrainDistance ??= registered.MinVerticalTerrainDistance;
                            existing.MaxVerticalTerrainDistance ??= registered.MaxVerticalTerrainDistance;
                            existing.PortalDistanceEnabled ??= registered.PortalDistanceEnabled;
                            existing.MinPortalDistance ??= registered.MinPortalDistance;
                            existing.MaxPortalDistance ??= registered.MaxPortalDistance;
                            existing.FacingEnabled ??= registered.FacingEnabled;
                            existing.FacingAngleTolerance ??= registered.FacingAngleTolerance;
                            existing.FacingMode ??= registered.FacingMode;
                            existing.ObstructionEnabled ??= registered.ObstructionEnabled;
                            existing.ObstructionCheckDistance ??= registered.ObstructionCheckDistance;
                            existing.ErrorMessagesEnabled ??= registered.ErrorMessagesEnabled;
                            existing.ErrorMessageInterval ??= registered.ErrorMessageInterval;
                            existing.ColorFeedbackEnabled ??= registered.ColorFeedbackEnabled;
                            existing.ColorUpdateInterval ??= registered.ColorUpdateInterval;
                            existing.PortalColorConnected ??= registered.PortalColorConnected;
                            existing.PortalColorFailed ??= registered.PortalColorFailed;
                            existing.SFXFeedbackEnabled ??= registered.SFXFeedbackEnabled;
                            existing.SFXInterval ??= registered.SFXInterval;
                            existing.PortalSFXSuccess ??= registered.PortalSFXSuccess;
                            existing.PortalSFXFailed ??= registered.PortalSFXFailed;
                            existing.VFXFeedbackEnabled ??= registered.VFXFeedbackEnabled;
                            existing.VFXInterval ??= registered.VFXInterval;
                            existing.PortalVFXSuccess ??= registered.PortalVFXSuccess;
                            existing.PortalVFXFailed ??= registered.PortalVFXFailed;
                            existing.EnableImagePortal ??= registered.EnableImagePortal;
                            existing.ImagePortalDistance ??= registered.ImagePortalDistance;
                            existing.ImagePortalUpdateInterval ??= registered.ImagePortalUpdateInterval;
                            existing.ImagePortalResolution ??= registered.ImagePortalResolution;
                            existing.ImagePortalMaxAngle ??= registered.ImagePortalMaxAngle;
                            existing.ImagePortalAngleStep ??= registered.ImagePortalAngleStep;
                            existing.EnableLivePortal ??= registered.EnableLivePortal;
                            existing.LivePortalDistance ??= registered.LivePortalDistance;
                            existing.LivePortalUpdateRate ??= registered.LivePortalUpdateRate;
                            existing.LivePortalResolution ??= registered.LivePortalResolution;
                            existing.LoadingScreenMode ??= registered.LoadingScreenMode;
                            existing.LoadingScreenMinDuration ??= registered.LoadingScreenMinDuration;
                        }
                    }
                }
                
                // Setup server synchronization for multiplayer
                if (_syncedYamlData == null && _configSync != null)
                {
                    // Initialize with current config
                    string initialYaml = _serializer.Serialize(_portalConfigs);
                    // Seeded with plain serialized YAML, without the formatted comments, under the
                    // "PortalConfigYaml" identifier on the stored ConfigSync. The null check
                    // guarding this block means it is built only once per process.
                    _syncedYamlData = new CustomSyncedValue<string>(_configSync, "PortalConfigYaml", initialYaml);
                    
                    // Listen for changes from server
                    _syncedYamlData.ValueChanged += OnYamlDataChanged;
                }
                
                // Writes the merged result back, so newly registered portals and filled-in
                // defaults show up in the file after the first run.
                SaveConfig();
            }
        }
        
        /// <summary>
        /// Reload and apply configs dynamically (for watcher/API use)
        /// Broadcasts changes to all clients in multiplayer
        /// </summary>
        public static void ReloadAndApply()
        {
            // Only server reloads from disk
            if (ZNet.instance != null && !ZNet.instance.IsServer()) return;
            
            // Reload from disk
            LoadConfig();
            
            // In multiplayer, broadcast changes to all clients
            if (ZNet.instance != null && ZNet.instance.IsServer() && _syncedYamlData != null)
            {
                // Raised only for the assignment below and cleared in the finally block, even if
                // serializing throws.
                _isUpdatingFromSync = true;
                try
                {
                    // Clients receive plain serializer output rather than the commented layout
                    // GenerateFormattedYaml produces.
                    string updatedYaml = _serializer.Serialize(_portalConfigs);
                    // Assigning Value is how ServerSync sends the new text to connected clients.
                    // Those clients run OnYamlDataChanged when it arrives.
                    _syncedYamlData.Value = updatedYaml;
                }
                finally
                {
                    // Cleared here, before the event is raised, so subscribers never observe the
                    // flag set.
                    _isUpdatingFromSync = false;
                }
            }
            
            // Apply configs to all live portal instances
            OnConfigReloaded?.Invoke();
            

            // The success message is logged only after the player has spawned, which keeps startup
            // reloads quiet. The event above fires whether or not LoadConfig succeeded.
            if (PortalPlane.YAML.Utils.Reload.PlayerHasSpawned && !_isUpdatingFromSync)
            {
                PortalPlanePlugin.PortalPlaneLogger.LogInfo("[Portals.yml] ✔ Config reloaded successfully");
            }
        }

        /// <summary>
        /// Load configuration from YAML file
        /// </summary>
        private static void LoadConfig()
        {
            // Any exception is logged and the current dictionary is kept. Unlike FinalizeAndSave,
            // no registered defaults are merged in, so a property deleted from the file comes back
            // as null.
            try
            {
                // A missing file leaves the dictionary untouched.
                if (!File.Exists(ConfigFilePath)) return;
                
                // Starts empty so that the length check after the loop holds even if no read
                // assigns content.
                string content = "";
                int maxRetries = 3;
                int retryDelayMs = 100;
                
                // Up to three reads, sleeping 100 ms between them. A read longer than 80000
                // characters stops the loop at once. Otherwise the last read is kept: a
                // 2000-character file is read three times with two sleeps.
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    content = File.ReadAllText(ConfigFilePath);
                    
                    // If we got reasonable file size, break out
                    if (content.Length > 80000)
                    {
                        break;
                    }
                    
                    if (attempt < maxRetries - 1)
                    {
                        // No sleep follows the final attempt, so the loop adds at most 200 ms.
                        Thread.Sleep(retryDelayMs);
                    }
                }
                
                // An empty file is ignored, leaving the current configs in place.
                if (content.Length == 0) return;
                
                // Parse errors from YamlDotNet land in the catch below, which logs them and keeps
                // the old configs.
                Dictionary<string, PortalConfig> loadedConfigs = _deserializer.Deserialize<Dictionary<string, PortalConfig>>(content);
                
                // Only update if we got valid configs
                if (loadedConfigs != null && loadedConfigs.Count > 0)
                {
                    // The whole dictionary is replaced, so a portal name removed from the file
                    // disappears and GetPortalConfig returns null for it afterwards.
                    _portalConfigs = loadedConfigs;
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged; the caller still raises
                // OnConfigReloaded afterwards.
                PortalPlanePlugin.PortalPlaneLogger.LogError("[Portal.yml] Error loading config: " + ex.Message);
                PortalPlanePlugin.PortalPlaneLogger.LogError("[Portal.yml] Stack trace: " + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Save configuration to YAML file
        /// </summary>
        private static void SaveConfig()
        {
            try
            {
                // Creates the folder on the first save, because File.WriteAllText does not create
                // missing directories.
                if (!Directory.Exists(ConfigFolderPath))
                    Directory.CreateDirectory(ConfigFolderPath);
                
                // Build formatted YAML with inline comments
                string formattedYaml = GenerateFormattedYaml();
                // Overwrites the whole file with the generated layout, so any hand-written
                // comments or reordering are lost on every save.
                File.WriteAllText(ConfigFilePath, formattedYaml);
                
                // Update synced value for other clients (only if on server)
                if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance != null && ZNet.instance.IsServer())
                {
                    // Save unformatted YAML for syncing (comments not needed for clients)
                    string unformattedYaml = _serializer.Serialize(_portalConfigs);
                    // The push happens only on a running server that is not already applying a
                    // sync update. In single player and on clients, saving only writes the local
                    // file.
                    _syncedYamlData.Value = unformattedYaml;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so a failed write neither stops the caller
                // nor pushes any sync value.
                PortalPlanePlugin.PortalPlaneLogger.LogError("Error saving portal config: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Pad string to specific column width for comment alignment
        /// </summary>
        private static string PadToColumn(string text, int column)
        {
            // Pads to a fixed width so the trailing "#" comments line up. Example: a 19-character
            // line padded to column 100 gets 81 spaces, and the comment starts at character 101.
            if (text.Length < column)
                return text + new string(' ', column - text.Length);
            // Text already at or past the column gets a single space, so its comment still stays
            // separated from the value.
            return text + " "; // Minimum 1 space if text is longer than column
        }

        /// <summary>
        /// Format value to YAML using invariant culture
        /// </summary>
        private static string F(object value)
        {
            // Invariant culture keeps the decimal point as "1.5" on locales that would write
            // "1,5", which YAML would not read back as the same number.
            return value switch
            {
                float f => f.ToString(CultureInfo.InvariantCulture),
                double d => d.ToString(CultureInfo.InvariantCulture),
                decimal m => m.ToString(CultureInfo.InvariantCulture),
                bool b => b.ToString().ToLower(),
                _ => value?.ToString() ?? ""
            };
        }
        
        /// <summary>
        /// Format nullable bool to YAML, defaulting to false when null
        /// </summary>
        private static string FB(bool? value) => value?.ToString().ToLower() ?? "false";
        
        /// <summary>
        /// Format nullable float to YAML, defaulting to 0 when null
        /// </summary>
        private static string FN(float? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "0";
        
        /// <summary>
        /// Generate formatted YAML
        /// </summary>
        private static string GenerateFormattedYaml()
        {
            // The file is built line by line rather than serialized, so that each value can sit
            // next to its own comment. The key names written here must match the underscored
            // naming convention for them to load back.
            var sb = new StringBuilder();
            // These header lines are YAML comments, so the deserializer skips them when the file
            // is read back.
            sb.AppendLine("# ========================================");
            sb.AppendLine("# PortalPlane - Portal Configuration");
            sb.AppendLine("# ========================================");
            sb.AppendLine("# Configure portal behavior, restrictions, and feedback");
            sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
            sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
            sb.AppendLine();
            
            // Portals are written sorted by key, not in registration order, so the file layout is
            // stable across runs.
            foreach (var portal in _portalConfigs.OrderBy(x => x.Key))
            {
                // The prefab name becomes the top-level key, and every setting below is indented
                // two spaces under it.
                sb.AppendLine($"{portal.Key}:");
                var cfg = portal.Value;
                
                // General
                sb.AppendLine("  # ===== GENERAL SETTINGS =====");
                // The comment's "Default" shows the current value, not the registered one. FN
                // writes a null as 0, which the next load reads back as a real 0 rather than as a
                // missing value.
                sb.AppendLine(PadToColumn($"  activation_range: {FN(cfg.ActivationRange)}", 100) + $"# Default: {FN(cfg.ActivationRange)} | Distance to activate portal (0 = use game default)");
                sb.AppendLine(PadToColumn($"  exit_distance: {FN(cfg.ExitDistance)}", 100) + $"# Default: {FN(cfg.ExitDistance)} | Distance from exit portal (0 = use game default)");
                sb.AppendLine(PadToColumn($"  reconnect_interval: {FN(cfg.ReconnectInterval)}", 100) + $"# Default: {FN(cfg.ReconnectInterval)} | Seconds between reconnection attempts");
                sb.AppendLine();
                
                // Fuel
                sb.AppendLine("  # ===== FUEL SYSTEM =====");
                // FB writes a null bool as false, so after a reload the field is no longer null
                // and the merge does not replace it.
                sb.AppendLine(PadToColumn($"  requires_fuel: {FB(cfg.RequiresFuel)}", 100) + $"# Default: {FB(cfg.RequiresFuel)} | Options: true, false | Portal requires fuel to stay active");
                // String fields are written raw. A null leaves the value empty after the colon,
                // and YAML reads an empty scalar back as null.
                sb.AppendLine(PadToColumn($"  fuel_item: {cfg.FuelItem}", 100) + $"# Default: {cfg.FuelItem} | Item consumed as fuel (e.g., Coal, Wood)");
                sb.AppendLine(PadToColumn($"  fuel_consumption_rate: {FN(cfg.FuelConsumptionRate)}", 100) + $"# Default: {FN(cfg.FuelConsumptionRate)} | Items consumed per interval");
                sb.AppendLine(PadToColumn($"  fuel_consumption_interval: {FN(cfg.FuelConsumptionInterval)}", 100) + $"# Default: {FN(cfg.FuelConsumptionInterval)} | Seconds between fuel consumption");
                // FuelCapacity is passed to FN as a float; null is written as 0.
                sb.AppendLine(PadToColumn($"  fuel_capacity: {FN(cfg.FuelCapacity)}", 100) + $"# Default: {FN(cfg.FuelCapacity)} | Max fuel items portal can hold");
                sb.AppendLine();
                
                // Tame
                sb.AppendLine("  # ===== TAME TRANSPORT =====");
                sb.AppendLine(PadToColumn($"  allow_tames: {FB(cfg.AllowTames)}", 100) + $"# Default: {FB(cfg.AllowTames)} | Options: true, false | Allow tamed creatures to teleport with player");
                sb.AppendLine(PadToColumn($"  tame_transport_radius: {FN(cfg.TameTransportRadius)}", 100) + $"# Default: {FN(cfg.TameTransportRadius)} | Radius to check for following tames");
                
                // Tame whitelist
                if (cfg.TameWhitelist != null && cfg.TameWhitelist.Count > 0)
                {
                    // A non-empty list is written in block form, one "- name" line per entry,
                    // indented under the key.
                    sb.AppendLine("  tame_whitelist:");
                    foreach (var tame in cfg.TameWhitelist)
                        sb.AppendLine($"    - {tame}");
                }
                else
                {
                    // A null or empty list is written as an inline []. The spacing is hard-coded
                    // so the comment lines up with the padded lines.
                    sb.AppendLine("  tame_whitelist: []                                                                                  # Default: [] (all tames allowed) | Specific creatures allowed to teleport");
                }
                
                // Tame blacklist
                if (cfg.TameBlacklist != null && cfg.TameBlacklist.Count > 0)
                {
                    sb.AppendLine("  tame_blacklist:");
                    foreach (var tame in cfg.TameBlacklist)
                        sb.AppendLine($"    - {tame}");
                }
                else
                {
                    sb.AppendLine("  tame_blacklist: []                                                                                  # Default: [] | Specific creatures blocked from teleporting");
                }
                
                sb.AppendLine(PadToColumn($"  tame_fuel_cost_item: {cfg.TameFuelCostItem}", 100) + $"# Default: {cfg.TameFuelCostItem} | Item consumed per tame teleported (e.g., Coins, Honey)");
                // As with fuel_capacity, a null amount is written as 0.
                sb.AppendLine(PadToColumn($"  tame_fuel_cost_amount: {FN(cfg.TameFuelCostAmount)}", 100) + $"# Default: {FN(cfg.TameFuelCostAmount)} | Amount consumed per tame");
                sb.AppendLine();
                
                // Items
                sb.AppendLine("  # ===== ITEM RESTRICTIONS =====");
                // Unlike the tame lists, the empty item lists below are written with no trailing
                // comment.
                sb.AppendLine(PadToColumn($"  allow_all_items: {FB(cfg.AllowAllItems)}", 100) + $"# Default: {FB(cfg.AllowAllItems)} | Options: true, false | All items can pass through portal");
                
                // Item whitelist
                if (cfg.ItemWhitelist != null && cfg.ItemWhitelist.Count > 0)
                {
                    sb.AppendLine("  item_whitelist:");
                    foreach (var item in cfg.ItemWhitelist)
                        sb.AppendLine($"    - {item}");
                }
                else
                {
                    // An empty list written as [] loads back as an empty list, not as null, so the
                    // registered default will not refill it.
                    sb.AppendLine("  item_whitelist: []");
                }
                
                // Item blacklist
                if (cfg.ItemBlacklist != null && cfg.ItemBlacklist.Count > 0)
                {
                    sb.AppendLine("  item_blacklist:");
                    foreach (var item in cfg.ItemBlacklist)
                        sb.AppendLine($"    - {item}");
                }
                else
                {
                    sb.AppendLine("  item_blacklist: []");
                }
                
                sb.AppendLine();
                
                // Terrain
                sb.AppendLine("  # ===== TERRAIN DISTANCE =====");
                sb.AppendLine(PadToColumn($"  terrain_distance_enabled: {FB(cfg.TerrainDistanceEnabled)}", 100) + $"# Default: {FB(cfg.TerrainDistanceEnabled)} | Options: true, false | Enable terrain distance validation checks");
                sb.AppendLine(PadToColumn($"  min_horizontal_terrain_distance: {FN(cfg.MinHorizontalTerrainDistance)}", 100) + $"# Default: {FN(cfg.MinHorizontalTerrainDistance)} | Minimum horizontal distance from terrain");
                sb.AppendLine(PadToColumn($"  max_horizontal_terrain_distance: {FN(cfg.MaxHorizontalTerrainDistance)}", 100) + $"# Default: {FN(cfg.MaxHorizontalTerrainDistance)} | Maximum horizontal distance from terrain");
                sb.AppendLine(PadToColumn($"  min_vertical_terrain_distance: {FN(cfg.MinVerticalTerrainDistance)}", 100) + $"# Default: {FN(cfg.MinVerticalTerrainDistance)} | Minimum vertical distance from terrain");
                sb.AppendLine(PadToColumn($"  max_vertical_terrain_distance: {FN(cfg.MaxVerticalTerrainDistance)}", 100) + $"# Default: {FN(cfg.MaxVerticalTerrainDistance)} | Maximum vertical distance from terrain");
                sb.AppendLine();
                
                // Portal
                sb.AppendLine("  # ===== PORTAL DISTANCE =====");
                sb.AppendLine(PadToColumn($"  portal_distance_enabled: {FB(cfg.PortalDistanceEnabled)}", 100) + $"# Default: {FB(cfg.PortalDistanceEnabled)} | Options: true, false | Enable portal-to-portal distance validation checks");
                sb.AppendLine(PadToColumn($"  min_portal_distance: {FN(cfg.MinPortalDistance)}", 100) + $"# Default: {FN(cfg.MinPortalDistance)} | Minimum distance between connected portals");
                sb.AppendLine(PadToColumn($"  max_portal_distance: {FN(cfg.MaxPortalDistance)}", 100) + $"# Default: {FN(cfg.MaxPortalDistance)} | Maximum distance between connected portals");
                sb.AppendLine();
                
                // Facing
                sb.AppendLine("  # ===== FACING =====");
                sb.AppendLine(PadToColumn($"  facing_enabled: {FB(cfg.FacingEnabled)}", 100) + $"# Default: {FB(cfg.FacingEnabled)} | Options: true, false | Enable facing direction validation checks");
                sb.AppendLine(PadToColumn($"  facing_angle_tolerance: {FN(cfg.FacingAngleTolerance)}", 100) + $"# Default: {FN(cfg.FacingAngleTolerance)} | Angle tolerance in degrees");
                // The enum or string value is written through its ToString; a null leaves the
                // value empty.
                sb.AppendLine(PadToColumn($"  facing_mode: {cfg.FacingMode}", 100) + $"# Default: {cfg.FacingMode} | Options: FrontToFront, FrontToBack, BackToBack | Required facing direction between portals");
                sb.AppendLine();
                
                // Obstruction
                sb.AppendLine("  # ===== OBSTRUCTION =====");
                sb.AppendLine(PadToColumn($"  obstruction_enabled: {FB(cfg.ObstructionEnabled)}", 100) + $"# Default: {FB(cfg.ObstructionEnabled)} | Options: true, false | Enable obstruction validation checks");
                sb.AppendLine(PadToColumn($"  obstruction_check_distance: {FN(cfg.ObstructionCheckDistance)}", 100) + $"# Default: {FN(cfg.ObstructionCheckDistance)} | Distance to check for obstructions");
                sb.AppendLine();
                
                // Messages
                sb.AppendLine("  # ===== ERROR MESSAGES =====");
                sb.AppendLine(PadToColumn($"  error_messages_enabled: {FB(cfg.ErrorMessagesEnabled)}", 100) + $"# Default: {FB(cfg.ErrorMessagesEnabled)} | Options: true, false | Show error messages to players");
                sb.AppendLine(PadToColumn($"  error_message_interval: {FN(cfg.ErrorMessageInterval)}", 100) + $"# Default: {FN(cfg.ErrorMessageInterval)} | Seconds between error messages");
                sb.AppendLine();
                
                // Color
                sb.AppendLine("  # ===== COLOR FEEDBACK =====");
                sb.AppendLine(PadToColumn($"  color_feedback_enabled: {FB(cfg.ColorFeedbackEnabled)}", 100) + $"# Default: {FB(cfg.ColorFeedbackEnabled)} | Options: true, false | Enable portal color feedback");
                sb.AppendLine(PadToColumn($"  color_update_interval: {FN(cfg.ColorUpdateInterval)}", 100) + $"# Default: {FN(cfg.ColorUpdateInterval)} | Seconds between color updates (0.1-10)");
                // Colour strings go through YamlHelper.Quote, while the comment beside them shows
                // the raw value.
                sb.AppendLine(PadToColumn($"  portal_color_connected: {YamlHelper.Quote(cfg.PortalColorConnected)}", 100) + $"# Default: {cfg.PortalColorConnected} | Color when connected (hex code or color name)");
                sb.AppendLine(PadToColumn($"  portal_color_failed: {YamlHelper.Quote(cfg.PortalColorFailed)}", 100) + $"# Default: {cfg.PortalColorFailed} | Color when connection failed (hex code or color name)");
                sb.AppendLine();
                
                // SFX
                sb.AppendLine("  # ===== SFX =====");
                sb.AppendLine(PadToColumn($"  sfx_feedback_enabled: {FB(cfg.SFXFeedbackEnabled)}", 100) + $"# Default: {FB(cfg.SFXFeedbackEnabled)} | Options: true, false | Enable sound effect feedback");
                sb.AppendLine(PadToColumn($"  sfx_interval: {FN(cfg.SFXInterval)}", 100) + $"# Default: {FN(cfg.SFXInterval)} | Seconds between sound effects (0.1-10)");
                sb.AppendLine(PadToColumn($"  portal_sfx_success: {cfg.PortalSFXSuccess}", 100) + $"# Default: {cfg.PortalSFXSuccess} | SFX prefab name for successful connection");
                sb.AppendLine(PadToColumn($"  portal_sfx_failed: {cfg.PortalSFXFailed}", 100) + $"# Default: {cfg.PortalSFXFailed} | SFX prefab name for failed connection");
                sb.AppendLine();
                
                // VFX
                sb.AppendLine("  # ===== VFX =====");
                sb.AppendLine(PadToColumn($"  vfx_feedback_enabled: {FB(cfg.VFXFeedbackEnabled)}", 100) + $"# Default: {FB(cfg.VFXFeedbackEnabled)} | Options: true, false | Enable visual effect feedback");
                sb.AppendLine(PadToColumn($"  vfx_interval: {FN(cfg.VFXInterval)}", 100) + $"# Default: {FN(cfg.VFXInterval)} | Seconds between visual effects (0.1-10)");
                sb.AppendLine(PadToColumn($"  portal_vfx_success: {cfg.PortalVFXSuccess}", 100) + $"# Default: {cfg.PortalVFXSuccess} | VFX prefab name for successful connection");
                sb.AppendLine(PadToColumn($"  portal_vfx_failed: {cfg.PortalVFXFailed}", 100) + $"# Default: {cfg.PortalVFXFailed} | VFX prefab name for failed connection");
                sb.AppendLine();
                
                // Image & Live Portal settings (only in pp_plane_special)
                if (portal.Key == "pp_plane_special")
                {
                    // These sections are written only for the pp_plane_special key. For every
                    // other portal the fields are left out of the file, so they load back as null
                    // and are filled from the registered defaults.
                    sb.AppendLine("  # ===== IMAGE PORTAL =====");
                    sb.AppendLine(PadToColumn($"  enable_image_portal: {FB(cfg.EnableImagePortal)}", 100) + $"# Default: {FB(cfg.EnableImagePortal)} | Options: true, false | Enable image portal viewing");
                    sb.AppendLine(PadToColumn($"  image_portal_distance: {FN(cfg.ImagePortalDistance)}", 100) + $"# Default: {FN(cfg.ImagePortalDistance)} | Distance to activate image viewing (meters, 1-50)");
                    sb.AppendLine(PadToColumn($"  image_portal_update_interval: {FN(cfg.ImagePortalUpdateInterval)}", 100) + $"# Default: {FN(cfg.ImagePortalUpdateInterval)} | How often to reload cached images (seconds, 1-60)");
                    // The resolution is written with plain ToString rather than FN, so a null
                    // leaves the value empty.
                    sb.AppendLine(PadToColumn($"  image_portal_resolution: {cfg.ImagePortalResolution}", 100) + $"# Default: {cfg.ImagePortalResolution} | Snapshot resolution (256/512/1024)");
                    sb.AppendLine(PadToColumn($"  image_portal_max_angle: {FN(cfg.ImagePortalMaxAngle)}", 100) + $"# Default: {FN(cfg.ImagePortalMaxAngle)} | Max viewing angle for snapshots (degrees, 30-90)");
                    sb.AppendLine(PadToColumn($"  image_portal_angle_step: {FN(cfg.ImagePortalAngleStep)}", 100) + $"# Default: {FN(cfg.ImagePortalAngleStep)} | Angle between snapshots (degrees, 1°=121 snaps, 2°=61 snaps, 5°=25 snaps)");
                    sb.AppendLine();
                    
                    sb.AppendLine("  # ===== LIVE PORTAL =====");
                    sb.AppendLine(PadToColumn($"  enable_live_portal: {FB(cfg.EnableLivePortal)}", 100) + $"# Default: {FB(cfg.EnableLivePortal)} | Options: true, false | Enable live portal viewing");
                    sb.AppendLine(PadToColumn($"  live_portal_distance: {FN(cfg.LivePortalDistance)}", 100) + $"# Default: {FN(cfg.LivePortalDistance)} | Distance to activate live viewing (meters, 1-50)");
                    sb.AppendLine(PadToColumn($"  live_portal_update_rate: {FN(cfg.LivePortalUpdateRate)}", 100) + $"# Default: {FN(cfg.LivePortalUpdateRate)} | How often to check for connection (seconds, 0.1-5)");
                    sb.AppendLine(PadToColumn($"  live_portal_resolution: {cfg.LivePortalResolution}", 100) + $"# Default: {cfg.LivePortalResolution} | Render texture resolution (256/512/1024)");
                    sb.AppendLine();
                }
                
                // Loading Screen
                sb.AppendLine("  # ===== LOADING SCREEN =====");
                // A null mode is written as Vanilla, and the comment always names Vanilla as the
                // default, whatever was registered.
                sb.AppendLine(PadToColumn($"  loading_screen_mode: {cfg.LoadingScreenMode ?? "Vanilla"}", 100) + $"# Default: Vanilla | Options: Vanilla, Images, Videos | Loading screen type during teleportation");
                // Like the other numeric fields, a null minimum duration is written as 0.
                sb.AppendLine(PadToColumn($"  loading_screen_min_duration: {FN(cfg.LoadingScreenMinDuration)}", 100) + $"# Default: {FN(cfg.LoadingScreenMinDuration)} | Minimum seconds to display loading screen (0 = no minimum, useful for slow loading)");
                sb.AppendLine();
            }
            
            // The caller writes this text to disk. Clients receive the plain serializer output
            // instead, never this formatted text.
            return sb.ToString();
        }
        
        /// <summary>
        /// Handle changes from server (called by ServerSync on all clients) 
        /// </summary>
        private static void OnYamlDataChanged()
        {
            // Only apply updates if value is not empty
            if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value))
                return;
                
            // The flag is raised for the whole update. The finally block clears it on every exit,
            // including the early return below.
            try
            {
                // Prevent circular updates while we're actively applying a sync update
                _isUpdatingFromSync = true;
                
                // A null parse result becomes an empty dictionary so the count check below can
                // reject it.
                Dictionary<string, PortalConfig> updatedConfig = _deserializer.Deserialize<Dictionary<string, PortalConfig>>(_syncedYamlData.Value) 
                    ?? new Dictionary<string, PortalConfig>();
                
                // Only apply if we got valid configs
                if (updatedConfig.Count == 0)
                    return;
                
                // The server's dictionary replaces the local one wholesale; local registered
                // defaults are not merged back in.
                _portalConfigs = updatedConfig;
                
                // Regenerate formatted YAML with all comments
                string formattedYaml = GenerateFormattedYaml();
                // The local file is overwritten with the server's values in the formatted layout.
                // This runs on every client that receives the value.
                File.WriteAllText(ConfigFilePath, formattedYaml);
                
                // Notify Portal instances that config has been reloaded
                OnConfigReloaded?.Invoke();
            }
            catch (Exception ex)
            {
                PortalPlanePlugin.PortalPlaneLogger.LogError("Error applying synced portal config: " + ex.Message);
            }
            finally
            {
                // Runs even after the early return or an exception, so the flag never stays set
                // and block later pushes from SaveConfig.
                _isUpdatingFromSync = false;
            }
        }
    }
}
