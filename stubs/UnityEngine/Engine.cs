// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: the members that the
// scripts in src/ call, and the part of the engine that they rely on — messages by name, the
// active hierarchy, Invoke and coroutines by game time, circle triggers in the XY plane and scene
// loads. Nothing is drawn or heard; the host (host/) builds the scene and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661 // == follows Unity (destroyed equals null); Equals stays by reference
namespace UnityEngine {

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public struct Quaternion {
		public Vector3 eulerAngles;
		public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
	}

	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// Destroys the object at once and leaves a Component passed here in place. Unity destroys
		/// at the end of the frame and also removes single components.
		/// </summary>
		public static void Destroy(Object obj) => (obj as GameObject)?.Destroy();
		public static GameObject Instantiate(GameObject original) => Engine.Activate(original.Clone(null));
		public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool self = true, kept;
		public Transform transform { get; }

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool active => activeInHierarchy;
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));

		public void SetActive(bool value) {
			if (self == value)
				return;
			var tree = Tree().ToList();
			var was = tree.Select(g => g.activeInHierarchy).ToList();
			self = value;
			for (int i = 0; i < tree.Count; i++)
				if (tree[i].activeInHierarchy != was[i])
					Engine.Switch(tree[i], !was[i]);
		}

		internal void Destroy() {
			foreach (var g in Tree().ToList()) {
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
				Engine.objects.Remove(g);
			}
			transform.parent?.children.Remove(transform);
		}

		internal GameObject Clone(Transform parent) {
			var copy = new GameObject(name) { self = self };
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localAngle = transform.localAngle;
			copy.transform.localScale = transform.localScale;
			copy.transform.Attach(parent);
			foreach (var c in components.Skip(1))
				c.CopyTo(copy);
			foreach (var child in transform.children)
				child.gameObject.Clone(copy.transform);
			return copy;
		}
	}

	public class Component : Object {
		internal bool awoken, started;
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal void CopyTo(GameObject target) {
			var c = (Component)MemberwiseClone();
			c.gameObject = target;
			c.awoken = c.started = false;
			target.components.Add(c);
		}
	}

	/// <summary>
	/// Position, z rotation and scale in the XY plane; children follow their parent.
	/// </summary>
	public class Transform : Component, IEnumerable {
		public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
		internal float localAngle;
		Transform p;
		internal List<Transform> children = new List<Transform>();

		internal void Attach(Transform parent) {
			p?.children.Remove(this);
			p = parent;
			p?.children.Add(this);
		}

		// Keeps the world position, rotation and scale, as Unity does.
		public Transform parent {
			get => p;
			set {
				Vector3 pos = position, scale = lossyScale;
				float a = angle;
				Attach(value);
				localScale = p == null ? scale : Div(scale, p.lossyScale);
				localAngle = a - (p?.angle ?? 0);
				localPosition = p == null ? pos : Div(Turn(pos - p.position, -p.angle), p.lossyScale);
			}
		}

		public Vector3 position => p == null ? localPosition : p.position + Turn(Mul(localPosition, p.lossyScale), p.angle);
		public Vector3 lossyScale => p == null ? localScale : Mul(p.lossyScale, localScale);
		internal float angle => (p?.angle ?? 0) + localAngle;
		public Quaternion rotation {
			set => localAngle = value.eulerAngles.z - (p?.angle ?? 0);
		}
		/// <summary>
		/// Only z is used here, while Unity's Rotate also turns about x and y.
		/// </summary>
		public void Rotate(float x, float y, float z) => localAngle = (localAngle + z) % 360;
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
		static Vector3 Turn(Vector3 v, float degrees) {
			double r = degrees * Math.PI / 180;
			return new Vector3((float)(v.x * Math.Cos(r) - v.y * Math.Sin(r)), (float)(v.x * Math.Sin(r) + v.y * Math.Cos(r)), v.z);
		}
	}

	public class MonoBehaviour : Component {
		public void Invoke(string methodName, float time) => Engine.calls.Add(new Engine.Call { mb = this, method = methodName, due = Engine.time + time, rate = -1 });
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.calls.Add(new Engine.Call { mb = this, method = methodName, due = Engine.time + time, rate = repeatRate });
		public void CancelInvoke(string methodName) => Engine.calls.RemoveAll(c => c.mb == this && c.method == methodName);
		public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Call { mb = this, routine = routine });
		public static void print(object message) => Console.WriteLine(message);
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Texture : Object { }
	public class Sprite : Object { }

	public class Material : Object {
		public Color color = new Color(1, 1, 1);
		public Texture mainTexture;
		public Material(Material source = null) {
			if (source != null) {
				name = source.name;
				color = source.color;
				mainTexture = source.mainTexture;
			}
		}
	}

	public class Renderer : Component {
		public Material sharedMaterial;
		GameObject owner;
		// The renderer's own copy, made on first use, so that each circle keeps its colour.
		public Material material {
			get {
				if (owner != gameObject) {
					sharedMaterial = new Material(sharedMaterial);
					owner = gameObject;
				}
				return sharedMaterial;
			}
		}
	}

	/// <summary>
	/// A circle in the XY plane: radius times the world scale.
	/// </summary>
	public class Collider : Component {
		/// <summary>
		/// Unity's Collider has no radius, but in this stub every collider is a circle.
		/// </summary>
		public float radius;
	}

	public class AudioSource : Object {
		public float pitch = 1;
		public bool mute;
		/// <summary>
		/// Prints the name even when muted and ignores pitch, whereas Unity plays the clip,
		/// silently when muted.
		/// </summary>
		public void Play() => Console.WriteLine("sound " + name);
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Input {
		internal static HashSet<string> down = new HashSet<string>();
		public static bool GetKeyDown(string name) => down.Contains(name);
		public static bool GetMouseButtonDown(int button) => down.Contains("mouse" + button);
	}

	public static class Time {
		public static float timeScale = 1;
		/// <summary>
		/// Always 0.02 s times timeScale here, whereas in Unity deltaTime is the measured time of
		/// the last frame.
		/// </summary>
		public static float deltaTime => 0.02f * timeScale;
	}

	public static class Application {
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "SampleGameStudio");
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
		public static void Quit() => Engine.quit = true;
		/// <summary>
		/// Only prints the URL, whereas Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("open " + url);
	}

	/// <summary>
	/// The engine's loop, driven by the host: one Frame is one fixed step of 0.02 s of game time.
	/// </summary>
	public static class Engine {
		internal class Call {
			public MonoBehaviour mb;
			public string method;
			public IEnumerator routine;
			public double due, rate;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Call> calls = new List<Call>();
		internal static double time;
		internal static bool reload;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static Action scene;
		static bool building;
		public static bool quit;

		public static IEnumerable<GameObject> Objects => objects.ToList();

		/// <summary>
		/// Starts the game as a new process would: nothing is kept, and scene 0 is loaded.
		/// </summary>
		public static void Boot(Action buildScene) {
			objects.ForEach(g => g.kept = false);
			scene = buildScene;
			time = 0;
			Time.timeScale = 1;
			quit = false;
			Load();
		}

		static void Load() {
			reload = false;
			foreach (var g in objects.Where(g => g.transform.parent == null && !g.kept).ToList())
				g.Destroy();
			calls.RemoveAll(c => c.mb.destroyed);
			int kept = objects.Count;
			building = true;
			scene();
			building = false;
			foreach (var g in objects.Skip(kept).ToList())
				if (!g.destroyed && g.activeInHierarchy)
					Switch(g, true);
		}

		internal static GameObject Activate(GameObject root) {
			foreach (var g in root.Tree().ToList())
				if (g.activeInHierarchy)
					Switch(g, true);
			return root;
		}

		/// <summary>
		/// The typed tap ("mouse0") or key is down for the next frame.
		/// </summary>
		public static void Press(string key) => Input.down.Add(key);

		public static void Frame() {
			time += 0.02 * Time.timeScale;
			if (Time.timeScale > 0) {
				Each("FixedUpdate");
				Physics();
			}
			Each("Update");
			foreach (var c in calls.Where(c => c.due <= time + 1e-6).OrderBy(c => c.due).ToList()) {
				if (!calls.Remove(c) || c.mb.destroyed)
					continue;
				if (c.routine != null)
					Resume(c);
				else {
					if (c.rate >= 0) {
						c.due += c.rate;
						calls.Add(c);
					}
					Send(c.mb, c.method);
				}
			}
			Input.down.Clear();
			if (reload)
				Load();
		}

		internal static void Resume(Call c) {
			if (c.routine.MoveNext()) {
				c.due = time + (c.routine.Current is WaitForSeconds w ? w.seconds : 0);
				calls.Add(c);
			}
		}

		// Awake once on first activation, then OnEnable or OnDisable on every change.
		internal static void Switch(GameObject g, bool on) {
			if (building)
				return;
			if (!on) {
				calls.RemoveAll(c => c.routine != null && c.mb.gameObject == g);
				touching.RemoveWhere(t => t.Item1.gameObject == g || t.Item2.gameObject == g);
			}
			foreach (var m in g.components.OfType<MonoBehaviour>().ToList()) {
				if (on && !m.awoken) {
					m.awoken = true;
					Send(m, "Awake");
				}
				Send(m, on ? "OnEnable" : "OnDisable");
			}
		}

		static void Each(string message) {
			var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (var m in live)
				if (!m.started && !m.destroyed && m.gameObject.activeInHierarchy) {
					m.started = true;
					Send(m, "Start");
				}
			foreach (var m in live)
				if (!m.destroyed && m.gameObject.activeInHierarchy)
					Send(m, message);
		}

		// Pairs of active colliders that begin to overlap send OnTriggerEnter to both sides.
		static void Physics() {
			var all = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++) {
					Transform a = all[i].transform, b = all[j].transform;
					Vector3 d = a.position - b.position;
					// Overlap is tested as 2D circles using only the x scale, and any two
					// colliders count. Unity needs a Rigidbody on one of a pair for trigger
					// messages.
					if (Math.Sqrt(d.x * d.x + d.y * d.y) < all[i].radius * a.lossyScale.x + all[j].radius * b.lossyScale.x)
						now.Add((all[i], all[j]));
				}
			// Only entry is reported, whereas Unity also sends OnTriggerStay and OnTriggerExit.
			var entered = now.Where(t => !touching.Contains(t)).ToList();
			touching = now;
			foreach (var (a, b) in entered) {
				foreach (var m in a.gameObject.components.OfType<MonoBehaviour>().ToList())
					Send(m, "OnTriggerEnter", b);
				foreach (var m in b.gameObject.components.OfType<MonoBehaviour>().ToList())
					Send(m, "OnTriggerEnter", a);
			}
		}

		// Calls a script's message by name, private ones too; an exception is logged, as Unity does.
		static void Send(MonoBehaviour m, string message, params object[] args) {
			if (m.destroyed)
				return;
			var key = (m.GetType(), message);
			if (!methods.TryGetValue(key, out var method))
				methods[key] = method = m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				method?.Invoke(m, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e) {
				Console.WriteLine(e.InnerException);
			}
		}
	}
}
