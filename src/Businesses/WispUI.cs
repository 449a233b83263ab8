/*
 * A settings window for one station, created once from the wfh_wispui prefab of the wfh_bundle
 * bundle and then reused. Show copies the station's enabled flag, operation order and two prefab
 * filters into the controls and opens the window. Edits stay in the controls until Apply packs
 * them into a ZPackage and sends them through the station's _applyData RPC. DropItems acts on the
 * station directly, without the RPC.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WorkForHire.Businesses;

public static class WispUI
{
	private static GameObject _view;
	/// <summary>
	/// The station last passed to Show; the Apply and DropItems buttons act on it.
	/// </summary>
	private static Core.Core _station;
	private static Toggle _enabled;
	private static TMP_Dropdown[] _order;
	private static TMP_InputField _includedOnly;
	private static TMP_InputField _excluded;

	public static bool IsVisible => _view && _view.activeSelf;

	public static void Show(Core.Core station)
	{
		if (!_view) Init();
		_station = station;
		_enabled.isOn = station._enabled;
		var order = station._operationOrder;
		// There is one dropdown per order step, and its value is the OperationType index at that
		// step.
		for (int i = 0; i < Core.Core.OT_Amount; i++)
			_order[i].value = (int)order[i];
		_includedOnly.text = station._includedOnlyPrefabs;
		_excluded.text = station._excludedPrefabs;
		_view.SetActive(true);
	}

	private static void Init()
	{
		_view = Object.Instantiate(WorkForHire.GetAssetBundle("wfh_bundle").LoadAsset<GameObject>("wfh_wispui"));
		_enabled = _view.GetComponentInChildren<Toggle>();
		_order = _view.GetComponentsInChildren<TMP_Dropdown>();
		// Option i is the name of OperationType i, so a dropdown's value casts straight back to
		// the enum in Apply.
		var operations = Enumerable.Range(0, Core.Core.EnumAmount).Select(i => ((Core.Core.OperationType)i).ToString()).ToList();
		foreach (TMP_Dropdown dropdown in _order)
		{
			dropdown.ClearOptions();
			dropdown.AddOptions(operations);
		}

		_includedOnly = _view.transform.Find("IncludedOnly").GetComponent<TMP_InputField>();
		_excluded = _view.transform.Find("Excluded").GetComponent<TMP_InputField>();
		_view.transform.Find("Apply").GetComponent<Button>().onClick.AddListener(Apply);
		_view.transform.Find("DropItems").GetComponent<Button>().onClick.AddListener(() => _station.Internal_DropItems());
		_view.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => _view.SetActive(false));
	}

	private static void Apply()
	{
		ZPackage pkg = new();
		// The write order (enabled, order as a JSON list, included, excluded) is the order the
		// _applyData handler must read.
		pkg.Write(_enabled.isOn);
		pkg.Write(fastJSON.JSON.ToJSON(_order.Select(dropdown => (Core.Core.OperationType)dropdown.value).ToList()));
		pkg.Write(_includedOnly.text);
		pkg.Write(_excluded.text);
		_station._znv.InvokeRPC("_applyData", pkg);
	}
}
