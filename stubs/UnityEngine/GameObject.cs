// Stands in for UnityEngine.GameObject: components, activation, tags, layers, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal bool asset;
		readonly Transform t;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			asset = Engine.assetLoading > 0;
			t = new Transform();
			t.go = this;
			components.Add(t);
			if (!asset)
				Engine.objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		public Transform transform { get { return t; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfField; } }

		public bool activeInHierarchy
		{
			get { return !asset && activeSelfField && (t.parentField == null || t.parentField.go.activeInHierarchy); }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (activeSelfField == value)
				return;
			bool before = activeInHierarchy;
			activeSelfField = value;
			if (before != activeInHierarchy)
				Engine.RefreshTree(this);
		}

		public bool CompareTag(string tag)
		{
			// A tag that is not defined just gives false in this stub, unlike Unity, which also
			// logs an error that the tag is not defined.
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && GetComponent(need) == null)
						AddComponent(need);
			return CreateComponent(type);
		}

		internal Component CreateComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Resources.FillSerialized(c, 0);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour && !asset)
				Engine.behaviours.Add((MonoBehaviour)c);
			Engine.Created(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (c.GetType().Name == type)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			return Collect<T>(false, true, false);
		}

		public Component[] GetComponents(Type type)
		{
			return components.FindAll(type.IsInstanceOfType).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy && !asset)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in t.children)
				if ((c = child.go.GetComponentInChildren(type)) != null)
					return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return Collect<T>(false, false, false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Collect<T>(includeInactive, false, false);
		}

		public T GetComponentInParent<T>()
		{
			T[] found = Collect<T>(false, false, true);
			return found.Length > 0 ? found[0] : default(T);
		}

		T[] Collect<T>(bool includeInactive, bool selfOnly, bool upwards)
		{
			List<T> found = new List<T>();
			List<GameObject> todo = new List<GameObject> { this };
			for (int i = 0; i < todo.Count; i++)
			{
				GameObject g = todo[i];
				if (!selfOnly && !includeInactive && !g.asset && !g.activeInHierarchy)
					continue;
				foreach (Component c in g.components)
					if (c is T)
						found.Add((T)(object)c);
				if (selfOnly)
					break;
				if (upwards)
				{
					if (g.t.parentField != null)
						todo.Add(g.t.parentField.go);
				}
				else
					foreach (Transform child in g.t.children)
						todo.Add(child.go);
			}
			return found.ToArray();
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject g in Engine.objects)
					if (!g.destroyed && g.name == name && g.activeInHierarchy)
						return g;
				return null;
			}
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject g in Engine.objects)
			{
				if (g.destroyed || g.t.parentField != null || g.name != first)
					continue;
				Transform found = slash < 0 ? g.t : g.t.Find(path.Substring(slash + 1));
				if (found != null && found.go.activeInHierarchy)
					return found.go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindWithTag(tag);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here, so FindWithTag returns null,
			// unlike Unity, which throws a UnityException saying the tag is not defined.
			return Engine.objects.FindAll(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Deliver(new List<GameObject> { this }, methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject> { this };
			for (int i = 0; i < targets.Count; i++)
				foreach (Transform child in targets[i].t.children)
					targets.Add(child.go);
			Deliver(targets, methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject>();
			for (Transform p = t; p != null; p = p.parentField)
				targets.Add(p.go);
			Deliver(targets, methodName, value, options);
		}

		static void Deliver(List<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject g in targets)
			{
				if (!g.activeInHierarchy)
					continue;
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed)
						received |= Messages.Send(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
