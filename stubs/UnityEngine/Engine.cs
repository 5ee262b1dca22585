// Stands in for the engine's own loop: scenes, the frame step, object lifetimes and the host's settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Engine
	{
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static bool isEditor;
		public static bool isDebugBuild;
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
		public static string resourcesPath = AppContext.BaseDirectory + "Resources";
		public static string lastRequestedScene;
		public static bool quitRequested;
		public static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly Dictionary<string, string> redirects = new Dictionary<string, string>();
		internal static int assetLoading;
		internal static bool inFrame;
		internal static string pendingLevel;
		static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<List<Component>> deferred = new List<List<Component>>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name))
				sceneOrder.Add(name);
			scenes[name] = build;
		}

		public static void LoadScene(string name)
		{
			lastRequestedScene = name;
			Action build;
			// A scene that was never registered is only logged and skipped here, unlike Unity,
			// which logs an error that the scene cannot be loaded because it has not been added to
			// the build settings.
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.Log("Scene requested: " + name);
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.dontDestroy)
					DestroyNow(g);
			Compact();
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneOrder.IndexOf(name);
			List<Component> created = BeginDeferred();
			build();
			EndDeferred(created);
		}

		public static void Step()
		{
			inFrame = true;
			Time.frameCount++;
			Time.delta = Time.frameDelta * Time.timeScale;
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour m = behaviours[i];
				if (!m.started && m.enableSent && !m.destroyed)
				{
					m.started = true;
					Messages.Send(m, "Start");
				}
			}
			if (Time.timeScale > 0f)
			{
				// FixedUpdate runs exactly once per Step whenever timeScale is above zero, unlike
				// Unity, which runs it zero or more times per frame depending on elapsed time and
				// fixedDeltaTime.
				Broadcast("FixedUpdate");
				Coroutine.Resume(CoroutinePhase.FixedUpdate);
				Physics.Simulate(Time.fixedDeltaTime);
			}
			Broadcast("Update");
			Coroutine.Resume(CoroutinePhase.Update);
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.at > Time.now || !invokes.Contains(i))
					continue;
				if (i.repeatRate > 0f)
					i.at += i.repeatRate;
				else
					invokes.Remove(i);
				if (!Messages.Send(i.owner, i.methodName))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
			}
			Broadcast("LateUpdate");
			// OnGUI gets a single Repaint event per frame here, unlike Unity, which calls OnGUI
			// several times per frame with Layout and Repaint events among them.
			Event.current = new Event { type = EventType.Repaint };
			Broadcast("OnGUI");
			Event.current = null;
			Coroutine.Resume(CoroutinePhase.EndOfFrame);
			for (List<KeyValuePair<Object, double>> due; (due = pendingDestroys.FindAll(d => d.Value <= Time.now)).Count > 0; )
			{
				pendingDestroys.RemoveAll(d => d.Value <= Time.now);
				foreach (KeyValuePair<Object, double> d in due)
					DestroyNow(d.Key);
			}
			Compact();
			inFrame = false;
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
			Time.now += Time.delta;
			Input.EndFrame();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		public static void RunSeconds(float seconds)
		{
			Run((int)Math.Ceiling(seconds / Time.frameDelta - 0.001));
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null)
					DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			pendingDestroys.Clear();
			invokes.Clear();
			Coroutine.all.Clear();
			deferred.Clear();
			pendingLevel = null;
			lastRequestedScene = null;
			quitRequested = false;
			errors.Clear();
			inFrame = false;
			Application.loadedLevelName = "";
			Application.loadedLevel = -1;
			Resources.cache.Clear();
			Time.now = 0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.delta = Time.frameDelta;
			Input.Clear();
			GUI.pressed.Clear();
			PlayerPrefs.prefs = null;
		}

		public static void SetScreen(int width, int height)
		{
			Screen.SetResolution(width, height, false);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			Input.Set(key, down);
		}

		public static void SetMouse(Vector3 position, int button, bool down)
		{
			Input.mousePosition = position;
			Input.Set(KeyCode.Mouse0 + button, down);
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input.touches = touches;
		}

		public static void PressButton(string label)
		{
			GUI.pressed.Add(label);
		}

		public static void RedirectHost(string host, string authority)
		{
			redirects[host] = authority;
		}

		public static void SetLayerName(int layer, string name)
		{
			LayerMask.names[layer] = name;
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour m in behaviours.ToArray())
				if (!m.destroyed && m.go.activeInHierarchy)
					Messages.Send(m, "OnApplicationPause", paused);
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour m in behaviours.ToArray())
				if (m.started && m.enableSent && !m.destroyed)
					Messages.Send(m, message);
		}

		static void Compact()
		{
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(m => m.destroyed);
		}

		internal static Type FindType(string name)
		{
			Type type;
			if (types.TryGetValue(name, out type))
				return type;
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if ((type = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name)) != null)
					break;
			if (type == null)
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					foreach (System.Reflection.AssemblyName reference in assembly.GetReferencedAssemblies())
						if (type == null)
							type = System.Reflection.Assembly.Load(reference).GetType(name);
			return types[name] = type;
		}

		internal static List<Component> BeginDeferred()
		{
			List<Component> created = new List<Component>();
			deferred.Add(created);
			return created;
		}

		internal static void EndDeferred(List<Component> created)
		{
			deferred.Remove(created);
			foreach (Component c in created)
				if (!c.destroyed)
					Refresh(c);
		}

		internal static void Created(Component c)
		{
			if (c.go.asset)
				return;
			if (deferred.Count > 0)
				deferred[deferred.Count - 1].Add(c);
			else
				Refresh(c);
		}

		internal static void Refresh(Component c)
		{
			MonoBehaviour m = c as MonoBehaviour;
			if (m == null || m.destroyed)
				return;
			if (!m.awoken && m.go.activeInHierarchy)
			{
				m.awoken = true;
				Messages.Send(m, "Awake");
			}
			bool on = m.awoken && !m.destroyed && m.enabled && m.go.activeInHierarchy;
			if (on && !m.enableSent)
			{
				m.enableSent = true;
				Messages.Send(m, "OnEnable");
			}
			else if (!on && m.enableSent)
			{
				m.enableSent = false;
				Messages.Send(m, "OnDisable");
			}
			if (!m.go.activeInHierarchy)
				m.Halt();
		}

		internal static void RefreshTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				Refresh(c);
			foreach (Transform child in g.transform.children.ToArray())
				RefreshTree(child.gameObject);
		}

		internal static void SendAssetMessages(ScriptableObject so)
		{
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null)
				return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null)
			{
				DestroyTree(g);
				g.transform.SetParentRaw(null);
			}
			else if (c is Transform)
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			else if (c != null)
			{
				DestroyComponent(c);
				c.go.components.Remove(c);
			}
			else
			{
				if (o is ScriptableObject)
				{
					Messages.Send(o, "OnDisable");
					Messages.Send(o, "OnDestroy");
				}
				o.destroyed = true;
			}
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				DestroyComponent(c);
			foreach (Transform child in g.transform.children.ToArray())
				DestroyTree(child.gameObject);
			g.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			MonoBehaviour m = c as MonoBehaviour;
			if (m != null)
			{
				if (m.enableSent)
				{
					m.enableSent = false;
					Messages.Send(m, "OnDisable");
				}
				m.Halt();
				if (m.awoken)
					Messages.Send(m, "OnDestroy");
			}
			c.destroyed = true;
		}
	}
}
