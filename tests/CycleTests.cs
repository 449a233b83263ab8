/*
 * Runs the station's work cycle against objects spawned near the test's own station and checks
 * what each kind of job leaves behind: where carried items end up, what harvesting and replanting
 * leave, how much fuel and ore a smelter or fire takes, and which creatures get hit. Each test
 * builds its scene through the Site helpers and sets the worker count or storage contents first.
 * It then calls Cycle and compares counts, health and positions.
 */
using UnityEngine;
using WorkForHire.Core;
using WorkForHire.Registration;
using Xunit;
using Object = UnityEngine.Object;

public class CycleTests : Site
{
	[Fact]
	public void Items_go_into_the_nearest_chest_with_room()
	{
		// The second argument to Chest is its free slots, so the chest at 2 m is full and the 10
		// Wood are expected to skip it for the chest at 4 m.
		Inventory full = Chest(2f, 0), free = Chest(4f, 2);
		Host.Drop("Wood", 10, At(8f, 6f));
		Cycle();
		Assert.Equal((10, 0), (free.CountItems("Wood"), full.CountItems("Wood")));
		Assert.Empty(Ground("Wood"));
	}

	[Fact]
	public void An_item_that_no_longer_fits_is_dropped_above_the_chest()
	{
		Station._workerAmount = 2;
		Inventory chest = Chest(3f, 1);
		DropWoodAndResin();
		Cycle();
		ItemDrop left = Assert.Single(Ground("Wood").Concat(Ground("Resin")));
		// At takes x, then z, then y, so the leftover drop is expected 2 m straight above the
		// chest at x 3.
		Assert.Equal(At(3f, 0f, 2f), left.transform.position);
		Assert.Equal(1, chest.CountItems("Wood") + chest.CountItems("Resin"));
	}

	[Fact]
	public void A_ripe_crop_is_harvested_into_a_chest_and_replanted_from_a_seed()
	{
		Inventory chest = Chest(3f, 2);
		Host.Give(Storage, "CarrotSeeds", 1);
		Pickable crop = Spawn<Pickable>("Pickable_Carrot", 5f, 5f);
		crop.m_amount = 60;
		Cycle();
		Assert.False(crop);
		Assert.Equal((60, 0), (chest.CountItems("Carrot"), Storage.CountItems("CarrotSeeds")));
		Assert.Contains(Object.FindObjectsOfType<Plant>(), plant => plant.name == "sapling_carrot(Clone)" && plant.transform.position.Equals(At(5f, 5f)));
	}

	[Fact]
	public void A_beehive_is_emptied_and_its_honey_carried_in()
	{
		Inventory chest = Chest(3f, 2);
		Beehive hive = Spawn<Beehive>("Beehive", -5f, 5f);
		hive.m_nview.GetZDO().Set("level", 3);
		Cycle();
		// The first cycle only empties the hive, which leaves one Honey drop per level on the
		// ground. The second cycle, with three workers, is expected to carry all three in.
		Assert.Equal((0, 3), (hive.GetHoneyLevel(), Ground("Honey").Count));
		Station._workerAmount = 3;
		Cycle();
		Assert.Equal(3, chest.CountItems("Honey"));
	}

	[Fact]
	public void A_smelter_gets_fuel_and_ore_up_to_what_it_takes()
	{
		Station._workerAmount = 2;
		Host.Give(Storage, "Coal", 10);
		Host.Give(Storage, "CopperOre", 1);
		Host.Give(Storage, "TinOre", 10);
		Smelter smelter = Spawn<Smelter>("Smelter", 8f, -3f);
		Cycle();
		// With two workers, 5 of the 10 Coal become fuel and only the one CopperOre is queued. The
		// TinOre stays at 10.
		Assert.Equal((5f, 1), (smelter.GetFuel(), smelter.GetQueueSize()));
		Assert.Equal((5, 0, 10), (Storage.CountItems("Coal"), Storage.CountItems("CopperOre"), Storage.CountItems("TinOre")));
		Host.Give(Storage, "CopperOre", 1);
		Cycle();
		// After one more CopperOre arrives, the queue is expected to grow from 1 to 3: the new
		// CopperOre and one TinOre.
		Assert.Equal((3, 0, 9), (smelter.GetQueueSize(), Storage.CountItems("CopperOre"), Storage.CountItems("TinOre")));
	}

	[Fact]
	public void Trees_and_rocks_are_hit_and_a_sapling_replaces_the_stump()
	{
		Station._workerAmount = 2;
		Host.Give(Storage, "BeechSeeds", 1);
		TreeBase tree = Spawn<TreeBase>("Beech1", -8f, -6f);
		Destructible rock = Spawn<Destructible>("Rock", 10f, 8f);
		rock.m_health = 100f;
		Cycle();
		Assert.False(tree);
		// A single hit on the rock is expected to take the chop, pickaxe and blunt tool damages
		// together.
		Assert.Equal(100f - Config.WorkerToolDamageChop.Value - Config.WorkerToolDamagePickaxe.Value - Config.WorkerToolDamageBlunt.Value, rock.m_health);
		Destructible stump = Object.FindObjectsOfType<Destructible>().Single(d => d.name == "Beech_Stump(Clone)" && d.transform.position.Equals(At(-8f, -6f)));
		Cycle();
		Assert.False(stump);
		Assert.Contains(Object.FindObjectsOfType<Plant>(), plant => plant.name == "Beech_Sapling(Clone)" && plant.transform.position.Equals(At(-8f, -6f)));
		Assert.Equal(0, Storage.CountItems("BeechSeeds"));
	}

	[Fact]
	public void A_fireplace_is_refuelled_up_to_its_maximum()
	{
		Host.Give(Storage, "Wood", 10);
		Fireplace fireplace = Spawn<Fireplace>("Fireplace", -3f, -9f);
		Cycle();
		// The fire takes 6 of the 10 Wood, reaching fuel 6, and 4 stay in storage.
		Assert.Equal((6f, 4), (fireplace.m_nview.GetZDO().GetFloat("fuel"), Storage.CountItems("Wood")));
	}

	[Fact]
	public void Creatures_are_attacked_but_players_tamed_ones_and_bosses_spared()
	{
		Station._workerAmount = 4;
		Character[] creatures = new[] { "Boar", "Lox", "Eikthyr" }.Select((name, i) => Spawn<Character>(name, 6f + 3f * i, -10f)).ToArray();
		Array.ForEach(creatures, creature => creature.m_health = 100f);
		Host.Player.transform.position = At(0f, -15f);
		float playerHealth = Host.Player.m_health;
		Cycle();
		// Only the Boar loses health, by one slash hit. Lox and Eikthyr keep 100, and the player,
		// standing 15 m from the station, keeps its health.
		Assert.Equal([100f - Config.WorkerWeaponDamageSlash.Value, 100f, 100f], creatures.Select(creature => creature.m_health));
		Assert.Equal(playerHealth, Host.Player.m_health);
	}
}
