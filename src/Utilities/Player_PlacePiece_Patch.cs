/*
 * Places station pieces only where Core.CanBuild accepts the ghost's position; other pieces, or no
 * ghost, place as usual.
 */
using HarmonyLib;

namespace WorkForHire.Utilities;

[HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
public static class Player_PlacePiece_Patch
{
	static bool Prefix(Piece piece)
	{
		if (!piece.GetComponent<Core.Core>() || !Player.m_localPlayer.m_placementGhost) return true;
		return Core.Core.CanBuild(Player.m_localPlayer.m_placementGhost.transform.position);
	}
}
