// Stand-in for the PieceManager library: a build piece from a bundle, which goes into ZNetScene and the Hammer's
// piece table, named, described and with its requirements, when the game wakes.
using HarmonyLib;
using UnityEngine;

namespace PieceManager;

public enum BuildPieceCategory
{
	Misc
}

public enum CraftingTable
{
	Workbench
}

public struct SpecialProperties
{
	public bool NoConfig;
}

public class BuildPiece
{
	private static readonly List<BuildPiece> Pieces = new();
	public readonly GameObject Prefab;
	public readonly LocalizedText Name = new(), Description = new();
	public readonly RequiredItemList RequiredItems = new();
	/// <summary>
	/// In this stub Category and Crafting only store their values, unlike PieceManager, which sets
	/// the piece's build category and crafting station.
	/// </summary>
	public readonly Setting<BuildPieceCategory> Category = new();
	public readonly Setting<CraftingTable> Crafting = new();
	public SpecialProperties SpecialProperties;

	static BuildPiece() => new Harmony("PieceManager").Patch(AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)),
		postfix: new HarmonyMethod(AccessTools.Method(typeof(BuildPiece), nameof(ZNetScene_Awake_Postfix))));

	public BuildPiece(AssetBundle bundle, string prefabName)
	{
		Prefab = bundle.LoadAsset<GameObject>(prefabName);
		Pieces.Add(this);
	}

	private static void ZNetScene_Awake_Postfix(ZNetScene __instance)
	{
		foreach (BuildPiece buildPiece in Pieces)
		{
			Piece piece = buildPiece.Prefab.GetComponent<Piece>();
			piece.m_name = buildPiece.Name.Text;
			piece.m_description = buildPiece.Description.Text;
			piece.m_resources = buildPiece.RequiredItems.Requirements.Select(r => new Piece.Requirement
				{ m_resItem = ObjectDB.instance.GetItemPrefab(r.Item).GetComponent<ItemDrop>(), m_amount = r.Amount, m_recover = r.Recover }).ToArray();
			__instance.m_prefabs.Add(buildPiece.Prefab);
			__instance.m_namedPrefabs[buildPiece.Prefab.name.GetStableHashCode()] = buildPiece.Prefab;
			ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Add(buildPiece.Prefab);
		}
	}
}

public class LocalizedText
{
	public string Text = "";
	public void English(string text) => Text = text;
}

public class RequiredItemList
{
	public readonly List<(string Item, int Amount, bool Recover)> Requirements = new();
	public void Add(string item, int amount, bool recover) => Requirements.Add((item, amount, recover));
}

public class Setting<T>
{
	public T Value;
	public void Set(T value) => Value = value;
}
