/*
 * Adds a tracker to each Fireplace when it wakes, and the tracker keeps a static list of
 * fireplaces that have a valid net view, removing each one on destroy. GetFireplaces exposes that
 * list.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Patches;

[HarmonyPatch(typeof(global::Fireplace), "Awake")]
internal static class Fireplace_Awake_Patch
{
	private static void Postfix(global::Fireplace __instance) => __instance.gameObject.AddComponent<Fireplace>();
}

public class Fireplace : MonoBehaviour
{
	private global::Fireplace fireplace;
	private static readonly List<global::Fireplace> Fireplaces = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		// Without a valid view the field stays null, so OnDestroy removes nothing.
		if (!nview || !nview.IsValid()) return;

		fireplace = GetComponent<global::Fireplace>();
		if (!fireplace) return;

		Fireplaces.Add(fireplace);
	}

	private void OnDestroy()
	{
		if (fireplace)
			Fireplaces.Remove(fireplace);
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public static IEnumerable<global::Fireplace> GetFireplaces() => Fireplaces;
}
