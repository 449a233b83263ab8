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
	private global::Fireplace pick;
	private static readonly List<global::Fireplace> Fireplaces = new();

	private void Awake()
	{
		ZNetView nview = GetComponent<ZNetView>();
		if (!nview || !nview.IsValid()) return;

		pick = GetComponent<global::Fireplace>();
		if (!pick) return;

		Fireplaces.Add(pick);
	}

	private void OnDestroy()
	{
		if (pick)
			Fireplaces.Remove(pick);
	}

	public static IEnumerable<global::Fireplace> GetFireplaces() => Fireplaces;
}
