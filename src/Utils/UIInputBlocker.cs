/*
 * Suppresses player input while game UI is open, through a Harmony prefix that rewrites the
 * control arguments before Player.SetControls receives them. One check of open screens gates
 * movement and jumping, the other gates attacks, blocking and crouching.
 */
using HarmonyLib;
using UnityEngine;

namespace PortalPlane.Utils;

[HarmonyPatch]
public static class UIInputBlocker
{
	public static bool IsUIOpen()
	{
		if (Console.IsVisible())
			return true;
		

		if (Chat.instance != null && Chat.instance.HasFocus())
			return true;

		if (InventoryGui.IsVisible())
			return true;

		if (Menu.IsVisible())
			return true;

		if (TextInput.IsVisible())
			return true;

		if (StoreGui.IsVisible())
			return true;

		if (Minimap.IsOpen())
			return true;

		return false;
	}

	public static bool IsMovementBlockingUIOpen()
	{
		if (Console.IsVisible())
			return true;

		if (Chat.instance != null && Chat.instance.HasFocus())
			return true;

		if (Menu.IsVisible())
			return true;

		if (TextInput.IsVisible())
			return true;

		if (StoreGui.IsVisible())
			return true;

		if (Minimap.IsOpen())
			return true;

		return false;
	}

	/// <summary>
	/// Priority.First runs this prefix ahead of lower-priority prefixes, so they already see the
	/// cleared inputs.
	/// </summary>
	[HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
	[HarmonyPrefix]
	[HarmonyPriority(Priority.First)]
	private static void SetControls_Prefix(
		ref Vector3 movedir,
		ref bool attack, ref bool attackHold, ref bool secondaryAttack,
		ref bool block, ref bool blockHold,
		ref bool jump, ref bool crouch, ref bool run, ref bool autoRun)
	{
		if (IsMovementBlockingUIOpen())
		{
			movedir = Vector3.zero;
			run = false;
			autoRun = false;
			jump = false;
		}

		// Example: with only the inventory open, the movement check is false, so the player can
		// still walk, run and jump, but attacks, blocking and crouch are cleared.
		if (IsUIOpen())
		{
			attack = false;
			attackHold = false;
			secondaryAttack = false;
			block = false;
			blockHold = false;
			crouch = false;
		}
	}
}
