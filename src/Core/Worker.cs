/*
 * A networked worker flies in a parabola from where Setup found it to a target, performs one
 * action there chosen by TargetType, then flies to a chest or the station and deletes itself.
 * Update does nothing until Setup is called, and only the owner moves the worker or acts. Visual
 * changes (color, carried item, sword) go to every peer through RPCs registered in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using WorkForHire.Registration;
using WorkForHire.Utils;

namespace WorkForHire.Core;

public class Worker : MonoBehaviour
{
	/// <summary>
	/// Chooses the action Process performs when the outbound leg ends.
	/// </summary>
	public enum TargetType
	{
		Harvest,
		Pickup,
		SmelterOre,
		SmelterFuel,
		Destructible,
		Beehive,
		Recharge,
		Fireplace,
		Kill
	}
	
	/// <summary>
	/// Values are sent as ints through the Color RPC: Red is 0, Green is 1.
	/// </summary>
	private enum Color
	{
		Red,
		Green
	}
	
	/// <summary>
	/// ToTarget is the outbound leg; ToStation is the return leg, which ends by destroying the
	/// worker.
	/// </summary>
	private enum Phase
	{
		ToTarget,
		ToStation
	}

	private Core _workerStation;
	private ZNetView _znv;
	private GameObject _target;
	private TargetType _targetType;
	private bool _setupComplete;
	private Chest _chest;
	private Vector3 _startPos;
	private string _additionalArgument;
	/// <summary>
	/// Seconds per leg, since Update adds deltaTime / _speed to the progress; Setup replaces the
	/// default 5.
	/// </summary>
	private float _speed = 5f;

	private float   _randomHeight;
	private Transform _attachPoint;
	private Transform _swordAttach;

	private Phase _phase;
	/// <summary>
	/// Progress from 0 to 1 along the current leg.
	/// </summary>
	private float _internalCounter;

	private readonly Dictionary<Color, Transform> _colorToTransform = new();

	private void Awake()
	{
		_znv = GetComponent<ZNetView>();
		
		// Awake expects children named Red and Green; the worker starts with Green shown.
		_colorToTransform[Color.Red] = transform.Find("Red");
		_colorToTransform[Color.Green] = transform.Find("Green");

		_colorToTransform[Color.Red].gameObject.SetActive(false);
		_colorToTransform[Color.Green].gameObject.SetActive(true);
		
		_znv.Register<int>("Color", SetColor);
		_znv.Register<string>(nameof(AttachItem), AttachItem);
		_znv.Register(nameof(ShowSword), ShowSword);
		
		_attachPoint = transform.Find("attachpoint");
		_swordAttach = transform.Find("attachsword");
		
		// Arc height is picked once per worker, between 1 and 7, and used for both legs.
		_randomHeight = Random.Range(1f, 7f);
	}
	
	/// <summary>
	/// Copies each child of the item prefab under the attach point at half scale and removes the
	/// colliders in the copies; errors are swallowed.
	/// </summary>
	private void AttachItem(long sender, string prefab)
	{
		try
		{
			GameObject original = ObjectDB.instance.GetItemPrefab(prefab);
			if (!original)
				return;

			int childCount = original.transform.childCount;
			for (int i = 0; i < childCount; i++)
			{
				Transform child = original.transform.GetChild(i);
				var mesh = Instantiate(child, _attachPoint.transform);
				mesh.transform.localPosition = Vector3.zero;
				mesh.transform.localScale /= 2f;
			}
			
			foreach (var collider in _attachPoint.GetComponentsInChildren<Collider>())
				Destroy(collider);
		}
		catch
		{
			// ignore
		}
	}
	
	private void ShowSword(long sender) => _swordAttach.gameObject.SetActive(true);
	
	/// <summary>
	/// c = 0 shows Red and hides Green; any other value shows (Color)c and hides Red, so c = 1
	/// shows Green.
	/// </summary>
	private void SetColor(long sender, int c)
	{
		_colorToTransform[(Color)c].gameObject.SetActive(true);
		_colorToTransform[c == 0 ? Color.Green : Color.Red].gameObject.SetActive(false);
	}

	/// <summary>
	/// Records the current position as the outbound start; a Kill worker shows its sword on every
	/// peer.
	/// </summary>
	public void Setup(Core workerStation, GameObject target, TargetType type, Chest chest, string additionalArgument, float speed)
	{
		_workerStation       = workerStation;
		_target              = target;
		_targetType          = type;
		_chest               = chest;
		_startPos            = transform.position;
		_setupComplete       = true;
		_additionalArgument  = additionalArgument;
		_speed               = speed;
		
		if (type is TargetType.Kill)
			_znv.InvokeRPC(ZNetView.Everybody, nameof(ShowSword));
	}

	private void Update()
	{
		if (!_znv.HasOwner() || !_znv.IsOwner())
			return;

		if (!_setupComplete)
			return;

		// If the target or station is gone mid-flight, the worker removes itself.
		if (!_target || !_workerStation)
		{
			ZNetScene.instance.Destroy(gameObject);
			return;
		}

		// With _speed 5 at 60 frames a second each frame adds about 0.0033, so a leg takes 5
		// seconds; the clamp holds it at 1.
		_internalCounter += Time.deltaTime / _speed;
		_internalCounter = Mathf.Clamp(_internalCounter, 0f, 1f);

		Utils.Utils.MoveParabola(gameObject, _startPos, _target.transform.position, _randomHeight, _internalCounter, true);

		// Progress resets before Process so the return leg starts at 0.
		if (_internalCounter >= 1f)
		{
			_internalCounter = 0f;
			Process();
		}
	}

	private void Process()
	{
		switch (_phase)
		{
			case Phase.ToTarget:
				if (!_target) return;

				// The return leg starts from here; _target is reassigned below to the chest or
				// station, which becomes its destination.
				_startPos = transform.position;
				_phase = Phase.ToStation;
				
				// Turns the worker red on every peer for the return trip.
				_znv.InvokeRPC(ZNetView.Everybody, "Color", 0);

				switch (_targetType)
				{
					case TargetType.Harvest:
						// With no chest the worker returns to the station and leaves the pickable
						// untouched.
						if (!_chest)
						{
							_target = _workerStation.gameObject;
							break;
						}

						// When the component is missing, _target is left as is, so the return leg
						// flies back to the same object.
						if (!_target.GetComponent<Pickable>())
							break;

						Pickable pickable = _target.GetComponent<Pickable>();
						Vector3 pickPos = pickable.m_pickEffectAtSpawnPoint
							? pickable.transform.position + Vector3.up * pickable.m_spawnOffset
							: pickable.transform.position;
						pickable.m_pickEffector.Create(pickPos, Quaternion.identity, null, 1f);

						Vector3 pos = _target.transform.position;
						_target = _chest.gameObject;
						
						// The item goes to the chest by RPC on arrival at the pickable, before the
						// worker reaches the chest.
						_chest.AddItem(pickable.m_itemPrefab, pickable.m_amount);
						
						// Only pickables with no respawn time let _additionalArgument spawn a
						// replacement prefab where the pickable stood.
						var collected = pickable.m_respawnTimeMinutes <= 0f;

						_znv.InvokeRPC(ZNetView.Everybody, nameof(AttachItem), (pickable.m_itemPrefab?.name ?? "null"));
						pickable.m_nview.InvokeRPC(ZNetView.Everybody, nameof(global::Pickable.RPC_SetPicked), true);

						if (_additionalArgument != null && collected)
						{
							var spawnThingPrefab = ZNetScene.instance.GetPrefab(_additionalArgument);
							if (spawnThingPrefab)
								Instantiate(spawnThingPrefab, pos, Quaternion.identity);
						}

						break;

					case TargetType.Pickup:
						if (!_chest)
						{
							_target = _workerStation.gameObject;
							break;
						}

						if (!_target.GetComponent<ItemDrop>())
							break;

						ItemDrop itemDrop = _target.GetComponent<ItemDrop>();
						_target = _chest.gameObject;
						_chest.AddItem(itemDrop);
						
						Instantiate(Prefab.WorkerExplosion, itemDrop.transform.position,
							Quaternion.identity);
						// "(Clone)" is stripped so AttachItem can find the item prefab by name.
						_znv.InvokeRPC(ZNetView.Everybody, nameof(AttachItem), itemDrop.name.Replace("(Clone)", ""));
						
						// Ownership is claimed first so this peer can destroy the networked drop.
						itemDrop.m_nview?.ClaimOwnership();
						itemDrop.m_nview?.Destroy();
						break;

					case TargetType.SmelterOre:
						if (!_target.GetComponent<Smelter>())
							break;

						Smelter smelter = _target.GetComponent<Smelter>();

						_target = _workerStation.gameObject;

						// The argument has the form name_count: "TinOre_3" sends RPC_AddOre three
						// times with "TinOre".
						string[] split = _additionalArgument.Split('_');

						for (var i = 0; i < int.Parse(split[1]); i++)
							smelter.m_nview.InvokeRPC(nameof(global::Smelter.RPC_AddOre), split[0]);

						smelter.m_addedOreTime = Time.time;

						if (smelter.m_addOreAnimationDuration > 0f)
							smelter.SetAnimation(true);

						break;

					case TargetType.SmelterFuel:
						if (!_target.GetComponent<Smelter>())
							break;

						Smelter smelt = _target.GetComponent<Smelter>();

						_target = _workerStation.gameObject;
						// The argument is a count: "2" sends RPC_AddFuel twice.
						for (var i = 0; i < int.Parse(_additionalArgument); i++)
							smelt.m_nview.InvokeRPC(nameof(global::Smelter.RPC_AddFuel));

						break;

					case TargetType.Destructible:
						if (_target.GetComponent<IDestructible>() == null)
							break;

						IDestructible destructible = _target.GetComponent<IDestructible>();

						Vector3 targetPos = _target.transform.position;
						_target = _workerStation.gameObject;

						// Tool tier 1000 with tool damages from config; the hit lands at the
						// target's position.
						HitData hit = new();
						hit.m_toolTier = 1000;
						hit.m_damage.m_chop = Config.WorkerToolDamageChop.Value;
						hit.m_damage.m_pickaxe = Config.WorkerToolDamagePickaxe.Value;
						hit.m_damage.m_blunt = Config.WorkerToolDamageBlunt.Value;
						hit.m_ranged = false;
						hit.m_point = targetPos;
						
						// The replacement prefab is spawned before the damage is applied.
						if (_additionalArgument != null)
						{
							var spawnThingPrefab = ZNetScene.instance.GetPrefab(_additionalArgument);
							if (spawnThingPrefab)
								Instantiate(spawnThingPrefab, targetPos, Quaternion.identity);
						}

						destructible.Damage(hit);
						break;

					case TargetType.Recharge:
						// Acts through named RPCs on the target's view: AddFuel once, then
						// TriggerWard when the ZDO's Enabled flag is false.
						if (_target.GetComponent<ZNetView>() == null)
							break;

						ZNetView znet = _target.GetComponent<ZNetView>();

						_target = _workerStation.gameObject;

						znet.InvokeRPC("AddFuel");

						if (!znet.m_zdo.GetBool("Enabled"))
							znet.InvokeRPC("TriggerWard");

						break;
					
					case TargetType.Beehive:
						if (_target.GetComponent<global::Beehive>() == null)
							break;

						global::Beehive beehive = _target.GetComponent<global::Beehive>();

						beehive.Extract();
						
						_target = _workerStation.gameObject;
						break;
					
					case TargetType.Fireplace:
						if (!_target.GetComponent<global::Fireplace>())
							break;

						global::Fireplace fireplace = _target.GetComponent<global::Fireplace>();

						_target = _workerStation.gameObject;

						// The argument is parsed as a float fuel amount.
						float addAmount = float.Parse(_additionalArgument);
						fireplace.m_nview.InvokeRPC(nameof(global::Fireplace.RPC_AddFuelAmount), addAmount);
						break;
					
					case TargetType.Kill:
						if (!_target.GetComponent<Character>())
							break;

						Character character = _target.GetComponent<Character>();
						
						_target = _workerStation.gameObject;

						// Same tier as Destructible, with every weapon damage type taken from
						// config.
						HitData data = new();
						data.m_toolTier = 1000;
						data.m_damage.m_damage = Config.WorkerWeaponDamage.Value;
						data.m_damage.m_blunt = Config.WorkerWeaponDamageBlunt.Value;
						data.m_damage.m_slash = Config.WorkerWeaponDamageSlash.Value;
						data.m_damage.m_pierce = Config.WorkerWeaponDamagePiece.Value;
						data.m_damage.m_fire = Config.WorkerWeaponDamageFire.Value;
						data.m_damage.m_frost = Config.WorkerWeaponDamageFrost.Value;
						data.m_damage.m_lightning = Config.WorkerWeaponDamageLightning.Value;
						data.m_damage.m_poison = Config.WorkerWeaponDamagePoison.Value;
						data.m_damage.m_spirit = Config.WorkerWeaponDamageSpirit.Value;
						data.m_ranged = false;
						data.m_point = character.transform.position;
						character.Damage(data);
						break;
				}

				break;
			
			case Phase.ToStation:
				// Arrival at the chest or station ends the worker.
				ZNetScene.instance.Destroy(gameObject);
				break;
		}
	}
}
