/*
 * Creates the mod's portal-plane build pieces from one asset bundle and registers each with two
 * configuration stores: Portal for portal behaviour and PortalPlane.YAML.Piece for piece settings.
 * RegisterAll drives the whole process. It records the two vanilla portals, builds 41 BuildPiece
 * objects in five groups, then reads each piece's settings back into a PieceConfig so the piece
 * store starts from the values set here. Portal pieces go into both shared lists, Portals and
 * AllPieces, while the VFX group goes into AllPieces only. After FinalizeAndSave and
 * ReloadAndApply have run on both stores, two handlers push later reloads onto portals and pieces
 * already in the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PieceManager;
using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Registration
{
    /// <summary>
    /// Static registry: every property and list below is process-wide and filled by a single call
    /// to RegisterAll. Nothing here clears them, so a second call would append every piece to
    /// AllPieces and Portals again and subscribe both reload handlers a second time. Callers should
    /// treat RegisterAll as a once-per-process step.
    /// </summary>
    public static class Piece
    {
        /// <summary>
        /// The eleven standard planes, assigned in RegisterStandardPlanes. The null! initializer
        /// only silences nullable warnings: each property really is null until RegisterAll has run,
        /// and the private setter means only this class assigns it.
        /// </summary>
        public static BuildPiece PlaneVertical { get; private set; } = null!;
        public static BuildPiece PlaneHorizontal { get; private set; } = null!;
        public static BuildPiece PlaneArtic { get; private set; } = null!;
        public static BuildPiece PlaneFire { get; private set; } = null!;
        public static BuildPiece PlaneThunderstorm { get; private set; } = null!;
        public static BuildPiece PlanePearl { get; private set; } = null!;
        public static BuildPiece PlanePlasma { get; private set; } = null!;
        public static BuildPiece PlaneSpirit { get; private set; } = null!;
        public static BuildPiece PlaneChaos { get; private set; } = null!;
        public static BuildPiece PlaneDemonic { get; private set; } = null!;
        public static BuildPiece PlaneVoid { get; private set; } = null!;
        
        /// <summary>
        /// The nine permanent variants from RegisterPermanentPlanes. This group has no vertical or
        /// horizontal member, so it is two short of the standard and framed groups.
        /// </summary>
        public static BuildPiece PlaneArticPerm { get; private set; } = null!;
        public static BuildPiece PlaneFirePerm { get; private set; } = null!;
        public static BuildPiece PlaneThunderstormPerm { get; private set; } = null!;
        public static BuildPiece PlanePearlPerm { get; private set; } = null!;
        public static BuildPiece PlanePlasmaPerm { get; private set; } = null!;
        public static BuildPiece PlaneSpiritPerm { get; private set; } = null!;
        public static BuildPiece PlaneChaosPerm { get; private set; } = null!;
        public static BuildPiece PlaneDemonicPerm { get; private set; } = null!;
        public static BuildPiece PlaneVoidPerm { get; private set; } = null!;
        
        /// <summary>
        /// The eleven framed variants from RegisterFramePlanes, matching the standard group one for
        /// one, vertical and horizontal included.
        /// </summary>
        public static BuildPiece PlaneVerticalFrame { get; private set; } = null!;
        public static BuildPiece PlaneHorizontalFrame { get; private set; } = null!;
        public static BuildPiece PlaneArticFrame { get; private set; } = null!;
        public static BuildPiece PlaneFireFrame { get; private set; } = null!;
        public static BuildPiece PlaneThunderstormFrame { get; private set; } = null!;
        public static BuildPiece PlanePearlFrame { get; private set; } = null!;
        public static BuildPiece PlanePlasmaFrame { get; private set; } = null!;
        public static BuildPiece PlaneSpiritFrame { get; private set; } = null!;
        public static BuildPiece PlaneChaosFrame { get; private set; } = null!;
        public static BuildPiece PlaneDemonicFrame { get; private set; } = null!;
        public static BuildPiece PlaneVoidFrame { get; private set; } = null!;
        
        /// <summary>
        /// The only plane whose PortalConfig carries the image-portal and live-portal settings;
        /// assigned in RegisterSpecialPlanes.
        /// </summary>
        public static BuildPiece PlaneSpecial { get; private set; } = null!;
        
        /// <summary>
        /// The nine VFX planes. They go through RegisterPieceOnly, so they get a piece config but
        /// no portal config and never appear in Portals. AllPieces holds them in the order
        /// RegisterVFXPlanes creates them, where Void comes last, not in the declaration order used
        /// here.
        /// </summary>
        public static BuildPiece PlaneArticVFX { get; private set; } = null!;
        public static BuildPiece PlaneFireVFX { get; private set; } = null!;
        public static BuildPiece PlaneThunderstormVFX { get; private set; } = null!;
        public static BuildPiece PlanePearlVFX { get; private set; } = null!;
        public static BuildPiece PlaneVoidVFX { get; private set; } = null!;
        public static BuildPiece PlanePlasmaVFX { get; private set; } = null!;
        public static BuildPiece PlaneSpiritVFX { get; private set; } = null!;
        public static BuildPiece PlaneChaosVFX { get; private set; } = null!;
        public static BuildPiece PlaneDemonicVFX { get; private set; } = null!;

        /// <summary>
        /// Prefabs of every mod portal, in registration order: 32 entries after RegisterAll (11
        /// standard, 9 permanent, 11 framed, 1 special). Vanilla portals and VFX planes are not
        /// added. readonly fixes only the reference; the list itself can still be added to by any
        /// code that sees it.
        /// </summary>
        public static readonly List<GameObject> Portals = new List<GameObject>();
        /// <summary>
        /// Every BuildPiece created here, portals and VFX alike: 41 entries after RegisterAll.
        /// RegisterPiecesWithYaml works from a snapshot of this list to seed the piece config
        /// store, so anything added after that snapshot gets no piece config from this class.
        /// </summary>
        private static readonly List<BuildPiece> AllPieces = new List<BuildPiece>();

        /// <summary>
        /// Entry point. bundleName names the asset bundle that every BuildPiece constructor below
        /// loads its prefab from. Order matters: all five group methods must run before
        /// RegisterPiecesWithYaml, because the ToArray copy taken there decides which pieces get a
        /// piece config. The handlers are subscribed last.
        /// </summary>
        public static void RegisterAll(string bundleName)
        {
            // Assigned before any BuildPiece below is constructed, so every piece made during this
            // call is created while the flag is false.
            PieceManager.BuildPiece.ConfigurationEnabled = false;
            
            // The vanilla portals are handled first and only through the two config stores; they
            // are never added to AllPieces or Portals.
            RegisterVanillaPortals();
            // Each group method assigns its properties and appends to AllPieces. After the five
            // calls AllPieces holds 11 + 9 + 11 + 1 + 9 = 41 pieces: standard planes at indexes 0
            // to 10, permanent 11 to 19, framed 20 to 30, special 31 and VFX 32 to 40.
            RegisterStandardPlanes(bundleName);
            RegisterPermanentPlanes(bundleName);
            RegisterFramePlanes(bundleName);
            RegisterSpecialPlanes(bundleName);
            RegisterVFXPlanes(bundleName);
            
            // Each piece's config is built from the values the group methods have just set. Moving
            // this call earlier would snapshot a shorter or empty list and register fewer or no
            // pieces. Null entries are skipped inside.
            RegisterPiecesWithYaml(AllPieces.ToArray());
            
            // Registration into both stores is complete at this point. Each store then gets
            // FinalizeAndSave followed by ReloadAndApply, the portal store before the piece store.
            Portal.FinalizeAndSave();
            Portal.ReloadAndApply();
            PortalPlane.YAML.Piece.FinalizeAndSave();
            PortalPlane.YAML.Piece.ReloadAndApply();
            
            // Subscribed only after the first ReloadAndApply calls, so anything raised during
            // those calls does not reach these two handlers; they respond only to later reloads.
            Portal.OnConfigReloaded += ApplyPortalConfigsToExistingInstances;
            PortalPlane.YAML.Piece.OnConfigReloaded += ApplyPieceConfigsToExistingInstances;
        }

        /// <summary>
        /// Pushes portal settings onto every TeleportWorld in the loaded scene, vanilla and mod
        /// portals alike, by matching each object's name against the registered config names. Only
        /// three fields are touched: activation range, exit distance and the all-items flag.
        /// </summary>
        private static void ApplyPortalConfigsToExistingInstances()
        {
            // FindObjectsSortMode.None skips sorting. Each portal is handled on its own, so the
            // visit order has no effect on the result.
            TeleportWorld[] portals = UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None);
            foreach (TeleportWorld portal in portals)
            {
                // Instantiated objects carry Unity's "(Clone)" suffix. Removing it and trimming
                // maps "pp_plane_fire(Clone)" to "pp_plane_fire", the prefab name used as the key
                // in RegisterPortal. An object named any other way finds no matching config.
                string portalName = portal.gameObject.name.Replace("(Clone)", "").Trim();
                PortalConfig? config = Portal.GetPortalConfig(portalName);
                // A null result skips the object entirely, leaving all three of its fields as they
                // were.
                if (config != null)
                {
                    // Only positive values override the component. The registered defaults are 0f,
                    // so with them m_activationRange and m_exitDistance keep whatever the prefab
                    // set; a reloaded ActivationRange of 5 would set the range to 5, and a
                    // negative value is ignored like zero.
                    if (config.ActivationRange.HasValue && config.ActivationRange.Value > 0)
                        portal.m_activationRange = config.ActivationRange.Value;
                    if (config.ExitDistance.HasValue && config.ExitDistance.Value > 0)
                        portal.m_exitDistance = config.ExitDistance.Value;
                    // Unlike the two ranges, this field is written for every matched portal: a
                    // null AllowAllItems becomes false, so a config that leaves it unset turns the
                    // flag off even if the prefab had it on.
                    portal.m_allowAllItems = config.AllowAllItems ?? false;
                }
            }
        }

        /// <summary>
        /// Handler for piece config reloads. It applies the configs first, then rebuilds the build
        /// menu state, but only when Hud.instance exists; with no HUD, only the config application
        /// runs.
        /// </summary>
        private static void ApplyPieceConfigsToExistingInstances()
        {
            // Runs before the menu work below, so the category tabs and the player's piece table
            // are rebuilt from the newly applied names and categories.
            PortalPlane.YAML.Piece.ApplyAllConfigsPublic();
            
            if (Hud.instance != null)
            {
                // Raised immediately before CreateCategoryTabs. Both belong to PieceManager's
                // PiecePrefabManager and are used as a pair here to rebuild the category tabs
                // after a reload may have changed a piece's category.
                PieceManager.PiecePrefabManager.CategoryRefreshNeeded = true;
                PieceManager.PiecePrefabManager.CreateCategoryTabs();
                // Both the local player and its current build piece table may be null; either case
                // skips the last step while keeping the tab rebuild.
                if (Player.m_localPlayer != null && Player.m_localPlayer.m_buildPieces != null)
                {
                    // Passes the player's own current piece table back to SetPlaceMode so its
                    // build selection is set up again with the reloaded pieces.
                    Player.m_localPlayer.SetPlaceMode(Player.m_localPlayer.m_buildPieces);
                }
            }
        }

        /// <summary>
        /// Shared by every portal plane. The prefab goes to Portals, the piece to AllPieces, and
        /// the caller's PortalConfig instance is passed as is to the portal store under the
        /// prefab's name, the same name ApplyPortalConfigsToExistingInstances recovers from a
        /// clone.
        /// </summary>
        private static void RegisterPortal(BuildPiece piece, PortalConfig config)
        {
            // The steps run in this order on every call, and all 32 portals are registered before
            // any VFX plane, so for indexes 0 to 31 the prefab in Portals belongs to the piece at
            // the same index in AllPieces.
            Portals.Add(piece.Prefab);
            AllPieces.Add(piece);
            Portal.RegisterPortal(piece.Prefab.name, config);
        }

        /// <summary>
        /// Used only for the VFX planes: they join AllPieces and so receive a piece config in
        /// RegisterPiecesWithYaml, but get no portal config and are not in Portals.
        /// </summary>
        private static void RegisterPieceOnly(BuildPiece piece)
        {
            AllPieces.Add(piece);
        }

        /// <summary>
        /// Registers the game's wooden and stone portals under their prefab names so both stores
        /// hold entries for them. No BuildPiece is made for either, so ExtractPieceConfig never
        /// runs on them; their piece configs are written out here by hand.
        /// </summary>
        private static void RegisterVanillaPortals()
        {
            // ZNetScene.instance may be null when RegisterAll runs. In that case woodPortal and
            // woodPiece both stay null through the ?. chain and no exception is thrown.
            GameObject? woodPortal = ZNetScene.instance?.GetPrefab("portal_wood");
            global::Piece? woodPiece = woodPortal?.GetComponent<global::Piece>();
            // Same values as every mod plane except the special one: zero ranges, which the portal
            // reload handler treats as leave unchanged, a 5f reconnect interval, false for every
            // switch, empty strings and null lists.
            Portal.RegisterPortal("portal_wood", new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });
            // Name and description come from the game's own Piece component when it was found,
            // otherwise empty strings. The recipe, station, category and tool are written here
            // directly and do not depend on the prefab lookup succeeding.
            PortalPlane.YAML.Piece.RegisterVanillaPiece("portal_wood", new PieceConfig
            {
                Name = woodPiece?.m_name ?? "",
                Description = woodPiece?.m_description ?? "",
                CraftingStation = "Workbench",
                Category = "Misc",
                Tools = "Hammer",
                AdminOnly = false,
                RequiredItems = new Dictionary<string, int>
                {
                    { "GreydwarfEye", 10 },
                    { "FineWood", 20 },
                    { "SurtlingCore", 2 }
                }
            });

            // Same lookup for the stone portal; a null scene again yields null here and empty name
            // and description below.
            GameObject? stonePortal = ZNetScene.instance?.GetPrefab("portal_stone");
            global::Piece? stonePiece = stonePortal?.GetComponent<global::Piece>();
            // Identical portal defaults to the wooden portal; the two vanilla entries differ only
            // in their piece recipes.
            Portal.RegisterPortal("portal_stone", new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });
            // Only the recipe differs from the wooden portal: 10 GreydwarfEye stays, while 30
            // Grausten and 2 MoltenCore replace FineWood and SurtlingCore.
            PortalPlane.YAML.Piece.RegisterVanillaPiece("portal_stone", new PieceConfig
            {
                Name = stonePiece?.m_name ?? "",
                Description = stonePiece?.m_description ?? "",
                CraftingStation = "Workbench",
                Category = "Misc",
                Tools = "Hammer",
                AdminOnly = false,
                RequiredItems = new Dictionary<string, int>
                {
                    { "GreydwarfEye", 10 },
                    { "Grausten", 30 },
                    { "MoltenCore", 2 }
                }
            });
        }

        /// <summary>
        /// Builds a PieceConfig for each piece and registers the pair with the piece store, in
        /// array order. RegisterAll passes the 41-entry AllPieces snapshot, so the standard
        /// vertical plane is registered first and the void VFX plane last.
        /// </summary>
        private static void RegisterPiecesWithYaml(params BuildPiece[] pieces)
        {
            foreach (BuildPiece piece in pieces)
            {
                // Null entries are skipped before ExtractPieceConfig would dereference them. The
                // group methods never add null, but params lets any caller pass null entries.
                if (piece == null)
                    continue;

                PieceConfig config = ExtractPieceConfig(piece);
                // The BuildPiece itself is passed along with its extracted config, so the store
                // receives both the live piece object and the starting values read from it.
                PortalPlane.YAML.Piece.RegisterPiece(piece, config);
            }
        }

        /// <summary>
        /// Copies a BuildPiece's current settings into a new PieceConfig. Each source is checked
        /// separately: fields whose source is missing, zero or empty stay at PieceConfig's own
        /// initial values. Only the first crafting station and the first extension station are
        /// read.
        /// </summary>
        private static PieceConfig ExtractPieceConfig(BuildPiece piece)
        {
            PieceConfig config = new PieceConfig();
            // Copied for every piece, from the BuildPiece wrapper rather than from the prefab, so
            // it is set even when the prefab checks below fail.
            config.AdminOnly = piece.SpecialProperties.AdminOnly;

            // Prefab may be null. Then this block and the WearNTear block below are both skipped,
            // and only the wrapper's stations, recipe, category, tools and extension are copied.
            global::Piece? pieceComponent = piece.Prefab?.GetComponent<global::Piece>();
            if (pieceComponent != null)
            {
                config.Name = pieceComponent.m_name;
                config.Description = pieceComponent.m_description;
                // Comfort is copied only when positive. A prefab with 0 comfort leaves
                // config.Comfort at its initial value instead of writing 0 into it.
                if (pieceComponent.m_comfort > 0)
                    config.Comfort = pieceComponent.m_comfort;
            }

            // Structural values come from WearNTear. A prefab without that component contributes
            // no health, material, wear, fire or damage settings, and DamageModifiers is never
            // assigned.
            WearNTear? wearNTear = piece.Prefab?.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                config.Health = wearNTear.m_health;
                // The material enum is stored as its name text, so the config holds it as a
                // string.
                config.MaterialType = wearNTear.m_materialType.ToString();
                config.NoRoofWear = wearNTear.m_noRoofWear;
                config.NoSupportWear = wearNTear.m_noSupportWear;
                config.AshDamageImmune = wearNTear.m_ashDamageImmune;
                config.AshDamageResist = wearNTear.m_ashDamageResist;
                config.Burnable = wearNTear.m_burnable;
                config.Supports = wearNTear.m_supports;
                config.MinToolTier = wearNTear.m_minToolTier;

                // Created fresh for each piece that has WearNTear, so a piece whose ten damage
                // values are all zero gets an empty dictionary, not null.
                config.DamageModifiers = new Dictionary<string, string>();
                // Each damage type is written only when its value is nonzero, as its ToString()
                // text under a fixed key. A prefab where only fire and frost are nonzero ends up
                // with exactly the "Fire" and "Frost" keys.
                if (wearNTear.m_damages.m_blunt != 0)
                    config.DamageModifiers["Blunt"] = wearNTear.m_damages.m_blunt.ToString();
                if (wearNTear.m_damages.m_slash != 0)
                    config.DamageModifiers["Slash"] = wearNTear.m_damages.m_slash.ToString();
                if (wearNTear.m_damages.m_pierce != 0)
                    config.DamageModifiers["Pierce"] = wearNTear.m_damages.m_pierce.ToString();
                if (wearNTear.m_damages.m_chop != 0)
                    config.DamageModifiers["Chop"] = wearNTear.m_damages.m_chop.ToString();
                if (wearNTear.m_damages.m_pickaxe != 0)
                    config.DamageModifiers["Pickaxe"] = wearNTear.m_damages.m_pickaxe.ToString();
                if (wearNTear.m_damages.m_fire != 0)
                    config.DamageModifiers["Fire"] = wearNTear.m_damages.m_fire.ToString();
                if (wearNTear.m_damages.m_frost != 0)
                    config.DamageModifiers["Frost"] = wearNTear.m_damages.m_frost.ToString();
                if (wearNTear.m_damages.m_lightning != 0)
                    config.DamageModifiers["Lightning"] = wearNTear.m_damages.m_lightning.ToString();
                if (wearNTear.m_damages.m_poison != 0)
                    config.DamageModifiers["Poison"] = wearNTear.m_damages.m_poison.ToString();
                // Spirit is the last of the ten fields checked; any damage field not listed in
                // this sequence is not copied into the config.
                if (wearNTear.m_damages.m_spirit != 0)
                    config.DamageModifiers["Spirit"] = wearNTear.m_damages.m_spirit.ToString();
            }

            // Only the first crafting station is copied; a piece with two stations records just
            // the first. With no stations, CraftingStation and CustomCraftingStation keep their
            // initial values.
            if (piece.Crafting.Stations.Count > 0)
            {
                CraftingStationConfig stationConfig = piece.Crafting.Stations.First();
                // A custom table counts only when it has a non-empty name. Table Custom with
                // custom "forge_x" gives CraftingStation "Custom" and CustomCraftingStation
                // "forge_x"; Table Custom with an empty name falls to the else branch, which
                // stores the enum name and sets no CustomCraftingStation.
                if (stationConfig.Table == CraftingTable.Custom && !string.IsNullOrEmpty(stationConfig.custom))
                {
                    config.CraftingStation = "Custom";
                    config.CustomCraftingStation = stationConfig.custom;
                }
                else
                {
                    // Built-in tables are stored by their enum name text.
                    config.CraftingStation = stationConfig.Table.ToString();
                }
            }

            // Keyed by item name, so if the same item is listed twice the later amount overwrites
            // the earlier one. For every plane here the result is GreydwarfEye 10, FineWood 20 and
            // SurtlingCore 2. Only name and amount are copied; the third argument passed to
            // RequiredItems.Add is not carried over.
            config.RequiredItems = new Dictionary<string, int>();
            foreach (Requirement req in piece.RequiredItems.Requirements)
            {
                config.RequiredItems[req.itemName] = req.amount;
            }

            // A Custom category is stored as the marker "Custom" plus its name: a Custom category
            // named "Portals" gives Category "Custom" and CustomCategory "Portals". Unlike the
            // station checks, an empty custom name is still treated as custom here.
            if (piece.Category.Category == BuildPieceCategory.Custom)
            {
                config.Category = "Custom";
                config.CustomCategory = piece.Category.custom;
            }
            else
            {
                config.Category = piece.Category.Category.ToString();
            }

            // All tools are joined into one comma-separated string; two tools A and B become "A,
            // B", and a single tool is stored alone with no separator.
            if (piece.Tool.Tools.Count > 0)
            {
                config.Tools = string.Join(", ", piece.Tool.Tools);
            }
            else
            {
                // With no tools listed, the config falls back to "Hammer", so Tools is always
                // assigned by this method.
                config.Tools = "Hammer";
            }

            // Station extension is copied like the crafting station: first entry only, and a
            // Custom table needs a non-empty name to be stored as "Custom".
            if (piece.Extension.ExtensionStations.Count > 0)
            {
                ExtensionConfig extensionConfig = piece.Extension.ExtensionStations.First();
                if (extensionConfig.Table == CraftingTable.Custom && !string.IsNullOrEmpty(extensionConfig.custom))
                {
                    config.ExtendsStation = "Custom";
                    config.CustomExtendStation = extensionConfig.custom;
                }
                else
                {
                    config.ExtendsStation = extensionConfig.Table.ToString();
                }
                // Copied after either branch, so a custom extension with an empty name still keeps
                // its distance.
                config.MaxStationDistance = extensionConfig.maxStationDistance;
            }

            return config;
        }

        /// <summary>
        /// Creates the eleven base planes. Each gets English text only, the same three-item recipe,
        /// the "Portals" category and its own default PortalConfig, then lands at AllPieces and
        /// Portals indexes 0 to 10 in the order below.
        /// </summary>
        private static void RegisterStandardPlanes(string bundleName)
        {
            // Loads prefab "pp_plane_vertical" from the bundle named by bundleName. The portal
            // config key is taken from the loaded prefab's name in RegisterPortal, not from this
            // string.
            PlaneVertical = new BuildPiece(bundleName, "pp_plane_vertical");
            PlaneVertical.Name.English("Portal Plane Vertical");
            PlaneVertical.Description.English("A vertical portal plane");
            // Recipe lines are added one at a time in this order; ExtractPieceConfig later reads
            // them back as name and amount pairs.
            PlaneVertical.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVertical.RequiredItems.Add("FineWood", 20, true);
            PlaneVertical.RequiredItems.Add("SurtlingCore", 2, true);
            // Category.Set takes a string here; how the piece stores it decides which branch of
            // ExtractPieceConfig's category check applies.
            PlaneVertical.Category.Set("Portals");
            // First portal registered: Portals[0] and AllPieces[0]. The initializer creates a
            // separate PortalConfig object for this piece alone, so editing another plane's block
            // leaves this one untouched.
            RegisterPortal(PlaneVertical, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Horizontal plane, prefab "pp_plane_horizontal"; its text, recipe and category lines
            // match the vertical plane's.
            PlaneHorizontal = new BuildPiece(bundleName, "pp_plane_horizontal");
            PlaneHorizontal.Name.English("Portal Plane Horizontal");
            PlaneHorizontal.Description.English("A horizontal portal plane");
            PlaneHorizontal.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneHorizontal.RequiredItems.Add("FineWood", 20, true);
            PlaneHorizontal.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneHorizontal.Category.Set("Portals");
            // Portals[1] and AllPieces[1]. With ActivationRange and ExitDistance at 0f, the portal
            // reload handler leaves this plane's prefab ranges in place until a reloaded config
            // supplies positive values.
            RegisterPortal(PlaneHorizontal, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Artic plane, prefab "pp_plane_artic"; the English description spells the word
            // "arctic" while the name and prefab keep "Artic".
            PlaneArtic = new BuildPiece(bundleName, "pp_plane_artic");
            PlaneArtic.Name.English("Portal Plane Artic");
            PlaneArtic.Description.English("An arctic portal plane");
            PlaneArtic.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneArtic.RequiredItems.Add("FineWood", 20, true);
            PlaneArtic.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneArtic.Category.Set("Portals");
            // Portals[2] and AllPieces[2]. AllowAllItems false here matches what the portal reload
            // handler writes when a reloaded config leaves the flag null.
            RegisterPortal(PlaneArtic, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Fire plane, prefab "pp_plane_fire", the name the portal reload handler recovers from
            // "pp_plane_fire(Clone)".
            PlaneFire = new BuildPiece(bundleName, "pp_plane_fire");
            PlaneFire.Name.English("Portal Plane Fire");
            PlaneFire.Description.English("A fire portal plane");
            PlaneFire.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneFire.RequiredItems.Add("FineWood", 20, true);
            PlaneFire.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneFire.Category.Set("Portals");
            // Portals[3] and AllPieces[3], with the same default values as the planes before it.
            RegisterPortal(PlaneFire, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Thunderstorm plane, prefab "pp_plane_thunderstorm"; only the English name and
            // description are set, no other languages.
            PlaneThunderstorm = new BuildPiece(bundleName, "pp_plane_thunderstorm");
            PlaneThunderstorm.Name.English("Portal Plane Thunderstorm");
            PlaneThunderstorm.Description.English("A thunderstorm portal plane");
            PlaneThunderstorm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneThunderstorm.RequiredItems.Add("FineWood", 20, true);
            PlaneThunderstorm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneThunderstorm.Category.Set("Portals");
            // Portals[4] and AllPieces[4]. ReconnectInterval 5f is the only nonzero number in this
            // default config.
            RegisterPortal(PlaneThunderstorm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Pearl plane, prefab "pp_plane_pearl"; its recipe is the same GreydwarfEye, FineWood
            // and SurtlingCore set used by every plane in this file.
            PlanePearl = new BuildPiece(bundleName, "pp_plane_pearl");
            PlanePearl.Name.English("Portal Plane Pearl");
            PlanePearl.Description.English("A Pearl portal plane");
            PlanePearl.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePearl.RequiredItems.Add("FineWood", 20, true);
            PlanePearl.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePearl.Category.Set("Portals");
            // Portals[5] and AllPieces[5]. The lists and filters left null or empty here are
            // stored as given; nothing in this class fills them in later.
            RegisterPortal(PlanePearl, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Plasma plane, prefab "pp_plane_plasma".
            PlanePlasma = new BuildPiece(bundleName, "pp_plane_plasma");
            PlanePlasma.Name.English("Portal Plane Plasma");
            PlanePlasma.Description.English("A plasma portal plane");
            PlanePlasma.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePlasma.RequiredItems.Add("FineWood", 20, true);
            PlanePlasma.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePlasma.Category.Set("Portals");
            // Portals[6] and AllPieces[6], sixth index of the base group.
            RegisterPortal(PlanePlasma, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Spirit plane, prefab "pp_plane_spirit"; assigned to the PlaneSpirit property before
            // registration so the property is set even if a later registration step throws.
            PlaneSpirit = new BuildPiece(bundleName, "pp_plane_spirit");
            PlaneSpirit.Name.English("Portal Plane Spirit");
            PlaneSpirit.Description.English("A spirit portal plane");
            PlaneSpirit.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneSpirit.RequiredItems.Add("FineWood", 20, true);
            PlaneSpirit.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneSpirit.Category.Set("Portals");
            // Portals[7] and AllPieces[7].
            RegisterPortal(PlaneSpirit, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Chaos plane, prefab "pp_plane_chaos".
            PlaneChaos = new BuildPiece(bundleName, "pp_plane_chaos");
            PlaneChaos.Name.English("Portal Plane Chaos");
            PlaneChaos.Description.English("A chaos portal plane");
            PlaneChaos.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneChaos.RequiredItems.Add("FineWood", 20, true);
            PlaneChaos.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneChaos.Category.Set("Portals");
            // Portals[8] and AllPieces[8]; every switch in the config is false, matching the other
            // base planes.
            RegisterPortal(PlaneChaos, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Demonic plane, prefab "pp_plane_demonic".
            PlaneDemonic = new BuildPiece(bundleName, "pp_plane_demonic");
            PlaneDemonic.Name.English("Portal Plane Demonic");
            PlaneDemonic.Description.English("A demonic portal plane");
            PlaneDemonic.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneDemonic.RequiredItems.Add("FineWood", 20, true);
            PlaneDemonic.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneDemonic.Category.Set("Portals");
            // Portals[9] and AllPieces[9].
            RegisterPortal(PlaneDemonic, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Void plane, the last of the base group, prefab "pp_plane_void".
            PlaneVoid = new BuildPiece(bundleName, "pp_plane_void");
            PlaneVoid.Name.English("Portal Plane Void");
            PlaneVoid.Description.English("A void portal plane");
            PlaneVoid.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVoid.RequiredItems.Add("FineWood", 20, true);
            PlaneVoid.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneVoid.Category.Set("Portals");
            // Portals[10] and AllPieces[10]; after this call both lists hold exactly the eleven
            // base planes.
            RegisterPortal(PlaneVoid, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });
        }

        /// <summary>
        /// Creates the nine permanent planes, each loading a prefab whose name ends in "_perm".
        /// They use the same text pattern, recipe, category and portal defaults as the base planes
        /// and take indexes 11 to 19 in both Portals and AllPieces.
        /// </summary>
        private static void RegisterPermanentPlanes(string bundleName)
        {
            // Prefab "pp_plane_artic_perm"; the "_perm" suffix keeps its portal config key
            // separate from the base artic plane's.
            PlaneArticPerm = new BuildPiece(bundleName, "pp_plane_artic_perm");
            PlaneArticPerm.Name.English("Portal Plane Artic Permanent");
            PlaneArticPerm.Description.English("A permanent arctic portal plane");
            PlaneArticPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneArticPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneArticPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneArticPerm.Category.Set("Portals");
            // Portals[11] and AllPieces[11], first of the permanent group.
            RegisterPortal(PlaneArticPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_fire_perm".
            PlaneFirePerm = new BuildPiece(bundleName, "pp_plane_fire_perm");
            PlaneFirePerm.Name.English("Portal Plane Fire Permanent");
            PlaneFirePerm.Description.English("A permanent fire portal plane");
            PlaneFirePerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneFirePerm.RequiredItems.Add("FineWood", 20, true);
            PlaneFirePerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneFirePerm.Category.Set("Portals");
            // Portals[12] and AllPieces[12].
            RegisterPortal(PlaneFirePerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_thunderstorm_perm".
            PlaneThunderstormPerm = new BuildPiece(bundleName, "pp_plane_thunderstorm_perm");
            PlaneThunderstormPerm.Name.English("Portal Plane Thunderstorm Permanent");
            PlaneThunderstormPerm.Description.English("A permanent thunderstorm portal plane");
            PlaneThunderstormPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneThunderstormPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneThunderstormPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneThunderstormPerm.Category.Set("Portals");
            // Portals[13] and AllPieces[13]; the config values repeat the base group's defaults
            // field for field.
            RegisterPortal(PlaneThunderstormPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_pearl_perm"; the description capitalises "Pearl" as the base pearl
            // plane does, which affects only the displayed text.
            PlanePearlPerm = new BuildPiece(bundleName, "pp_plane_pearl_perm");
            PlanePearlPerm.Name.English("Portal Plane Pearl Permanent");
            PlanePearlPerm.Description.English("A permanent Pearl portal plane");
            PlanePearlPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePearlPerm.RequiredItems.Add("FineWood", 20, true);
            PlanePearlPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePearlPerm.Category.Set("Portals");
            // Portals[14] and AllPieces[14].
            RegisterPortal(PlanePearlPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_plasma_perm".
            PlanePlasmaPerm = new BuildPiece(bundleName, "pp_plane_plasma_perm");
            PlanePlasmaPerm.Name.English("Portal Plane Plasma Permanent");
            PlanePlasmaPerm.Description.English("A permanent plasma portal plane");
            PlanePlasmaPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePlasmaPerm.RequiredItems.Add("FineWood", 20, true);
            PlanePlasmaPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePlasmaPerm.Category.Set("Portals");
            // Portals[15] and AllPieces[15].
            RegisterPortal(PlanePlasmaPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_spirit_perm".
            PlaneSpiritPerm = new BuildPiece(bundleName, "pp_plane_spirit_perm");
            PlaneSpiritPerm.Name.English("Portal Plane Spirit Permanent");
            PlaneSpiritPerm.Description.English("A permanent spirit portal plane");
            PlaneSpiritPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneSpiritPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneSpiritPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneSpiritPerm.Category.Set("Portals");
            // Portals[16] and AllPieces[16].
            RegisterPortal(PlaneSpiritPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_chaos_perm".
            PlaneChaosPerm = new BuildPiece(bundleName, "pp_plane_chaos_perm");
            PlaneChaosPerm.Name.English("Portal Plane Chaos Permanent");
            PlaneChaosPerm.Description.English("A permanent chaos portal plane");
            PlaneChaosPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneChaosPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneChaosPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneChaosPerm.Category.Set("Portals");
            // Portals[17] and AllPieces[17].
            RegisterPortal(PlaneChaosPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_demonic_perm".
            PlaneDemonicPerm = new BuildPiece(bundleName, "pp_plane_demonic_perm");
            PlaneDemonicPerm.Name.English("Portal Plane Demonic Permanent");
            PlaneDemonicPerm.Description.English("A permanent demonic portal plane");
            PlaneDemonicPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneDemonicPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneDemonicPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneDemonicPerm.Category.Set("Portals");
            // Portals[18] and AllPieces[18].
            RegisterPortal(PlaneDemonicPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_void_perm", the last permanent plane.
            PlaneVoidPerm = new BuildPiece(bundleName, "pp_plane_void_perm");
            PlaneVoidPerm.Name.English("Portal Plane Void Permanent");
            PlaneVoidPerm.Description.English("A permanent void portal plane");
            PlaneVoidPerm.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVoidPerm.RequiredItems.Add("FineWood", 20, true);
            PlaneVoidPerm.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneVoidPerm.Category.Set("Portals");
            // Portals[19] and AllPieces[19]; both lists now hold 20 entries.
            RegisterPortal(PlaneVoidPerm, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });
        }

        /// <summary>
        /// Creates the eleven framed planes, each loading a prefab ending in "_frame", one for
        /// every base plane including vertical and horizontal. They take indexes 20 to 30 in both
        /// Portals and AllPieces, with the same recipe and portal defaults as the other groups.
        /// </summary>
        private static void RegisterFramePlanes(string bundleName)
        {
            // Prefab "pp_plane_vertical_frame", the framed counterpart of the base vertical plane,
            // with its own config key.
            PlaneVerticalFrame = new BuildPiece(bundleName, "pp_plane_vertical_frame");
            PlaneVerticalFrame.Name.English("Portal Plane Vertical Frame");
            PlaneVerticalFrame.Description.English("A framed vertical portal plane");
            PlaneVerticalFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVerticalFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneVerticalFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneVerticalFrame.Category.Set("Portals");
            // Portals[20] and AllPieces[20], first of the framed group.
            RegisterPortal(PlaneVerticalFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_horizontal_frame".
            PlaneHorizontalFrame = new BuildPiece(bundleName, "pp_plane_horizontal_frame");
            PlaneHorizontalFrame.Name.English("Portal Plane Horizontal Frame");
            PlaneHorizontalFrame.Description.English("A framed horizontal portal plane");
            PlaneHorizontalFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneHorizontalFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneHorizontalFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneHorizontalFrame.Category.Set("Portals");
            // Portals[21] and AllPieces[21].
            RegisterPortal(PlaneHorizontalFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_artic_frame".
            PlaneArticFrame = new BuildPiece(bundleName, "pp_plane_artic_frame");
            PlaneArticFrame.Name.English("Portal Plane Artic Frame");
            PlaneArticFrame.Description.English("A framed arctic portal plane");
            PlaneArticFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneArticFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneArticFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneArticFrame.Category.Set("Portals");
            // Portals[22] and AllPieces[22].
            RegisterPortal(PlaneArticFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_fire_frame".
            PlaneFireFrame = new BuildPiece(bundleName, "pp_plane_fire_frame");
            PlaneFireFrame.Name.English("Portal Plane Fire Frame");
            PlaneFireFrame.Description.English("A framed fire portal plane");
            PlaneFireFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneFireFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneFireFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneFireFrame.Category.Set("Portals");
            // Portals[23] and AllPieces[23].
            RegisterPortal(PlaneFireFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_thunderstorm_frame".
            PlaneThunderstormFrame = new BuildPiece(bundleName, "pp_plane_thunderstorm_frame");
            PlaneThunderstormFrame.Name.English("Portal Plane Thunderstorm Frame");
            PlaneThunderstormFrame.Description.English("A framed thunderstorm portal plane");
            PlaneThunderstormFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneThunderstormFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneThunderstormFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneThunderstormFrame.Category.Set("Portals");
            // Portals[24] and AllPieces[24].
            RegisterPortal(PlaneThunderstormFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_pearl_frame"; unlike the base and permanent pearl planes, this
            // description writes "pearl" in lower case.
            PlanePearlFrame = new BuildPiece(bundleName, "pp_plane_pearl_frame");
            PlanePearlFrame.Name.English("Portal Plane Pearl Frame");
            PlanePearlFrame.Description.English("A framed pearl portal plane");
            PlanePearlFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePearlFrame.RequiredItems.Add("FineWood", 20, true);
            PlanePearlFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePearlFrame.Category.Set("Portals");
            // Portals[25] and AllPieces[25].
            RegisterPortal(PlanePearlFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_plasma_frame".
            PlanePlasmaFrame = new BuildPiece(bundleName, "pp_plane_plasma_frame");
            PlanePlasmaFrame.Name.English("Portal Plane Plasma Frame");
            PlanePlasmaFrame.Description.English("A framed plasma portal plane");
            PlanePlasmaFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePlasmaFrame.RequiredItems.Add("FineWood", 20, true);
            PlanePlasmaFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePlasmaFrame.Category.Set("Portals");
            // Portals[26] and AllPieces[26].
            RegisterPortal(PlanePlasmaFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_spirit_frame".
            PlaneSpiritFrame = new BuildPiece(bundleName, "pp_plane_spirit_frame");
            PlaneSpiritFrame.Name.English("Portal Plane Spirit Frame");
            PlaneSpiritFrame.Description.English("A framed spirit portal plane");
            PlaneSpiritFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneSpiritFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneSpiritFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneSpiritFrame.Category.Set("Portals");
            // Portals[27] and AllPieces[27].
            RegisterPortal(PlaneSpiritFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_chaos_frame".
            PlaneChaosFrame = new BuildPiece(bundleName, "pp_plane_chaos_frame");
            PlaneChaosFrame.Name.English("Portal Plane Chaos Frame");
            PlaneChaosFrame.Description.English("A framed chaos portal plane");
            PlaneChaosFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneChaosFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneChaosFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneChaosFrame.Category.Set("Portals");
            // Portals[28] and AllPieces[28].
            RegisterPortal(PlaneChaosFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_demonic_frame".
            PlaneDemonicFrame = new BuildPiece(bundleName, "pp_plane_demonic_frame");
            PlaneDemonicFrame.Name.English("Portal Plane Demonic Frame");
            PlaneDemonicFrame.Description.English("A framed demonic portal plane");
            PlaneDemonicFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneDemonicFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneDemonicFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneDemonicFrame.Category.Set("Portals");
            // Portals[29] and AllPieces[29].
            RegisterPortal(PlaneDemonicFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });

            // Prefab "pp_plane_void_frame", the last framed plane.
            PlaneVoidFrame = new BuildPiece(bundleName, "pp_plane_void_frame");
            PlaneVoidFrame.Name.English("Portal Plane Void Frame");
            PlaneVoidFrame.Description.English("A framed void portal plane");
            PlaneVoidFrame.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVoidFrame.RequiredItems.Add("FineWood", 20, true);
            PlaneVoidFrame.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneVoidFrame.Category.Set("Portals");
            // Portals[30] and AllPieces[30]; both lists now hold 31 entries.
            RegisterPortal(PlaneVoidFrame, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                RequiresFuel = false,
                FuelItem = "",
                FuelConsumptionRate = 0f,
                FuelConsumptionInterval = 0f,
                FuelCapacity = 0,
                AllowTames = false,
                TameTransportRadius = 0f,
                TameWhitelist = null,
                TameBlacklist = null,
                TameFuelCostItem = "",
                TameFuelCostAmount = 0,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = ""
            });
        }

        /// <summary>
        /// Creates the single special plane, the last portal registered, at index 31 in both
        /// Portals and AllPieces. After this call Portals is complete at 32 entries.
        /// </summary>
        private static void RegisterSpecialPlanes(string bundleName)
        {
            // Prefab "pp_plane_special"; its text, recipe and category lines match the other
            // planes, and only its portal config differs.
            PlaneSpecial = new BuildPiece(bundleName, "pp_plane_special");
            PlaneSpecial.Name.English("Portal Plane Special");
            PlaneSpecial.Description.English("A special portal plane with advanced features");
            PlaneSpecial.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneSpecial.RequiredItems.Add("FineWood", 20, true);
            PlaneSpecial.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneSpecial.Category.Set("Portals");
            // This initializer leaves out the fuel and tame fields, so they keep whatever
            // PortalConfig gives them by default, while every other plane sets them explicitly. It
            // is the only config here with image-portal and live-portal values: image portal
            // enabled with 15f, 1f, 512, 60f and 2f, and live-portal values 10f, 1f and 512 stored
            // alongside EnableLivePortal = false.
            RegisterPortal(PlaneSpecial, new PortalConfig
            {
                ActivationRange = 0f,
                ExitDistance = 0f,
                ReconnectInterval = 5f,
                AllowAllItems = false,
                ItemWhitelist = null,
                ItemBlacklist = null,
                TerrainDistanceEnabled = false,
                MinHorizontalTerrainDistance = 0f,
                MaxHorizontalTerrainDistance = 0f,
                MinVerticalTerrainDistance = 0f,
                MaxVerticalTerrainDistance = 0f,
                PortalDistanceEnabled = false,
                MinPortalDistance = 0f,
                MaxPortalDistance = 0f,
                FacingEnabled = false,
                FacingAngleTolerance = 0f,
                FacingMode = "",
                ObstructionEnabled = false,
                ObstructionCheckDistance = 0f,
                ErrorMessagesEnabled = false,
                ErrorMessageInterval = 0f,
                ColorFeedbackEnabled = false,
                ColorUpdateInterval = 0f,
                PortalColorConnected = "",
                PortalColorFailed = "",
                SFXFeedbackEnabled = false,
                SFXInterval = 0f,
                PortalSFXSuccess = "",
                PortalSFXFailed = "",
                VFXFeedbackEnabled = false,
                VFXInterval = 0f,
                PortalVFXSuccess = "",
                PortalVFXFailed = "",
                EnableImagePortal = true,
                ImagePortalDistance = 15f,
                ImagePortalUpdateInterval = 1f,
                ImagePortalResolution = 512,
                ImagePortalMaxAngle = 60f,
                ImagePortalAngleStep = 2f,
                EnableLivePortal = false,
                LivePortalDistance = 10f,
                LivePortalUpdateRate = 1f,
                LivePortalResolution = 512
            });
        }

        /// <summary>
        /// Creates the nine VFX planes, each loading a prefab ending in "_vfx". They share the
        /// recipe and category of the portal planes but go through RegisterPieceOnly, taking
        /// AllPieces indexes 32 to 40 and no place in Portals or the portal store.
        /// </summary>
        private static void RegisterVFXPlanes(string bundleName)
        {
            // Prefab "pp_plane_artic_vfx", AllPieces[32]. With no portal config,
            // ApplyPortalConfigsToExistingInstances finds nothing under this name.
            PlaneArticVFX = new BuildPiece(bundleName, "pp_plane_artic_vfx");
            PlaneArticVFX.Name.English("Portal Plane Artic VFX");
            PlaneArticVFX.Description.English("A VFX arctic portal plane");
            PlaneArticVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneArticVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneArticVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneArticVFX.Category.Set("Portals");
            // Adds the piece to AllPieces only; RegisterPiecesWithYaml will still extract and
            // register a PieceConfig for it.
            RegisterPieceOnly(PlaneArticVFX);

            // Prefab "pp_plane_fire_vfx", AllPieces[33].
            PlaneFireVFX = new BuildPiece(bundleName, "pp_plane_fire_vfx");
            PlaneFireVFX.Name.English("Portal Plane Fire VFX");
            PlaneFireVFX.Description.English("A VFX fire portal plane");
            PlaneFireVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneFireVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneFireVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneFireVFX.Category.Set("Portals");
            RegisterPieceOnly(PlaneFireVFX);

            // Prefab "pp_plane_thunderstorm_vfx", AllPieces[34].
            PlaneThunderstormVFX = new BuildPiece(bundleName, "pp_plane_thunderstorm_vfx");
            PlaneThunderstormVFX.Name.English("Portal Plane Thunderstorm VFX");
            PlaneThunderstormVFX.Description.English("A VFX thunderstorm portal plane");
            PlaneThunderstormVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneThunderstormVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneThunderstormVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneThunderstormVFX.Category.Set("Portals");
            RegisterPieceOnly(PlaneThunderstormVFX);

            // Prefab "pp_plane_pearl_vfx", AllPieces[35].
            PlanePearlVFX = new BuildPiece(bundleName, "pp_plane_pearl_vfx");
            PlanePearlVFX.Name.English("Portal Plane Pearl VFX");
            PlanePearlVFX.Description.English("A VFX pearl portal plane");
            PlanePearlVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePearlVFX.RequiredItems.Add("FineWood", 20, true);
            PlanePearlVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePearlVFX.Category.Set("Portals");
            RegisterPieceOnly(PlanePearlVFX);

            // Prefab "pp_plane_plasma_vfx", AllPieces[36].
            PlanePlasmaVFX = new BuildPiece(bundleName, "pp_plane_plasma_vfx");
            PlanePlasmaVFX.Name.English("Portal Plane Plasma VFX");
            PlanePlasmaVFX.Description.English("A VFX plasma portal plane");
            PlanePlasmaVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlanePlasmaVFX.RequiredItems.Add("FineWood", 20, true);
            PlanePlasmaVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlanePlasmaVFX.Category.Set("Portals");
            RegisterPieceOnly(PlanePlasmaVFX);

            // Prefab "pp_plane_spirit_vfx", AllPieces[37].
            PlaneSpiritVFX = new BuildPiece(bundleName, "pp_plane_spirit_vfx");
            PlaneSpiritVFX.Name.English("Portal Plane Spirit VFX");
            PlaneSpiritVFX.Description.English("A VFX spirit portal plane");
            PlaneSpiritVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneSpiritVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneSpiritVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneSpiritVFX.Category.Set("Portals");
            RegisterPieceOnly(PlaneSpiritVFX);

            // Prefab "pp_plane_chaos_vfx", AllPieces[38].
            PlaneChaosVFX = new BuildPiece(bundleName, "pp_plane_chaos_vfx");
            PlaneChaosVFX.Name.English("Portal Plane Chaos VFX");
            PlaneChaosVFX.Description.English("A VFX chaos portal plane");
            PlaneChaosVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneChaosVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneChaosVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneChaosVFX.Category.Set("Portals");
            RegisterPieceOnly(PlaneChaosVFX);

            // Prefab "pp_plane_demonic_vfx", AllPieces[39].
            PlaneDemonicVFX = new BuildPiece(bundleName, "pp_plane_demonic_vfx");
            PlaneDemonicVFX.Name.English("Portal Plane Demonic VFX");
            PlaneDemonicVFX.Description.English("A VFX demonic portal plane");
            PlaneDemonicVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneDemonicVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneDemonicVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneDemonicVFX.Category.Set("Portals");
            RegisterPieceOnly(PlaneDemonicVFX);

            // Prefab "pp_plane_void_vfx", AllPieces[40], the last piece created. Its property is
            // declared between the pearl and plasma VFX planes but registered last.
            PlaneVoidVFX = new BuildPiece(bundleName, "pp_plane_void_vfx");
            PlaneVoidVFX.Name.English("Portal Plane Void VFX");
            PlaneVoidVFX.Description.English("A VFX void portal plane");
            PlaneVoidVFX.RequiredItems.Add("GreydwarfEye", 10, true);
            PlaneVoidVFX.RequiredItems.Add("FineWood", 20, true);
            PlaneVoidVFX.RequiredItems.Add("SurtlingCore", 2, true);
            PlaneVoidVFX.Category.Set("Portals");
            // After this call AllPieces holds all 41 pieces, ready for the snapshot RegisterAll
            // takes next.
            RegisterPieceOnly(PlaneVoidVFX);
        }
    }
}
