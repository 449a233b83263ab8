// Stand-in for Unity's UI (UnityEngine.Events, UnityEngine.UI) and TextMeshPro (TMPro): the state of each control, no drawing.
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> _listeners = new();
		public void AddListener(UnityAction call) => _listeners.Add(call);

		public void Invoke()
		{
			foreach (UnityAction listener in _listeners.ToList()) listener();
		}
	}
}

namespace UnityEngine.UI
{
	public class Toggle : Component
	{
		/// <summary>
		/// A plain field here, so setting it raises no event, unlike Unity's isOn, which fires
		/// onValueChanged.
		/// </summary>
		public bool isOn;
	}

	public class Button : Component
	{
		public class ButtonClickedEvent : Events.UnityEvent;
		public ButtonClickedEvent onClick { get; } = new();
	}
}

namespace TMPro
{
	public class TMP_InputField : UnityEngine.Component
	{
		public string text = "";
	}

	public class TMP_Dropdown : UnityEngine.Component
	{
		public class OptionData(string text)
		{
			public string text = text;
		}

		public List<OptionData> options { get; } = new();
		public int value;
		public void ClearOptions() => options.Clear();
		public void AddOptions(List<string> options) => this.options.AddRange(options.Select(option => new OptionData(option)));
	}
}
