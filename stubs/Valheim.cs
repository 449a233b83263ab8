// Stand-in for the game's own classes (assembly_valheim, used publicized): one peer that owns every object, items,
// containers, pieces and the world objects that the plug-in works on. Methods that a patch changes and a test or the
// example calls directly are NoInlining, so that the patch counts.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

public static class StringExtensionMethods
{
	/// <summary>
	/// This is one multiply-and-xor hash over the whole string. The game's version mixes two
	/// interleaved hashes, so hash values here don't match the game's.
	/// </summary>
	public static int GetStableHashCode(this string text) => text.Aggregate(5381, (hash, c) => hash * 33 ^ c);
}

public static class Utils
{
	public static float DistanceXZ(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));
	public static string GetPrefabName(GameObject gameObject) => gameObject.name.Split('(')[0].Trim();
}

public class ZDO
{
	private readonly Dictionary<string, object> _values = new();
	public void Set(string name, object value) => _values[name] = value;
	private T Get<T>(string name, T defaultValue) => _values.TryGetValue(name, out object value) ? (T)value : defaultValue;
	public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
	public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
	public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
	public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
}

public class ZPackage
{
	private List<object> _data = new();
	private int _position;
	public void Write(object value) => _data.Add(value);
	private T Read<T>() => (T)_data[_position++];
	public string ReadString() => Read<string>();
	public int ReadInt() => Read<int>();
	public float ReadSingle() => Read<float>();
	public long ReadLong() => Read<long>();
	public bool ReadBool() => Read<bool>();
	internal ZPackage FromStart() => new() { _data = _data };
}

public class ZNetView : MonoBehaviour
{
	public const long Everybody = 0L;
	public static bool m_forceDisableInit;
	public ZDO m_zdo;
	private readonly Dictionary<string, Delegate> _handlers = new();

	public void Awake()
	{
		if (!m_forceDisableInit) m_zdo = new ZDO();
	}

	public bool IsValid() => m_zdo != null;
	/// <summary>
	/// Every valid view counts as owned here, while the game compares the ZDO's owner with the
	/// local session.
	/// </summary>
	public bool IsOwner() => IsValid();
	public bool HasOwner() => IsValid();
	public void ClaimOwnership() { } // this one peer owns every object already
	public ZDO GetZDO() => m_zdo;
	public void Register(string name, Action<long> handler) => _handlers[name] = handler;
	public void Register<T>(string name, Action<long, T> handler) => _handlers[name] = handler;
	public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

	public void InvokeRPC(long targetID, string method, params object[] parameters)
	{
		// Calls the handler at once on this peer with sender 0, whatever targetID is, and reads
		// any ZPackage from its start. The game routes RPCs over the network to the target peer.
		if (_handlers.TryGetValue(method, out Delegate handler))
			handler.DynamicInvoke([0L, .. parameters.Select(p => p is ZPackage package ? package.FromStart() : p)]);
	}

	public void Destroy() => ZNetScene.instance.Destroy(gameObject);
}

public class ZNetScene : MonoBehaviour
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new();
	public Dictionary<int, GameObject> m_namedPrefabs = new();

	public void Awake()
	{
		instance = this;
		foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
	}

	public GameObject GetPrefab(string name) => m_namedPrefabs.GetValueOrDefault(name.GetStableHashCode());
	public void Destroy(GameObject go) => Object.Destroy(go);
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();

	public void Awake()
	{
		instance = this;
		foreach (GameObject item in m_items) item.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
	}

	public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

public class ItemDrop : MonoBehaviour
{
	public static readonly List<ItemDrop> s_instances = new();
	public ItemData m_itemData = new();
	public ZNetView m_nview;

	public void Awake()
	{
		m_itemData = m_itemData.Clone();
		m_nview = GetComponent<ZNetView>();
		if (m_nview && m_nview.IsValid()) s_instances.Add(this);
	}

	public void OnDestroy() => s_instances.Remove(this);
	public void SetQuality(int quality) => m_itemData.m_quality = quality;
	public void Save() => m_nview.GetZDO().Set("stack", m_itemData.m_stack);

