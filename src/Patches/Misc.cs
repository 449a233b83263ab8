/*
 * Holds two Harmony patches. After AudioMan wakes, one registers the asset bundle and routes every
 * AudioSource in its GameObject assets to the master mixer's SFX group. The other suppresses
 * Debug.Log(object) messages whose text contains "PlatformUserID".
 */
using HarmonyLib;
using ItemManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace WorkForHire.Patches;

public static class Misc
{	
	[HarmonyPatch]
	public static class AudioPatches
	{
		[UsedImplicitly]
		[HarmonyPatch(typeof(AudioMan), nameof(AudioMan.Awake))]
		[HarmonyPostfix]
		private static void AudioMan_Awake_Postfix(AudioMan __instance)
		{
			// Takes the first group that matches "SFX".
			AudioMixerGroup audioMixerGroup = __instance.m_masterMixer.FindMatchingGroups("SFX")[0];
			
			AssetBundle bundle = PrefabManager.RegisterAssetBundle("wfh_bundle", "assets");
			
			foreach (GameObject g in bundle.LoadAllAssets<GameObject>())
			{
				// Passing true includes AudioSources on inactive children.
				foreach (AudioSource audioSource in g.GetComponentsInChildren<AudioSource>(true))
				{
					audioSource.outputAudioMixerGroup = audioMixerGroup;
				}
			}
		}
	}
	
	[HarmonyPatch(typeof(Debug))]
	private static class Debug_Log_Patch
	{
		[HarmonyPatch(nameof(Debug.Log), typeof(object))]
		private static bool Prefix(object message)
		{
			// Returning false from a Harmony prefix skips the original Log, so matching messages
			// are dropped; null messages are still logged.
			return message == null || !message.ToString().Contains("PlatformUserID");
		}
	}
}
