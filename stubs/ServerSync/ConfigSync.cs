// Stand-in for the library ServerSync, which plug-ins carry inside themselves (the rest of it is
// src/ServerSync/ServerSync.cs): ConfigSync and CustomSyncedValueBase. The server, or a game with
// no network, is the source of truth: a value set there raises ValueChanged and goes to the
// clients through the game's routed RPCs, as every value does to a client that joins; on a
// client, a value that arrives is taken and raises ValueChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;

namespace ServerSync
{
	public class ConfigSync
	{
		internal static readonly List<ConfigSync> All = new();
		internal readonly List<CustomSyncedValueBase> customValues = new();

		public string Name { get; }
		public string DisplayName { get; set; }
		public string CurrentVersion { get; set; }
		public string MinimumRequiredVersion { get; set; }

		public ConfigSync(string name)
		{
			Name = name;
			All.Add(this);
		}

		internal string RpcName => Name + " ConfigSync";

		/// <summary>The server, or a game with no network, owns the values.</summary>
		public static bool IsSourceOfTruth => ZNet.instance == null || ZNet.instance.IsServer();

		public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry) => new(configEntry);

		internal void Send(CustomSyncedValueBase value, long target = ZRoutedRpc.Everybody)
		{
			if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
			ZRoutedRpc.instance?.InvokeRoutedRPC(target, RpcName, value.Identifier, value.BoxedValue);
		}

		private void Receive(long sender, string identifier, object value)
		{
			if (IsSourceOfTruth) return;
			customValues.FirstOrDefault(v => v.Identifier == identifier)?.Receive(value);
		}

		[HarmonyPatch(typeof(ZNet), "Awake")]
		private static class RegisterOnNetwork
		{
			private static void Postfix()
			{
				foreach (ConfigSync sync in All) ZRoutedRpc.instance.Register<string, object>(sync.RpcName, sync.Receive);
			}
		}

		/// <summary>A client that joins gets every synced value the server holds.</summary>
		[HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
		private static class SendOnJoin
		{
			private static void Postfix(long peerID)
			{
				foreach (ConfigSync sync in All)
					foreach (CustomSyncedValueBase value in sync.customValues) sync.Send(value, peerID);
			}
		}
	}

	public abstract class CustomSyncedValueBase
	{
		public object LocalBaseValue;
		public readonly string Identifier;
		public readonly Type Type;
		public readonly int Priority;
		private readonly ConfigSync configSync;
		private object boxedValue;

		public event Action ValueChanged;

		protected bool localIsOwner => ConfigSync.IsSourceOfTruth;

		protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
		{
			this.configSync = configSync;
			Identifier = identifier;
			Type = type;
			Priority = priority;
			configSync.customValues.Add(this);
		}

		/// <summary>Setting a new value raises ValueChanged; on the server it also goes to the clients.</summary>
		public object BoxedValue
		{
			get => boxedValue;
			set
			{
				if (Equals(boxedValue, value)) return;
				boxedValue = value;
				ValueChanged?.Invoke();
				configSync.Send(this);
			}
		}

		internal void Receive(object value)
		{
			boxedValue = value;
			ValueChanged?.Invoke();
		}
	}
}
