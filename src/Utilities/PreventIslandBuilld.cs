using HarmonyLib;

namespace WorkForHire.Utilities;

[HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
public static class PreventIslandBuilld
{
	static bool Prefix(Piece piece)
	{
		if (!piece.GetComponent<Core.Core>() || !Player.m_localPlayer.m_placementGhost) return true;
		return Core.Core.CanBuild(Player.m_localPlayer.m_placementGhost.transform.position);
	}
}
