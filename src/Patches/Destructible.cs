/*
 * Adds a tracker to each Destructible, TreeBase and TreeLog when it wakes. The tracker registers
 * its GameObject when the object has a valid view and an IDestructible and is not a Plant,
 * Pickable or Fish; otherwise it removes itself. GetDestructibles exposes the registered objects.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using WorkForHire.Core;

namespace WorkForHire.Patches;

[HarmonyPatch(typeof(global::Destructible), "Awake")]
internal static class Destructible_Awake_Patch
{
	private static void Postfix(global::Destructible __instance) => __instance.gameObject.AddComponent<Destructible>();
}

[HarmonyPatch(typeof(TreeBase), "Awake")]
internal static class TreeBase_Awake_Patch
{
	private static void Postfix(TreeBase __instance) => __instance.gameObject.AddComponent<Destructible>();
}

[HarmonyPatch(typeof(TreeLog), "Awake")]
internal static class TreeLog_Awake_Patch
{
	private static void Postfix(TreeLog __instance) => __instance.gameObject.AddComponent<Destructible>();
}

public class Destructible : MonoBehaviour
{
	private IDestructible destruct;
	/// <summary>
	/// Holds GameObjects rather than components, because three source types share one list.
	/// </summary>
	private static readonly List<GameObject> Destructibles = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		if (!nview || !nview.IsValid()) return;

		destruct = GetComponent<IDestructible>();
		// Plants, pickables and fish are excluded even when they can take damage.
		if (destruct == null || GetComponent<Plant>() || GetComponent<global::Pickable>() || GetComponent<Fish>())
		{
			// Removing the component calls OnDestroy, whose Remove finds nothing to remove.
			Destroy(this);
			return;
		}

		Destructibles.Add(gameObject);
	}

	private void OnDestroy() => Destructibles.Remove(gameObject);

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public static IEnumerable<GameObject> GetDestructibles() => Destructibles;
}
