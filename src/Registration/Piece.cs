/*
 * Registers the worker station build piece from the named asset bundle through PieceManager: its
 * English name and description, a cost of 5 Wood, the Misc category and the Workbench requirement.
 * It then adds a Core component to the piece prefab.
 */
using BepInEx;
using ItemManager;
using UnityEngine;
using WorkForHire.Core;

namespace WorkForHire.Registration;

public static class Piece
{
    public static void RegisterPieces(string bundleName)
    {
        AssetBundle bundle = WorkForHire.GetAssetBundle(bundleName);
        
        var piece = new PieceManager.BuildPiece(bundle, "wfh_workerstation");
        piece.Name.English("Work For Hire");
        piece.Description.English("Hire your workers here!");
        piece.RequiredItems.Add("Wood", 5, true);
        piece.Category.Set(PieceManager.BuildPieceCategory.Misc);
        piece.Crafting.Set(PieceManager.CraftingTable.Workbench);
        piece.SpecialProperties = new PieceManager.SpecialProperties
        {
            NoConfig = false
        };
        // The component goes on the prefab, so every placed station carries it.
        piece.Prefab.AddComponent<Core.Core>();
    }
}