	public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
	{
		ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
		drop.m_itemData = item.Clone();
		drop.m_itemData.m_stack = amount;
		drop.Save();
		return drop;
	}

	public class ItemData
	{
		public SharedData m_shared = new();
		public GameObject m_dropPrefab;
		public int m_stack = 1, m_quality = 1, m_variant;
		public float m_durability = 100f;
		public long m_crafterID;
		public string m_crafterName = "";
		public Dictionary<string, string> m_customData = new();

		public ItemData Clone()
		{
			ItemData clone = (ItemData)MemberwiseClone();
			clone.m_customData = new Dictionary<string, string>(m_customData);
			return clone;
		}

		public class SharedData
		{
			public string m_name = "";
			public int m_maxStackSize = 1;
			public PieceTable m_buildPieces;
		}
	}
}

public class Inventory(int width, int height)
{
	public List<ItemDrop.ItemData> m_inventory = new();
	public int m_width = width, m_height = height;
	public Action m_onChanged;

	private IEnumerable<ItemDrop.ItemData> Stacks(ItemDrop.ItemData item) =>
		m_inventory.Where(slot => slot.m_shared.m_name == item.m_shared.m_name && slot.m_quality == item.m_quality);

	public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) =>
		(m_width * m_height - m_inventory.Count) * item.m_shared.m_maxStackSize +
		Stacks(item).Sum(slot => item.m_shared.m_maxStackSize - slot.m_stack) >= (stack < 0 ? item.m_stack : stack);

	public bool AddItem(ItemDrop.ItemData item)
	{
		if (!CanAddItem(item)) return false;
		int left = item.m_stack;
		foreach (ItemDrop.ItemData slot in Stacks(item).ToList())
		{
			int moved = Math.Min(left, item.m_shared.m_maxStackSize - slot.m_stack);
			slot.m_stack += moved;
			left -= moved;
		}

		for (; left > 0; left -= item.m_shared.m_maxStackSize)
		{
			ItemDrop.ItemData slot = item.Clone();
			slot.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
			m_inventory.Add(slot);
		}

		Changed();
		return true;
	}

	public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
		m_inventory.Where(item => item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)).Sum(item => item.m_stack);

	public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
	{
		foreach (ItemDrop.ItemData item in m_inventory.Where(item => item.m_shared.m_name == name && (itemQuality < 0 || item.m_quality == itemQuality)))
		{
			int taken = Math.Min(amount, item.m_stack);
			item.m_stack -= taken;
			amount -= taken;
		}

		m_inventory.RemoveAll(item => item.m_stack <= 0);
		Changed();
	}

	public bool RemoveItem(ItemDrop.ItemData item, int amount)
	{
		if (!m_inventory.Contains(item)) return false;
		item.m_stack -= amount;
		if (item.m_stack <= 0) m_inventory.Remove(item);
		Changed();
		return true;
	}

	public void Changed() => m_onChanged?.Invoke();
}

public class Container : MonoBehaviour
{
	public int m_width = 3, m_height = 2;
	public ZNetView m_nview;
	public Inventory m_inventory;

	public void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		m_inventory = new Inventory(m_width, m_height);
	}

	public Inventory GetInventory() => m_inventory;

	public void DropAllItems()
	{
		foreach (ItemDrop.ItemData item in m_inventory.m_inventory)
			ItemDrop.DropItem(item, item.m_stack, transform.position + Vector3.up, Quaternion.identity);
		m_inventory.m_inventory.Clear();
		m_inventory.Changed();
	}
}

public class PieceTable
{
	public List<GameObject> m_pieces = new();
}

public class Piece : MonoBehaviour
{
	public string m_name = "", m_description = "";
	public Requirement[] m_resources = [];

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DropResources()
	{
		foreach (Requirement requirement in m_resources.Where(requirement => requirement.m_recover))
			ItemDrop.DropItem(requirement.m_resItem.m_itemData, requirement.m_amount, transform.position + Vector3.up, Quaternion.identity);
	}

