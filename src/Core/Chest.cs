/*
 * Attaches a Chest component to each networked container that also has a Piece, keeps a static
 * registry of them for radius searches, and moves items into the container over the network.
 * AddItem writes an item's prefab name and data into a package and sends it through the object's
 * view as an RPC. The handler acts only on the owner, rebuilds the item from a temporary instance
 * and inserts it, or drops it above the chest when the inventory refuses it.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace WorkForHire.Core;

/// <summary>
/// Postfix runs after Container.Awake, so m_nview has already been assigned when it is checked.
/// </summary>
[HarmonyPatch(typeof(Container), "Awake")]
public static class Container_Awake_Patch
{
	private static void Postfix(Container __instance)
	{
		// Containers with no Piece or no valid view never get a Chest, so they never enter the
		// registry.
		if (__instance.m_nview && __instance.m_nview.IsValid() &&
		    __instance.gameObject.GetComponent<global::Piece>())
			__instance.gameObject.AddComponent<Chest>();
	}
}

public class Chest : MonoBehaviour
{
	/// <summary>
	/// Shared registry of every Chest whose Awake saw a valid view; GetNearChests reads it.
	/// </summary>
	private static readonly List<Chest> _instances = new();
	private Container container;
	private ZNetView znv;

	private void Awake()
	{
		znv = GetComponent<ZNetView>();
		// With an invalid view the chest skips registration and RPC setup, and container stays
		// null.
		if (!znv.IsValid()) return;

		_instances.Add(this);
		container = GetComponent<Container>();
		znv.Register<ZPackage>("AddItem", RPC_AddItem);
	}

	/// <summary>
	/// Removing a chest that never registered leaves the list unchanged.
	/// </summary>
	private void OnDestroy() => _instances.Remove(this);

	/// <summary>
	/// Appends to the caller's list without clearing it; the test is inclusive, so a chest exactly
	/// 3 units away is found with radius 3.
	/// </summary>
	public static void GetNearChests(Vector3 pos, List<Chest> list, float radius) =>
		list.AddRange(_instances.Where(chest => Vector3.Distance(chest.transform.position, pos) <= radius));

	private void RPC_AddItem(long sender, ZPackage pkg)
	{
		// Non-owner peers drop the message, so the item is inserted once, on the owner's copy of
		// the inventory.
		if (!znv.IsOwner())
			return;

		// Reads must follow AddItem's write order: name, stack, durability, quality, variant,
		// crafter id, crafter name, custom data JSON; an unknown name returns before the rest is
		// read.
		string itemName     = pkg.ReadString();
		var    itemPrefab   = ObjectDB.instance.GetItemPrefab(itemName);
		if (!itemPrefab)
			return;
		int         stack      = pkg.ReadInt();
		float       durability = pkg.ReadSingle();
		int         quality    = pkg.ReadInt();
		int         variant    = pkg.ReadInt();
		long        crafterID  = pkg.ReadLong();
		string      crafterName= pkg.ReadString();
		string      customDataJson  = pkg.ReadString();

		// The flag is set only around this Instantiate so the temporary copy skips network init,
		// and it is cleared right after.
		ZNetView.m_forceDisableInit = true;
		var tempGO = Instantiate(itemPrefab);
		ZNetView.m_forceDisableInit = false;
		var itemDrop = tempGO.GetComponent<ItemDrop>();
		if (!itemDrop)
			return;

		itemDrop.m_itemData.m_stack      = stack;
		itemDrop.m_itemData.m_durability = durability;
		itemDrop.SetQuality(quality);
		itemDrop.m_itemData.m_variant    = variant;
		itemDrop.m_itemData.m_crafterID  = crafterID;
		itemDrop.m_itemData.m_crafterName= crafterName;
		itemDrop.m_itemData.m_customData = fastJSON.JSON.ToObject<Dictionary<string, string>>(customDataJson);

		// AddItem returns false when the inventory cannot take the item.
		bool added = container.m_inventory.AddItem(itemDrop.m_itemData);

		if (!added)
		{
			// Fallback spawns a second copy 2 units above the chest, gives it a clone of the item
			// data, and Save stores that data on the new drop.
			var itemDropGO = Instantiate(tempGO, transform.position + Vector3.up * 2f, Quaternion.identity);
			itemDropGO.GetComponent<ItemDrop>().m_itemData = itemDrop.m_itemData.Clone();
			itemDropGO.GetComponent<ItemDrop>().Save();
		}

		// The temporary copy is destroyed whether or not the item fit.
		Destroy(tempGO);
	}

	/// <summary>
	/// amount overrides only the stack count, so AddItem(drop, 3) sends stack 3 with every other
	/// field taken from the drop; null sends the drop's own stack.
	/// </summary>
	public void AddItem(ItemDrop prefab, int? amount = null)
	{
		if (!prefab) return;

		ZPackage pkg = new();
		pkg.Write(global::Utils.GetPrefabName(prefab.gameObject));
		pkg.Write(amount ?? prefab.m_itemData.m_stack);
		pkg.Write(prefab.m_itemData.m_durability);
		pkg.Write(prefab.m_itemData.m_quality);
		pkg.Write(prefab.m_itemData.m_variant);
		pkg.Write(prefab.m_itemData.m_crafterID);
		pkg.Write(prefab.m_itemData.m_crafterName);
		pkg.Write(fastJSON.JSON.ToJSON(prefab.m_itemData.m_customData));

		znv.InvokeRPC("AddItem", pkg);
	}

	/// <summary>
	/// Overload for a GameObject; it forwards the object's ItemDrop component.
	/// </summary>
	public void AddItem(GameObject prefab, int? amount) => AddItem(prefab.GetComponent<ItemDrop>(), amount);

	/// <summary>
	/// Checks the local copy of the inventory directly, with no RPC.
	/// </summary>
	public bool CanAdd(ItemDrop item, int? amount = null) =>
		container.m_inventory.CanAddItem(item.m_itemData, amount ?? item.m_itemData.m_stack);
}
