/*
 * Starts the plug-in as its loader does and checks the results. These are the BepInEx config with
 * its keybind default, Portals.yml and Pieces.yml with known entries, a Cache folder, and a
 * Harmony patch on TeleportWorld.Teleport. It then checks that two vertical planes with the same
 * tag link, and that editing Portals.yml on disk changes the running config.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using PortalPlane.Example;
using UnityEngine;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>The plug-in started as the loader starts it.</summary>
public class StartTests
{
	[Fact]
	public void StartWritesConfigAndBothFilesAndPatchesTheGame()
	{
		Host.Start();
		string cfg = File.ReadAllText(Path.Combine(Host.Folder, "BepInEx", "config", "WelriDor.PortalPlane.cfg"));
		Assert.Contains("[Keybinds]", cfg);
		Assert.Contains("Portal Fuel Container Key = E + LeftShift", cfg);
		Assert.Contains("pp_plane_vertical:", File.ReadAllText(Path.Combine(Host.ConfigFolder, "Portals.yml")));
		Assert.Contains("portal_wood:", File.ReadAllText(Path.Combine(Host.ConfigFolder, "Pieces.yml")));
		Assert.True(Directory.Exists(Path.Combine(Host.ConfigFolder, "Cache")));
		Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(TeleportWorld) && m.Name == nameof(TeleportWorld.Teleport));

		using var world = new GameWorld();
		TeleportWorld a = world.Place("pp_plane_vertical", Vector3.zero, 0f, "start");
		TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(0, 0, 20), 180f, "start");
		// Linking takes several frames, so the loop is stepped until both planes report linked or
		// 10 seconds pass.
		Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 10f));
	}

	[Fact]
	public void SavingPortalsYmlChangesTheConfigInTheRunningGame()
	{
		Host.Start();
		string path = Path.Combine(Host.ConfigFolder, "Portals.yml");
		string original = File.ReadAllText(path);
		try
		{
			// Host.Set rewrites exit_distance inside the pp_plane_pearl block, and Host.Until
			// polls until the running config reports 3.5.
			File.WriteAllText(path, Host.Set(original, "pp_plane_pearl", "exit_distance", "3.5"));
			Assert.True(Host.Until(() => YAML.Portal.GetPortalConfig("pp_plane_pearl").ExitDistance == 3.5f));
		}
		finally
		{
			// Writes the file back and waits for 0 again, so later tests find the shared config as
			// it was.
			File.WriteAllText(path, original);
			Host.Until(() => YAML.Portal.GetPortalConfig("pp_plane_pearl").ExitDistance == 0f);
		}
	}
}