	public class Requirement
	{
		public ItemDrop m_resItem;
		public int m_amount = 1;
		public bool m_recover = true;
	}
}

public class Plant : MonoBehaviour
{
	public GameObject[] m_grownPrefabs = [];
}

public class EffectList
{
	public GameObject[] m_effectPrefabs = [];

	public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f) =>
		m_effectPrefabs.Select(prefab => Object.Instantiate(prefab, basePos, baseRot)).ToArray();
}

public class Pickable : MonoBehaviour
{
	public GameObject m_itemPrefab;
	public int m_amount = 1;
	public bool m_picked, m_pickEffectAtSpawnPoint;
	public float m_respawnTimeMinutes, m_spawnOffset = 0.5f;
	public EffectList m_pickEffector = new();
	public ZNetView m_nview;

	public void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		m_nview.Register<bool>(nameof(RPC_SetPicked), RPC_SetPicked);
	}

	public void RPC_SetPicked(long sender, bool picked)
	{
		m_picked = picked;
		if (picked && m_respawnTimeMinutes <= 0f) m_nview.Destroy();
	}
}

public class Beehive : MonoBehaviour
{
	public ItemDrop m_honeyItem;
	public ZNetView m_nview;

	public void Awake() => m_nview = GetComponent<ZNetView>();
	public int GetHoneyLevel() => m_nview.GetZDO().GetInt("level");

	public void Extract()
	{
		for (int i = GetHoneyLevel(); i > 0; i--)
			Instantiate(m_honeyItem.gameObject, transform.position + Vector3.up, Quaternion.identity);
		m_nview.GetZDO().Set("level", 0);
	}
}

public class Smelter : MonoBehaviour
{
	public ItemDrop m_fuelItem;
	public int m_maxFuel = 10, m_maxOre = 10;
	public List<ItemConversion> m_conversion = new();
	public float m_addedOreTime, m_addOreAnimationDuration;
	public ZNetView m_nview;

	public void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		m_nview.Register(nameof(RPC_AddFuel), RPC_AddFuel);
		m_nview.Register<string>(nameof(RPC_AddOre), RPC_AddOre);
	}

	public float GetFuel() => m_nview.GetZDO().GetFloat("fuel");
	public int GetQueueSize() => m_nview.GetZDO().GetInt("queued");

	public void RPC_AddFuel(long sender)
	{
		if (GetFuel() < m_maxFuel) m_nview.GetZDO().Set("fuel", GetFuel() + 1f);
	}

	public void RPC_AddOre(long sender, string name)
	{
		int queued = GetQueueSize();
		if (queued >= m_maxOre || m_conversion.All(conversion => conversion.m_from.name != name)) return;
		m_nview.GetZDO().Set("item" + queued, name);
		m_nview.GetZDO().Set("queued", queued + 1);
	}

	// The stand-in has no animator: the animation is not played.
	public void SetAnimation(bool active) { }

	public class ItemConversion
	{
		public ItemDrop m_from, m_to;
	}
}

public class Fireplace : MonoBehaviour
{
	public ItemDrop m_fuelItem;
	public float m_maxFuel = 10f;
	public ZNetView m_nview;

	public void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		m_nview.Register<float>(nameof(RPC_AddFuelAmount), RPC_AddFuelAmount);
	}

	public void RPC_AddFuelAmount(long sender, float amount) =>
		m_nview.GetZDO().Set("fuel", Math.Min(m_nview.GetZDO().GetFloat("fuel") + amount, m_maxFuel));
}

public class HitData
{
	public DamageTypes m_damage;
	public int m_toolTier;
	public bool m_ranged;
	public Vector3 m_point;

	public struct DamageTypes
	{
		public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

		public float GetTotalDamage() =>
			m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
	}
}

public interface IDestructible
{
	void Damage(HitData hit);
}

// What the game's destructible things share here: health that a hit lowers, removed at 0.
public abstract class Damageable : MonoBehaviour, IDestructible
{
	public float m_health = 10f;
	public ZNetView m_nview;

