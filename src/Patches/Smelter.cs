/*
 * Adds a tracker to each Smelter when it wakes, and the tracker keeps a static list of smelters
 * that have a valid net view, removing each one on destroy. GetSmelters exposes that list.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Patches;

[HarmonyPatch(typeof(global::Smelter), "Awake")]
internal static class Smelter_Awake_Patch
{
	private static void Postfix(global::Smelter __instance) => __instance.gameObject.AddComponent<Smelter>();
}

public class Smelter : MonoBehaviour
{
	private global::Smelter smelt;
	private static readonly List<global::Smelter> Smelters = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		// Without a valid view the field stays null, so OnDestroy removes nothing.
		if (!nview || !nview.IsValid()) return;

		smelt = GetComponent<global::Smelter>();
		if (!smelt) return;

		Smelters.Add(smelt);
	}

	private void OnDestroy()
	{
		if (smelt)
			Smelters.Remove(smelt);
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public static IEnumerable<global::Smelter> GetSmelters() => Smelters;
}
