/*
 * Tests the station that the Site fixture builds: its placement and spacing, its hover text,
 * adding workers with an item, its settings window, and its refusal inside a ward. Tests set
 * station fields directly, act through Host and the window's controls, and then assert on station
 * state, the inventory or printed messages. The two item tests share UseCoin, which gives one coin
 * before each use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WorkForHire.Businesses;
using WorkForHire.Core;
using WorkForHire.Registration;
using Xunit;
using Object = UnityEngine.Object;

public class StationTests : Site
{
	[Fact]
	public void A_station_is_built_where_the_player_places_it_with_its_area_marker_at_reach()
	{
		Assert.True(Station && Station._znv.IsValid());
		Assert.Equal(Config.MaxStationDistance.Value, Station.transform.Find("AreaMarker").GetComponent<CircleProjector>().m_radius);
		// An offset of twice the reach plus 3 builds, while plus 1 in the next test is refused, so
		// the spacing limit falls between these two offsets.
		Assert.True(Host.Build(At(2 * Config.MaxStationDistance.Value + 3f, 0f)));
	}

	[Fact]
	public void A_station_too_close_to_another_is_refused()
	{
		Core refused = null;
		string printed = Printed(() => refused = Host.Build(At(2 * Config.MaxStationDistance.Value + 1f, 0f)));
		Assert.Null(refused);
		Assert.Contains("Too Close", printed);
	}

	[Fact]
	public void Hovering_tells_state_workers_key_and_the_item_that_adds_workers()
	{
		Assert.Equal("Work For Hire", Station.GetHoverName());
		Assert.Equal("(<color=green>ENABLED</color>)\n<color=green>Workers Amount: 1 / 5</color>\n[<color=yellow><b>E</b></color>] Configure" +
			"\n\nUse <color=green>Coins</color> to add more Workers", Station.GetHoverText());
		Station._enabled = false;
		Assert.StartsWith("(<color=red>DISABLED</color>)", Station.GetHoverText());
	}

	private bool UseCoin()
	{
		Inventory bag = Host.Player.GetInventory();
		Host.Give(bag, "Coins", 1);
		// Uses the first Coins stack in the bag and passes on whether the station accepted it.
		return Station.UseItem(Host.Player, bag.m_inventory.First(item => item.m_shared.m_name == "Coins"));
	}

	[Fact]
	public void Using_the_configured_item_takes_one_and_adds_a_worker()
	{
		int coins = Host.Player.GetInventory().CountItems("Coins");
		Assert.True(UseCoin());
		// Comparing a tuple checks both results at once: the coin UseCoin gave is used up, so the
		// count returns to its starting value while the workers go from 1 to 2.
		Assert.Equal((2, coins), (Station._workerAmount, Host.Player.GetInventory().CountItems("Coins")));
	}

	[Fact]
	public void At_the_most_workers_the_item_is_refused_and_kept()
	{
		Station._workerAmount = Config.MaxWorkers.Value;
		int coins = Host.Player.GetInventory().CountItems("Coins");
		Assert.False(UseCoin());
		// The count is one higher than before because the refused coin stays in the bag.
		Assert.Equal((Config.MaxWorkers.Value, coins + 1), (Station._workerAmount, Host.Player.GetInventory().CountItems("Coins")));
	}

	[Fact]
	public void The_window_shows_the_settings_applies_them_and_counts_as_an_open_menu()
	{
		// The six slots set the window's dropdowns; a zero slot shows as None.
		Station._operationOrder = [Core.OperationType.Kill, Core.OperationType.Items, 0, 0, 0, 0];
		Assert.True(Station.Interact(Host.Player, false, false));
		Assert.True(WispUI.IsVisible && StoreGui.IsVisible() && TextInput.IsVisible());
		TMP_Dropdown[] order = Object.FindObjectsOfType<TMP_Dropdown>();
		Assert.Equal(["Kill", "Items", "None"], order.Take(3).Select(dropdown => dropdown.options[dropdown.value].text));
		// Every dropdown lists all EnumAmount operation types.
		Assert.Equal(Core.EnumAmount, order[0].options.Count);
		Assert.True(Control<Toggle>("Enabled").isOn);

		Control<Toggle>("Enabled").isOn = false;
		order[0].value = (int)Core.OperationType.Fireplaces;
		Control<TMP_InputField>("IncludedOnly").text = "Wood, Stone";
		Control<TMP_InputField>("Excluded").text = "Resin";
		Control<Button>("Apply").onClick.Invoke();
		// Apply lowercases the lists and drops the space after the comma, so "Wood, Stone" is
		// stored as "wood,stone".
		Assert.Equal((false, Core.OperationType.Fireplaces, "wood,stone", "resin"),
			(Station._enabled, Station._operationOrder[0], Station._includedOnlyPrefabs, Station._excludedPrefabs));

		Control<Button>("Close").onClick.Invoke();
		Assert.False(WispUI.IsVisible || StoreGui.IsVisible() || TextInput.IsVisible());
	}

	[Fact]
	public void The_windows_drop_button_lays_the_stations_items_on_the_ground()
	{
		Host.Give(Storage, "CarrotSeeds", 4);
		Station.Interact(Host.Player, false, false);
		Control<Button>("DropItems").onClick.Invoke();
		Control<Button>("Close").onClick.Invoke();
		Assert.Empty(Storage.m_inventory);
		// Summing the ground stacks counts all four seeds, however many drops they land in.
		Assert.Equal(4, Ground("CarrotSeeds").Sum(drop => drop.m_itemData.m_stack));
	}

	[Fact]
	public void Inside_a_ward_the_window_does_not_open()
	{
		// The ward stone is placed 3 units along each axis from the origin, beside the station.
		Spawn<PrivateArea>("guard_stone", 3f, 3f);
		Assert.False(Station.Interact(Host.Player, false, false));
		Assert.False(WispUI.IsVisible);
	}
}
