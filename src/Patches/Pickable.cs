/*
 * Adds a tracker to each Pickable when it wakes, and the tracker keeps a static list of pickables
 * that have a valid net view, removing each one on destroy. GetPickables exposes that list.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Patches;

[HarmonyPatch(typeof(global::Pickable), "Awake")]
internal static class Pickable_Awake_Patch
{
	private static void Postfix(global::Pickable __instance) => __instance.gameObject.AddComponent<Pickable>();
}

public class Pickable : MonoBehaviour
{
	private global::Pickable pick;
	private static readonly List<global::Pickable> pickables = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		// Without a valid view the field stays null, so OnDestroy removes nothing.
		if (!nview || !nview.IsValid()) return;

		pick = GetComponent<global::Pickable>();
		if (!pick) return;

		pickables.Add(pick);
	}

	private void OnDestroy()
	{
		if (pick)
			pickables.Remove(pick);
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public static IEnumerable<global::Pickable> GetPickables() => pickables;
}
