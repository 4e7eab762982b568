/*
 * Widens the game's loading to a second point and attaches portal cameras to configured portals.
 * The two zone postfixes rerun ZDOMan.FindSectorObjects and ZoneSystem.CreateLocalZones at a
 * location from Core.Renderer, when it returns one, so objects and zones near that point load too.
 * The TeleportWorld postfix looks up a config by the portal's prefab name and passes both to
 * Core.PortalCamera.SetupPortalCamera.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace PortalPlane.Patches;

public static class Live
{
	[HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.FindSectorObjects))]
	public static class FindSectorObjects
	{
		private static bool isProcessing;
		
		[UsedImplicitly]
		private static void Postfix(ZDOMan __instance)
		{
			// The call below runs this same postfix again; the flag makes that nested run return
			// at once instead of recursing without end.
			if (isProcessing) return;
			
			Vector2i? positionOpt = Core.Renderer.GetClosestLoadZone();
			if (!positionOpt.HasValue)
				return;
			
			isProcessing = true;
			// Reuses the same area sizes and the scene's temp object lists that the game's own
			// call just used.
			ZDOMan.instance.FindSectorObjects(
				positionOpt.Value,
				ZoneSystem.instance.m_activeArea,
				ZoneSystem.instance.m_activeDistantArea,
				ZNetScene.instance.m_tempCurrentObjects,
				ZNetScene.instance.m_tempCurrentDistantObjects
			);
			isProcessing = false;
		}
	}
	
	[HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.CreateLocalZones))]
	public static class CreateLocalZones
	{
		private static bool isProcessing;
		
        [UsedImplicitly]
		private static void Postfix(ZoneSystem __instance)
		{
			if (isProcessing) return;
			
			Vector3? positionOpt = Core.Renderer.GetClosestLoadPosition();
			if (!positionOpt.HasValue)
				return;
			
			isProcessing = true;
			__instance.CreateLocalZones(positionOpt.Value);
			isProcessing = false;
		}
	}

    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Awake))]
    public static class TeleportWorldAwake
	{
        [UsedImplicitly]
        [HarmonyPostfix]
        static void Postfix(TeleportWorld __instance)
		{
            // 1. Does this object have valid ZDOs?
            if (__instance.m_nview.GetZDO() == null) return;

            // 2. Is the NView ready?
            if (!__instance.m_nview.IsValid()) return;
            
            // Instances carry a "(Clone)" suffix, so "portal_wood(Clone)" becomes "portal_wood" to
            // match the config key.
            string name = __instance.gameObject.name.Replace("(Clone)", "").Trim();
            
            YAML.PortalConfig portalConfig = YAML.Portal.GetPortalConfig(name);
            if (portalConfig == null) return;

            Core.PortalCamera.SetupPortalCamera(__instance, portalConfig);
        }
    }
}
