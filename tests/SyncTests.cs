/*
 * Tests how Portals.yml and Pieces.yml travel from server to client over the routed RPC named Rpc.
 * Each message carries an id, PortalConfigYaml or PieceConfigYaml, and a plain YAML string. One
 * server test listens for what a saved file sends. Client tests push messages with
 * ZRoutedRpc.Deliver and check the live config, placed portals, prefabs and the files on disk.
 * Every test reads the original files first and restores them in finally; Restore also re-delivers
 * the original settings, since a client keeps what it last received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PortalPlane.Example;
using PortalPlane.YAML;
using PortalPlane.YAML.Utils;
using UnityEngine;
using Xunit;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using static PortalPlane.Tests.ConfigTests;

namespace PortalPlane.Tests;

/// <summary>Portals.yml and Pieces.yml go from the server to the clients through the plug-in's ConfigSync.</summary>
public class SyncTests
{
	/// <summary>
	/// Handlers the tests register under this name see every message sent on it.
	/// </summary>
	private const string Rpc = "WelriDor.PortalPlane ConfigSync";
	private static readonly IDeserializer In = YamlHelper.CreateDeserializerBuilder().WithNamingConvention(UnderscoredNamingConvention.Instance).IgnoreUnmatchedProperties().Build();
	private static readonly ISerializer Out = YamlHelper.CreateSerializerBuilder().WithNamingConvention(UnderscoredNamingConvention.Instance).Build();

	private static float? FireRange() => Portal.GetPortalConfig("pp_plane_fire").ActivationRange;

	/// <summary>The settings of the file as the server sends them: plain YAML, after the change.</summary>
	private static string Value<T>(string file, string name, System.Action<T> change)
	{
		// Reads the whole file as a name-to-settings map, changes one entry and writes the whole
		// map back, so a message always holds every entry. An unknown name throws
		// KeyNotFoundException.
		var settings = In.Deserialize<Dictionary<string, T>>(file);
		change(settings[name]);
		return Out.Serialize(settings);
	}

	/// <summary>Hands the client the settings of both files as they were, and writes the files back.</summary>
	private static void Restore(string portals, string pieces)
	{
		// The empty change sends the files' own values, undoing what a test pushed into the
		// client's memory.
		ZRoutedRpc.instance.Deliver(2, Rpc, "PortalConfigYaml", Value<PortalConfig>(portals, "pp_plane_fire", c => { }));
		ZRoutedRpc.instance.Deliver(2, Rpc, "PieceConfigYaml", Value<PieceConfig>(pieces, "portal_wood", c => { }));
		File.WriteAllText(PortalsYml, portals);
		File.WriteAllText(PiecesYml, pieces);
	}

	/// <summary>
	/// Skips to the line that is exactly the block header, then returns the first later line that
	/// starts with two spaces and the key. It throws if either is absent.
	/// </summary>
	private static string Line(string file, string block, string key) =>
		file.Split('\n').SkipWhile(l => l != block + ":").First(l => l.StartsWith("  " + key + ":"));

	[Fact]
	public void TheServerSendsASavedPortalsYml()
	{
		Host.Start();
		string original = File.ReadAllText(PortalsYml);
		using var world = new GameWorld();
		bool sent7 = false;
		// The handler ORs into sent7, so once a matching message arrives later messages cannot
		// clear the flag.
		ZRoutedRpc.instance.Register<string, object>(Rpc, (sender, id, value) =>
			sent7 |= id == "PortalConfigYaml" && In.Deserialize<Dictionary<string, PortalConfig>>((string)value)["pp_plane_fire"].ActivationRange == 7f);
		try
		{
			File.WriteAllText(PortalsYml, Host.Set(original, "pp_plane_fire", "activation_range", "7"));
			Assert.True(Host.Until(() => sent7));
		}
		finally
		{
			File.WriteAllText(PortalsYml, original);
			Host.Until(() => FireRange() == 0f);
		}
	}

	[Fact]
	public void AClientTakesTheServersSettingsRewritesItsFilesAndAppliesThem()
	{
		Host.Start();
		string portals = File.ReadAllText(PortalsYml), pieces = File.ReadAllText(PiecesYml);
		// server: false makes this world a client, so delivered messages are applied as received
		// settings.
		using var world = new GameWorld(server: false);
		TeleportWorld fire = world.Place("pp_plane_fire", Vector3.zero, 0f, "sync");
		GameObject wood = world.Scene.GetPrefab("portal_wood");
		try
		{
			ZRoutedRpc.instance.Deliver(2, Rpc, "PortalConfigYaml", Value<PortalConfig>(portals, "pp_plane_fire", c => c.ActivationRange = 7f));
			// Both the config and the portal already placed take range 7 without being placed
			// again.
			Assert.Equal(7f, FireRange());
			Assert.Equal(7f, fire.m_activationRange);
			// The rewritten file keeps its trailing comment: the value 7, padding spaces, then "#
			// Default: 7 |".
			Assert.Matches(@"^  activation_range: 7 +# Default: 7 \|", Line(File.ReadAllText(PortalsYml), "pp_plane_fire", "activation_range"));

			ZRoutedRpc.instance.Deliver(2, Rpc, "PieceConfigYaml", Value<PieceConfig>(pieces, "portal_wood", c => c.Name = "Gate"));
			Assert.Equal("Gate", wood.GetComponent<Piece>().m_name);
			// String values are written in single quotes.
			Assert.Matches(@"^  name: 'Gate' +# Default: Gate \|", Line(File.ReadAllText(PiecesYml), "portal_wood", "name"));
		}
		finally
		{
			Restore(portals, pieces);
		}
	}

	[Fact]
	public void AClientThatJoinsGetsTheFilesTheServerStartedWith()
	{
		Host.Start();
		string portals = File.ReadAllText(PortalsYml), pieces = File.ReadAllText(PiecesYml);
		var sent = new Dictionary<string, object>();
		// A server world lives just long enough for RPC_PeerInfo(2) to send its settings. The
		// handler stores each message by id, and disposing the world ends the server before the
		// client is built.
		using (var server = new GameWorld())
		{
			ZRoutedRpc.instance.Register<string, object>(Rpc, (sender, id, value) => sent[id] = value);
			server.Net.RPC_PeerInfo(2);
		}
		// The captured YAML holds the server's start-up values: exit distance 3 for the artic
		// frame and the name "Chaos Gate" for the chaos perm.
		Assert.Equal(3f, In.Deserialize<Dictionary<string, PortalConfig>>((string)sent["PortalConfigYaml"])["pp_plane_artic_frame"].ExitDistance);
		Assert.Equal("Chaos Gate", In.Deserialize<Dictionary<string, PieceConfig>>((string)sent["PieceConfigYaml"])["pp_plane_chaos_perm"].Name);

		using var world = new GameWorld(server: false);
		TeleportWorld artic = world.Place("pp_plane_artic_frame", Vector3.zero, 0f, "join");
		world.Place("pp_plane_chaos_perm", new Vector3(0, 0, 10), 0f, "join");
		try
		{
			// The client's own settings differ until the server's arrive.
			ZRoutedRpc.instance.Deliver(1, Rpc, "PortalConfigYaml", Value<PortalConfig>(portals, "pp_plane_artic_frame", c => c.ExitDistance = 9f));
			ZRoutedRpc.instance.Deliver(1, Rpc, "PieceConfigYaml", Value<PieceConfig>(pieces, "pp_plane_chaos_perm", c => c.Name = "Other"));
			Assert.Equal(9f, artic.m_exitDistance);
			// Replaying the captured messages overrides the 9 and "Other" set just before it, and
			// the server's values are also written into the client's files.
			foreach (var (id, value) in sent) ZRoutedRpc.instance.Deliver(1, Rpc, id, value);
			Assert.Equal(3f, artic.m_exitDistance);
			Assert.Matches(@"^  exit_distance: 3 ", Line(File.ReadAllText(PortalsYml), "pp_plane_artic_frame", "exit_distance"));
			Assert.Equal("Chaos Gate", world.Scene.GetPrefab("pp_plane_chaos_perm").GetComponent<Piece>().m_name);
			Assert.Matches(@"^  name: 'Chaos Gate' ", Line(File.ReadAllText(PiecesYml), "pp_plane_chaos_perm", "name"));
		}
		finally
		{
			Restore(portals, pieces);
		}
	}

	[Fact]
	public void OnAClientAnEmptyValueAndItsOwnSaveChangeNothing()
	{
		Host.Start();
		string original = File.ReadAllText(PortalsYml);
		using var world = new GameWorld(server: false);
		try
		{
			// An empty value changes neither the config, still 0, nor the file, which stays
			// identical.
			ZRoutedRpc.instance.Deliver(2, Rpc, "PortalConfigYaml", "");
			Assert.Equal(0f, FireRange());
			Assert.Equal(original, File.ReadAllText(PortalsYml));

			File.WriteAllText(PortalsYml, Host.Set(original, "pp_plane_fire", "activation_range", "9"));
			// On a client, saving its own file is not applied: within the short wait given by the
			// second argument, the range never becomes 9.
			Assert.False(Host.Until(() => FireRange() == 9f, 1));
		}
		finally
		{
			File.WriteAllText(PortalsYml, original);
		}
	}
}
