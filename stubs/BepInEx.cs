// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class and its in-memory configuration.
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute
	{
		public string GUID { get; } = GUID;
		public string Name { get; } = Name;
		public string Version { get; } = Version;
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		public Configuration.ConfigFile Config { get; } = new();
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new() { Value = defaultValue };
	}

	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}
}
