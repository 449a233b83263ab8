using HarmonyLib;
using UnityEngine;
using WorkForHire.Registration;
using Xunit;

public class LoadingTests
{
	public LoadingTests() => Host.Boot();

	[Fact]
	public void Loading_binds_the_config_registers_the_piece_and_prefabs_and_patches()
	{
		Piece piece = Host.StationPiece;
		Assert.Equal(("Work For Hire", "Hire your workers here!"), (piece.m_name, piece.m_description));
		Assert.Equal(("Wood", 5), (piece.m_resources.Single().m_resItem.name, piece.m_resources.Single().m_amount));
		Assert.True(ZNetScene.instance.GetPrefab("wfh_worker") && ZNetScene.instance.GetPrefab("wfh_workerexplosion"));
		Assert.Equal(20f, Config.MaxStationDistance.Value);
		Assert.True(Harmony.HasAnyPatches("WorkForHire"));
	}

	[Fact]
	public void The_bundles_sounds_play_through_the_games_SFX_group()
	{
		AudioSource sound = ZNetScene.instance.GetPrefab("wfh_workerexplosion").GetComponent<AudioSource>();
		Assert.Same(AudioMan.instance.m_masterMixer.FindMatchingGroups("SFX")[0], sound.outputAudioMixerGroup);
	}

	[Fact]
	public void Log_lines_about_PlatformUserID_are_dropped()
	{
		// Printed swaps Console.Out for a StringWriter while the action runs, so only the line
		// without PlatformUserID is expected to be captured.
		string printed = Site.Printed(() =>
		{
			Debug.Log("PlatformUserID: 12345");
			Debug.Log("kept line");
		});
		Assert.Equal("kept line", printed.Trim());
	}
}
