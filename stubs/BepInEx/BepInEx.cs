// Stand-in for the loader BepInEx: the plug-in base class and attributes, the config folder,
// config files with their entries, log sources and the main-thread work queue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID { get; }
		public string Name { get; }
		public Version Version { get; }

		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = System.Version.Parse(Version);
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		[Flags]
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public string DependencyGUID { get; }
		public DependencyFlags Flags { get; }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
		{
			this.DependencyGUID = DependencyGUID;
			this.Flags = Flags;
		}
	}

	/// <summary>
	/// ConfigPath here is built from the working directory. BepInEx builds it from its own install
	/// folder, so the two differ whenever the game is started from somewhere else.
	/// </summary>
	public static class Paths
	{
		/// <summary>BepInEx/config under the current folder.</summary>
		public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
	}

	/// <summary>The plug-in's base class. The loader adds it to a GameObject; its config file is BepInEx/config/&lt;GUID&gt;.cfg.</summary>
	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		public BepInPlugin Info { get; }
		public ConfigFile Config { get; }
		protected ManualLogSource Logger { get; }

		protected BaseUnityPlugin()
		{
			Info = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException("A plug-in needs [BepInPlugin]");
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), true, Info);
			Logger = BepInEx.Logging.Logger.CreateLogSource(Info.Name);
			ThreadingHelper.EnsureInstance();
		}
	}

	/// <summary>Runs queued work on the main thread, in the frame's Update.</summary>
	public class ThreadingHelper : MonoBehaviour
	{
		private static readonly ConcurrentQueue<Action> queue = new();
		private static ThreadingHelper instance;

		public static ThreadingHelper Instance => EnsureInstance();

		internal static ThreadingHelper EnsureInstance()
		{
			if (!instance) instance = new GameObject("BepInEx_ThreadingHelper").AddComponent<ThreadingHelper>();
			return instance;
		}

		public void StartSyncInvoke(Action action) => queue.Enqueue(action);

		private void Update()
		{
			while (queue.TryDequeue(out Action action))
			{
				try { action(); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}
}

namespace BepInEx.Logging
{
	public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

	public class ManualLogSource
	{
		public string SourceName { get; }
		public ManualLogSource(string sourceName) => SourceName = sourceName;

		public void Log(LogLevel level, object data) => Logger.Write($"[{level,-7}:{SourceName,10}] {data}");
		public void LogError(object data) => Log(LogLevel.Error, data);
		public void LogWarning(object data) => Log(LogLevel.Warning, data);
		public void LogInfo(object data) => Log(LogLevel.Info, data);
	}

	public static class Logger
	{
		/// <summary>Every line logged, in order; the console gets them too.</summary>
		public static readonly List<string> Lines = new();

		public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

		internal static void Write(string line)
		{
			lock (Lines) Lines.Add(line);
			Console.WriteLine(line);
		}
	}
}

namespace BepInEx.Configuration
{
	public struct KeyboardShortcut
	{
		private readonly KeyCode[] keys;
		public static readonly KeyboardShortcut Empty = new(KeyCode.None);

		public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => keys = new[] { mainKey }.Concat(modifiers).ToArray();

		public KeyCode MainKey => keys != null && keys.Length > 0 ? keys[0] : KeyCode.None;
		public IEnumerable<KeyCode> Modifiers => keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

		/// <summary>"E + LeftShift": the main key, then the modifiers.</summary>
		public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", keys);

		public static KeyboardShortcut Deserialize(string str)
		{
			try
			{
				KeyCode[] parts = str.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k)).ToArray();
				return parts.Length == 0 ? Empty : new KeyboardShortcut(parts[0], parts.Skip(1).ToArray());
			}
			catch (ArgumentException)
			{
				// An unknown key name gives Empty silently here, while BepInEx returns Empty and
				// also logs the error. Only ArgumentException is caught in this stub, so other
				// parse failures escape to the caller.
				return Empty;
			}
		}
	}

	public class ConfigDescription
	{
		public string Description { get; }
		public ConfigDescription(string description) => Description = description ?? "";
	}

	public class ConfigDefinition
	{
		public string Section { get; }
		public string Key { get; }
		public ConfigDefinition(string section, string key) { Section = section; Key = key; }
		public override string ToString() => Section + "." + Key;
	}

	public abstract class ConfigEntryBase
	{
		public ConfigFile ConfigFile { get; }
		public ConfigDefinition Definition { get; }
		public ConfigDescription Description { get; }
		public Type SettingType { get; }
		public object DefaultValue { get; }
		public abstract object BoxedValue { get; set; }

		protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
		{
			ConfigFile = configFile;
			Definition = definition;
			SettingType = settingType;
			DefaultValue = defaultValue;
			Description = description;
		}

		public string GetSerializedValue() => ConfigFile.Serialize(BoxedValue);
		public void SetSerializedValue(string value) => BoxedValue = ConfigFile.Deserialize(value, SettingType);
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		private T value;
		public event EventHandler SettingChanged;

		internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
			: base(file, definition, typeof(T), defaultValue, description) => value = defaultValue;

		public T Value
		{
			get => value;
			set
			{
				if (Equals(this.value, value)) return;
				this.value = value;
				SettingChanged?.Invoke(this, EventArgs.Empty);
				ConfigFile.OnSettingChanged();
			}
		}

		public override object BoxedValue { get => Value; set => Value = (T)value; }
	}

	/// <summary>
	/// A config file: entries bound by section and key. A value saved in the file is read back when
	/// its entry is bound; the file is written with every entry, its description, type and default.
	/// </summary>
	public class ConfigFile
	{
		private readonly Dictionary<(string, string), string> saved = new();
		private readonly List<ConfigEntryBase> entries = new();
		private readonly BepInPlugin owner;
		public string ConfigFilePath { get; }
		public bool SaveOnConfigSet { get; set; } = true;

		public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
		{
			ConfigFilePath = configPath;
			owner = ownerMetadata;
			if (File.Exists(configPath)) Reload();
			else if (saveOnInit) Save();
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
			Bind(section, key, defaultValue, new ConfigDescription(description));

		/// <summary>
		/// Bind accepts any T in this stub. BepInEx throws ArgumentException when no type converter
		/// exists for T, and it also clamps values to the description's acceptable values, which
		/// this ConfigDescription cannot carry.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
		{
			ConfigEntryBase existing = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
			if (existing != null) return (ConfigEntry<T>)existing;
			var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription ?? new ConfigDescription(""));
			if (saved.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
			entries.Add(entry);
			if (SaveOnConfigSet) Save();
			return entry;
		}

		internal void OnSettingChanged()
		{
			if (SaveOnConfigSet) Save();
		}

		public void Reload()
		{
			saved.Clear();
			string section = "";
			foreach (string raw in File.ReadAllLines(ConfigFilePath))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
				{
					int split = line.IndexOf('=');
					saved[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
				}
			}
			foreach (ConfigEntryBase entry in entries)
				if (saved.TryGetValue((entry.Definition.Section, entry.Definition.Key), out string text))
					entry.SetSerializedValue(text);
		}

		/// <summary>
		/// Only bound entries are written. A key read from the file but never bound is therefore
		/// dropped on the next save, whereas BepInEx keeps such orphaned entries and writes them
		/// back.
		/// </summary>
		public void Save()
		{
			var sb = new StringBuilder();
			if (owner != null)
			{
				sb.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
				sb.AppendLine($"## Plugin GUID: {owner.GUID}");
				sb.AppendLine();
			}
			foreach (var section in entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key))
			{
				sb.AppendLine($"[{section.Key}]");
				sb.AppendLine();
				foreach (ConfigEntryBase entry in section)
				{
					if (entry.Description.Description.Length > 0) sb.AppendLine("## " + entry.Description.Description);
					sb.AppendLine("# Setting type: " + entry.SettingType.Name);
					sb.AppendLine("# Default value: " + Serialize(entry.DefaultValue));
					sb.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
					sb.AppendLine();
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
			File.WriteAllText(ConfigFilePath, sb.ToString());
		}

		internal static string Serialize(object value) => value switch
		{
			null => "",
			bool b => b ? "true" : "false",
			IFormattable f when !(value is Enum) => f.ToString(null, CultureInfo.InvariantCulture),
			_ => value.ToString(),
		};

		internal static object Deserialize(string text, Type type)
		{
			if (type == typeof(string)) return text;
			if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
			if (type.IsEnum) return Enum.Parse(type, text, true);
			if (type == typeof(bool)) return bool.Parse(text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
