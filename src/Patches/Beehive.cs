/*
 * Adds a tracker to each Beehive when it wakes, and the tracker keeps a static list of beehives
 * that have a valid net view, removing each one when it is destroyed. GetBeehives exposes that
 * list to callers.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Patches;

[HarmonyPatch(typeof(global::Beehive), "Awake")]
internal static class Beehive_Awake_Patch
{
	private static void Postfix(global::Beehive __instance) => __instance.gameObject.AddComponent<Beehive>();
}

public class Beehive : MonoBehaviour
{
	private global::Beehive beehive;
	private static readonly List<global::Beehive> Beehives = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		// Without a valid view the field stays null, so OnDestroy removes nothing.
		if (!nview || !nview.IsValid()) return;

		beehive = GetComponent<global::Beehive>();
		if (!beehive) return;

		Beehives.Add(beehive);
	}

	private void OnDestroy()
	{
		if (beehive)
			Beehives.Remove(beehive);
	}

	/// <summary>
	/// Returns the live list rather than a copy, so it shows later additions and removals.
	/// </summary>
	public static IEnumerable<global::Beehive> GetBeehives() => Beehives;
}
