/*
 * Loads the worker and worker-explosion prefabs from the asset bundle, adds the Worker behaviour
 * to the worker prefab, and registers both in ZNetScene's named prefab table when the scene wakes.
 * Init must run before ZNetScene.Awake, since the postfix reads both fields.
 */
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Core;

public static class Prefab
{
	public static GameObject Worker;
	public static GameObject WorkerExplosion;

	public static void Init()
	{
		Worker = WorkForHire.GetAssetBundle("wfh_bundle").LoadAsset<GameObject>("wfh_worker");
		Worker.AddComponent<Worker>();
		
		WorkerExplosion = WorkForHire.GetAssetBundle("wfh_bundle").LoadAsset<GameObject>("wfh_workerexplosion");
	}
	
	[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
	private static class ZNetScene_Awake_Patch
	{
		private static void Postfix(ZNetScene __instance)
		{
			// Entries are keyed by the stable hash of each prefab's name, overwriting any entry
			// with the same key.
			__instance.m_namedPrefabs[Worker.name.GetStableHashCode()] = Worker;
			__instance.m_namedPrefabs[WorkerExplosion.name.GetStableHashCode()] = WorkerExplosion;
		}
	}
}
