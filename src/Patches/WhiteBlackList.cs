/*
 * Decides whether a player may pass a portal with their inventory, and moves tames that follow
 * them along. The item checks apply one rule per call: a non-empty whitelist wins, else a
 * non-empty blacklist, else the game's own teleportable flag. Tame transport is split in two:
 * TryTransportTames picks the tames, charges any fuel and records them per player, and the Harmony
 * postfix on TeleportWorld.Teleport takes that record and places the tames at the connected
 * portal.
 */
using BepInEx;
using HarmonyLib;
using PortalPlane.YAML;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BepInEx.BepInDependency;

namespace PortalPlane.Patches
{
	[HarmonyPatch(typeof(TeleportWorld))]
	public static class WhiteBlackList
	{
        /// <summary>
        /// Every item must pass; an empty inventory, a null inventory or AllowAllItems set to true
        /// lets the player through.
        /// </summary>
        public static bool IsPlayerTeleportable(Player player, PortalConfig config)
        {
            if (config.AllowAllItems == true)
                return true;

            var inventory = player.GetInventory();
            if (inventory == null)
                return true;

            var hasWhitelist = config.ItemWhitelist != null && config.ItemWhitelist.Count > 0;
            var hasBlacklist = config.ItemBlacklist != null && config.ItemBlacklist.Count > 0;

            foreach (var item in inventory.GetAllItems())
            {
                // Items without a drop prefab are matched as the empty string, so a whitelist
                // blocks them unless it lists "".
                var prefabName = item.m_dropPrefab?.name ?? "";

                if (hasWhitelist)
                {
                    if (!config.ItemWhitelist.Contains(prefabName))
                        return false;
                }
                else if (hasBlacklist)
                {
                    if (config.ItemBlacklist.Contains(prefabName))
                        return false;
                }
                else if (!item.m_shared.m_teleportable)
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetBlockedItemName(Player player, PortalConfig config)
        {
            // Applies the same checks in the same order as IsPlayerTeleportable and returns the
            // localized name of the first item that fails, or "unknown"; it does not look at
            // AllowAllItems.
            var inventory = player.GetInventory();
            if (inventory == null)
                return "unknown";

            var hasWhitelist = config.ItemWhitelist != null && config.ItemWhitelist.Count > 0;
            var hasBlacklist = config.ItemBlacklist != null && config.ItemBlacklist.Count > 0;

            foreach (var item in inventory.GetAllItems())
            {
                var prefabName = item.m_dropPrefab?.name ?? "";

                if (hasWhitelist)
                {
                    if (!config.ItemWhitelist.Contains(prefabName))
                        return Localization.instance.Localize(item.m_shared.m_name);
                }
                else if (hasBlacklist)
                {
                    if (config.ItemBlacklist.Contains(prefabName))
                        return Localization.instance.Localize(item.m_shared.m_name);
                }
                else if (!item.m_shared.m_teleportable)
                {
                    return Localization.instance.Localize(item.m_shared.m_name);
                }
            }
            return "unknown";
        }
    }

	[HarmonyPatch(typeof(TeleportWorld))]
	public static class Transport
	{
		private class PendingTameTeleport
		{
			public ZDOID TargetPortalID;
			public List<Character> Tames = new List<Character>();
		}
		/// <summary>
		/// At most one entry per player ID; a later call that finds tames overwrites it, and the
		/// postfix removes it.
		/// </summary>
		private static readonly Dictionary<long, PendingTameTeleport> _pendingTameTeleports = new Dictionary<long, PendingTameTeleport>();

        public static bool TryTransportTames(TeleportWorld portal, Player player, PortalConfig config)
        {
            // Candidates are other characters within this radius (10 by default) that are tamed
            // and whose MonsterAI follows this player.
            float radius = config.TameTransportRadius ?? 10f;
			List<Character> tames = new List<Character>();
			foreach (Character character in Character.GetAllCharacters())
			{
				if (character == null || character == player)
					continue;
				if (Vector3.Distance(character.transform.position, player.transform.position) > radius)
					continue;
				Tameable tameable = character.GetComponent<Tameable>();
				if (tameable == null || !tameable.m_character.IsTamed())
					continue;
				MonsterAI ai = character.GetComponent<MonsterAI>();
				if (ai == null || ai.GetFollowTarget() != player.gameObject)
					continue;

				// Spawned instances carry a "(Clone)" suffix, which is stripped so names match
				// prefab names in the lists. Unlike the item checks, both lists apply here: a tame
				// must be in a non-empty whitelist and must not be in a non-empty blacklist.
				string prefabName = character.gameObject.name.Replace("(Clone)", "").Trim();
				bool hasWhitelist = config.TameWhitelist != null && config.TameWhitelist.Count > 0;
				bool hasBlacklist = config.TameBlacklist != null && config.TameBlacklist.Count > 0;

				if (hasWhitelist && !config.TameWhitelist.Contains(prefabName))
					continue;
				if (hasBlacklist && config.TameBlacklist.Contains(prefabName))
					continue;

				tames.Add(character);
			}

			// With no tames nothing is charged and no record is made, so an earlier record for
			// this player stays.
			if (tames.Count == 0)
				return true;

			string fuelItemName = config.TameFuelCostItem;
			int fuelPerTame = config.TameFuelCostAmount ?? 0;
			// Cost scales with the count: 3 tames at 2 each need 6 of the fuel item.
			int totalFuelNeeded = fuelPerTame * tames.Count;

			if (!string.IsNullOrEmpty(fuelItemName) && totalFuelNeeded > 0)
			{
				var inventory = player.GetInventory();
				if (inventory == null)
					return false;

				int availableFuel = 0;
				foreach (var item in inventory.GetAllItems())
				{
					if (item.m_dropPrefab != null && item.m_dropPrefab.name == fuelItemName)
						availableFuel += item.m_stack;
				}

				// Fails before anything is taken from the inventory, so a shortfall costs nothing
				// and leaves no record.
				if (availableFuel < totalFuelNeeded)
				{
					player.Message(MessageHud.MessageType.Center,
						$"<color=red>Not enough {fuelItemName} to transport tames! Need {totalFuelNeeded}, have {availableFuel}</color>");
					return false;
				}

				// Draws from matching stacks in inventory order: with stacks of 4 and 5 and 6
				// needed, the first stack is removed whole and the second drops to 3. Whole stacks
				// are only collected here and removed after the loop, so the inventory is not
				// changed while it is being enumerated.
				int remaining = totalFuelNeeded;
				var itemsToRemove = new List<ItemDrop.ItemData>();
				foreach (var item in inventory.GetAllItems())
				{
					if (remaining <= 0) break;
					if (item.m_dropPrefab != null && item.m_dropPrefab.name == fuelItemName)
					{
						if (item.m_stack <= remaining)
						{
							remaining -= item.m_stack;
							itemsToRemove.Add(item);
						}
						else
						{
							item.m_stack -= remaining;
							remaining = 0;
						}
					}
				}

				foreach (var item in itemsToRemove)
					inventory.RemoveItem(item);

				player.Message(MessageHud.MessageType.Center,
					$"Transporting {tames.Count} tame(s) (Cost: {totalFuelNeeded} {fuelItemName})");
			}

			// ZDOID.None when the portal has no net view, ZDO or connection; the postfix then
			// drops the record without moving anything.
			var targetPortalID = portal.GetComponent<ZNetView>()?.GetZDO()?.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) ?? ZDOID.None;
			_pendingTameTeleports[player.GetPlayerID()] = new PendingTameTeleport
			{
				Tames = tames,
				TargetPortalID = targetPortalID
			};

			return true;
		}

		[HarmonyPostfix]
		[HarmonyPatch(nameof(TeleportWorld.Teleport))]
		public static void Teleport_Postfix(TeleportWorld __instance, Player player)
		{
			long playerID = player.GetPlayerID();
			if (!_pendingTameTeleports.TryGetValue(playerID, out var pending))
				return;
			// The record is removed before any other check, so it is used at most once even when
			// the target cannot be found.
			_pendingTameTeleports.Remove(playerID);

			if (pending.TargetPortalID == ZDOID.None)
				return;

			global::ZDO targetZDO = ZDOMan.instance?.GetZDO(pending.TargetPortalID);
			if (targetZDO == null)
				return;

			Vector3 targetPos = targetZDO.GetPosition();
			Quaternion targetRot = targetZDO.GetRotation();

			foreach (var tame in pending.Tames)
			{
				// Unity's overloaded == treats destroyed objects as null, so tames destroyed since
				// selection are skipped.
				if (tame == null) continue;
				// Every tame is placed at the same point 2 units along the target portal's forward
				// axis and takes the portal's rotation; the ZDO is set as well, so the new pose is
				// stored in the networked data and not only on the local transform.
				Vector3 offset = targetRot * Vector3.forward * 2f;
				Vector3 destination = targetPos + offset;
				tame.transform.position = destination;
				tame.transform.rotation = targetRot;
				var view = tame.GetComponent<ZNetView>();
				if (view != null && view.IsValid())
				{
					view.GetZDO()?.SetPosition(destination);
					view.GetZDO()?.SetRotation(targetRot);
				}
			}
		}
	}
}
