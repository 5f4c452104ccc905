// A plain stand-in for the Unity engine, the package's host, which is not rebuilt here. It holds only
// the members that src/ calls, so that the package runs in a .NET process; the host (the example or a
// test) plays the engine's part by calling Application.RunFrames, Application.Quit and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine {
	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public class Object {
		public string name;
		internal bool destroyed;

		// False for null or destroyed, as in Unity.
		public static implicit operator bool(Object o) {
			return o != null && !o.destroyed;
		}

		public static Object Instantiate(Object original) {
			return new GameObject(original.name + "(Clone)");
		}

		public static void DestroyImmediate(Object o) {
			o.destroyed = true;
			var gameObject = o as GameObject;
			if (gameObject != null) {
				GameObject.s_Live.Remove(gameObject);
				gameObject.transform.parent = null;
				foreach (var component in gameObject.m_Components) {
					component.destroyed = true;
				}
				foreach (var child in gameObject.transform.m_Children.ToArray()) {
					DestroyImmediate(child.gameObject);
				}
			}
		}

		// There are no scenes to unload, so every object lives on.
		public static void DontDestroyOnLoad(Object o) {
		}
	}

	public class GameObject : Object {
		internal static readonly List<GameObject> s_Live = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			s_Live.Add(this);
		}

		public Transform transform { get; private set; }

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this, name = name };
			m_Components.Add(component);
			return component;
		}

		public static GameObject Find(string name) {
			return s_Live.Find(g => g.name == name);
		}

		// Calls the method of that name on each component, with the value when it takes one parameter.
		public void SendMessage(string methodName, object value) {
			foreach (var component in m_Components.ToArray()) {
				var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null) {
					method.Invoke(component, method.GetParameters().Length == 1 ? new[] { value } : null);
				}
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		// This component's object first, then its children, depth first.
		public T GetComponentInChildren<T>() where T : Component {
			foreach (var component in gameObject.m_Components) {
				if (component is T) {
					return (T)component;
				}
			}
			foreach (var child in transform.m_Children) {
				var found = child.GetComponentInChildren<T>();
				if (found != null) {
					return found;
				}
			}
			return null;
		}
	}

	public class Transform : Component {
		internal readonly List<Transform> m_Children = new List<Transform>();
		private Transform m_Parent;

		public Transform parent {
			get { return m_Parent; }
			set {
				if (m_Parent != null) {
					m_Parent.m_Children.Remove(this);
				}
				m_Parent = value;
				if (value != null) {
					value.m_Children.Add(this);
				}
			}
		}
	}

	public class ScriptableObject : Object {
	}

	public class Coroutine {
		internal readonly MonoBehaviour owner;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private double m_ResumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			m_Stack.Push(routine);
		}

		internal bool IsDue {
			get { return Time.s_Now >= m_ResumeAt; }
		}

		// Runs up to the next yield; false once the routine has ended.
		internal bool Step() {
			while (m_Stack.Count > 0) {
				var routine = m_Stack.Peek();
				if (!routine.MoveNext()) {
					m_Stack.Pop();
					continue;
				}
				if (routine.Current is IEnumerator) {
					m_Stack.Push((IEnumerator)routine.Current);
					continue;
				}
				var wait = routine.Current as WaitForSeconds;
				m_ResumeAt = Time.s_Now + (wait != null ? wait.seconds : 0);
				return true;
			}
			return false;
		}
	}

	public class MonoBehaviour : Component {
		internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine(this, routine);
			s_Running.Add(coroutine);
			if (!coroutine.Step()) {
				s_Running.Remove(coroutine);
			}
			return coroutine;
		}

		public void StopAllCoroutines() {
			s_Running.RemoveAll(c => c.owner == this);
		}

		internal static void RunFrame() {
			foreach (var coroutine in s_Running.ToArray()) {
				if (!s_Running.Contains(coroutine) || !coroutine.IsDue) {
					continue;
				}
				if (!coroutine.owner || !coroutine.Step()) {
					s_Running.Remove(coroutine);
				}
			}
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	// Downloads at once; a relative URL is a path under the app's folder.
	public class WWW {
		public WWW(string url) {
			try {
				using (var client = new WebClient()) {
					bytes = client.DownloadData(new Uri(new Uri(AppContext.BaseDirectory), url));
				}
				text = Encoding.UTF8.GetString(bytes);
			} catch (Exception e) {
				error = e.Message;
			}
		}

		public string text { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
	}

	public static class Application {
		public static bool isPlaying { get; set; } = true;
		public static RuntimePlatform platform { get; set; }
		public static string identifier { get; set; }

		// The host's call: runs the frames for that many seconds, 1/60 s a frame, on a simulated clock.
		public static void RunFrames(float seconds) {
			for (var frames = (int)Math.Round(seconds * 60); frames > 0; frames--) {
				Time.s_Now += 1.0 / 60;
				MonoBehaviour.RunFrame();
			}
		}

		public static void Quit() {
			foreach (var gameObject in GameObject.s_Live.ToArray()) {
				gameObject.SendMessage("OnApplicationQuit", null);
			}
		}
	}

	public static class Time {
		internal static double s_Now;

		public static float realtimeSinceStartup {
			get { return (float)s_Now; }
		}
	}

	// Kept in a file in the app's folder, so that values survive a restart once saved.
	public static class PlayerPrefs {
		private static readonly string s_Path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
		private static readonly Dictionary<string, int> s_Values = File.Exists(s_Path)
			? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(s_Path))
			: new Dictionary<string, int>();

		public static bool HasKey(string key) {
			return s_Values.ContainsKey(key);
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return s_Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) {
			s_Values[key] = value;
		}

		public static void Save() {
			File.WriteAllText(s_Path, JsonConvert.SerializeObject(s_Values));
		}
	}

	public static class AudioListener {
		public static float volume { get; set; } = 1f;
	}

	public static class Resources {
		// path.prefab gives a new GameObject; a ScriptableObject reads path.asset, a JSON object of its fields.
		public static T Load<T>(string path) where T : Object {
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(T) == typeof(GameObject)) {
				return File.Exists(file + ".prefab") ? new GameObject(Path.GetFileName(path)) as T : null;
			}
			if (!File.Exists(file + ".asset")) {
				return null;
			}
			var asset = (T)Activator.CreateInstance(typeof(T));
			JsonConvert.PopulateObject(File.ReadAllText(file + ".asset"), asset);
			asset.name = Path.GetFileName(path);
			return asset;
		}
	}

	public static class Debug {
		public static void Log(object message, Object context = null) {
			Console.WriteLine(message);
		}

		public static void LogWarning(object message, Object context = null) {
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message, Object context = null) {
			Console.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception, Object context = null) {
			Console.WriteLine("Exception: " + exception);
		}
	}
}
