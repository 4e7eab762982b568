/*
 * Creates BepInEx config entries for the plugin through two pairs of helpers and registers the
 * single keybind entry defined here. The Local helpers bind directly on the plugin's ConfigFile,
 * while the Sync helpers go through the plugin's own config method. Every helper returns null when
 * the plugin context tests false, so RegisterAll has to run after that context exists.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PortalPlane.Registration;

public static class Config
{
	public static ConfigEntry<KeyboardShortcut> FuelContainerKey { get; private set; } = null!;
	
	public static ConfigEntry<T> LocalConfig<T>(string section, string key, T defaultValue, string description)
	{
		if (!PortalPlanePlugin.context)
			return null!;
		
		return PortalPlanePlugin.context.Config.Bind(section, key, defaultValue, description);
	}

	public static ConfigEntry<T> LocalConfig<T>(string section, string key, T defaultValue, ConfigDescription description)
	{
		// Unlike the string overload, this one also returns null when the context has no
		// ConfigFile.
		if (!PortalPlanePlugin.context || PortalPlanePlugin.context!.Config == null)
			return null!;
		
		return PortalPlanePlugin.context.Config.Bind(section, key, defaultValue, description);
	}

	public static ConfigEntry<T> SyncConfig<T>(string section, string key, T defaultValue, string description)
	{
		if (!PortalPlanePlugin.context)
			return null!;
		
		return PortalPlanePlugin.context.config(section, key, defaultValue, description);
	}

	public static ConfigEntry<T> SyncConfig<T>(string section, string key, T defaultValue, ConfigDescription description)
	{
		if (!PortalPlanePlugin.context)
			return null!;
		
		return PortalPlanePlugin.context.config(section, key, defaultValue, description);
	}

	public static void RegisterAll(ConfigFile config, string modGuid)
    {
		// The default shortcut is E with LeftShift as its modifier, so Shift+E.
		FuelContainerKey = LocalConfig(
			"Keybinds",
			"Portal Fuel Container Key",
			new KeyboardShortcut(KeyCode.E, KeyCode.LeftShift),
			"Key to open portal fuel container");
    }
}
