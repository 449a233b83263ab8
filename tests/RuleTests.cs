/*
 * Checks the rules that limit a work cycle, each on its own Site: reach, included and excluded
 * prefabs, distance from players, worker count, operation order, the enabled switch and upkeep.
 */
using UnityEngine;
using WorkForHire.Core;
using WorkForHire.Registration;
using Xunit;

public class RuleTests : Site
{
	[Fact]
	public void Workers_reach_MaxStationDistance_across_and_up_or_down()
	{
		Station._workerAmount = 3;
		Inventory chest = Chest(3f, 2);
		float reach = Config.MaxStationDistance.Value;
		// The Wood at 19, 19 lies about 26.9 m away in a straight line yet is expected to be
		// carried, so reach is checked per axis. The Stone 21 m across and the Resin 21 m up are
		// expected to stay.
		Host.Drop("Wood", 1, At(reach - 1f, 0f, reach - 1f));
		Host.Drop("Stone", 1, At(reach + 1f, 0f));
		Host.Drop("Resin", 1, At(1f, 1f, reach + 1f));
		Cycle();
		Assert.Equal((1, 0, 0), (chest.CountItems("Wood"), chest.CountItems("Stone"), chest.CountItems("Resin")));
	}

	[Fact]
	public void Only_included_prefabs_are_worked_on_and_excluded_ones_never()
	{
		Station._workerAmount = 2;
		Inventory chest = Chest(3f, 2);
		DropWoodAndResin();
		Station._includedOnlyPrefabs = "Wood";
		Cycle();
		Assert.Equal((1, 0), (chest.CountItems("Wood"), chest.CountItems("Resin")));

		Host.Drop("Wood", 1, At(5f, 5f));
		(Station._includedOnlyPrefabs, Station._excludedPrefabs) = ("", "wood");
		Cycle();
		Assert.Equal((1, 1), (chest.CountItems("Wood"), chest.CountItems("Resin")));
	}

	[Fact]
	public void Nothing_within_3_m_of_a_player_is_touched()
	{
		Station._workerAmount = 2;
		Inventory chest = Chest(3f, 2);
		DropWoodAndResin();
		// The player stands 2.5 m from the Wood at 5, 5 and about 10.3 m from the Resin.
		Host.Player.transform.position = At(5f, 7.5f);
		Cycle();
		Assert.Equal((0, 1), (chest.CountItems("Wood"), chest.CountItems("Resin")));
	}

	[Fact]
	public void A_cycle_sends_no_more_workers_than_the_station_has()
	{
		Station._workerAmount = 2;
		Inventory chest = Chest(3f, 2);
		Host.Drop("Wood", 1, At(5f, 5f));
		Host.Drop("Wood", 1, At(-5f, 5f));
		Host.Drop("Wood", 1, At(5f, -5f));
		Cycle();
		Assert.Equal(2, chest.CountItems("Wood"));
	}

	[Fact]
	public void Operations_run_in_the_stations_order_skipping_None_and_repeats()
	{
		Station._workerAmount = 2;
		Station._operationOrder = [Core.OperationType.None, Core.OperationType.Kill, Core.OperationType.Kill, Core.OperationType.Items, 0, 0];
		Inventory chest = Chest(3f, 2);
		DropWoodAndResin();
		Character boar = Spawn<Character>("Boar", 6f, -10f);
		boar.m_health = 100f;
		Cycle();
		// With two workers, the repeated Kill is skipped, so one worker hits the boar and the
		// other carries one item.
		Assert.Equal((100f - Config.WorkerWeaponDamageSlash.Value, 1), (boar.m_health, chest.CountItems("Wood") + chest.CountItems("Resin")));
	}

	[Fact]
	public void A_disabled_station_idles_with_its_area_marker_hidden()
	{
		Inventory chest = Chest(3f, 2);
		Host.Drop("Wood", 1, At(5f, 5f));
		Station._enabled = false;
		Cycle();
		Assert.Equal(0, chest.CountItems("Wood"));
		Assert.False(Station.transform.Find("AreaMarker").gameObject.activeSelf);
	}

	[Fact]
	public void Upkeep_is_taken_from_the_stations_container_and_without_it_the_station_idles()
	{
		(Config.StationCostPrefab.Value, Config.StationCostPrefabAmount.Value) = ("Coins", 2);
		Inventory chest = Chest(3f, 2);
		Host.Drop("Wood", 1, At(5f, 5f));
		Host.Give(Storage, "Coins", 1);
		Cycle();
		Assert.Equal(0, chest.CountItems("Wood"));
		Assert.True(Station.transform.Find("Payment").gameObject.activeSelf);

		// The station now holds 3 Coins, so the cycle takes 2 for upkeep and leaves 1.
		Host.Give(Storage, "Coins", 2);
		Cycle();
		Assert.Equal((1, 1), (chest.CountItems("Wood"), Storage.CountItems("Coins")));
		Assert.False(Station.transform.Find("Payment").gameObject.activeSelf);
	}
}
