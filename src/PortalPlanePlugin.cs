/*
 * Starts the plug-in. Awake binds the settings, gives the shared ConfigSync to the portal and
 * piece YAML settings, fills the cache, and registers effects and pieces from the "pp_bundle"
 * bundle. It then starts watching the YAML folder and applies every Harmony patch in the assembly.
 * The config helpers bind an entry in the plug-in's config file and register it with that same
 * ConfigSync.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;

[BepInPlugin(ModGUID, ModName, ModVersion)]
public class PortalPlanePlugin : BaseUnityPlugin
{
	internal const string ModName = "PortalPlane";
	internal const string ModVersion = "1.0.0";
	internal const string Author = "WelriDor";
	internal const string ModGUID = Author + "." + ModName;

	public static PortalPlanePlugin context = null!;
	public static readonly ManualLogSource PortalPlaneLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
	/// <summary>
	/// Both version fields are ModVersion, so ServerSync expects the other side to run this version
	/// or a newer one.
	/// </summary>
	private static readonly ConfigSync ConfigSync = new(ModGUID) { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };
	private FileSystemWatcher _yamlWatcher = null!;

	private void Awake()
	{
		context = this;
		PortalPlane.Registration.Config.RegisterAll(Config, ModGUID);
		// Both settings files get the ConfigSync before any portal or piece registers.
		PortalPlane.YAML.Portal.Initialize(ConfigSync);
		PortalPlane.YAML.Piece.Initialize(ConfigSync);
		PortalPlane.Core.Cache.Initialize();
		PortalPlane.Registration.Effect.RegisterAll("pp_bundle");
		PortalPlane.Registration.Piece.RegisterAll("pp_bundle");
		WatchYamlFiles();
		new Harmony(ModGUID).PatchAll(Assembly.GetExecutingAssembly());
	}

	/// <summary>
	/// A save of Portals.yml or Pieces.yml reloads that file on the main thread, once for the
	/// changes that arrive before the reload runs.
	/// </summary>
	private void WatchYamlFiles()
	{
		HashSet<string> pending = new();
		// Only *.yml files directly inside the plug-in's own config subfolder are watched. That
		// folder must exist when the watcher is built, because the FileSystemWatcher constructor
		// throws for a missing directory.
		_yamlWatcher = new FileSystemWatcher(Path.Combine(Paths.ConfigPath, Author, ModName), "*.yml");
		_yamlWatcher.Changed += (_, e) =>
		{
			// Changed fires on a worker thread and often several times for one save. The set lets
			// only the first event per file name queue a reload.
			lock (pending)
				if (!pending.Add(e.Name)) return;
			ThreadingHelper.Instance.StartSyncInvoke(() =>
			{
				// The name leaves the set before the reload runs, so a save that lands during or
				// after this reload queues another one.
				lock (pending) pending.Remove(e.Name);
				if (e.Name == "Portals.yml") PortalPlane.YAML.Portal.ReloadAndApply();
				else if (e.Name == "Pieces.yml") PortalPlane.YAML.Piece.ReloadAndApply();
			});
		};
		_yamlWatcher.IncludeSubdirectories = false;
		_yamlWatcher.EnableRaisingEvents = true;
	}

	public ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
	{
		ConfigEntry<T> configEntry = Config.Bind(group, name, value, description);
		SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
		syncedConfigEntry.SynchronizedConfig = synchronizedSetting;
		return configEntry;
	}

	public ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) =>
		config(group, name, value, new ConfigDescription(description), synchronizedSetting);
}
