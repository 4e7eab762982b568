using System;
using System.IO;
using System.Linq;
using PortalPlane.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortalPlane.Tests;

/// <summary>
/// The plug-in is started once per test run, as the loader starts it, in an empty folder; each
/// test builds its own world around it.
/// </summary>
public static class Host
{
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "portalplane-tests-" + Guid.NewGuid().ToString("N"));
	public static readonly string ConfigFolder = Path.Combine(Folder, "BepInEx", "config", "WelriDor", "PortalPlane");
	private static PortalPlanePlugin plugin;

	public static PortalPlanePlugin Start()
	{
		if (plugin == null)
		{
			Directory.CreateDirectory(Folder);
			Directory.SetCurrentDirectory(Folder);
			// Each file holds one entry from before the first start, with only some of its fields.
			Directory.CreateDirectory(ConfigFolder);
			File.WriteAllText(Path.Combine(ConfigFolder, "Portals.yml"), "pp_plane_artic_frame:\n  exit_distance: 3\n");
			File.WriteAllText(Path.Combine(ConfigFolder, "Pieces.yml"), "pp_plane_chaos_perm:\n  name: Chaos Gate\n  admin_only: true\n  tools: Cultivator\n  required_items:\n    Stone: 2\n");
			plugin = GameWorld.StartPlugin();
		}
		// A file written by an earlier test is reloaded by the plug-in's file watch shortly after:
		// that reload is let through first, so it can't replace settings a test sets in memory.
		Until(() => Directory.GetFiles(ConfigFolder, "*.yml").All(f => (DateTime.UtcNow - File.GetLastWriteTimeUtc(f)).TotalSeconds > 1.5), 30);
		UnityEngine.Loop.Step();
		return plugin;
	}

	/// <summary>Steps frames while real time passes, for work that arrives from other threads (file watches, disk).</summary>
	public static bool Until(Func<bool> condition, double realSeconds = 5)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > realSeconds) return false;
			System.Threading.Thread.Sleep(10);
			UnityEngine.Loop.Step();
		}
		return true;
	}

	/// <summary>The file's text with the first "key:" line of that top-level block set to the value.</summary>
	public static string Set(string yaml, string block, string key, string value)
	{
		string[] lines = yaml.Split('\n');
		int start = Array.IndexOf(lines, block + ":");
		int line = Enumerable.Range(start, lines.Length - start).First(i => lines[i].StartsWith("  " + key + ":"));
		lines[line] = $"  {key}: {value}";
		return string.Join("\n", lines);
	}

	/// <summary>Saves Portals.yml with the settings in the entry, waits until they are loaded, runs the test, saves the file back.</summary>
	public static void WithPortalSettings(string entry, Func<bool> loaded, string[] settings, Action test)
	{
		Start();
		string file = Path.Combine(ConfigFolder, "Portals.yml");
		string original = File.ReadAllText(file);
		string edited = settings.Select(s => s.Split(new[] { ':' }, 2)).Aggregate(original, (yaml, s) => Set(yaml, entry, s[0], s[1].Trim()));
		try
		{
			File.WriteAllText(file, edited);
			Assert.True(Until(loaded));
			test();
		}
		finally
		{
			File.WriteAllText(file, original);
			Until(() => !loaded());
		}
	}

	/// <summary>Runs the test with the portal type's settings changed in memory, then puts every setting back.</summary>
	public static void WithPortalConfig(string name, Action<YAML.PortalConfig> change, Action test)
	{
		Start();
		YAML.PortalConfig config = YAML.Portal.GetPortalConfig(name);
		System.Reflection.PropertyInfo[] properties = typeof(YAML.PortalConfig).GetProperties();
		object[] saved = properties.Select(p => p.GetValue(config)).ToArray();
		try
		{
			change(config);
			test();
		}
		finally
		{
			for (int i = 0; i < properties.Length; i++) properties[i].SetValue(config, saved[i]);
		}
	}
}
