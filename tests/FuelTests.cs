/*
 * Tests the fuel system of fire-plane portals. Fuel goes into a 4×3 container that accepts only
 * the configured item, up to its capacity. Shift+E opens that container and plain E opens the name
 * input. Linking burns one Coal, and after that one Coal burns per interval until the portal runs
 * empty and both ends unlink. WithFuel changes the portal type's settings in memory around a fresh
 * GameWorld, FilledPair builds the fuelled pair, and a second test blanks the fuel item after
 * linking.
 */
using System;
using PortalPlane.Example;
using PortalPlane.YAML;
using UnityEngine;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>The fuel container of a portal (Patches/Fuel.cs and the fuel parts of Patches/Teleport.cs), on pp_plane_fire.</summary>
public class FuelTests
{
	/// <summary>Runs the body with pp_plane_fire set to burn Coal (rate 1, every 60 s, 10 held), then puts the settings back.</summary>
	private static void WithFuel(Action<GameWorld> body) => Host.WithPortalConfig("pp_plane_fire",
		c => (c.RequiresFuel, c.FuelItem, c.FuelConsumptionRate, c.FuelConsumptionInterval, c.FuelCapacity) = (true, "Coal", 1f, 60f, 10),
		() =>
		{
			// The world is disposed when the body returns, so each test starts from an empty
			// scene.
			using var world = new GameWorld();
			body(world);
		});

	/// <summary>
	/// The fuel is read through the Container component on the portal, the same inventory the GUI
	/// opens.
	/// </summary>
	private static Inventory Fuel(TeleportWorld portal) => portal.GetComponent<Container>().GetInventory();

	/// <summary>Places two fire planes, fills both with Coal and waits for the link.</summary>
	private static (TeleportWorld a, TeleportWorld b) FilledPair(GameWorld world)
	{
		TeleportWorld a = world.Place("pp_plane_fire", Vector3.zero, 0f, "fire");
		TeleportWorld b = world.Place("pp_plane_fire", new Vector3(0, 0, 20), 180f, "fire");
		// Six seconds without fuel must not link the pair, which shows that fuel is what the later
		// link depends on.
		Loop.Run(6f);
		Assert.False(GameWorld.Linked(a, b));
		// Only the free 10 go in; the other 2 stay on the moved stack.
		ItemDrop.ItemData coal = world.Stack("Coal", 12);
		Assert.False(Fuel(a).AddItem(coal));
		Assert.Equal(2, coal.m_stack);
		Assert.True(Fuel(b).AddItem(world.Stack("Coal", 10)));
		return (a, b);
	}

	[Fact]
	public void FuelFillsOpensBurnsDownAndUnlinksWhenEmpty()
	{
		WithFuel(world =>
		{
			var (a, b) = FilledPair(world);
			Container container = a.GetComponent<Container>();
			Assert.Equal(("Portal Fuel", 4, 3), (Fuel(a).m_name, Fuel(a).m_width, Fuel(a).m_height));
			Assert.Equal(10, Fuel(a).CountItems("Coal"));
			Assert.False(Fuel(a).AddItem(world.Stack("Wood", 1)));
			Assert.Equal(0, Fuel(a).CountItems("Wood"));
			Assert.Contains("Fuel: 10/10 Coal", a.GetHoverText());
			Assert.Contains("[Shift+E] Open Fuel Container", a.GetHoverText());

			// With Shift held, E opens the fuel container instead of the naming prompt.
			Input.SetKey(KeyCode.LeftShift, true);
			Input.SetKey(KeyCode.E, true);
			Assert.True(a.Interact(world.Player, false, false));
			Assert.Same(container, InventoryGui.instance.m_currentContainer);
			Assert.False(TextInput.IsVisible());
			Input.SetKey(KeyCode.LeftShift, false);
			Input.SetKey(KeyCode.E, false);
			InventoryGui.instance.Hide();
			Loop.Step();
			// Plain E, with Shift released, queues the portal's text input and leaves the
			// inventory closed.
			Input.SetKey(KeyCode.E, true);
			Assert.True(a.Interact(world.Player, false, false));
			Input.SetKey(KeyCode.E, false);
			Assert.False(InventoryGui.IsVisible());
			Assert.Same(a, TextInput.instance.m_queuedSign);

			// The link burns the first Coal; from then on one every 60 s, in the container and the count alike.
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 6f));
			// This puts each check halfway between burns: linking leaves 9, and 30 s later 9 is
			// read; 60 s after that, one burn has left 8.
			Loop.Run(30f);
			for (int left = 9; left > 0; left--)
			{
				Assert.Equal(left, Fuel(a).CountItems("Coal"));
				Assert.Contains($"Fuel: {left}/10 Coal", a.GetHoverText());
				Assert.True(GameWorld.Linked(a, b));
				if (left > 1) Loop.Run(60f);
			}
			// The tenth burn, within the next interval, empties the container and breaks the link.
			Assert.True(Loop.RunUntil(() => !GameWorld.Linked(a, b), 60f));
			Assert.Equal(0, Fuel(a).CountItems("Coal"));
			Assert.Contains("<color=red>Fuel: 0/10 Coal", a.GetHoverText());
			Assert.Contains("⚠ Portal out of fuel", a.GetHoverText());
			Assert.Contains("⚠ Portal out of fuel", b.GetHoverText());
			Assert.False(GameWorld.Linked(a, b));
			// After another 20 s both ends have cleared their stored portal connection.
			Loop.Run(20f);
			Assert.True(a.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone());
			Assert.True(b.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone());
		});
	}

	[Fact]
	public void MisconfiguredFuelShowsInHoverRefusesTheTeleportAndUnlinks()
	{
		WithFuel(world =>
		{
			var (a, b) = FilledPair(world);
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 6f));
			// Blanking the fuel item in memory takes effect at once, and WithPortalConfig restores
			// it afterwards.
			Portal.GetPortalConfig("pp_plane_fire").FuelItem = "";
			Assert.Contains("Fuel System Misconfigured!", a.GetHoverText());
			Assert.DoesNotContain("Fuel: ", a.GetHoverText());
			a.Teleport(world.Player);
			// The refusal is the most recent message the HUD has shown.
			Assert.Equal("<color=red>Portal fuel system is misconfigured!</color>", MessageHud.instance.m_shown[^1].text);
			Assert.False(world.Player.IsTeleporting());
			Loop.Run(1f);
			Assert.False(GameWorld.Linked(a, b));
			Assert.Contains("Fuel system misconfigured", a.GetHoverText());
		});
	}
}
