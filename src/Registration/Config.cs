/*
 * Holds the plug-in's settings as static BepInEx config entries in the Station, Upkeep, Tools and
 * Weapon sections. Every field stays null until Bind runs, so Bind must come before any read, and
 * the plug-in's Awake calls it first. The entries are public and writable, so a Value can be
 * changed at run time, as the example does to switch on upkeep.
 */
using BepInEx.Configuration;

namespace WorkForHire.Registration;

public static class Config
{
	public static ConfigEntry<float> MaxStationDistance;
	public static ConfigEntry<int> MaxWorkers;
	public static ConfigEntry<string> WorkerAddPrefab;
	public static ConfigEntry<string> StationCostPrefab;
	public static ConfigEntry<int> StationCostPrefabAmount;
	public static ConfigEntry<int> StationCostCycle;
	public static ConfigEntry<float> WorkerToolDamageChop;
	public static ConfigEntry<float> WorkerToolDamagePickaxe;
	public static ConfigEntry<float> WorkerToolDamageBlunt;
	public static ConfigEntry<float> WorkerWeaponDamage;
	public static ConfigEntry<float> WorkerWeaponDamageBlunt;
	public static ConfigEntry<float> WorkerWeaponDamageSlash;
	/// <summary>
	/// This field is bound to the Weapon key Pierce Damage.
	/// </summary>
	public static ConfigEntry<float> WorkerWeaponDamagePiece;
	public static ConfigEntry<float> WorkerWeaponDamageFire;
	public static ConfigEntry<float> WorkerWeaponDamageFrost;
	public static ConfigEntry<float> WorkerWeaponDamageLightning;
	public static ConfigEntry<float> WorkerWeaponDamagePoison;
	public static ConfigEntry<float> WorkerWeaponDamageSpirit;

	internal static void Bind(ConfigFile config)
	{
		// BepInEx stores a setting under its section and key, so renaming either one drops the
		// value a user saved under the old name.
		MaxStationDistance = config.Bind("Station", "Max Station Distance", 20f, "How far from its station a worker goes, across and up or down.");
		MaxWorkers = config.Bind("Station", "Max Workers", 5, "The most workers a station can have.");
		WorkerAddPrefab = config.Bind("Station", "Worker Add Prefab", "Coins", "The item that adds a worker when used on a station; empty: none.");
		// The empty default leaves upkeep off until an item name is set, as the example does with
		// Coins.
		StationCostPrefab = config.Bind("Upkeep", "Station Cost Prefab", "", "The item a station takes from its container as upkeep; empty: no upkeep.");
		StationCostPrefabAmount = config.Bind("Upkeep", "Station Cost Prefab Amount", 1, "How many of that item a station takes.");
		// With the defaults and an item set, a station takes 1 of it once every 10 work cycles;
		// the example's amount of 2 makes 2 Coins exactly one payment.
		StationCostCycle = config.Bind("Upkeep", "Station Cost Cycle", 10, "Every how many work cycles a station takes its upkeep.");
		WorkerToolDamageChop = config.Bind("Tools", "Chop Damage", 25f, "The chop damage of a worker's hit on trees and logs.");
		WorkerToolDamagePickaxe = config.Bind("Tools", "Pickaxe Damage", 25f, "The pickaxe damage of a worker's hit on rocks.");
		WorkerToolDamageBlunt = config.Bind("Tools", "Blunt Damage", 0f, "The blunt damage of a worker's hit on destructibles.");
		// By default the only non-zero weapon value is 20 slash, so a worker's attack is slash
		// damage alone.
		WorkerWeaponDamage = config.Bind("Weapon", "Damage", 0f, "The plain damage of a worker's attack on a creature.");
		WorkerWeaponDamageBlunt = config.Bind("Weapon", "Blunt Damage", 0f, "The blunt damage of a worker's attack.");
		WorkerWeaponDamageSlash = config.Bind("Weapon", "Slash Damage", 20f, "The slash damage of a worker's attack.");
		WorkerWeaponDamagePiece = config.Bind("Weapon", "Pierce Damage", 0f, "The pierce damage of a worker's attack.");
		WorkerWeaponDamageFire = config.Bind("Weapon", "Fire Damage", 0f, "The fire damage of a worker's attack.");
		WorkerWeaponDamageFrost = config.Bind("Weapon", "Frost Damage", 0f, "The frost damage of a worker's attack.");
		WorkerWeaponDamageLightning = config.Bind("Weapon", "Lightning Damage", 0f, "The lightning damage of a worker's attack.");
		WorkerWeaponDamagePoison = config.Bind("Weapon", "Poison Damage", 0f, "The poison damage of a worker's attack.");
		WorkerWeaponDamageSpirit = config.Bind("Weapon", "Spirit Damage", 0f, "The spirit damage of a worker's attack.");
	}
}
