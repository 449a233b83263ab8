// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): objects, components and their lifecycle, no rendering.
// Prefabs never wake or update; Instantiate copies, then wakes; World.Run (stand-in only) plays frames.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal bool _destroyed;
		public virtual string name { get; set; } = "";

		public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			Instantiate(original, position, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, null, parent);

		private static T Instantiate<T>(T original, Vector3? position, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			GameObject copy = source.Copy(parent);
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			copy.Wake();
			return original is GameObject
				? (T)(object)copy
				: (T)(object)copy._components[source._components.IndexOf(original as Component)];
		}

		/// <summary>
		/// Destroys at once and sends OnDestroy right away, unlike Unity, which delays destruction
		/// until the end of the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				go.transform.parent = null;
				go.DestroyTree();
				return;
			}

			Component component = (Component)obj;
			World.Send(component, "OnDestroy");
			component.gameObject._components.Remove(component);
			component._destroyed = true;
		}

		// Live components of a type, as the engine's scene search finds them.
		public static T[] FindObjectsOfType<T>() where T : Component =>
			World.Live.SelectMany(go => go._components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		internal readonly List<Component> _components = new();
		internal bool _live;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "") : this(name, true) { }

		private GameObject(string name, bool live)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			_components.Add(transform);
			if (live) World.Add(this);
		}

		// Stand-in only: a prefab, an object outside the world that never wakes or updates.
		public static GameObject CreatePrefab(string name, Transform parent = null) =>
			new(name, false) { transform = { parent = parent } };

		/// <summary>
		/// Only flips the flag and sends no OnEnable or OnDisable, and no first Awake, unlike
		/// Unity.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			_components.Add(component);
			if (_live) World.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Tree().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go._components.OfType<T>()).ToArray();

		internal IEnumerable<GameObject> Tree() =>
			new[] { this }.Concat(transform._children.SelectMany(child => child.gameObject.Tree()));

		internal GameObject Copy(Transform parent)
		{
			GameObject copy = new(name, false) { activeSelf = activeSelf };
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach (Component component in _components.Skip(1))
			{
				Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
				// Copies only public fields and shares their references, so a clone's list is the
				// prefab's list. Unity also copies serialized private fields and gives each clone
				// its own lists.
				foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					field.SetValue(clone, field.GetValue(component));
				clone.gameObject = copy;
				copy._components.Add(clone);
			}

			foreach (Transform child in transform._children.ToList())
				child.gameObject.Copy(copy.transform);
			return copy;
		}

		internal void Wake()
		{
			List<GameObject> tree = Tree().ToList();
			foreach (GameObject go in tree) World.Add(go);
			// Sends Awake to every component, inactive ones included, and never sends OnEnable or
			// Start. Unity wakes an inactive object only when it is activated and calls OnEnable
			// and Start.
			foreach (Component component in tree.SelectMany(go => go._components.ToList()))
				if (component) World.Send(component, "Awake");
		}

		internal void DestroyTree()
		{
			List<GameObject> tree = Tree().ToList();
			foreach (GameObject go in tree)
			{
				World.Live.Remove(go);
				foreach (Component component in go._components.ToList()) World.Send(component, "OnDestroy");
			}

			foreach (GameObject go in tree)
			{
				go._destroyed = true;
				go._components.ForEach(component => component._destroyed = true);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Transform : Component
	{
		internal readonly List<Transform> _children = new();
		private Transform _parent;
		private Vector3 _forward = new(0f, 0f, 1f);
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new(1f, 1f, 1f);
		public int childCount => _children.Count;

		public Transform parent
		{
			get => _parent;
			set
			{
				_parent?._children.Remove(this);
				_parent = value;
				value?._children.Add(this);
			}
		}

		public Vector3 position
		{
			// Adds the parents' positions only; Unity also applies the parents' rotation and
			// scale.
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		public Vector3 forward
		{
			get => _forward;
			set => _forward = value.normalized;
		}

		public Transform GetChild(int index) => _children[index];
		/// <summary>
		/// Matches only the exact names of direct children, while Unity's Find also takes paths
		/// such as a/b.
		/// </summary>
		public Transform Find(string name) => _children.FirstOrDefault(child => child.name == name);
	}

	public class MonoBehaviour : Component
	{
		internal readonly List<Coroutine> _coroutines = new();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new() { _routine = routine };
			_coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator _routine;
		internal float _resumeTime;
		internal int _resumeFrame;
		internal bool _done;

		internal void Step()
		{
			if (!_routine.MoveNext())
				_done = true;
			else if (_routine.Current is WaitForSeconds wait)
				_resumeTime = Time.time + wait._seconds;
			_resumeFrame = Time.frameCount + 1;
		}
	}

	public class WaitForSeconds(float seconds)
	{
		internal readonly float _seconds = seconds;
	}

	// Stand-in only: the world of live objects and its frames.
	public static class World
	{
		internal static readonly List<GameObject> Live = new();
		private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

		internal static void Add(GameObject go)
		{
			go._live = true;
			if (!Live.Contains(go)) Live.Add(go);
		}

		// Advances the world by this many seconds of game time, frame by frame.
		public static void Run(float seconds)
		{
			for (float passed = 0f; passed < seconds; passed += Time.deltaTime)
			{
				Time.time += Time.deltaTime;
				Time.frameCount++;
				List<MonoBehaviour> behaviours = Live.Where(go => go && go.activeInHierarchy)
					.SelectMany(go => go._components.OfType<MonoBehaviour>()).ToList();
				foreach (MonoBehaviour behaviour in behaviours.Where(b => b)) Send(behaviour, "FixedUpdate");
				foreach (MonoBehaviour behaviour in behaviours.Where(b => b)) Send(behaviour, "Update");
				// Coroutines on an inactive object only pause here and resume when it is
				// reactivated, while Unity stops them when the object is deactivated.
				foreach (MonoBehaviour behaviour in behaviours.Where(b => b && b.gameObject.activeInHierarchy))
				{
					foreach (Coroutine coroutine in behaviour._coroutines.ToList())
						if (behaviour && coroutine._resumeFrame <= Time.frameCount && coroutine._resumeTime <= Time.time)
							coroutine.Step();
					behaviour._coroutines.RemoveAll(coroutine => coroutine._done);
				}
			}
		}

		internal static void Send(Component component, string message)
		{
			Type type = component.GetType();
			if (!Messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != null; t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
				Messages[(type, message)] = method;
			}

			try
			{
				method?.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine($"{message} of {component.name}: {e.InnerException}");
			}
		}
	}

	public struct Vector3(float x, float y, float z)
	{
		public float x = x, y = y, z = z;
		public static Vector3 zero => new(0f, 0f, 0f);
		public static Vector3 up => new(0f, 1f, 0f);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 0f ? this / magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Quaternion
	{
		public static Quaternion identity => new();
	}

	public static class Mathf
	{
		public static float Abs(float f) => Math.Abs(f);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		/// <summary>
		/// Every frame lasts a fixed 0.05 s, which is also the fixed step, so FixedUpdate runs once
		/// per frame. In Unity deltaTime varies and fixedDeltaTime defaults to 0.02 s.
		/// </summary>
		public static float deltaTime => 0.05f;
		public static float fixedDeltaTime => deltaTime;
	}

	public static class Random
	{
		private static readonly System.Random Source = new();
		/// <summary>
		/// Never returns max, while Unity's float Range can return it.
		/// </summary>
		public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
	}

	public static class Debug
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Log(object message) => Console.WriteLine(message);
	}

	public class Collider : Component;

	public class AudioSource : Component
	{
		public Audio.AudioMixerGroup outputAudioMixerGroup;
	}

	// Stand-in for an asset bundle, read from a text file: the first line names the bundle, each other line is a
	// prefab ("name Component.Type ..."), its children indented one space a level below it. No art.
	public class AssetBundle : Object
	{
		private static readonly List<AssetBundle> Loaded = new();
		private readonly List<GameObject> _assets = new();

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => Loaded;

		public static AssetBundle LoadFromStream(Stream stream)
		{
			string[] lines = new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
			AssetBundle bundle = new() { name = lines[0].Trim() };
			List<Transform> levels = new();
			foreach (string line in lines.Skip(1).Select(line => line.TrimEnd()))
			{
				int depth = line.Length - line.TrimStart().Length;
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				GameObject go = GameObject.CreatePrefab(words[0], depth > 0 ? levels[depth - 1] : null);
				foreach (string typeName in words.Skip(1))
					go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null));
				if (depth == 0) bundle._assets.Add(go);
				levels.RemoveRange(depth, levels.Count - depth);
				levels.Add(go.transform);
			}

			Loaded.Add(bundle);
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object => _assets.FirstOrDefault(asset => asset.name == name) as T;
		public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().ToArray();
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object;

	public class AudioMixer(params string[] groups) : Object
	{
		private readonly AudioMixerGroup[] _groups = groups.Select(group => new AudioMixerGroup { name = group }).ToArray();
		public AudioMixerGroup[] FindMatchingGroups(string subPath) => _groups.Where(group => group.name.Contains(subPath)).ToArray();
	}
}
