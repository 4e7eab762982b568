/*
 * Places two linked pp_plane_vertical portals under temporarily changed settings and calls
 * Teleport on the player to test item rules and tame transport. Refusal treats a teleport as
 * blocked when the player does not start teleporting, and returns the newest HUD message if one
 * was added. Settings are also changed on the live config object mid-test, which the next Teleport
 * call already sees.
 */
using System;
using System.Collections.Generic;
using PortalPlane.Example;
using PortalPlane.YAML;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PortalPlane.Tests;

/// <summary>The item and tame rules of a teleport (Teleport_Prefix, Patches/WhiteBlackList.cs), on pp_plane_vertical.</summary>
public class TeleportTests
{
	/// <summary>
	/// b sits at (10, 0, 30) turned 90°, so its front points along +x. The portals must link within
	/// 6 seconds before body runs.
	/// </summary>
	private static void WithSettings(Action<PortalConfig> set, Action<GameWorld, TeleportWorld, TeleportWorld> body) =>
		Host.WithPortalConfig("pp_plane_vertical", set, () =>
		{
			using var world = new GameWorld();
			TeleportWorld a = world.Place("pp_plane_vertical", Vector3.zero, 0f, "rules");
			TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(10, 0, 30), 90f, "rules");
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 6f));
			body(world, a, b);
		});

	private static string Refusal(GameWorld world, TeleportWorld portal)
	{
		// Counting messages first keeps an old message from being taken for this refusal. A null
		// result means the teleport was refused silently.
		int shown = MessageHud.instance.m_shown.Count;
		portal.Teleport(world.Player);
		Assert.False(world.Player.IsTeleporting());
		return MessageHud.instance.m_shown.Count > shown ? MessageHud.instance.m_shown[^1].text : null;
	}

	[Fact]
	public void ItemsFollowTheWhitelistElseTheBlacklistElseTheirTeleportableFlag()
	{
		// These words make refusals show names such as "Stone" instead of raw tokens.
		Localization.instance.AddWord("item_stone", "Stone");
		Localization.instance.AddWord("item_moltencore", "Molten core");
		// Wood is on both lists and passes, so the whitelist wins. Stone is not whitelisted and is
		// refused.
		WithSettings(c => (c.ItemWhitelist, c.ItemBlacklist) = (new List<string> { "Wood", "Coins" }, new List<string> { "Wood" }), (world, a, b) =>
		{
			Inventory inventory = world.Player.GetInventory();
			inventory.AddItem(world.Stack("Wood", 5));
			inventory.AddItem(world.Stack("Stone", 5));
			Assert.Equal("$msg_noteleport (Stone)", Refusal(world, a));

			var config = Portal.GetPortalConfig("pp_plane_vertical");
			(config.ItemWhitelist, config.ItemBlacklist) = (new List<string>(), new List<string> { "Stone" });
			Assert.Equal("$msg_noteleport (Stone)", Refusal(world, a));

			// With both lists empty, the item's own teleportable flag decides, and the core's is
			// set false.
			config.ItemBlacklist = new List<string>();
			ItemDrop.ItemData core = world.Stack("MoltenCore", 1);
			core.m_shared.m_teleportable = false;
			inventory.AddItem(core);
			Assert.Equal("$msg_noteleport (Molten core)", Refusal(world, a));

			inventory.RemoveItem(inventory.GetAllItems().Find(i => i.m_dropPrefab.name == "MoltenCore"));
			a.Teleport(world.Player);
			Assert.True(Loop.RunUntil(() => !world.Player.IsTeleporting(), 3f));
			// (11, 1, 30) is one unit in front of b along +x and one unit up.
			Assert.Equal(new Vector3(11, 1, 30), world.Player.transform.position);
		});
	}

	[Fact]
	public void FollowingTamesTravelForTheirFeeAndStandInFrontOfTheTarget()
	{
		var made = new List<GameObject>();
		try
		{
			// Tames may travel within radius 10, at 2 Coins each.
			WithSettings(c => (c.AllowTames, c.TameTransportRadius, c.TameFuelCostItem, c.TameFuelCostAmount) = (true, 10f, "Coins", 2), (world, a, b) =>
			{
				Character Creature(string name, Vector3 at, bool tamed, bool following)
				{
					// Bare creature objects that the world does not own, so each is added to made
					// and destroyed in finally.
					var go = new GameObject(name, typeof(ZNetView), typeof(Character), typeof(Tameable), typeof(MonsterAI));
					made.Add(go);
					go.transform.position = at;
					go.GetComponent<Character>().m_tamed = tamed;
					if (following) go.GetComponent<MonsterAI>().SetFollowTarget(world.Player.gameObject);
					return go.GetComponent<Character>();
				}
				// Only wolf1 and wolf2 qualify: they are tamed, following and within 10. farWolf
				// is 15 away, the boar does not follow, and the wild wolf is not tamed.
				Character wolf1 = Creature("Wolf", new Vector3(3, 0, 0), true, true);
				Character wolf2 = Creature("Wolf", new Vector3(0, 0, -5), true, true);
				Character farWolf = Creature("Wolf", new Vector3(0, 0, -15), true, true);
				Character boar = Creature("Boar", new Vector3(2, 0, 2), true, false);
				Character wild = Creature("Wolf", new Vector3(-3, 0, 0), false, true);
				Inventory inventory = world.Player.GetInventory();
				inventory.AddItem(world.Stack("Coins", 3));

				// An unlinked portal refuses with no message and takes no coins.
				TeleportWorld unlinked = world.Place("pp_plane_vertical", new Vector3(-20, 0, 0), 0f, "alone");
				Assert.Null(Refusal(world, unlinked));
				Assert.Equal(3, inventory.CountItems("Coins"));

				// Two eligible tames at 2 each need 4 coins, but the player has 3. The teleport is
				// refused and wolf1 stays where it was.
				Assert.Equal("<color=red>Not enough Coins to transport tames! Need 4, have 3</color>", Refusal(world, a));
				Assert.Equal(new Vector3(3, 0, 0), wolf1.transform.position);

				// With 5 coins, 4 are paid and 1 is left.
				inventory.AddItem(world.Stack("Coins", 2));
				a.Teleport(world.Player);
				Assert.Equal(1, inventory.CountItems("Coins"));
				// (12, 0, 30) is two units in front of b along +x. Both wolves are moved there at
				// once, facing 90° in transform and ZDO alike, while the player is still in
				// transit.
				var front = new Vector3(12, 0, 30);
				foreach (Character wolf in new[] { wolf1, wolf2 })
				{
					Assert.Equal(front, wolf.transform.position);
					Assert.Equal(90f, wolf.transform.rotation.eulerAngles.y, 0.01f);
					Assert.Equal(front, wolf.m_nview.GetZDO().GetPosition());
					Assert.Equal(90f, wolf.m_nview.GetZDO().GetRotation().eulerAngles.y, 0.01f);
				}
				Assert.Equal(new Vector3(0, 0, -15), farWolf.transform.position);
				Assert.Equal(new Vector3(2, 0, 2), boar.transform.position);
				Assert.Equal(new Vector3(-3, 0, 0), wild.transform.position);
				Assert.True(Loop.RunUntil(() => !world.Player.IsTeleporting(), 3f));
				Assert.Equal(new Vector3(11, 1, 30), world.Player.transform.position);
			});
		}
		finally
		{
			foreach (GameObject go in made) Object.Destroy(go);
		}
	}
}
