// The start: boots the stand-in game, loads the plug-in as BepInEx would, builds a small world, runs it and prints what happened.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WorkForHire.Businesses;
using WorkForHire.Core;
using WorkForHire.Registration;
using Object = UnityEngine.Object;

// Everything below depends on Boot, which wakes ZNetScene and ObjectDB and spawns Host.Player.
Host.Boot();
Piece piece = Host.StationPiece;
Console.WriteLine($"Hammer's table: {piece.m_name}: {piece.m_description} Costs {piece.m_resources[0].m_amount} {piece.m_resources[0].m_resItem.name}");
// Each bool cast is true only when GetPrefab returned a live object.
Console.WriteLine($"ZNetScene: wfh_worker {(bool)ZNetScene.instance.GetPrefab("wfh_worker")}, wfh_workerexplosion {(bool)ZNetScene.instance.GetPrefab("wfh_workerexplosion")}");
Console.WriteLine($"Explosion sound routed to the mixer group: {ZNetScene.instance.GetPrefab("wfh_workerexplosion").GetComponent<AudioSource>().outputAudioMixerGroup.name}");
Debug.Log("PlatformUserID: 76561190000000000 (the plug-in drops this log line)");
Debug.Log("An ordinary log line is printed.");

Section("Building");
// Build returns null for a refused placement, and this line and the next would then throw.
Core station = Host.Build(Vector3.zero);
Console.WriteLine($"Station at {station.transform.position}: awake {station._znv.IsValid()}, area marker radius {station.transform.Find("AreaMarker").GetComponent<CircleProjector>().m_radius}");
// Core.CanBuild, reached through the PlacePiece patch, decides whether this placement is refused.
Console.WriteLine($"A second station 30 m away: {(Host.Build(new Vector3(30f, 0f, 0f)) ? "built" : "refused")}");
// The farm and upkeep sections use farm; if it is refused, those sections throw.
Core farm = Host.Build(new Vector3(100f, 0f, 0f));
Console.WriteLine($"A station 100 m away: {(farm ? "built" : "refused")}");

Section("Hovering");
Console.WriteLine($"{station.GetHoverName()} {station.GetHoverText()}");

Section("Adding workers with Coins");
Inventory bag = Host.Player.GetInventory();
Host.Give(bag, "Coins", 10);
// Each station gets Coins one use at a time until UseItem refuses. Every try still needs a Coins
// stack in the bag, or First throws.
foreach (Core core in new[] { station, farm })
	while (true)
	{
		bool added = core.UseItem(Host.Player, bag.m_inventory.First(item => item.m_shared.m_name == "Coins"));
		Console.WriteLine($"{(added ? "Added" : "Refused")}: workers {core._workerAmount} / {Config.MaxWorkers.Value}, Coins left {bag.CountItems("Coins")}");
		if (!added) break;
	}

Section("Items: the near chest is full, the far one has one free slot");
Container near = Host.Spawn<Container>("Chest", new Vector3(2f, 0f, 0f));
Container far = Host.Spawn<Container>("Chest", new Vector3(4f, 0f, 0f));
// The 2 by 1 chest holds two stacks of 50, so 100 Stone fills the near chest and 50 Stone leaves
// the far one a free slot.
Host.Give(near.GetInventory(), "Stone", 100);
Host.Give(far.GetInventory(), "Stone", 50);
Host.Drop("Wood", 10, new Vector3(8f, 0f, 6f));
Host.Drop("Resin", 5, new Vector3(-6f, 0f, 4f));
Ground();
// 20 seconds are 400 frames of 0.05 s each.
World.Run(20f);
Console.WriteLine($"Far chest: {Contents(far.GetInventory())}");
Ground();

Section("The farm");
// Farm positions are offsets from the farm station at (100, 0, 0); for example, At(5, 5) is (105,
// 0, 5).
Vector3 At(float x, float z) => new(100f + x, 0f, z);
Inventory storage = Host.Storage(farm);
Container barn = Host.Spawn<Container>("Chest", At(3f, 0f));
foreach (string item in new[] { "CarrotSeeds", "BeechSeeds", "Coal", "CopperOre", "Wood" })
	Host.Give(storage, item, item.EndsWith("Seeds") ? 1 : 10);
Host.Spawn<Pickable>("Pickable_Carrot", At(5f, 5f));
// The hive is spawned as a ZNetView only to reach its ZDO; Farm reads the hive back through
// GetHoneyLevel.
Host.Spawn<ZNetView>("Beehive", At(-5f, 5f)).GetZDO().Set("level", 3);
Smelter smelter = Host.Spawn<Smelter>("Smelter", At(8f, -3f));
Fireplace fireplace = Host.Spawn<Fireplace>("Fireplace", At(-3f, -9f));
Host.Spawn<TreeBase>("Beech1", At(-8f, -6f));
Host.Spawn<Destructible>("Rock", At(10f, 8f));
string[] creatures = ["Boar", "Lox", "Eikthyr"];
for (int i = 0; i < creatures.Length; i++)
	Host.Spawn<Character>(creatures[i], At(6f + 3f * i, -10f));
