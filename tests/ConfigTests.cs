/*
 * Edits Portals.yml and Pieces.yml on disk after Host.Start and polls with Host.Until until the
 * change reaches prefabs, placed planes, tool tables or the parsed config. A restart is imitated
 * by calling Initialize with the plug-in's ConfigSync and then FinalizeAndSave, after which the
 * rewritten file is read back as plain YAML or by block. Tests that write a file put the original
 * text back in finally, some waiting there for the reload so the next test starts from the stock
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PortalPlane.Example;
using UnityEngine;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>Planes registered as build pieces; Portals.yml and Pieces.yml written, reloaded and applied.</summary>
public class ConfigTests
{
	internal static readonly string PortalsYml = Path.Combine(Host.ConfigFolder, "Portals.yml");
	internal static readonly string PiecesYml = Path.Combine(Host.ConfigFolder, "Pieces.yml");

	/// <summary>
	/// Returns the lines below the top-level key block, up to the next unindented line ending in a
	/// colon, blank lines included; for "a:\n  x: 1\n  y:\n    z: 2\nb:" and block "a" it gives "
	/// x: 1\n  y:\n    z: 2", and a key that is not there gives an empty string.
	/// </summary>
	private static string Block(string yaml, string block) =>
		string.Join("\n", yaml.Split('\n').SkipWhile(l => l != block + ":").Skip(1).TakeWhile(l => !l.EndsWith(":") || l.StartsWith(" ")));

	/// <summary>The plug-in's one ConfigSync, as its Awake hands it to the settings at a start.</summary>
	internal static ServerSync.ConfigSync Sync =>
		(ServerSync.ConfigSync)typeof(PortalPlanePlugin).GetField("ConfigSync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

	/// <summary>A value of the file as plain YAML reads it.</summary>
	private static object Read(string file, string block, string key) =>
		new YamlDotNet.Serialization.Deserializer().Deserialize<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(file))[block][key];

	/// <summary>
	/// Reads the build-piece list in the tool item's shared data; false means the prefab is absent
	/// from that tool's build menu.
	/// </summary>
	private static bool InTable(GameWorld world, string tool, GameObject prefab) =>
		world.Db.GetItemPrefab(tool).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Contains(prefab);

	[Fact]
	public void EveryPlaneIsRegisteredInBothFilesAndTheBuildMenu()
	{
		Host.Start();
		// Unindented lines that begin with a letter are the top-level entries: 34 portal entries
		// and 43 piece entries.
		Assert.Equal(34, File.ReadAllLines(PortalsYml).Count(l => l.Length > 0 && char.IsLetter(l[0])));
		Assert.Equal(43, File.ReadAllLines(PiecesYml).Count(l => l.Length > 0 && char.IsLetter(l[0])));

		using var world = new GameWorld();
		GameObject frame = world.Scene.GetPrefab("pp_plane_void_frame");
		Assert.NotNull(frame);
		Assert.True(InTable(world, "Hammer", frame));
		Assert.False(InTable(world, "Hoe", frame));
	}

	[Fact]
	public void SavingPortalsYmlReachesPlacedPlanesAndTheSfxKeys()
	{
		Host.Start();
		string original = File.ReadAllText(PortalsYml);
		using var world = new GameWorld();
		TeleportWorld fire = world.Place("pp_plane_fire", Vector3.zero, 0f, "config");
		try
		{
			// Host.Set is nested to change three keys in one write, one on the fire plane and two
			// on portal_wood.
			File.WriteAllText(PortalsYml, Host.Set(Host.Set(Host.Set(original, "pp_plane_fire", "activation_range", "8"), "portal_wood", "sfx_feedback_enabled", "true"), "portal_wood", "portal_color_connected", "\"#00FF00\""));
			Assert.True(Host.Until(() => fire.m_activationRange == 8f));
			Assert.True(YAML.Portal.GetPortalConfig("portal_wood").SFXFeedbackEnabled);

			// A restart writes the file anew: the hex colour is read back, not taken for a comment.
			YAML.Portal.Initialize(Sync);
			YAML.Portal.FinalizeAndSave();
			Assert.Equal("#00FF00", Read(PortalsYml, "portal_wood", "portal_color_connected"));
		}
		finally
		{
			File.WriteAllText(PortalsYml, original);
			// Waits for the restored file to be reloaded so later tests see sfx_feedback_enabled
			// back at false.
			Host.Until(() => YAML.Portal.GetPortalConfig("portal_wood").SFXFeedbackEnabled == false);
		}
	}

	[Fact]
	public void SavingPiecesYmlReachesThePrefabAndTheToolAndSurvivesARestart()
	{
		Host.Start();
		string original = File.ReadAllText(PiecesYml);
		using var world = new GameWorld();
		GameObject wood = world.Scene.GetPrefab("portal_wood");
		// Swaps the whole portal_wood block, with its trailing blank line, for one whose quoted
		// name holds ": " and " #", both of which YAML would read differently unquoted; the block
		// also moves the piece from the Hammer to the Hoe.
		string edited = original.Replace("portal_wood:\n" + Block(original, "portal_wood") + "\n",
			"portal_wood:\n  name: \"Gate: one # two\"\n  health: 500\n  damage_modifiers:\n    Fire: Resistant\n  tools: Hoe\n  category: Furniture\n  required_items:\n    Stone: 5\n\n");
		try
		{
			File.WriteAllText(PiecesYml, edited);
			Assert.True(Host.Until(() => wood.GetComponent<Piece>().m_name == "Gate: one # two"));
			Piece piece = wood.GetComponent<Piece>();
			Assert.Equal(("Stone", 5), (piece.m_resources.Single().m_resItem.name, piece.m_resources.Single().m_amount));
			Assert.Equal(Piece.PieceCategory.Furniture, piece.m_category);
			Assert.Equal(500f, wood.GetComponent<WearNTear>().m_health);
			Assert.Equal(HitData.DamageModifier.Resistant, wood.GetComponent<WearNTear>().m_damages.m_fire);
			Assert.False(InTable(world, "Hammer", wood));
			Assert.True(InTable(world, "Hoe", wood));

			// A restart reads the file, merges it and writes it anew: the modifier and the name are read back.
			YAML.Piece.Initialize(Sync);
			YAML.Piece.FinalizeAndSave();
			Assert.Equal("Gate: one # two", Read(PiecesYml, "portal_wood", "name"));
			string block = Block(File.ReadAllText(PiecesYml), "portal_wood");
			Assert.Contains("  damage_modifiers:", block);
			Assert.Contains("    Fire: Resistant", block);
		}
		finally
		{
			File.WriteAllText(PiecesYml, original);
			Host.Until(() => InTable(world, "Hammer", wood));
		}
	}

	[Fact]
	public void AFileThatFailsToParseIsReportedWithItsLineAndLeftAsItIs()
	{
		Host.Start();
		string original = File.ReadAllText(PortalsYml);
		// The index is zero-based, so adding 3 gives the one-based number of the line two below
		// the pp_plane_fire header, where the logged location must point.
		int line = Array.IndexOf(original.Split('\n'), "pp_plane_fire:") + 3;
		// An unquoted "8: 9" puts a mapping inside a plain scalar, which YAML rejects, so the
		// whole file fails to parse.
		string broken = Host.Set(original, "pp_plane_fire", "activation_range", "8: 9");
		int logged = BepInEx.Logging.Logger.Lines.Count;
		try
		{
			File.WriteAllText(PortalsYml, broken);
			Assert.True(Host.Until(() => BepInEx.Logging.Logger.Lines.Skip(logged).Any(l => l.Contains("[Portal.yml] Error loading config"))));
			// The failed load leaves the plane's range at 0 rather than the 8 written in the file.
			Assert.Equal(0f, YAML.Portal.GetPortalConfig("pp_plane_fire").ActivationRange);

			// At a restart the merge stops at the fault and leaves the file for the user to mend.
			YAML.Portal.Initialize(Sync);
			YAML.Portal.FinalizeAndSave();
			Assert.Contains(BepInEx.Logging.Logger.Lines.Skip(logged), l => l.Contains($"[Portal.yml] Location: Line {line},"));
			Assert.Equal(broken, File.ReadAllText(PortalsYml));
		}
		finally
		{
			File.WriteAllText(PortalsYml, original);
		}
	}

	[Fact]
	public void AnEntryOnDiskBeforeTheStartKeepsItsValuesAndGainsTheRegisteredDefaults()
	{
		Host.Start();
		string chaos = Block(File.ReadAllText(PiecesYml), "pp_plane_chaos_perm"), artic = Block(File.ReadAllText(PortalsYml), "pp_plane_artic_frame");
		// Each expected line ends in a space, so the value must be followed by more text on the
		// same line.
		Assert.Contains("  name: 'Chaos Gate' ", chaos);
		Assert.Contains("  category: Custom ", chaos);
		Assert.Contains("  custom_category: Portals ", chaos);
		Assert.Contains("  exit_distance: 3 ", artic);
		Assert.Contains("  reconnect_interval: 5 ", artic);

		using var world = new GameWorld();
		world.Place("pp_plane_chaos_perm", new Vector3(600, 0, 0), 0f, "");
		// The respawn applies Pieces.yml to the prefab, so only the plane placed after it is
		// checked for the file's name and custom category.
		world.Game.RequestRespawn(0f);
		Piece placed = world.Place("pp_plane_chaos_perm", new Vector3(600, 0, 10), 0f, "").GetComponent<Piece>();
		Assert.Equal(("Chaos Gate", PieceManager.PiecePrefabManager.GetCategory("Portals")), (placed.m_name, placed.m_category));
		Assert.True(Registration.Piece.PlaneChaosPerm.SpecialProperties.AdminOnly);
		Assert.Equal(new[] { "Cultivator" }, Registration.Piece.PlaneChaosPerm.Tool.Tools);
	}

	[Fact]
	public void TheFirstSpawnAppliesPiecesYmlAndLaterSpawnsDoNot()
	{
		Host.Start();
		using var world = new GameWorld();
		Piece wood = world.Scene.GetPrefab("portal_wood").GetComponent<Piece>();
		Assert.Empty(wood.m_resources);
		world.Game.RequestRespawn(0f);
		Assert.Equal(new[] { ("GreydwarfEye", 10), ("FineWood", 20), ("SurtlingCore", 2) }, wood.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));

		// One frame clears m_firstSpawn, so the emptied requirement list must survive the second
		// respawn.
		Loop.Step(0.1f);
		Assert.False(world.Game.m_firstSpawn);
		wood.m_resources = new Piece.Requirement[0];
		world.Game.RequestRespawn(0f);
		Assert.Empty(wood.m_resources);
	}
}
