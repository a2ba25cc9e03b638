// Stand-in for the Unity engine's player loop: keeps the running scene's objects, runs the frame
// (Awake, Start, Update, coroutines, LateUpdate, mouse and visibility messages, end of frame,
// destroys, level loads) and holds the engine services the game calls (Time, Input, Screen,
// Application, PlayerPrefs, Debug, Gizmos, WWW). play/ drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Component, bool> seen = new Dictionary<Component, bool>();
		static int pendingLevel = -1;
		static bool loading, inEndOfFrame;
		static GameObject mouseTarget;
		public static int frame;

		public static void RegisterLevel(int level, Action build) { levels[level] = build; }

		/// <summary>Keeps a built object out of the running scene, as a prefab asset is.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.inScene = false;
			foreach (Transform child in go.transform) MakePrefab(child.gameObject);
			return go;
		}

		public static IEnumerable<GameObject> Live() { return objects.Where(o => o.inScene && !o.destroyed).ToList(); }

		public static void Reset()
		{
			objects.Clear();
			destroyQueue.Clear();
			levels.Clear();
			seen.Clear();
			pendingLevel = -1;
			mouseTarget = null;
			Input.Reset();
			Application.quitRequested = false;
			Application.loadedLevel = 0;
		}

		/// <summary>Loads a level at once, as at start-up.</summary>
		public static void LoadLevelNow(int level)
		{
			foreach (GameObject go in Live()) Kill(go);
			objects.RemoveAll(o => o.destroyed);
			loading = true;
			try { levels[level](); }
			finally { loading = false; }
			Application.loadedLevel = level;
			AwakePending();
		}

		internal static void Awaken(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.awoken || loading || !c.gameObject.inScene) return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		static void AwakePending()
		{
			foreach (MonoBehaviour mb in Behaviours(false)) Awaken(mb);
		}

		static List<MonoBehaviour> Behaviours(bool enabledOnly)
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in Live())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed && (!enabledOnly || ((MonoBehaviour)c).enabled)) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		static MethodInfo Find(Type t, string name)
		{
			string key = t.FullName + "." + name;
			if (!methods.TryGetValue(key, out MethodInfo m))
			{
				for (Type s = t; s != null && m == null; s = s.BaseType)
					m = s.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			return m;
		}

		public static bool Send(Component c, string name)
		{
			MethodInfo m = Find(c.GetType(), name);
			if (m == null) return false;
			object r;
			// As in the engine, a script's exception is logged and the frame goes on.
			try { r = m.Invoke(c, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); return true; }
			if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			return true;
		}

		/// <summary>SendMessage: calls the method on every script of the object, with an optional argument.</summary>
		public static bool SendMessage(GameObject go, string name, object arg)
		{
			// Finding no receiver just returns false here; Unity's SendMessage by default logs an
			// error when no script on the object has the method.
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				MethodInfo m = null;
				for (Type s = c.GetType(); s != null && m == null; s = s.BaseType)
					m = s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (arg == null ? 0 : 1));
				if (m == null) continue;
				object[] args = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType) };
				object r;
				try { r = m.Invoke(c, args); }
				catch (TargetInvocationException e) { throw e.InnerException; }
				if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
				any = true;
			}
			return any;
		}

		static void SendAll(GameObject go, string name)
		{
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Send(c, name);
		}

		internal static void RequestLevel(int level) { pendingLevel = level; }

		/// <summary>Runs one frame in the engine's order.</summary>
		public static void Frame()
		{
			frame++;
			Time.time += Time.deltaTime;
			AwakePending();
			foreach (MonoBehaviour mb in Behaviours(true))
				if (!mb.started && IsRunning(mb)) { mb.started = true; Send(mb, "Start"); }
			foreach (MonoBehaviour mb in Behaviours(true))
				if (mb.started && IsRunning(mb)) Send(mb, "Update");
			foreach (GameObject go in Live())
			{
				// Bodies move once per frame by deltaTime here, whereas Unity steps physics in its
				// own fixed-interval loop with FixedUpdate, which is never sent here.
				Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
				if (rb != null && go.activeInHierarchy) rb.Integrate(Time.deltaTime);
			}
			RunCoroutines();
			foreach (MonoBehaviour mb in Behaviours(true))
				if (mb.started && IsRunning(mb)) Send(mb, "LateUpdate");
			// Mouse messages go out after LateUpdate here; Unity sends its OnMouse events before
			// Update.
			MouseMessages();
			VisibilityMessages();
			inEndOfFrame = true;
			RunCoroutines();
			inEndOfFrame = false;
			foreach (Object o in destroyQueue.ToArray()) Kill(o);
			destroyQueue.Clear();
			objects.RemoveAll(o => o.destroyed);
			Input.EndFrame();
			if (pendingLevel >= 0)
			{
				int level = pendingLevel;
				pendingLevel = -1;
				LoadLevelNow(level);
			}
		}

		static bool IsRunning(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		static void RunCoroutines()
		{
			foreach (GameObject go in Live())
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed || !go.activeInHierarchy) continue;
					foreach (Coroutine co in mb.coroutines.ToArray())
						if (co.Due(inEndOfFrame)) co.Step();
					mb.coroutines.RemoveAll(co => co.done);
				}
		}

		internal static int ResumeFrame(bool endOfFrame)
		{
			return endOfFrame && !inEndOfFrame ? frame : frame + 1;
		}

		static void MouseMessages()
		{
			Camera cam = Camera.main;
			if (cam == null) return;
			GameObject under = null;
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) under = hit.collider.gameObject;
			if (Input.GetMouseButtonDown(0) && under != null)
			{
				mouseTarget = under;
				SendAll(under, "OnMouseDown");
			}
			if (mouseTarget == null || mouseTarget.destroyed) return;
			if (Input.GetMouseButton(0)) SendAll(mouseTarget, "OnMouseDrag");
			if (Input.GetMouseButtonUp(0))
			{
				GameObject target = mouseTarget;
				mouseTarget = null;
				SendAll(target, "OnMouseUp");
				if (target == under) SendAll(target, "OnMouseUpAsButton");
			}
		}

		static void VisibilityMessages()
		{
			Camera[] cams = Object.FindObjectsOfType<Camera>();
			foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
			{
				if (r.gameObject.components.All(c => Find(c.GetType(), "OnBecameVisible") == null && Find(c.GetType(), "OnBecameInvisible") == null)) continue;
				bool visible = r.enabled && cams.Any(cam => cam.enabled && cam.Sees(r.bounds.center));
				seen.TryGetValue(r, out bool was);
				if (visible == was) continue;
				seen[r] = visible;
				SendAll(r.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible");
			}
		}

		static void Kill(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform) Kill(child.gameObject);
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
				if (go.transform.parent != null && !go.transform.parent.destroyed) go.transform.SetParentRaw(null);
				return;
			}
			Component comp = (Component)o;
			comp.destroyed = true;
			comp.gameObject.components.Remove(comp);
		}
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		readonly IEnumerator routine;
		internal bool done;
		bool endOfFrame;
		int resumeFrame;
		float resumeTime;
		Coroutine inner;

		internal Coroutine(IEnumerator routine) { this.routine = routine; }

		internal bool Due(bool inEndOfFrame)
		{
			if (done || endOfFrame != inEndOfFrame || Engine.frame < resumeFrame) return false;
			return Time.time >= resumeTime - 1e-5f && (inner == null || inner.done);
		}

		internal void Step()
		{
			if (!routine.MoveNext()) { done = true; return; }
			object y = routine.Current;
			endOfFrame = y is WaitForEndOfFrame;
			resumeFrame = Engine.ResumeFrame(endOfFrame);
			resumeTime = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0;
			inner = y as Coroutine;
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		/// <summary>
		/// Each frame advances by a fixed sixtieth of a second, where Unity measures each frame's
		/// real duration.
		/// </summary>
		public static float deltaTime = 1f / 60f;
		public static float time;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public struct Touch
	{
		public Vector2 position;
		public Touch(Vector2 position) { this.position = position; }
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];
		public static bool mouseHeld;
		public static float scrollWheel;
		static bool wasHeld;

		/// <summary>
		/// Only button 0 is ever reported; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseHeld && !wasHeld; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseHeld && wasHeld; }
		/// <summary>
		/// Every axis but the scroll wheel reads 0 here, whereas Unity reads the axes set up in its
		/// input manager and throws for a name that is not set up.
		/// </summary>
		public static float GetAxis(string axis) { return axis == "Mouse ScrollWheel" ? scrollWheel : 0; }

		internal static void EndFrame() { wasHeld = mouseHeld; scrollWheel = 0; }
		internal static void Reset() { mouseHeld = wasHeld = false; scrollWheel = 0; touches = new Touch[0]; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes, where Unity reports the current window or display size.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
	}

	public static class Application
	{
		/// <summary>
		/// A folder under the system temp directory here; Unity picks a per-application folder for
		/// each platform.
		/// </summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "jigsaw-data");
		public static string streamingAssetsPath = "StreamingAssets";
		public static int loadedLevel;
		public static bool quitRequested;
		public static void LoadLevel(int level) { Engine.RequestLevel(level); }
		/// <summary>
		/// Only sets a flag, and play goes on; a Unity player shuts down.
		/// </summary>
		public static void Quit() { quitRequested = true; }
	}

	/// <summary>Kept in prefs.txt under persistentDataPath; written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

		static Dictionary<string, int> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, int>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int eq = line.LastIndexOf('=');
							if (eq > 0) values[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1));
						}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out int v) ? v : defaultValue; }
		/// <summary>
		/// Changes memory only, and nothing reaches prefs.txt until Save, whereas Unity also writes
		/// prefs to disk when the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static IEnumerable<string> Dump() { return Values.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	/// <summary>Reads a file:// URL or a plain path at once.</summary>
	public class WWW
	{
		public readonly byte[] bytes;
		public string error;
		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			try { bytes = File.ReadAllBytes(path); }
			catch (IOException e) { error = e.Message; bytes = new byte[0]; }
		}
		/// <summary>
		/// Always true, because the constructor reads the whole file at once; Unity's WWW loads in
		/// the background and stays false until done.
		/// </summary>
		public bool isDone { get { return true; } }
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}
		/// <summary>
		/// The three arguments are ignored and the bytes are kept as they are, while Unity uses
		/// them to decode the clip.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType type) { return new AudioClip { data = bytes }; }
	}
}