Host.Player.transform.position = At(0f, -15f);
Farm();
// 100 seconds are 2000 frames; the Farm listing before and after shows what changed.
World.Run(100f);
Farm();

Section("Configuring the first station");
Console.WriteLine($"Interact: {station.Interact(Host.Player, false, false)}; window open {WispUI.IsVisible}, StoreGui.IsVisible {StoreGui.IsVisible()}, TextInput.IsVisible {TextInput.IsVisible()}");
// Takes the first Toggle in the world, which assumes the window's toggle is the only one.
Toggle enabled = Object.FindObjectsOfType<Toggle>()[0];
Console.WriteLine($"Enabled {enabled.isOn}, order {string.Join(" ", Object.FindObjectsOfType<TMP_Dropdown>().Select(d => d.options[d.value].text))}");
// Unticking changes only the control; the station's _enabled follows only when Apply sends its
// RPC.
enabled.isOn = false;
Click("Apply");
// After the run, the Ground listing shows whether the disabled station left this wood where it
// fell.
Host.Drop("Wood", 3, new Vector3(-3f, 0f, -5f));
World.Run(20f);
Console.WriteLine($"Applied: enabled {station._enabled}, area marker shown {station.transform.Find("AreaMarker").gameObject.activeSelf}");
Ground();
Host.Give(Host.Storage(station), "CarrotSeeds", 5);
Click("DropItems");
Console.WriteLine($"Dropped the internal container: {Contents(Host.Storage(station))}");
Ground();
Click("Close");
Console.WriteLine($"Closed: window open {WispUI.IsVisible}, StoreGui.IsVisible {StoreGui.IsVisible()}, TextInput.IsVisible {TextInput.IsVisible()}");
Host.Spawn<PrivateArea>("guard_stone", new Vector3(3f, 0f, 3f));
Console.WriteLine($"Inside a ward: Interact {station.Interact(Host.Player, false, false)}, window open {WispUI.IsVisible}");

Section("Upkeep: 2 Coins from the farm's container");
Config.StationCostPrefab.Value = "Coins";
Config.StationCostPrefabAmount.Value = 2;
// The boar stands at (104, 0, -8), about 8.9 m from the farm station and inside the default 20 m
// range.
Character boar = Host.Spawn<Character>("Boar", At(4f, -8f));
World.Run(20f);
Console.WriteLine($"Without Coins: boar health {boar.m_health}, payment marker shown {farm.transform.Find("Payment").gameObject.activeSelf}");
// Two Coins are exactly one upkeep payment at the amount set above.
Host.Give(storage, "Coins", 2);
World.Run(20f);
Console.WriteLine($"With Coins: boar alive {(bool)boar}, Coins left {storage.CountItems("Coins")}, payment marker shown {farm.transform.Find("Payment").gameObject.activeSelf}");
return;

void Section(string title) => Console.WriteLine($"\n== {title}");

// Stacks are summed by item name, so two Stone stacks of 50 read as 100 Stone; an empty inventory
// prints "empty".
string Contents(Inventory inventory) =>
	string.Join(", ", inventory.m_inventory.GroupBy(item => item.m_shared.m_name).Select(g => $"{g.Sum(item => item.m_stack)} {g.Key}")) is { Length: > 0 } text ? text : "empty";

void Ground() => Console.WriteLine("On the ground: " +
	string.Join(", ", ItemDrop.s_instances.Select(drop => $"{drop.m_itemData.m_stack} {drop.m_itemData.m_shared.m_name} at {drop.transform.position}")));

// First throws when no live Button has that name.
void Click(string button) => Object.FindObjectsOfType<Button>().First(b => b.name == button).onClick.Invoke();

// Lists what stands within 30 m of the farm station, with health for anything Damageable and the
// honey level for hives.
void Farm()
{
	Console.WriteLine($"Storage: {Contents(storage)}; barn: {Contents(barn.GetInventory())}");
	Console.WriteLine($"Smelter fuel {smelter.GetFuel()} / {smelter.m_maxFuel}, ore {smelter.GetQueueSize()} / {smelter.m_maxOre}; fireplace fuel {fireplace.m_nview.GetZDO().GetFloat("fuel")} / {fireplace.m_maxFuel}");
	Console.WriteLine("Standing: " + string.Join(", ", Object.FindObjectsOfType<Component>()
		.Where(c => c is Pickable or Beehive or Damageable or Plant && Vector3.Distance(c.transform.position, farm.transform.position) < 30f)
		.Select(c => $"{c.name}{(c is Damageable d ? $" ({d.m_health} health)" : c is Beehive hive ? $" ({hive.GetHoneyLevel()} honey)" : "")}")));
}
