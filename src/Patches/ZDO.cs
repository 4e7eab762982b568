/*
 * Harmony patches on Game that take over portal pairing. A transpiler makes the reconnect wait
 * inside ConnectPortalsCoroutine come from the portal config, and a prefix replaces
 * Game.ConnectPortals entirely: it links unconnected portals that share a tag only when Validator
 * reports no errors and both portals have fuel where required. Failed pairs get their errors
 * stored on both ZDOs through Teleport.SetPortalErrors, and the closest player may see the first
 * message.
 */
using System.Collections.Generic;
using HarmonyLib;
using PortalPlane.Core;
using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Patches
{
    [HarmonyPatch(typeof(Game))]
    public static class ZDO
    {
        /// <summary>
        /// Replaces only the first float constant 5 in the coroutine's enumerator (its MoveNext, where
        /// an iterator's body lives) with a call, so the reconnect wait becomes configurable; any later
        /// 5f stays untouched.
        /// </summary>
        [HarmonyTranspiler]
        [HarmonyPatch("ConnectPortalsCoroutine", MethodType.Enumerator)]
        public static IEnumerable<CodeInstruction> ConnectPortalsCoroutine_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var instructionsList = new List<CodeInstruction>(instructions);

            for (int i = 0; i < instructionsList.Count; i++)
            {
                if (instructionsList[i].opcode == System.Reflection.Emit.OpCodes.Ldc_R4 &&
                    instructionsList[i].operand is float f && f == 5f)
                {
                    // A parameterless static call returning float pushes one float, just like the
                    // ldc.r4 it replaces, so the surrounding instructions stay valid.
                    instructionsList[i] = new CodeInstruction(
                        System.Reflection.Emit.OpCodes.Call,
                        AccessTools.Method(typeof(ZDO), nameof(GetReconnectInterval))
                    );
                    break;
                }
            }

            return instructionsList;
        }

        private static float GetReconnectInterval()
        {
            float defaultInterval = 5f;

            // Only the first portal in the list decides the interval for all of them. Its config
            // value is used when positive; a null, zero or negative value, an empty list or an
            // unknown prefab all give the default 5.
            var portals = ZDOMan.instance?.GetPortals();
            if (portals != null && portals.Count > 0)
            {
                var firstPortal = portals[0];
                int prefabHash = firstPortal.GetPrefab();
                string prefabName = ZNetScene.instance?.GetPrefab(prefabHash)?.name ?? "";

                var config = Portal.GetPortalConfig(prefabName);
                if (config != null && config.ReconnectInterval != null && config.ReconnectInterval.Value > 0)
                {
                    return config.ReconnectInterval.Value;
                }
            }

            return defaultInterval;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(Game.ConnectPortals))]
        public static bool ConnectPortals_Prefix(Game __instance)
        {
            // Returning false makes Harmony skip the original method, here and at the end, so this
            // method is the only pairing logic that runs.
            if (ZDOMan.instance == null || ZNetScene.instance == null)
                return false;

            var portals = ZDOMan.instance.GetPortals();
            int connectedPortalCount = 0;

            foreach (var portalZDO in portals)
            {
                // Portals already linked are skipped on both sides, so a portal paired earlier in
                // this pass is not paired again.
                if (!portalZDO.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone())
                    continue;

                var tag = portalZDO.GetString(ZDOVars.s_tag, "");
                // Untagged portals never pair.
                if (string.IsNullOrEmpty(tag))
                    continue;

                // Tries every other portal, O(n²) over the list; the first same-tag candidate that
                // passes every check wins and the inner loop stops. A candidate that fails records
                // its errors and the search moves on to the next one.
                foreach (var nextZDO in portals)
                {
                    if (portalZDO == nextZDO) continue;
                    if (!nextZDO.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone())
                        continue;

                    var nextTag = nextZDO.GetString(ZDOVars.s_tag, "");
                    if (tag != nextTag)
                        continue;

                    var portalPos = portalZDO.GetPosition();
                    var portalRot = portalZDO.GetRotation();
                    var nextPos = nextZDO.GetPosition();
                    var nextRot = nextZDO.GetRotation();

                    var portalPrefabHash = portalZDO.GetPrefab();
                    var nextPrefabHash = nextZDO.GetPrefab();
                    var portalPrefabName = ZNetScene.instance?.GetPrefab(portalPrefabHash)?.name ?? "";
                    var nextPrefabName = ZNetScene.instance?.GetPrefab(nextPrefabHash)?.name ?? "";

                    var errors = Validator.GetAllValidationErrors(portalPos, portalRot, portalPrefabName,
                                                                    nextPos, nextRot, nextPrefabName);

                    var portalConfig = Portal.GetPortalConfig(portalPrefabName);
                    var nextPortalConfig = Portal.GetPortalConfig(nextPrefabName);

                    if (portalConfig != null && portalConfig.RequiresFuel == true && Fuel.IsFuelSystemValid(portalConfig))
                    {
                        // A missing fuel value reads as 0, so a fuel-requiring portal that was
                        // never fuelled cannot connect. The check runs only when RequiresFuel is
                        // true and Fuel.IsFuelSystemValid accepts the config.
                        int fuelLevel = portalZDO.GetInt("PortalPlane_FuelLevel", 0);
                        if (fuelLevel <= 0)
                        {
                            errors.Add(new Validator.ValidationError(Validator.ErrorType.FuelRequired,
                                "Portal needs fuel to connect"));
                        }
                    }

                    if (nextPortalConfig != null && nextPortalConfig.RequiresFuel == true && Fuel.IsFuelSystemValid(nextPortalConfig))
                    {
                        int fuelLevel = nextZDO.GetInt("PortalPlane_FuelLevel", 0);
                        if (fuelLevel <= 0)
                        {
                            errors.Add(new Validator.ValidationError(Validator.ErrorType.FuelRequired,
                                "Target: Portal needs fuel to connect"));
                        }
                    }

                    if (errors.Count > 0)
                    {
                        // Both portals get the same full error list, including fuel errors that
                        // concern only one of them.
                        Teleport.SetPortalErrors(portalZDO, errors);
                        Teleport.SetPortalErrors(nextZDO, errors);

                        // Only the first error is shown, and only if the source portal's config
                        // enables messages.
                        ShowErrorToNearbyPlayers(portalPos, errors[0].Message, portalConfig);
                    }
                    else
                    {
                        Teleport.ClearPortalErrors(portalZDO);
                        Teleport.ClearPortalErrors(nextZDO);

                        connectedPortalCount++;
                        // Both ZDOs are claimed by this session before the links are written, and
                        // ForceSendZDO pushes them out without waiting for the regular sync.
                        portalZDO.SetOwner(ZDOMan.GetSessionID());
                        nextZDO.SetOwner(ZDOMan.GetSessionID());

                        // The link is written in both directions so either portal finds the other
                        // through GetConnectionZDOID.
                        portalZDO.SetConnection(ZDOExtraData.ConnectionType.Portal, nextZDO.m_uid);
                        nextZDO.SetConnection(ZDOExtraData.ConnectionType.Portal, portalZDO.m_uid);

                        ZDOMan.instance.ForceSendZDO(portalZDO.m_uid);
                        ZDOMan.instance.ForceSendZDO(nextZDO.m_uid);
                        break;
                    }
                }
            }

            return false;
        }

        private static void ShowErrorToNearbyPlayers(Vector3 position, string errorMessage, PortalConfig config)
        {
            if (config == null || config.ErrorMessagesEnabled != true)
                return;

            // Only the single closest player within 10 units gets the message, in red at screen
            // centre.
            var player = Player.GetClosestPlayer(position, 10f);
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, $"<color=red>{errorMessage}</color>");
            }
        }
    }
}
