using UnityEngine;
using WorkForHire.Core;
using WorkForHire.Registration;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A test's own place in the one stand-in world: a station built by the player, far from every other test's.
public abstract class Site : IDisposable
{
	private static float _lastX;
	private int _cycles;
	protected readonly Vector3 Origin;
	protected readonly Core Station;

	protected Site()
	{
		Host.Boot();
		Origin = new Vector3(_lastX += 1000f, 0f, 0f);
		Station = Host.Build(Origin);
	}

	public void Dispose()
	{
		Host.Player.transform.position = new Vector3(0f, 0f, -100f);
		Config.StationCostPrefab.Value = "";
	}

	protected Vector3 At(float x, float z, float y = 0f) => Origin + new Vector3(x, y, z);
	protected T Spawn<T>(string prefab, float x, float z) => Host.Spawn<T>(prefab, At(x, z));
	protected Inventory Storage => Host.Storage(Station);

	protected Inventory Chest(float x, int freeSlots)
	{
		Inventory chest = Spawn<Container>("Chest", x, 0f).GetInventory();
		Host.Give(chest, "Stone", 50 * (2 - freeSlots));
		return chest;
	}

	// A Wood and a Resin drop on either side of the station, within its reach.
	protected void DropWoodAndResin()
	{
		Host.Drop("Wood", 1, At(5f, 5f));
		Host.Drop("Resin", 1, At(-5f, 5f));
	}

	// Runs the world until the station's next work cycle is done.
	protected void Cycle() => World.Run(_cycles++ == 0 ? 20f : 13f);

	protected List<ItemDrop> Ground(string item) => ItemDrop.s_instances
		.Where(drop => drop.m_itemData.m_shared.m_name == item && Vector3.Distance(drop.transform.position, Origin) < 50f).ToList();

	protected static T Control<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(control => control.name == name);

	public static string Printed(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new();
		Console.SetOut(printed);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}

		return printed.ToString();
	}
}
