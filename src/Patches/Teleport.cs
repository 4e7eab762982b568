using BepInEx.Configuration;
using HarmonyLib;
using PortalPlane.YAML;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace PortalPlane.Patches
{
    /// <summary>
    /// Harmony patch class for TeleportWorld. The five per-portal caches are keyed by ZDOID and are
    /// never pruned here, so entries stay until the process ends.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld))]
    public static class Teleport
    {
        // Cache for error message cycling per portal
        private static readonly Dictionary<ZDOID, int> errorCycleIndex = new Dictionary<ZDOID, int>();

        // Cache for color animation per portal
        private static readonly Dictionary<ZDOID, float> lastColorUpdateTime = new Dictionary<ZDOID, float>();

        // Cache for SFX per portal
        private static readonly Dictionary<ZDOID, float> lastSFXTime = new Dictionary<ZDOID, float>();

        // Cache for VFX per portal
        private static readonly Dictionary<ZDOID, float> lastVFXTime = new Dictionary<ZDOID, float>();

        // Cache for error message timing per portal
        private static readonly Dictionary<ZDOID, float> lastMessageTime = new Dictionary<ZDOID, float>();

        /// <summary>
        /// Runs once per portal instance and applies per-type YAML settings. It also registers the
        /// effect RPCs that UpdatePortal_Visual_Postfix invokes. A portal without a valid ZNetView
        /// here gets no handlers, so effects sent to it are dropped.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        public static void Awake_Postfix(TeleportWorld __instance)
        {
            // Get portal prefab name to look up in YAML config
            string portalPrefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();

            // Look up portal configuration by prefab name
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(portalPrefabName);

            // Apply individual config properties to TeleportWorld if they exist in config
            if (config != null)
            {
                // A missing or non-positive value keeps the prefab's own range, so zero can't be
                // used to disable activation.
                if (config.ActivationRange > 0)
                {
                    __instance.m_activationRange = config.ActivationRange.Value;
                }

                if (config.ExitDistance > 0)
                {
                    __instance.m_exitDistance = config.ExitDistance.Value;
                }

                // Only true is applied. A false or missing value leaves the prefab default, so
                // config can't switch item restrictions back on for a prefab that allows all
                // items.
                if (config.AllowAllItems == true)
                {
                    __instance.m_allowAllItems = true;
                }
            }

            // Register RPCs for visual effects
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                // The handlers capture __instance, so each registration is bound to this exact
                // portal object.
                nview.Register<string>("PortalPlane_SpawnSFX", (sender, sfxName) => RPC_SpawnSFX(__instance, sender, sfxName));
                nview.Register<string>("PortalPlane_SpawnVFX", (sender, vfxName) => RPC_SpawnVFX(__instance, sender, vfxName));
            }
        
            // Setup fuel system if configured
            if (config?.RequiresFuel == true && Fuel.IsFuelSystemValid(config))
            {
                // Adds or configures the container before any fuel sync runs, because
                // SyncContainerToFuelLevel returns early when no Container is attached.
                Fuel.SetupFuelContainer(__instance, config);
            }
        }

        /// <summary>
        /// Returning false skips the game's own Teleport, and no teleport happens. Checks run in
        /// this order: network state, link, fuel config, carried items, then tames.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(nameof(Teleport))]
        public static bool Teleport_Prefix(TeleportWorld __instance, Player player)
        {

            // Get the portal's ZNetView
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || nview.GetZDO() == null)
            {
                // Without a valid ZDO the link can't be resolved, so the teleport is refused
                // rather than left to the game.
                return false;
            }

            ZDOID connectionZDOID = nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);

            if (connectionZDOID == ZDOID.None)
            {
                // An unlinked portal is handed to the game's own logic unchanged.
                return true;
            }

            global::ZDO receivingPortalZDO = ZDOMan.instance.GetZDO(connectionZDOID);

            if (receivingPortalZDO == null)
            {
                // The target ZDO isn't loaded locally yet, so it is requested and this attempt is
                // refused. A later attempt can succeed once the ZDO arrives.
                ZDOMan.instance.RequestZDO(connectionZDOID);
                return false;
            }

            // Get portal prefab name for YAML config lookup
            string portalPrefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();
            // The lookup key is the GameObject name minus "(Clone)". UpdatePortal_Postfix looks
            // the name up by prefab hash instead, so the two must resolve to the same config key.
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(portalPrefabName);

            // Check fuel setup validity and sufficiency
            if (config?.RequiresFuel == true)
            {
                // Check fuel setup validity
                if (!Fuel.IsFuelSystemValid(config))
                {
                    // Only config validity is checked here. An empty fuel level is enforced
                    // elsewhere, by UpdatePortal_Postfix cutting the link.
                    player.Message(MessageHud.MessageType.Center, "<color=red>Portal fuel system is misconfigured!</color>");
                    return false;
                }
            }
            
            if (config != null && config.AllowAllItems != true)
            {
                // A null config skips this check and the game's own item rules apply.
                if (!WhiteBlackList.IsPlayerTeleportable(player, config))
                {           
                    string blockedItemName = WhiteBlackList.GetBlockedItemName(player, config);
                    player.Message(MessageHud.MessageType.Center, "$msg_noteleport (" + blockedItemName + ")");
                    return false;
                }
            }

            // Handle tame transportation using transport method if enabled for this portal
            if (config != null && config.AllowTames == true)
            {
                // Runs last, so tames are only handled after every other check has passed. A false
                // result blocks the player's own teleport too.
                if (!Transport.TryTransportTames(__instance, player, config))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates portal connections with environmental validation and error gating.
        /// HarmonyPostfix on UpdatePortal that validates portal conditions and blocks invalid connections.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("UpdatePortal")]
        public static void UpdatePortal_Postfix(TeleportWorld __instance)
        {
            // Get portal ZDO information
            ZNetView sourceNView = __instance.GetComponent<ZNetView>();
            // Unlike the other patches, IsValid is not checked here; only the ZDO's presence is.
            if (sourceNView == null || sourceNView.GetZDO() == null) return;

            ZDOID sourcePortalID = sourceNView.GetZDO().m_uid;
            ZDOID targetPortalID = sourceNView.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
            if (targetPortalID == ZDOID.None) return;

            global::ZDO targetPortalZDO = ZDOMan.instance.GetZDO(targetPortalID);
            if (targetPortalZDO == null)
            {
                // Same deferred load as in Teleport_Prefix: request the target ZDO and try again
                // on a later update.
                ZDOMan.instance.RequestZDO(targetPortalID);
                return;
            }

            // Early prefab guard - check if prefab types match before evaluation
            string sourceTag = sourceNView.GetZDO().GetString(ZDOVars.s_tag, "");
            // An empty tag on either side skips this guard, so only two non-empty, differing tags
            // unlink the pair.
            string targetTag = targetPortalZDO.GetString(ZDOVars.s_tag, "");

            // Graceful skip for incompatible prefabs
            if (!string.IsNullOrEmpty(sourceTag) && !string.IsNullOrEmpty(targetTag) && sourceTag != targetTag)
            {
                // Clear invalid connections without generating error messages
                sourceNView.GetZDO().UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                // Both ends are cleared so neither portal keeps a one-sided link to the other.
                targetPortalZDO.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                return; // Skip all error processing
            }

            // Get portal prefab name for YAML config lookup
            int prefabHash = sourceNView.GetZDO().GetPrefab();
            // If the scene or prefab is missing, the name becomes "" and config may come back
            // null. Every config use below is null-guarded.
            string portalPrefabName = ZNetScene.instance?.GetPrefab(prefabHash)?.name ?? "";
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(portalPrefabName);

            // Monitor and update fuel container if server and fuel requirements are configured
            if (ZNet.instance != null && ZNet.instance.IsServer() && config != null && config.RequiresFuel == true)
            {
                // Sync container to current fuel level (handles external fuel modifications)
                Fuel.SyncContainerToFuelLevel(__instance, config);
                
                // Decrement fuel level and update cached fuel level
                Fuel.ProcessFuelConsumption(__instance, sourceNView, config, sourcePortalID);
            }

            // Get portal data for validation
            Vector3 sourcePos = sourceNView.GetZDO().GetPosition();
            Vector3 targetPos = targetPortalZDO.GetPosition();
            Quaternion sourceRot = sourceNView.GetZDO().GetRotation();
            Quaternion targetRot = targetPortalZDO.GetRotation();
            
            // Get target prefab for tag validation
            int targetPrefabHash = targetPortalZDO.GetPrefab();
            string targetPrefabName = ZNetScene.instance?.GetPrefab(targetPrefabHash)?.name ?? "";

            // Run validation conditions
            var validationErrors = PortalPlane.Core.Validator.GetAllValidationErrors(
                sourcePos, sourceRot, portalPrefabName,
                targetPos, targetRot, targetPrefabName
            );

            // Check fuel requirements and add fuel errors
            if (config?.RequiresFuel == true && Fuel.IsFuelSystemValid(config))
            {
                int fuelLevel = sourceNView.GetZDO().GetInt("PortalPlane_FuelLevel", 0);
                if (fuelLevel <= 0)
                {
                    // Validator errors and fuel errors share one list, so any of them cuts the
                    // link below.
                    validationErrors.Add(new PortalPlane.Core.Validator.ValidationError(
                        PortalPlane.Core.Validator.ErrorType.FuelRequired,
                        "Portal out of fuel"
                    ));
                }
            }

            PortalPlane.YAML.PortalConfig targetConfig = PortalPlane.YAML.Portal.GetPortalConfig(targetPrefabName);
            if (targetConfig?.RequiresFuel == true && Fuel.IsFuelSystemValid(targetConfig))
            {
                int fuelLevel = targetPortalZDO.GetInt("PortalPlane_FuelLevel", 0);
                if (fuelLevel <= 0)
                {
                    validationErrors.Add(new PortalPlane.Core.Validator.ValidationError(
                        PortalPlane.Core.Validator.ErrorType.FuelRequired,
                        "Target portal out of fuel"
                    ));
                }
            }

            // Handle validation results
            if (validationErrors.Count > 0)
            {
                // Clear the connection if any validation fails
                sourceNView.GetZDO().UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                // Unlinking both sides means the next update returns early at the targetPortalID
                // check. Errors stored below stay until some later valid update overwrites them.
                targetPortalZDO.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
            }

            // Update error display and persistence
            if (validationErrors.Count > 0)
            {
                // Store errors in ZDO for persistence
                string errorString = SerializeErrors(validationErrors);
                // The same message string goes on both ZDOs so hover text shows it on either end.
                sourceNView.GetZDO().Set("PortalPlane_Errors", errorString);
                // Also store on target portal
                if (targetPortalZDO != null)
                {
                    targetPortalZDO.Set("PortalPlane_Errors", errorString);
                }

                // Show persistent error messages to nearby players
                if (config?.ErrorMessagesEnabled == true)
                {
                    float currentTime = Time.time;
                    // With no config, the interval falls back to 5 seconds. Example: an update at
                    // t=12 after a message at t=8 stays silent.
                    float errorInterval = config?.ErrorMessageInterval ?? 5.0f;

                    if (!lastMessageTime.ContainsKey(sourcePortalID) ||
                        currentTime - lastMessageTime[sourcePortalID] >= errorInterval)
                    {
                        lastMessageTime[sourcePortalID] = currentTime;

                        // Only the single closest player within 10 units gets the message.
                        Player nearbyPlayer = Player.GetClosestPlayer(__instance.transform.position, 10f);
                        if (nearbyPlayer != null)
                        {
                            if (!errorCycleIndex.ContainsKey(sourcePortalID))
                                errorCycleIndex[sourcePortalID] = 0;

                            // The modulo keeps the index in range when the error count shrinks
                            // between updates. Example: stored index 4 with 3 errors shows error
                            // 1.
                            int currentIndex = errorCycleIndex[sourcePortalID] % validationErrors.Count;
                            string currentError = GetErrorMessage(validationErrors[currentIndex]);

                            nearbyPlayer.Message(MessageHud.MessageType.Center, $"<color=red>{currentError}</color>");

                            // Advances so repeated messages rotate through all current errors
                            // instead of repeating the first.
                            errorCycleIndex[sourcePortalID] = (currentIndex + 1) % validationErrors.Count;
                        }
                    }
                }
            }
            else
            {
                // Clear errors when portal becomes valid
                sourceNView.GetZDO().Set("PortalPlane_Errors", "");
                if (targetPortalZDO != null)
                {
                    targetPortalZDO.Set("PortalPlane_Errors", "");
                }

                // Clear from cache
                errorCycleIndex.Remove(sourcePortalID);
                // The target's entry is removed too, since a pair becomes valid together.
                errorCycleIndex.Remove(targetPortalID);
            }
        }
        
        // Helper method to serialize errors for ZDO storage
        private static string SerializeErrors(List<PortalPlane.Core.Validator.ValidationError> errors)
        {
            if (errors == null || errors.Count == 0) return "";
            // Messages are joined with '|'. A message that contains '|' splits into extra entries
            // on read.
            return string.Join("|", errors.Select(e => e.Message));
        }

        // Helper method to deserialize errors from ZDO
        private static List<string> DeserializeErrors(string errorString)
        {
            if (string.IsNullOrEmpty(errorString)) return new List<string>();
            // This is the inverse of SerializeErrors. An empty string yields an empty list, not a
            // list with one empty entry.
            return errorString.Split('|').ToList();
        }

        // Public API methods for error management

        /// <summary>
        /// Get stored errors from a portal's ZDO
        /// </summary>
        public static List<string> GetPortalErrors(ZNetView nview)
        {
            // Returns null, not an empty list, for no data. Callers must check for null.
            if (nview == null || nview.GetZDO() == null) return null;
            string errorString = nview.GetZDO().GetString("PortalPlane_Errors", "");
            if (string.IsNullOrEmpty(errorString)) return null;
            return DeserializeErrors(errorString);
        }

        /// <summary>
        /// Check if portal has errors
        /// </summary>
        public static bool HasPortalError(ZNetView nview)
        {
            if (nview == null || nview.GetZDO() == null) return false;
            string errorString = nview.GetZDO().GetString("PortalPlane_Errors", "");
            return !string.IsNullOrEmpty(errorString);
        }

        /// <summary>
        /// Set portal error state
        /// </summary>
        public static void SetPortalErrors(global::ZDO zdo, List<PortalPlane.Core.Validator.ValidationError> errors)
        {
            if (zdo == null) return;
            string errorString = SerializeErrors(errors);
            // An empty or null list stores "", which HasPortalError reads as no error.
            zdo.Set("PortalPlane_Errors", errorString);
        }

        /// <summary>
        /// Clear portal error state
        /// </summary>
        public static void ClearPortalErrors(global::ZDO zdo)
        {
            if (zdo == null) return;
            zdo.Set("PortalPlane_Errors", "");
        }

        // Helper method used by UpdatePortal_Postfix
        private static string GetErrorMessage(PortalPlane.Core.Validator.ValidationError error)
        {
            return error.Message;
        }

        // Adds fuel information and stored portal errors to the portal's hover text.
        // HarmonyPostfix that appends to existing hover text content.
        [HarmonyPostfix]
        [HarmonyPatch("GetHoverText")]
        public static void GetHoverText_Postfix(TeleportWorld __instance, ref string __result)
        {
            // Get portal network view
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Fuel and error lines are appended after the game's own hover text.
            if (nview == null || nview.GetZDO() == null) return;

            // Get portal config
            string prefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(prefabName);

            // Add fuel information using the centralized Fuel manager
            if (config != null)
            {
                PortalPlane.Patches.Fuel.AddFuelInfoToHoverText(__instance, config, ref __result);
            }

            // Add portal error messages
            List<string> portalErrors = GetPortalErrors(nview);
            if (portalErrors != null && portalErrors.Count > 0)
            {
                foreach (string error in portalErrors)
                {
                    // One red line is added per stored error, in stored order.
                    __result += $"\n<color=red>⚠ {error}</color>";
                }
            }
        }

        /// <summary>
        /// This is a second postfix on UpdatePortal, separate from the validation one. It reads the
        /// stored error string rather than the current validation result, so it can trail by one
        /// update.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("UpdatePortal")]
        public static void UpdatePortal_Visual_Postfix(TeleportWorld __instance)
        {
            // Get portal prefab name
            string prefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();

            // Only affect the wood and stone portals
            if (prefabName != "portal_wood" && prefabName != "portal_stone")
                return;

            // Get portal network view
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || nview.GetZDO() == null) return;

            ZDOID portalID = nview.GetZDO().m_uid;

            // Check if portal has stored errors
            bool hasErrors = HasPortalError(nview);


            // Get color configuration from YAML
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(prefabName);
            // A missing or malformed colour string gives null, and the recolouring step is
            // skipped.
            Color? connectedColor = ParseColor(config?.PortalColorConnected ?? "");
            Color? failedColor = ParseColor(config?.PortalColorFailed ?? "");

            // Choose color based on stored errors
            Color? targetColor = hasErrors ? failedColor : connectedColor;

            float currentTime = Time.time;
            bool colorFeedbackEnabled = config?.ColorFeedbackEnabled ?? false;
            float colorInterval = config?.ColorUpdateInterval ?? 1.0f;

            // Apply color effects only when interval has passed
            if (colorFeedbackEnabled && targetColor.HasValue && (
                prefabName.ToLower() == "portal_wood" || prefabName.ToLower() == "portal_stone"))
            {
                // The recolour is throttled per portal. Between updates the material keeps its
                // last colour, so the pulse is sampled only once per interval.
                if (!lastColorUpdateTime.ContainsKey(portalID) ||
                    currentTime - lastColorUpdateTime[portalID] >= colorInterval)
                {
                    lastColorUpdateTime[portalID] = currentTime;

                    Renderer[] renderers = __instance.GetComponentsInChildren<Renderer>();
                    foreach (Renderer renderer in renderers)
                    {
                        // Renderer.materials returns per-renderer material instances, so the tint
                        // doesn't spread to other portals sharing the material.
                        Material[] materials = renderer.materials;
                        foreach (Material mat in materials)
                        {
                            // Target only runes mesh
                            if (mat.name.Contains("PortalRunes"))
                            {
                                // Add pulsing effect for failed portals
                                float pulseIntensity = hasErrors ?
                                    (0.5f + Mathf.Sin(currentTime * 3.0f) * 0.5f) : 1.0f;

                                if (mat.HasProperty("_EmissionColor"))
                                {
                                    // The same scaled colour goes to each colour property the
                                    // shader exposes, because rune shaders name the property
                                    // differently.
                                    mat.SetColor("_EmissionColor", targetColor.Value * pulseIntensity);
                                }
                                if (mat.HasProperty("_Color"))
                                {
                                    mat.SetColor("_Color", targetColor.Value * pulseIntensity);
                                }
                                if (mat.HasProperty("_TintColor"))
                                {
                                    mat.SetColor("_TintColor", targetColor.Value * pulseIntensity);
                                }
                            }
                        }
                    }
                }
            }

            // Handle SFX feedback with interval
            bool sfxFeedbackEnabled = config?.SFXFeedbackEnabled ?? false;
            float sfxInterval = config?.SFXInterval ?? 4.0f;

            if (sfxFeedbackEnabled &&
                (!lastSFXTime.ContainsKey(portalID) || currentTime - lastSFXTime[portalID] >= sfxInterval) &&
                nview.IsValid() && nview.IsOwner())
            {
                lastSFXTime[portalID] = currentTime;

                // Determine which SFX to play
                string sfxName = !hasErrors ?
                    (config?.PortalSFXSuccess ?? "") : (config?.PortalSFXFailed ?? "");

                if (!string.IsNullOrEmpty(sfxName))
                {
                    // Only the portal's owner sends the sound, to every client. Each client plays it
                    // locally through RPC_SpawnSFX.
                    nview.InvokeRPC(ZNetView.Everybody, "PortalPlane_SpawnSFX", sfxName);
                }
            }

            // Handle VFX feedback with interval
            bool vfxFeedbackEnabled = config?.VFXFeedbackEnabled ?? false;
            float vfxInterval = config?.VFXInterval ?? 4.0f;

            if (vfxFeedbackEnabled &&
                (!lastVFXTime.ContainsKey(portalID) || currentTime - lastVFXTime[portalID] >= vfxInterval) &&
                nview.IsValid() && nview.IsOwner())
            {
                lastVFXTime[portalID] = currentTime;

                // Determine which VFX to play
                string vfxName = !hasErrors ?
                    (config?.PortalVFXSuccess ?? "") : (config?.PortalVFXFailed ?? "");

                if (!string.IsNullOrEmpty(vfxName))
                {
                    // Only the portal's owner sends the effect, to every client, which spawns it
                    // locally through RPC_SpawnVFX.
                    nview.InvokeRPC(ZNetView.Everybody, "PortalPlane_SpawnVFX", vfxName);
                }
            }
        }

        // Portal-type aware effect offset
        private static Vector3 GetEffectOffset(string portalPrefabName)
        {
            // Different offsets for different portal meshes
            switch (portalPrefabName.ToLower())
            {
                case "portal_wood":
                    return Vector3.up * 1.8f; // Wood portal
                case "portal_stone":
                    return Vector3.up * 2.0f; // Stone portal

                // Plane portals
                case "pp_plane_vertical": 
                case "pp_plane_horizontal": 
                case "pp_plane_artic": 
                case "pp_plane_fire": 
                case "pp_plane_thunderstorm": 
                case "pp_plane_pearl": 
                case "pp_plane_plasma": 
                case "pp_plane_spirit": 
                case "pp_plane_chaos": 
                case "pp_plane_demonic": 
                case "pp_plane_void": 
                case "pp_plane_artic_perm": 
                case "pp_plane_fire_perm": 
                case "pp_plane_thunderstorm_perm": 
                case "pp_plane_pearl_perm": 
                case "pp_plane_plasma_perm": 
                case "pp_plane_spirit_perm": 
                case "pp_plane_chaos_perm": 
                case "pp_plane_demonic_perm": 
                case "pp_plane_void_perm": 
                case "pp_plane_artic_vfx": 
                case "pp_plane_fire_vfx": 
                case "pp_plane_thunderstorm_vfx": 
                case "pp_plane_pearl_vfx": 
                case "pp_plane_plasma_vfx": 
                case "pp_plane_spirit_vfx": 
                case "pp_plane_chaos_vfx": 
                case "pp_plane_demonic_vfx": 
                case "pp_plane_void_vfx":
                    return Vector3.up * 2.0f;
                    
                default:
                    return Vector3.up * 2.0f;
            }
        }

        // RPC Methods for multiplayer visual effects
        private static void RPC_SpawnSFX(TeleportWorld portal, long sender, string sfxName)
        {
            if (string.IsNullOrEmpty(sfxName)) return;

            // Get portal type for appropriate effect offset
            string portalPrefabName = portal.gameObject.name.Replace("(Clone)", "").Trim();

            // Only spawn sounds configured for this portal type
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(portalPrefabName);
            // The name from the RPC is only spawned if it matches this portal type's configured
            // names. Any other prefab name sent by a peer is ignored.
            if (config == null || (sfxName != config.PortalSFXSuccess && sfxName != config.PortalSFXFailed)) return;

            Vector3 sfxOffset = GetEffectOffset(portalPrefabName);
            
            Vector3 sfxPos = portal.transform.position + sfxOffset;
            // An unknown prefab name returns null, and nothing is spawned.
            GameObject sfxPrefab = ZNetScene.instance.GetPrefab(sfxName);
            if (sfxPrefab != null)
            {
                GameObject.Instantiate(sfxPrefab, sfxPos, Quaternion.identity);
            }
        }

        private static void RPC_SpawnVFX(TeleportWorld portal, long sender, string vfxName)
        {
            if (string.IsNullOrEmpty(vfxName)) return;
            
            // Get portal type for appropriate effect offset
            string portalPrefabName = portal.gameObject.name.Replace("(Clone)", "").Trim();

            // Only spawn effects configured for this portal type
            PortalPlane.YAML.PortalConfig config = PortalPlane.YAML.Portal.GetPortalConfig(portalPrefabName);
            // Same allow-list check as in RPC_SpawnSFX, against the VFX names.
            if (config == null || (vfxName != config.PortalVFXSuccess && vfxName != config.PortalVFXFailed)) return;

            Vector3 vfxOffset = GetEffectOffset(portalPrefabName);
            
            Vector3 vfxPos = portal.transform.position + vfxOffset;
            GameObject vfxPrefab = ZNetScene.instance.GetPrefab(vfxName);
            if (vfxPrefab != null)
            {
                GameObject.Instantiate(vfxPrefab, vfxPos, Quaternion.identity);
            }
        }

        // Color parsing helper method
        private static Color? ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString)) return null;

            string[] parts = colorString.Split(',');
            // The string must be "r,g,b" or "r,g,b,a" with invariant-culture decimals, for example
            // "0.2,0.8,1". Extra parts past the fourth are ignored.
            if (parts.Length < 3) return null;

            if (float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float r) &&
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float g) &&
                float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float b))
            {
                float a = 1.0f;
                if (parts.Length >= 4)
                {
                    // A bad alpha value leaves a at 0, because TryParse writes 0 on failure, so
                    // the colour becomes fully transparent.
                    float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out a);
                }
                return new Color(r, g, b, a);
            }

            return null;
        }
    }
}
