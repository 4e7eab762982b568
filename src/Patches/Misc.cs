/*
 * Two patches: when the audio manager wakes, every AudioSource inside the prefabs of the
 * "pp_bundle" asset bundle is routed to the game's first mixer group matching "SFX", and
 * Debug.Log(object) calls whose text contains "PlatformUserID" are dropped.
 */
using System;
using ItemManager;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using System.Linq;

namespace PortalPlane.Patches;

public static class Misc
{
    [HarmonyPatch]
	public static class Audio
	{
		[HarmonyPatch(typeof(AudioMan), nameof(AudioMan.Awake))]
		[HarmonyPostfix]
		[UsedImplicitly]
		private static void AudioMan_Awake_Postfix(AudioMan __instance)
		{
			UnityEngine.Audio.AudioMixerGroup[]? sfxGroups = __instance.m_masterMixer.FindMatchingGroups("SFX");
			if (sfxGroups == null || sfxGroups.Length == 0)
				return;

			foreach (var prefabObj in PrefabManager.RegisterAssetBundle("pp_bundle", "assets").LoadAllAssets<GameObject>())
			{
				if (prefabObj == null)
					continue;

				foreach (var audioSource in prefabObj.GetComponentsInChildren<AudioSource>(true))
				{
					if (audioSource == null)
						continue;

					// Only the first matching group is used when several match.
					audioSource.outputAudioMixerGroup = sfxGroups[0];
				}
			}
		}
	}

    [HarmonyPatch(typeof(Debug))]
	private static class DebugLog
	{
		[HarmonyPatch(nameof(Debug.Log), typeof(object))]
		private static bool Prefix(object message)
		{
			// Returning false skips the original Log; a null message passes through.
			if (message?.ToString().Contains("PlatformUserID") == true)
				return false;
			return true;
		}
	}

}
