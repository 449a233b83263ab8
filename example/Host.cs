// The host's part: the stand-in game's content, the plug-in loaded as BepInEx loads it, and the game woken.
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.Audio;
using WorkForHire.Core;
using Object = UnityEngine.Object;

public static class Host
{
	/// <summary>
	/// Boot sets this once to the spawned player, and Build and the example act through it.
	/// </summary>
	public static Player Player;

	public static void Boot()
	{
		// UnityEngine.Object's bool conversion makes Boot run only once while the player lives; a
		// destroyed player would let it build everything again.
		if (Player) return;
		List<GameObject> items = new();
		foreach (string name in new[] { "Wood", "Stone", "Coins", "Resin", "Coal", "CopperOre", "Copper", "TinOre", "Tin", "Honey", "Carrot", "CarrotSeeds", "BeechSeeds", "Hammer", "Cultivator" })
			items.Add(Prefab<ItemDrop>(name, drop => drop.m_itemData.m_shared = new() { m_name = name, m_maxStackSize = 50, m_buildPieces = new() }));
		// Looks the item up with First, so a name that is not in the list above throws.
		ItemDrop Item(string name) => items.First(item => item.name == name).GetComponent<ItemDrop>();

		GameObject crop = Prefab<Pickable>("Pickable_Carrot", pickable => pickable.m_itemPrefab = Item("Carrot").gameObject);
		GameObject stump = Prefab<Destructible>("Beech_Stump", _ => { });
		GameObject tree = Prefab<TreeBase>("Beech1", beech => (beech.m_stubPrefab, beech.m_health) = (stump, 40f));
		List<GameObject> world =
		[
			crop, stump, tree, Plant("sapling_carrot", Item("CarrotSeeds"), crop), Plant("Beech_Sapling", Item("BeechSeeds"), tree),
			Prefab<Destructible>("Rock", rock => rock.m_health = 50f),
			Prefab<Beehive>("Beehive", hive => hive.m_honeyItem = Item("Honey")),
			Prefab<Smelter>("Smelter", smelter => (smelter.m_fuelItem, smelter.m_maxFuel, smelter.m_maxOre, smelter.m_conversion) =
				(Item("Coal"), 5, 3, [new() { m_from = Item("CopperOre"), m_to = Item("Copper") }, new() { m_from = Item("TinOre"), m_to = Item("Tin") }])),
			Prefab<Fireplace>("Fireplace", fire => (fire.m_fuelItem, fire.m_maxFuel) = (Item("Wood"), 6f)),
			Prefab<Container>("Chest", chest =>
			{
				(chest.m_width, chest.m_height) = (2, 1);
				chest.gameObject.AddComponent<Piece>();
			}),
			Prefab<Character>("Boar", _ => { }),
			Prefab<Character>("Lox", lox => lox.m_tamed = true),
			Prefab<Character>("Eikthyr", boss => (boss.m_boss, boss.m_health) = (true, 500f)),
			Prefab<PrivateArea>("guard_stone", _ => { }),
			Prefab<Player>("Player", _ => { })
		];
		// Only the two saplings made by Plant carry a Plant component, so they alone become the
		// Cultivator's pieces.
		Item("Cultivator").m_itemData.m_shared.m_buildPieces.m_pieces.AddRange(world.Where(prefab => prefab.GetComponent<Plant>()));

		GameObject game = Prefab<ObjectDB>("_GameMain", db => db.m_items = items);
		// _GameMain is a prefab, so nothing on it wakes until the Instantiate below. The copy then
		// wakes its components in the order they were added: ZNetView, ObjectDB, ZNetScene,
		// AudioMan.
		game.AddComponent<ZNetScene>().m_prefabs = world;
		game.AddComponent<AudioMan>().m_masterMixer = new AudioMixer("Master", "SFX", "Music");
		Localization.instance.m_translations["KEY_Use"] = "E";

		GameObject manager = new("BepInEx_Manager");
		foreach (Type type in typeof(WorkForHire.WorkForHire).Assembly.GetTypes())
			if (type.GetCustomAttribute<BepInPlugin>() is { } plugin)
			{
				Console.WriteLine($"[BepInEx] Loading [{plugin.Name} {plugin.Version}]");
				// The manager is live, so AddComponent runs each plug-in's Awake at once. Its
				// registrations and Harmony patches are therefore in place before ZNetScene wakes
				// and before the player spawns.
				manager.AddComponent(type);
			}

		Object.Instantiate(game);
		Player = Spawn<Player>("Player", new Vector3(0f, 0f, -100f));
	}

	private static GameObject Prefab<T>(string name, Action<T> setup) where T : Component
	{
		GameObject prefab = GameObject.CreatePrefab(name);
		prefab.AddComponent<ZNetView>();
		// setup writes to the sleeping prefab; Instantiate later copies its public fields into
		// each clone.
		setup(prefab.AddComponent<T>());
		return prefab;
	}

	private static GameObject Plant(string name, ItemDrop seed, GameObject grown) => Prefab<Plant>(name, plant =>
	{
		plant.m_grownPrefabs = [grown];
		// The sapling's only build requirement is its seed.
		plant.gameObject.AddComponent<Piece>().m_resources = [new() { m_resItem = seed }];
	});

	public static T Spawn<T>(string prefab, Vector3 position) =>
		Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity).GetComponent<T>();

	/// <summary>
	/// Throws until the Hammer's table holds wfh_workerstation, so use it only after Boot.
	/// </summary>
	public static Piece StationPiece => ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared
		.m_buildPieces.m_pieces.First(piece => piece.name == "wfh_workerstation").GetComponent<Piece>();

	// The player builds the station at this point; null when the placement is refused.
	public static Core Build(Vector3 position)
	{
		Player.m_placementGhost.transform.position = position;
		Player.PlacePiece(StationPiece);
		// The new station is found by its position, within 0.01 m. A refused placement leaves
		// nothing there, so the result is null.
		return Object.FindObjectsOfType<Core>().FirstOrDefault(core => Vector3.Distance(core.transform.position, position) < 0.01f);
	}

	public static Inventory Storage(Core station) => station.GetComponentInChildren<Container>().GetInventory();

	public static void Give(Inventory inventory, string item, int amount)
	{
		// Cloned, so setting the stack leaves the prefab's shared item data untouched.
		ItemDrop.ItemData data = ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.Clone();
		data.m_stack = amount;
		inventory.AddItem(data);
	}

	public static ItemDrop Drop(string item, int amount, Vector3 position) =>
		ItemDrop.DropItem(ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData, amount, position, Quaternion.identity);

	/// <summary>
	/// Matching up to the "(" of a clone name such as Coins(Clone) keeps a count of Copper from
	/// also taking in CopperOre(Clone).
	/// </summary>
	public static int OnGround(string item) => ItemDrop.s_instances.Where(drop => drop.name.StartsWith(item + "(")).Sum(drop => drop.m_itemData.m_stack);
}
