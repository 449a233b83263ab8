/*
 * Runs a placeable work station that, while enabled, dispatches short-lived Worker objects to
 * nearby items, crops, beehives, smelters, destructibles, fireplaces and creatures, within a
 * shared per-cycle worker budget. All persistent settings (worker count, on/off, operation order,
 * include and exclude filters, payment cycle) live in the station's ZDO, and only the ZDO owner
 * changes them or runs work cycles. Update gates a coroutine, Process, that first charges an
 * optional upkeep from the station's internal container, then collects up to a limit of nearby
 * chests and walks the configured operation order. Each operation consumes fuel, ore or seeds from
 * the internal container at dispatch time and passes the amount to the spawned worker as a string.
 * A Harmony patch on Piece.DropResources returns half the workers as items and empties the
 * container when the piece is torn down.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WorkForHire.Businesses;
using WorkForHire.Registration;
using WorkForHire.Utilities;

namespace WorkForHire.Core;

public class Core : MonoBehaviour, Interactable, Hoverable
{
	/// <summary>
	/// Static, so the seed and plant lookup tables are built once for all stations rather than per
	/// instance.
	/// </summary>
	private static bool FirstInit;

	public ZNetView _znv;
	/// <summary>
	/// Chests a cycle may deliver into, refilled by FillChests and sorted nearest first so
	/// FindBestChest picks the closest one with room.
	/// </summary>
	private readonly List<Chest> _workerChest = new();

	private Container _internalContainer;
	private Piece _thisPiece;
	private Transform _areaMarker;
	private Transform _payTransform;


	/// <summary>
	/// Starts at 5 rather than 0, so after the 3 second warm-up the first cycle fires about 7
	/// seconds later instead of 12.
	/// </summary>
	private float _internalCounter = 5f;
	private const float interval = 12f;
	private float _delayUpdate = 0f;

	public int _workerAmount
	{
		get => _znv.m_zdo.GetInt("workerAmount", 1);
		set => _znv.m_zdo.Set("workerAmount", value);
	}

	private int _chestLimit
	{
		get => _znv.m_zdo.GetInt("chestLimit", 5);
		set => _znv.m_zdo.Set("chestLimit", value);
	}

	public bool _enabled
	{
		get => _znv.m_zdo.GetBool("enabled", true);
		set => _znv.m_zdo.Set("enabled", value);
	}

	public string _includedOnlyPrefabs
	{
		get => _znv.m_zdo.GetString("includedOnlyPrefabs", "");
		// Stored without spaces and in lower case so the comma split in Process and the lowercased
		// prefab names in IsValidTarget compare directly.
		set => _znv.m_zdo.Set("includedOnlyPrefabs", value.Replace(" ", "").ToLower());
	}

	public string _excludedPrefabs
	{
		get => _znv.m_zdo.GetString("excludedPrefabs", "");
		set => _znv.m_zdo.Set("excludedPrefabs", value.Replace(" ", "").ToLower());
	}

	private int _payCycle
	{
		// A fresh station defaults to 100000, so its first TryPay is already at or above any
		// smaller StationCostCycle and demands payment before the first cycle.
		get => _znv.m_zdo.GetInt("currentCycle", 100000);
		set => _znv.m_zdo.Set("currentCycle", value);
	}


	private void Awake()
	{
		if (!FirstInit)
		{
			FillPickables();
			FirstInit = true;
		}

		_znv = GetComponent<ZNetView>();
		_thisPiece = GetComponent<Piece>();
		_internalContainer = GetComponentInChildren<Container>();
		_areaMarker = transform.Find("AreaMarker");
		_payTransform = transform.Find("Payment");
		_areaMarker.GetComponent<CircleProjector>().m_radius =
			Config.MaxStationDistance.Value; // sync all station distance to this thing.

		// The radius is set before this check so even an invalid view shows the configured area
		// size.
		if (!_znv.IsValid()) return;

		_instances.Add(this);

		_znv.Register("addWorker", new Action<long>(AddWorker));
		// Registered under both RPC names so any client can ask the owner to add a worker or apply
		// UI settings.
		_znv.Register<ZPackage>("_applyData", new Action<long, ZPackage>(ApplyData));
	}


	/// <summary>
	/// Reads the package in a fixed order: enabled flag, operation order as JSON, include list,
	/// exclude list; the sender must write them in the same order.
	/// </summary>
	private void ApplyData(long sender, ZPackage pkg)
	{
		if (!_znv.IsOwner()) return;
		_enabled = pkg.ReadBool();
		List<OperationType> order = fastJSON.JSON.ToObject<List<OperationType>>(pkg.ReadString());
		// A null or short order is ignored, since the _operationOrder setter indexes value[0] to
		// value[OT_Amount - 1].
		if (order != null && order.Count >= OT_Amount)
			_operationOrder = order;
		_includedOnlyPrefabs = pkg.ReadString();
		_excludedPrefabs = pkg.ReadString();
	}

	[HarmonyPatch(typeof(StoreGui), nameof(StoreGui.IsVisible))]
	private static class StoreGui_IsVisible_Patch
	{
		/// <summary>
		/// Makes the game's store check report visible whenever WispUI is open, in addition to its
		/// own result.
		/// </summary>
		private static void Postfix(ref bool __result) => __result |= WispUI.IsVisible;
	}

	[HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
	private static class TextInput_IsVisible_Patch
	{
		private static void Postfix(ref bool __result) => __result |= WispUI.IsVisible;
	}


	private void AddWorker(long sender)
	{
		// The cap is checked again here because UseItem checks it on the calling client against a
		// value the owner may since have changed.
		if (!_znv.IsOwner()) return;
		if (_workerAmount >= Config.MaxWorkers.Value) return;
		_workerAmount++;
	}

	private void OnDestroy()
	{
		_instances.Remove(this);
	}

	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		if (!_znv.IsValid()) return false;
		// Refuses to open the settings inside a private area the player has no access to.
		if (!PrivateArea.CheckAccess(transform.position, 0f, true, false)) return false;
		WispUI.Show(this);
		return true;
	}

	public string GetHoverText()
	{
		return (_enabled ? "(<color=green>ENABLED</color>)" : "(<color=red>DISABLED</color>)") +
		       $"\n<color=green>Workers Amount: {_workerAmount} / {Config.MaxWorkers.Value}</color>"
		       + "\n" + Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>]") +
		       " Configure" + (string.IsNullOrWhiteSpace(Config.WorkerAddPrefab.Value)
			       ? ""
			       : ObjectDB.instance.GetItemPrefab(Config.WorkerAddPrefab.Value) is { } pref
				       ? $"\n\nUse <color=green>{Localization.instance.Localize(pref.GetComponent<ItemDrop>().m_itemData.m_shared.m_name)}</color> to add more Workers"
				       : "");
	}

	public string GetHoverName() =>
		Localization.instance.Localize(_thisPiece.m_name);
	public bool UseItem(Humanoid user, ItemDrop.ItemData item)
	{
		if (item.m_dropPrefab?.name == Config.WorkerAddPrefab.Value && _workerAmount < Config.MaxWorkers.Value)
		{
			// The item is removed on the using client before the RPC; the owner may still ignore
			// the request if the cap was reached meanwhile.
			user.GetInventory().RemoveItem(item, 1);
			_znv.InvokeRPC("addWorker");
			return true;
		}

		return false;
	}

	private static readonly List<Core> _instances = new();

	/// <summary>
	/// Blocks placement when any station is within 2 × MaxStationDistance + 2 on the XZ plane, so
	/// two work areas of that radius cannot overlap; with a distance of 20 the limit is 42.
	/// </summary>
	public static bool CanBuild(Vector3 point)
	{
		if (!_instances.Any(station => global::Utils.DistanceXZ(station.transform.position, point) <= Config.MaxStationDistance.Value * 2 + 2f))
			return true;

		MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=red>Too Close</color>");
		return false;
	}


	private void Update()
	{
		_delayUpdate += Time.deltaTime;
		// _delayUpdate is never reset, so this only delays everything for the first 3 seconds of
		// the object's life.
		if (_delayUpdate < 3f) return;
		if (!_znv.IsValid() || !_znv.HasOwner()) return;
		// Runs on every client that sees an owned ZDO so the area marker matches the shared
		// enabled flag.
		_areaMarker.gameObject.SetActive(_enabled);
		if (!_znv.IsOwner()) return;

		_internalCounter += Time.deltaTime;

		if (_internalCounter < interval) return;
		_internalCounter = 0;
		if (_enabled)
			StartCoroutine(Process());
	}

	private void FillChests()
	{
		_workerChest.Clear();
		// Only chests within 6 units of the station are candidates, regardless of the work radius.
		Chest.GetNearChests(transform.position, _workerChest, 6f);
		if (_workerChest.Count == 0) return;

		_workerChest.Sort((a, b) =>
			Vector3.Distance(a.transform.position, transform.position)
				.CompareTo(Vector3.Distance(b.transform.position, transform.position)));

		int chestAmount = _chestLimit;
		// Keeps the nearest _chestLimit chests; with the default 5 and eight nearby chests, the
		// three farthest are dropped.
		if (_workerChest.Count > chestAmount)
			_workerChest.RemoveRange(chestAmount, _workerChest.Count - chestAmount);
	}


	private IEnumerator DelayWorker(float delay, GameObject target, Worker.TargetType type, Chest chest = null,
		string? additionalItem = null)
	{
		yield return new WaitForSeconds(delay);

		// The target may have been picked up or destroyed during the random delay, in which case
		// no worker is spawned.
		if (!target) yield break;

		// Spawns within ±3 units horizontally and up to 3 units above the station.
		Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(0f, 3f),
			UnityEngine.Random.Range(-3f, 3f)) + transform.position;
		var inst = Instantiate(Prefab.Worker, spawnPos, Quaternion.identity);
		Worker newWorker = inst.GetComponent<Worker>();

		float moveSpeed = UnityEngine.Random.Range(3f, 5f);

		if (type == Worker.TargetType.Recharge)
			moveSpeed = UnityEngine.Random.Range(1.5f, 2f);

		newWorker.Setup(this, target, type, chest, additionalItem, moveSpeed);
	}

	public const int EnumAmount = 7;
	/// <summary>
	/// Counts every enum value except None; with the current enum this is 6.
	/// </summary>
	public static readonly int OT_Amount = Enum.GetValues(typeof(OperationType)).Length - 1;
	private static readonly OperationType[] OT_Values = (OperationType[])Enum.GetValues(typeof(OperationType));
	public List<OperationType> _operationOrder
	{
		get
		{
			List<OperationType> list = new List<OperationType>();
			for (int i = 0; i < OT_Amount; i++)
			{
				// Default for slot i is the value i + 1, giving Items, Pickables, Smelters,
				// Destructibles, Fireplaces, Kill in declaration order.
				OperationType type = (OperationType)_znv.m_zdo.GetInt($"operationOrder_{i}", i + 1);

				list.Add(type);
			}

			return list;
		}
		set
		{
			for (int i = 0; i < OT_Amount; i++)
			{
				_znv.m_zdo.Set($"operationOrder_{i}", (int)value[i]);
			}
		}
	}
	private IEnumerator Process()
	{
		// When upkeep is due and cannot be paid, the whole cycle is skipped and resources stay
		// untouched.
		if (!TryPay()) yield break;

		FillChests();
		// Rebuilt each cycle from the ZDO so filter changes from the UI take effect on the next
		// run.
		EXCL_List = string.IsNullOrWhiteSpace(_excludedPrefabs) ? new List<string>() : _excludedPrefabs.Split(',').ToList();
		INCL_List = string.IsNullOrWhiteSpace(_includedOnlyPrefabs) ? new List<string>() : _includedOnlyPrefabs.Split(',').ToList();
		int usedWorkers = 0;
		var alreadyProcessed = new HashSet<OperationType>();
		foreach (OperationType op in _operationOrder)
		{
			// The coroutine spans several frames, so the timer is held at zero to stop Update
			// starting an overlapping cycle meanwhile.
			_internalCounter = 0f;
			// usedWorkers is shared across all operations, so earlier entries in the order can use
			// up the whole budget.
			if (usedWorkers >= _workerAmount) break;
			if(op == OperationType.None) continue;
			// A duplicated entry in the stored order runs only once per cycle.
			if(!alreadyProcessed.Add(op)) continue;
			switch (op)
			{
				case OperationType.Items:
				{
					_InternalOperation_Items(ref usedWorkers);
					break;
				}
				case OperationType.Pickables:
				{
					_InternalOperation_Pickables(ref usedWorkers);
					break;
				}
				case OperationType.Smelters:
				{
					_InternalOperation_Smelters(ref usedWorkers);
					break;
				}
				case OperationType.Destructibles:
				{
					_InternalOperation_Destructibles(ref usedWorkers);
					break;
				}
				case OperationType.Fireplaces:
				{
					_InternalOperation_Fireplaces(ref usedWorkers);
					break;
				}
				case OperationType.Kill:
				{
					_InternalOperation_Kill(ref usedWorkers);
					break;
				}
			}

			// Three frames pass between operations, spreading the queries and spawns over time.
			yield return null;
			yield return null;
			yield return null;
		}
		
		/*
		 * Do all operations before this point.
		 */

		EXCL_List.Clear();
		INCL_List.Clear();
	}

	/// <summary>
	/// The work area is a vertical cylinder: horizontal and vertical distance are each checked
	/// against MaxStationDistance; an empty include list allows everything.
	/// </summary>
	private bool IsValidTarget(GameObject item) => global::Utils.DistanceXZ(item.transform.position, transform.position) <= Config.MaxStationDistance.Value 
	                                               && Mathf.Abs(transform.position.y - item.transform.position.y) <= Config.MaxStationDistance.Value
	                                               && (INCL_List.Count <= 0 || INCL_List.Contains(global::Utils.GetPrefabName(item).ToLower()))
	                                               && (EXCL_List.Count <= 0 || !EXCL_List.Contains(global::Utils.GetPrefabName(item).ToLower()));

	private void _InternalOperation_Items(ref int usedWorkers)
	{
		var query = ItemDrop.s_instances
			.Where(item => IsValidTarget(item.gameObject))
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));

		var players = Player.s_players;
		
		foreach (ItemDrop item in query)
		{
			if (usedWorkers >= _workerAmount) return;
			// Items within 3 units of any player are left for that player.
			if (players.Any(player => Vector3.Distance(player.transform.position, item.transform.position) <= 3f)) continue;
			var chest = FindBestChest(item);
			// Items with no chest able to accept them are skipped, so nothing is collected when no
			// chest is nearby.
			if (chest == null) continue;

			StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), item.gameObject, Worker.TargetType.Pickup, chest));
			usedWorkers++;
		}
	}
	private void _InternalOperation_Pickables(ref int usedWorkers)
	{
		var query = Patches.Pickable.GetPickables()
			.Where(item => IsValidTarget(item.gameObject) && !item.m_picked)
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
			
		var players = Player.s_players;

		foreach (Pickable pickable in query)
		{
			if (usedWorkers >= _workerAmount) break;
			if (players.Any(player => Vector3.Distance(player.transform.position, pickable.transform.position) <= 3f)) continue;
			var chest = FindBestChest(pickable.m_itemPrefab.GetComponent<ItemDrop>(), pickable.m_amount);
			if (chest == null) continue;
			string? plant = null;
			// When the crop maps to a seed and the internal container holds one, one seed is
			// removed now and the plant name is passed so the worker can replant.
			if (PickableToSeed.TryGetValue(global::Utils.GetPrefabName(pickable.gameObject), out string seed) &&
			    SeedToPlant.ContainsKey(seed) && InternalChestContainsItem(seed, out int _))
			{
				plant = SeedToPlant[seed];
			}

			StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), pickable.gameObject, Worker.TargetType.Harvest, chest, plant));
			usedWorkers++;
		}

		// Beehives need no chest check and are only visited while they hold honey.
		var query2 = Patches.Beehive.GetBeehives().Where(item => IsValidTarget(item.gameObject) && item.GetHoneyLevel() > 0)
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
		foreach (Beehive beehive in query2)
		{
			if (usedWorkers >= _workerAmount) return;
			if (players.Any(player => Vector3.Distance(player.transform.position, beehive.transform.position) <= 3f)) continue;
			StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), beehive.gameObject, Worker.TargetType.Beehive));
			usedWorkers++;
		}
	}

	private void _InternalOperation_Smelters(ref int usedWorkers)
	{
		var query = Patches.Smelter.GetSmelters().Where(item => IsValidTarget(item.gameObject))
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
		var players = Player.s_players;
		foreach (Smelter smelter in query)
		{
			if (usedWorkers >= _workerAmount) return;
			if (players.Any(player => Vector3.Distance(player.transform.position, smelter.transform.position) <= 3f))
				continue;

			var fuel = smelter.m_fuelItem?.name;
			// Fuel to bring is the free space rounded down; with max 20 and 12.3 fuel, ceil gives
			// 13 and 7 are requested.
			int toFetchFuel = smelter.m_maxFuel - Mathf.CeilToInt(smelter.GetFuel());
			if (fuel != null && toFetchFuel > 0 &&
			    InternalChestContainsItem(fuel, out int amountFuel, toFetchFuel))
			{
				StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), smelter.gameObject, Worker.TargetType.SmelterFuel,
					null, amountFuel.ToString()));
				usedWorkers++;
			}

			// The fuel trip may have used the last worker, so the budget is checked again before
			// ore.
			if (usedWorkers >= _workerAmount) return;

			var queue = smelter.m_maxOre - smelter.GetQueueSize();
			if (queue <= 0) continue;
			foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
			{
				// Each conversion sends one worker with up to the remaining queue space; with max
				// 10, 4 queued and 4 copper held, 4 copper go first and 2 slots remain for the
				// next ore.
				if (usedWorkers >= _workerAmount || queue <= 0) break;
				if (!conversion.m_from) continue;
				var ore = conversion.m_from.name;

				if (!InternalChestContainsItem(ore, out int amountOre, queue)) continue;
				
				StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), smelter.gameObject, Worker.TargetType.SmelterOre,
					null, ore + "_" + amountOre));
				usedWorkers++;
				queue -= amountOre;
			}
		}
	}

	private void _InternalOperation_Destructibles(ref int usedWorkers)
	{
		var query = Patches.Destructible.GetDestructibles().Where(item => IsValidTarget(item.gameObject))
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
		var players = Player.s_players;
		foreach (var destructible in query)
		{
			if (usedWorkers >= _workerAmount) return;
			if (players.Any(player => Vector3.Distance(player.transform.position, destructible.transform.position) <= 3f))
				continue;

			string? plant = null;
			// Tree stubs map back to their sapling seed, so clearing a stub can also replant when
			// a seed is available.
			if (StubToSeed.TryGetValue(global::Utils.GetPrefabName(destructible.gameObject), out string seed) &&
			    SeedToPlant.ContainsKey(seed) && InternalChestContainsItem(seed, out int _))
			{
				plant = SeedToPlant[seed];
			}

			StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), destructible.gameObject, Worker.TargetType.Destructible,
				null, plant));
			usedWorkers++;
		}
	}

	private void _InternalOperation_Fireplaces(ref int usedWorkers)
	{
		var query = Patches.Fireplace.GetFireplaces().Where(item => IsValidTarget(item.gameObject))
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
		var players = Player.s_players;
		foreach (Fireplace fireplace in query)
		{
			if (usedWorkers >= _workerAmount) return;
			if (players.Any(player => Vector3.Distance(player.transform.position, fireplace.transform.position) <= 3f))
				continue;

			var fuel = fireplace.m_fuelItem?.name;

			// Current fuel is read from the fireplace's ZDO float "fuel", defaulting to 0.
			var currentFuel = fireplace.m_nview.GetZDO().GetFloat("fuel", 0);
			var totalAllowed = (int)fireplace.m_maxFuel - Mathf.CeilToInt(currentFuel);
			if (fuel != null && totalAllowed > 0 &&
			    InternalChestContainsItem(fuel, out int amountFuel, totalAllowed))
			{
				StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), fireplace.gameObject, Worker.TargetType.Fireplace,
					null, amountFuel.ToString()));
				usedWorkers++;
			}
		}
	}

	private void _InternalOperation_Kill(ref int usedWorkers)
	{
		// Players, tamed creatures and bosses are excluded; unlike the other operations there is
		// no player proximity check.
		var query = Character.s_characters.Where(item => IsValidTarget(item.gameObject) && !item.IsPlayer() && !item.IsTamed() && !item.IsBoss())
			.OrderBy(item => Vector3.Distance(item.transform.position, transform.position));
		foreach (var character in query)
		{
			if (usedWorkers >= _workerAmount) return;
			StartCoroutine(DelayWorker(UnityEngine.Random.Range(0.1f, 1f), character.gameObject, Worker.TargetType.Kill));
			usedWorkers++;
		}
	}

	private Chest? FindBestChest(ItemDrop item, int? amount = null)
	{
		// Returns the nearest listed chest that can take the item, or the given amount of it.
		return _workerChest.Count == 0 ? null : _workerChest.FirstOrDefault(chest => chest.CanAdd(item, amount));
	}

	/// <summary>
	/// Takes from the first matching stack only, up to maxTake; with stacks of 3 and 10 and maxTake
	/// 5, it returns 3 even though more exists elsewhere.
	/// </summary>
	private bool InternalChestContainsItem(string prefab, out int amountTaken, int maxTake = 1)
	{
		amountTaken = 0;
		if (prefab == null) return false;
		bool taken = false;
		var inv = _internalContainer.GetInventory();
		foreach (ItemDrop.ItemData item in inv.m_inventory)
		{
			if (item.m_dropPrefab?.name == prefab)
			{
				amountTaken = Mathf.Min(item.m_stack, maxTake);
				// The amount is removed immediately, so resources count as spent once a worker is
				// dispatched.
				item.m_stack -= amountTaken;
				taken = true;
				break;
			}
		}

		if (taken)
		{
			// Emptied stacks are removed and Changed is raised so the container reflects the new
			// counts.
			inv.m_inventory.RemoveAll(x => x.m_stack <= 0);
			inv.Changed();
		}

		return taken;
	}

	private static readonly Dictionary<string, string> SeedToPlant = new();
	private static readonly Dictionary<string, string> PickableToSeed = new();

	private static readonly Dictionary<string, string> StubToSeed = new();

	/// <summary>
	/// Builds lookups from the Cultivator's build pieces, using only plants that cost exactly one
	/// resource, which is taken as the seed.
	/// </summary>
	private static void FillPickables()
	{
		SeedToPlant.Clear();

		GameObject cultivator = ObjectDB.instance.GetItemPrefab("Cultivator");
		var pieces = cultivator.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;

		foreach (GameObject res in pieces)
		{
			Piece p = res.GetComponent<Piece>();
			Plant plant = res.GetComponent<Plant>();
			if (!p || !plant || p.m_resources.Length != 1) continue;
			Piece.Requirement req = p.m_resources[0];
			SeedToPlant[req.m_resItem.name] = plant.name;
			foreach (GameObject gr in plant.m_grownPrefabs)
			{
				// Every grown form of the plant maps back to the same seed, so harvested crops can
				// be replanted.
				PickableToSeed[gr.name] = req.m_resItem.name;
				if (gr.GetComponent<TreeBase>() is { } treebase && treebase.m_stubPrefab)
				{
					StubToSeed[treebase.m_stubPrefab.name] = req.m_resItem.name;
				}
			}
		}
	}
	
	public void Internal_DropItems()
	{
		_internalContainer.DropAllItems();
	}


	public enum OperationType
	{
		None,
		Items,
		Pickables,
		Smelters,
		Destructibles,
		Fireplaces,
		Kill
	}

	private float internal_pay_counter = 0;
	private List<string> EXCL_List = new();
	private List<string> INCL_List = new();
	/// <summary>
	/// Every 4 seconds shows the payment marker when upkeep is configured and the cycle counter has
	/// reached the threshold.
	/// </summary>
	private void FixedUpdate()
	{
		if (!_znv.IsValid() || !_znv.HasOwner()) return;
		internal_pay_counter += Time.fixedDeltaTime;
		if (internal_pay_counter >= 4f)
		{
			internal_pay_counter = 0f;

			if (string.IsNullOrWhiteSpace(Config.StationCostPrefab.Value) ||
			    Config.StationCostPrefabAmount.Value <= 0)
			{
				_payTransform.gameObject.SetActive(false);
				return;
			}

			_payTransform.gameObject.SetActive(_payCycle >= Config.StationCostCycle.Value);
		}
	}

	/// <summary>
	/// Counts one cycle per call; when upkeep is due it is paid from the internal container and the
	/// counter resets, otherwise the cycle is refused and the counter keeps growing.
	/// </summary>
	private bool TryPay()
	{
		_payCycle++;

		if (_payCycle < Config.StationCostCycle.Value || string.IsNullOrWhiteSpace(Config.StationCostPrefab.Value)
		                                              || Config.StationCostPrefabAmount.Value <= 0)
			return true;

		GameObject payPrefab = ObjectDB.instance.GetItemPrefab(Config.StationCostPrefab.Value);
		// A cost prefab that does not resolve to an item is treated as free rather than blocking
		// work.
		if (!payPrefab || !payPrefab.GetComponent<ItemDrop>())
			return true;

		ItemDrop.ItemData itemData = payPrefab.GetComponent<ItemDrop>().m_itemData;

		// Counts by shared item name across the container, so several stacks together can cover
		// the cost.
		if (_internalContainer.GetInventory().CountItems(itemData.m_shared.m_name, -1, true) >=
		    Config.StationCostPrefabAmount.Value)
		{
			_internalContainer.GetInventory().RemoveItem(itemData.m_shared.m_name,
				Config.StationCostPrefabAmount.Value, -1, true);
			_payCycle = 0;
			return true;
		}

		return false;
	}
}

[HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
public static class Piece_DropResources_Patch
{
	/// <summary>
	/// Runs after any piece drops its resources; non-station pieces are ignored.
	/// </summary>
	static void Postfix(Piece __instance)
	{
		var core = __instance.gameObject.GetComponent<Core>();
		if (core == null) return;
		GameObject item = ObjectDB.instance.GetItemPrefab(Config.WorkerAddPrefab.Value);
		if (!item || !item.GetComponent<ItemDrop>()) return;
		// Half the workers, rounded down, come back as items; 5 workers give 2 and a single worker
		// gives none.
		int drop = core._workerAmount / 2;
		for (int i = 0; i < drop; i++)
			UnityEngine.Object.Instantiate(item, __instance.transform.position + Vector3.up, Quaternion.identity);

		// The internal container is emptied onto the ground so stored fuel, ore, seeds and payment
		// are not lost.
		core.Internal_DropItems();
	}
}
