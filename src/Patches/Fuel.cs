using HarmonyLib;
using PortalPlane.YAML;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PortalPlane.Patches
{
    /// <summary>
    /// Fuel is kept as a cached count in the "PortalPlane_FuelLevel" ZDO int, kept in step with the
    /// fuel items in a Container on the portal.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld))]
    public static class Fuel
    {

        // Check if portal fuel configuration is valid
        public static bool IsFuelSystemValid(PortalConfig config)
        {
            // This gate is shared by all fuel logic. Any false result means fuel is ignored or
            // reported as misconfigured.
            if (config == null || config.RequiresFuel != true)
                return false;

            // Validate required properties
            if (string.IsNullOrEmpty(config.FuelItem))
                return false;

            // Convert to int for comparison
            int rate = (int)config.FuelConsumptionRate.GetValueOrDefault();
            // Fractional values are cut toward zero before the check. Example: an interval of 0.5
            // becomes 0 and is rejected.
            int interval = (int)config.FuelConsumptionInterval.GetValueOrDefault();
            int capacity = config.FuelCapacity.GetValueOrDefault();

            // Ensure reasonable values
            return rate > 0 && interval > 0 && capacity > 0;
        }

        // Sets the cached FuelLevel to the number of fuel items in the container
        public static void SyncContainerToFuelLevel(TeleportWorld portal, PortalConfig config)
        {
            Container container = portal.GetComponent<Container>();
            ZNetView nview = portal.GetComponent<ZNetView>();

            if (container == null || nview == null || !nview.IsValid() || nview.GetZDO() == null)
                return;

            if (string.IsNullOrEmpty(config.FuelItem))
                return;

            // Ensure container inventory is loaded
            if (container.m_inventory == null)
            {
                // Loads from the ZDO when the inventory hasn't been created yet, so the count
                // below isn't taken from a missing inventory.
                container.Load();
            }

            Inventory containerInventory = container.GetInventory();
            if (containerInventory != null)
            {
                // Count current fuel items in container
                int containerFuelCount = 0;
                foreach (ItemDrop.ItemData item in containerInventory.GetAllItems())
                {
                    // Items are matched by drop prefab name against FuelItem. Items with no drop
                    // prefab are never counted.
                    if (item.m_dropPrefab != null && item.m_dropPrefab.name == config.FuelItem)
                    {
                        containerFuelCount += item.m_stack;
                    }
                }

                // Update cached FuelLevel to match actual container contents
                nview.GetZDO().Set("PortalPlane_FuelLevel", containerFuelCount);
            }
        }

        // Setup or initialize container for portal
        public static void SetupFuelContainer(TeleportWorld portal, PortalConfig config)
        {
            Container container = portal.GetComponent<Container>();
            if (container == null)
            {
                // Adds a container at runtime to portals whose prefab has none.
                container = portal.gameObject.AddComponent<Container>();
            }

            // Configure container properties
            int capacity = config.FuelCapacity ?? 10;
            // AddItem_Prefix and the fuel checks find these inventories by this exact name.
            container.m_name = "Portal Fuel";
            // Use smaller width to prevent UI overflow, calculate height to maintain capacity
            container.m_width = Mathf.Min(4, Mathf.CeilToInt(capacity / 2f));
            container.m_height = Mathf.CeilToInt((float)capacity / container.m_width);

            // Initialize FuelLevel if needed
            ZNetView nview = portal.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid() && nview.GetZDO() != null)
            {
                // Check if FuelLevel is not set
                int fuelLevel = nview.GetZDO().GetInt("PortalPlane_FuelLevel", 0);
                // Zero can't be told apart from unset here, so an empty portal is also refilled to
                // capacity. The sync right after then overwrites this with the container count.
                if (fuelLevel == 0)
                {
                    // Initialize FuelLevel to capacity
                    nview.GetZDO().Set("PortalPlane_FuelLevel", capacity);
                }
            }
        
            // Sync FuelLevel to container contents
            SyncContainerToFuelLevel(portal, config);
        }


        /// <summary>
        /// Keyed by portal ZDOID and held in memory only. After a restart each portal consumes
        /// immediately on its first processed update.
        /// </summary>
        private static readonly Dictionary<ZDOID, float> lastFuelConsumptionTime = new Dictionary<ZDOID, float>();
        
        // Process fuel consumption at the configured interval (server-authoritative)
        public static void ProcessFuelConsumption(TeleportWorld portal, ZNetView nview, PortalPlane.YAML.PortalConfig config, ZDOID portalID)
        {
            if (!IsFuelSystemValid(config)) return;

            float time = Time.time;
            float portalInterval = config.FuelConsumptionInterval ?? 300.0f;
            // The first call for a portal always consumes. After that, it consumes at most once
            // per interval in seconds of Time.time.
            bool shouldConsume = !lastFuelConsumptionTime.ContainsKey(portalID) || 
                                time - lastFuelConsumptionTime[portalID] >= portalInterval;

            if (!shouldConsume) return;

            lastFuelConsumptionTime[portalID] = time;

            // Get current fuel level from cache
            int currentLevel = nview.GetZDO().GetInt("PortalPlane_FuelLevel", 0);
            if (currentLevel <= 0) return;
            
            // Decrement fuel level by configured rate
            float fuelConsumptionRate = config.FuelConsumptionRate ?? 1.0f;
            // The rate is cut to an integer and the level is clamped at zero. Example: level 3
            // with rate 5 gives 0. The burnt items are taken out of the container as well, so the
            // next sync counts the same number.
            int newLevel = Mathf.Max(0, currentLevel - (int)fuelConsumptionRate);
            nview.GetZDO().Set("PortalPlane_FuelLevel", newLevel);

            int toBurn = currentLevel - newLevel;
            Inventory inventory = portal.GetComponent<Container>()?.GetInventory();
            foreach (ItemDrop.ItemData item in inventory?.GetAllItems().ToList() ?? new List<ItemDrop.ItemData>())
            {
                if (toBurn <= 0) break;
                if (item.m_dropPrefab == null || item.m_dropPrefab.name != config.FuelItem) continue;
                int burnt = Mathf.Min(toBurn, item.m_stack);
                inventory.RemoveItem(item, burnt);
                toBurn -= burnt;
            }
           
        }
       


        // Interaction with container to add fuel items
        [HarmonyPrefix]
        [HarmonyPatch(nameof(TeleportWorld.Interact))]
        public static bool Interact_Prefix(TeleportWorld __instance, Humanoid human, bool hold, bool alt, ref bool __result)
        {
            //Handle container key
            if (PortalPlane.Registration.Config.FuelContainerKey != null)
            {
                BepInEx.Configuration.KeyboardShortcut keyboardShortcut = PortalPlane.Registration.Config.FuelContainerKey.Value;

                // Fires only on the frame the main key goes down, and only while the portal is
                // being interacted with.
                if (UnityEngine.Input.GetKeyDown(keyboardShortcut.MainKey))
                {
                    bool allModifiersPressed = true;
                    if (keyboardShortcut.Modifiers != null && keyboardShortcut.Modifiers.Any())
                    {
                        foreach (var modifier in keyboardShortcut.Modifiers)
                        {
                            if (!UnityEngine.Input.GetKey(modifier))
                            {
                                allModifiersPressed = false;
                                break;
                            }
                        }
                    }

                    if (allModifiersPressed)
                    {
                        string prefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();
                        PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(prefabName);

                        if (config?.RequiresFuel == true && IsFuelSystemValid(config))
                        {
                            Container container = __instance.GetComponent<Container>();
                            if (container != null)
                            {
                                // Opens the fuel container instead of the portal's normal
                                // interaction. __result=true with false returned marks the
                                // interaction as handled.
                                container.Interact(human, hold, false);
                                __result = true;
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        
        // Adds fuel information to portal hover text (e.g., "100/100 Ember").
        // Displays "Fuel System Misconfigured!" warning when validation fails.
        public static void AddFuelInfoToHoverText(TeleportWorld portal, PortalConfig config, ref string hoverText)
        {
            if (config == null || config.RequiresFuel != true) return;
                 

            // Check if fuel system is properly configured
            if (!IsFuelSystemValid(config))
            {
                hoverText += "\n<color=red>⚠ Fuel System Misconfigured!</color>";
                hoverText += "\n<color=yellow>Required: FuelItem, Rate, Interval, Capacity</color>";
                return;
            }

            ZNetView nview = portal.GetComponent<ZNetView>();
            if (nview == null || nview.GetZDO() == null) return;

            int fuelLevel = nview.GetZDO().GetInt("PortalPlane_FuelLevel", 0);
            int capacity = config.FuelCapacity ?? 10;
            string fuelItem = config.FuelItem ?? "Fuel";

            // Color based on fuel level
            string colorCode = fuelLevel <= 0 ? "red" : (fuelLevel < capacity * 0.3f ? "yellow" : "white");
            hoverText += $"\n<color={colorCode}>Fuel: {fuelLevel}/{capacity} {fuelItem}</color>";
            
            // Add container key info if configured
            if (PortalPlane.Registration.Config.FuelContainerKey != null)
            {
                var keyShortcut = PortalPlane.Registration.Config.FuelContainerKey.Value;
                // Only the first modifier is shown, with its Left/Right prefix stripped, even when
                // the shortcut has more than one.
                string modifierText = keyShortcut.Modifiers.Any() ? keyShortcut.Modifiers.FirstOrDefault().ToString().Replace("Left", "").Replace("Right", "") : "";
                string mainKeyText = keyShortcut.MainKey.ToString();
                string keyText = string.IsNullOrEmpty(modifierText) ? mainKeyText : $"{modifierText}+{mainKeyText}";
                hoverText += $"\n<color=yellow>[{keyText}] Open Fuel Container</color>";
            }
        }
    }

    // Input validation to prevent invalid fuel item insertion into portal fuel containers
    [HarmonyPatch(typeof(Inventory))]
    public static class InventoryFuel
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(Inventory.AddItem), new Type[] { typeof(ItemDrop.ItemData) })]
        public static bool AddItem_Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // Inventories are told apart by name, so any other inventory named "Portal Fuel" also
            // goes through this check.
            if (__instance.m_name != "Portal Fuel") return true;
            
            // Find the portal that owns this inventory
            TeleportWorld portal = null;
            // Scans every portal in the scene on each add into a fuel inventory, to find the one
            // that owns it.
            foreach (TeleportWorld world in UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None))
            {
                Container container = world.GetComponent<Container>();
                if (container != null && container.GetInventory() == __instance)
                {
                    portal = world;
                    break;
                }
            }
            
            if (portal == null) return true;
            
            string prefabName = portal.gameObject.name.Replace("(Clone)", "").Trim();
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(prefabName);
            
            if (config == null || config.RequiresFuel != true || !Fuel.IsFuelSystemValid(config)) return true;
            
            // Check if item is allowed fuel
            string itemName = item.m_dropPrefab?.name ?? "";
            if (itemName != config.FuelItem)
            {
                // Refuses any item that isn't the configured fuel. __result=false with false
                // returned skips the game's AddItem.
                __result = false;
                return false;
            }
            
            // Count current fuel items in container
            int currentFuel = 0;
            foreach (ItemDrop.ItemData invItem in __instance.GetAllItems())
            {
                if (invItem.m_dropPrefab != null && invItem.m_dropPrefab.name == config.FuelItem)
                {
                    currentFuel += invItem.m_stack;
                }
            }
            
            // Calculate remaining capacity
            int maxCapacity = config.FuelCapacity ?? 10;
            // Example: capacity 10 with 7 fuel already stored leaves room for 3.
            int remainingCapacity = maxCapacity - currentFuel;
            
            if (remainingCapacity <= 0)
            {
                __result = false;
                return false;
            }
            
            // Limit stack size to remaining capacity
            if (item.m_stack > remainingCapacity)
            {
                // Only the free amount is added. The rest stays on the incoming stack and the add
                // reports that not all of it went in, so the caller keeps the excess.
                ItemDrop.ItemData part = item.Clone();
                part.m_stack = remainingCapacity;
                __instance.AddItem(part);
                item.m_stack -= remainingCapacity;
                __result = false;
                return false;
            }
            
            return true;
        }

        // Sync container contents to FuelLevel when container contents change through normal UI interactions
        [HarmonyPatch(typeof(Container), "OnContainerChanged")]
        [HarmonyPostfix]
        public static void OnContainerChanged_Postfix(Container __instance)
        {
            TeleportWorld portal = __instance.GetComponent<TeleportWorld>();
            // Only containers that sit on a portal object are synced.
            if (portal == null) return;
            
            string prefabName = portal.gameObject.name.Replace("(Clone)", "").Trim();
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(prefabName);
            
            if (config?.RequiresFuel == true && Fuel.IsFuelSystemValid(config))
            {
                Fuel.SyncContainerToFuelLevel(portal, config);
            }
        }
    }
}
