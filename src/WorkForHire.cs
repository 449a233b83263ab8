/*
 * BepInEx entry point: Awake binds the config, registers the wfh_bundle pieces, runs
 * Core.Prefab.Init, then patches the whole assembly with Harmony; GetAssetBundle loads a bundle
 * from assets.
 */
using BepInEx;
using HarmonyLib;
using ItemManager;
using UnityEngine;

namespace WorkForHire;

[BepInPlugin(ModGUID, ModName, ModVersion)]
public class WorkForHire : BaseUnityPlugin
{
	private const string ModName = "WorkForHire";
	private const string ModVersion = "1.0.0";
	private const string ModGUID = "WorkForHire";

	private void Awake()
	{
		Registration.Config.Bind(Config);
		Registration.Piece.RegisterPieces("wfh_bundle");
		Core.Prefab.Init();
		new Harmony(ModGUID).PatchAll(typeof(WorkForHire).Assembly);
	}

	public static AssetBundle GetAssetBundle(string name) => PrefabManager.RegisterAssetBundle(name, "assets");
}