	public virtual void Awake() => m_nview = GetComponent<ZNetView>();

	/// <summary>
	/// Takes the plain sum of all damage types. The game also applies resistances and, for rocks
	/// and trees, a minimum tool tier.
	/// </summary>
	public void Damage(HitData hit)
	{
		m_health -= hit.m_damage.GetTotalDamage();
		if (m_health <= 0f) Die();
	}

	protected virtual void Die() => ZNetScene.instance.Destroy(gameObject);
}

public class Destructible : Damageable
{
	public override void Awake() => base.Awake();
}

public class TreeLog : Damageable
{
	public override void Awake() => base.Awake();
}

public class TreeBase : Damageable
{
	public GameObject m_stubPrefab;

	public override void Awake() => base.Awake();

	protected override void Die()
	{
		if (m_stubPrefab) Instantiate(m_stubPrefab, transform.position, Quaternion.identity);
		base.Die();
	}
}

public class Fish : MonoBehaviour;

public class Character : Damageable
{
	public static readonly List<Character> s_characters = new();
	public bool m_boss, m_tamed;

	public override void Awake()
	{
		base.Awake();
		s_characters.Add(this);
	}

	public virtual void OnDestroy() => s_characters.Remove(this);
	public virtual bool IsPlayer() => false;
	public bool IsTamed() => m_tamed;
	public bool IsBoss() => m_boss;
}

public class Humanoid : Character
{
	private readonly Inventory m_inventory = new(8, 4);
	public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
	public static Player m_localPlayer;
	public static readonly List<Player> s_players = new();
	public GameObject m_placementGhost;

	public override void Awake()
	{
		base.Awake();
		s_players.Add(this);
		m_localPlayer = this;
		m_placementGhost = new GameObject("PlacementGhost");
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		s_players.Remove(this);
	}

	public override bool IsPlayer() => true;

	// Builds the piece where the placement ghost stands.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool PlacePiece(Piece piece)
	{
		Instantiate(piece.gameObject, m_placementGhost.transform.position, Quaternion.identity);
		return true;
	}
}

public class PrivateArea : MonoBehaviour
{
	private static readonly List<PrivateArea> m_allAreas = new();
	public float m_radius = 10f;
	public bool m_enabled = true;

	public void Awake() => m_allAreas.Add(this);
	public void OnDestroy() => m_allAreas.Remove(this);

	// False inside an enabled ward: the stand-in's wards admit nobody.
	public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
		!m_allAreas.Any(area => area.m_enabled && Vector3.Distance(area.transform.position, point) <= area.m_radius + radius);
}

public class MessageHud
{
	public enum MessageType
	{
		TopLeft = 1,
		Center = 2
	}

	public static readonly MessageHud instance = new();
	/// <summary>
	/// Writes the text to the console instead of showing it on screen.
	/// </summary>
	public void ShowMessage(MessageType type, string text) => Console.WriteLine($"[{type}] {text}");
}

public class Localization
{
	public static readonly Localization instance = new();
	public readonly Dictionary<string, string> m_translations = new();

	public string Localize(string text) =>
		Regex.Replace(text, @"\$(\w+)", match => m_translations.GetValueOrDefault(match.Groups[1].Value, match.Value));
}

public class StoreGui : MonoBehaviour
{
	/// <summary>
	/// Always false here, while the game's returns whether the trader window is open.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool IsVisible() => false;
}

public class TextInput : MonoBehaviour
{
	/// <summary>
	/// Always false here, while the game's returns whether the text input dialog is shown.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool IsVisible() => false;
}

public class AudioMan : MonoBehaviour
{
	public static AudioMan instance;
	public AudioMixer m_masterMixer;
	public void Awake() => instance = this;
}

public class CircleProjector : MonoBehaviour
{
	public float m_radius = 5f;
}

public interface Hoverable
{
	string GetHoverText();
	string GetHoverName();
}

public interface Interactable
{
	bool Interact(Humanoid user, bool hold, bool alt);
	bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
