// Stands in for UnityEngine.Resources: loads the files under Engine.resourcesPath, once per file.
// Formats, by extension (the file is the load path plus one extension; names match ignoring case):
// .txt .csv .xml .bytes  a TextAsset: text and bytes.
// .png .jpg              a blank Texture2D sized from the PNG header (else 1x1), named after the file.
// .wav .ogg .mp3         an AudioClip named after the file; its length from a WAV header, else 1 s.
// .json with "type"      a ScriptableObject: {"type":"LevelStructure","name":"LevelStructure","fields":{...}}
// .json without "type"   a prefab: {"name":"King","tag":"Player","layer":0,"active":true,"position":[x,y,z],
//                        "rotation":[ex,ey,ez],"scale":[x,y,z],"components":[{"type":"King","enabled":true,
//                        "fields":{...}}],"children":[{...}]}; the Transform is implied, children are local.
// Fields are set by name (any access, down the class chain; else a settable property): numbers, strings,
// bools, enums (name or number), arrays and List<T> from arrays, structs and serializable classes from
// objects; Vector2/3/4 and Quaternion also as [x,y,z,w], Color as [r,g,b,a], Rect as [x,y,width,height];
// {"ref":"Child/Grandchild","component":"Type"} is an object of the same prefab ("" the root; without
// "component" the GameObject, or the field's component type); {"resource":"Prefabs/Items/sword",
// "component":"Type"} is another resource. Prefabs are assets: only their Instantiate'd copies live.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		// As Unity's serializer does: serialized fields of serializable classes, arrays and lists are never null.
		internal static void FillSerialized(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.GetValue(o) != null || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || depth > 6)
						continue;
					if (ft.IsArray && ft.GetArrayRank() == 1)
						f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(o, Activator.CreateInstance(ft));
					else if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft != typeof(string) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object v = Activator.CreateInstance(ft);
						FillSerialized(v, depth + 1);
						f.SetValue(o, v);
					}
				}
		}

		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".txt", ".csv", ".xml", ".bytes" };
		static readonly string[] imageExtensions = { ".png", ".jpg" };
		static readonly string[] audioExtensions = { ".wav", ".ogg", ".mp3" };
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path, systemTypeInstance);
			if (file == null)
				return null;
			Object asset;
			if (!cache.TryGetValue(file, out asset))
				asset = Read(file);
			if (systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			if (asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return ((GameObject)asset).GetComponent(systemTypeInstance);
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is freed: every loaded asset stays in the cache for the rest of the run, and
			// the returned operation is already finished, whereas Unity unloads assets that
			// nothing references anymore.
			return new AsyncOperation();
		}

		static string FindFile(string path, Type type)
		{
			string dir = Engine.resourcesPath;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Array.Find(Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0], d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
			if (dir == null || !Directory.Exists(dir))
				return null;
			string[] files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
				if (string.Equals(Path.GetFileNameWithoutExtension(file), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase) && Fits(Path.GetExtension(file).ToLowerInvariant(), type))
					return file;
			return null;
		}

		static bool Fits(string extension, Type type)
		{
			if (Array.IndexOf(textExtensions, extension) >= 0)
				return type.IsAssignableFrom(typeof(TextAsset));
			if (Array.IndexOf(imageExtensions, extension) >= 0)
				return type.IsAssignableFrom(typeof(Texture2D));
			if (Array.IndexOf(audioExtensions, extension) >= 0)
				return type.IsAssignableFrom(typeof(AudioClip));
			// A .json file is read only as a prefab or ScriptableObject and never matches
			// TextAsset, whereas Unity imports .json files in Resources as TextAssets.
			return extension == ".json" && !typeof(Texture).IsAssignableFrom(type) && type != typeof(TextAsset) && type != typeof(AudioClip);
		}

		static Object Read(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file), extension = Path.GetExtension(file).ToLowerInvariant();
			if (Array.IndexOf(textExtensions, extension) >= 0)
				return cache[file] = new TextAsset(File.ReadAllText(file)) { name = name, bytes = File.ReadAllBytes(file) };
			if (Array.IndexOf(imageExtensions, extension) >= 0)
				return cache[file] = BlankTexture(File.ReadAllBytes(file), name);
			if (Array.IndexOf(audioExtensions, extension) >= 0)
				return cache[file] = ReadAudio(File.ReadAllBytes(file), name);
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				JsonElement root = doc.RootElement, value;
				if (root.TryGetProperty("type", out value))
				{
					ScriptableObject so = (ScriptableObject)Activator.CreateInstance(Engine.FindType(value.GetString()), true);
					FillSerialized(so, 0);
					so.name = root.TryGetProperty("name", out value) ? value.GetString() : name;
					cache[file] = so;
					if (root.TryGetProperty("fields", out value))
						SetFields(so, value, null);
					Engine.SendAssetMessages(so);
					return so;
				}
				List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
				Engine.assetLoading++;
				GameObject prefab = Build(root, null, name, fields);
				Engine.assetLoading--;
				cache[file] = prefab;
				foreach (KeyValuePair<Component, JsonElement> f in fields)
					SetFields(f.Key, f.Value, prefab);
				return prefab;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, string name, List<KeyValuePair<Component, JsonElement>> fields)
		{
			JsonElement value;
			GameObject g = new GameObject(e.TryGetProperty("name", out value) ? value.GetString() : name);
			if (e.TryGetProperty("tag", out value))
				g.tag = value.GetString();
			if (e.TryGetProperty("layer", out value))
				g.layer = value.GetInt32();
			if (e.TryGetProperty("active", out value))
				g.activeSelfField = value.GetBoolean();
			g.transform.SetParentRaw(parent);
			if (e.TryGetProperty("position", out value))
				g.transform.localPosition = (Vector3)Convert(value, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out value))
				g.transform.localRotation = Quaternion.Euler((Vector3)Convert(value, typeof(Vector3), null));
			if (e.TryGetProperty("scale", out value))
				g.transform.localScale = (Vector3)Convert(value, typeof(Vector3), null);
			if (e.TryGetProperty("components", out value))
			{
				List<Component> listed = new List<Component>();
				foreach (JsonElement c in value.EnumerateArray())
				{
					Type type = Engine.FindType(c.GetProperty("type").GetString());
					Component comp = g.components.Find(x => x.GetType() == type && !listed.Contains(x)) ?? g.AddComponent(type);
					listed.Add(comp);
					JsonElement item;
					if (c.TryGetProperty("enabled", out item))
						((Behaviour)comp).enabledField = item.GetBoolean();
					if (c.TryGetProperty("fields", out item))
						fields.Add(new KeyValuePair<Component, JsonElement>(comp, item));
				}
			}
			if (e.TryGetProperty("children", out value))
				foreach (JsonElement child in value.EnumerateArray())
					Build(child, g.transform, "", fields);
			return g;
		}

		static void SetFields(object target, JsonElement fields, GameObject root)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
				SetMember(target, p.Name, p.Value, root);
		}

		static void SetMember(object target, string name, JsonElement value, GameObject root)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				// Any field of that name is set, private or public, with or without
				// SerializeField, and settable properties too; Unity's deserializer sets none of
				// the private fields that lack SerializeField and never sets properties, so JSON
				// here can set state that Unity's asset data could not hold.
				FieldInfo f = t.GetField(name, Members);
				if (f != null)
				{
					f.SetValue(target, Convert(value, f.FieldType, root));
					return;
				}
				PropertyInfo p = t.GetProperty(name, Members);
				if (p != null && p.CanWrite)
				{
					p.SetValue(target, Convert(value, p.PropertyType, root));
					return;
				}
			}
			Debug.LogWarning("Resources: " + target.GetType().Name + " has no field " + name);
		}

		static object Convert(JsonElement e, Type t, GameObject root)
		{
			if (e.ValueKind == JsonValueKind.Null)
				return null;
			if (t == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool))
				return e.GetBoolean();
			if (t.IsEnum)
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive)
				return System.Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t))
				return Reference(e, t, root);
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				foreach (JsonElement x in e.EnumerateArray())
					items.Add(Convert(x, item, root));
				IList list = t.IsArray ? Array.CreateInstance(item, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
					if (t.IsArray)
						list[i] = items[i];
					else
						list.Add(items[i]);
				return list;
			}
			object o = t.IsValueType || t.GetConstructor(Members & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			if (e.ValueKind == JsonValueKind.Array)
			{
				string[] names = t == typeof(Color) || t == typeof(Color32) ? new[] { "r", "g", "b", "a" } : t == typeof(Rect) ? new[] { "x", "y", "width", "height" } : new[] { "x", "y", "z", "w" };
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray())
					SetMember(o, names[i++], x, root);
			}
			else
				SetFields(o, e, root);
			return o;
		}

		static Object Reference(JsonElement e, Type t, GameObject root)
		{
			JsonElement value;
			Type component = e.TryGetProperty("component", out value) ? Engine.FindType(value.GetString()) : typeof(Component).IsAssignableFrom(t) ? t : null;
			Object o;
			if (e.TryGetProperty("ref", out value))
				o = (value.GetString() == "" ? root.transform : root.transform.Find(value.GetString())).gameObject;
			else
				o = Load(e.GetProperty("resource").GetString(), component != null ? typeof(GameObject) : t);
			return o is GameObject && component != null ? ((GameObject)o).GetComponent(component) : o;
		}

		internal static Texture2D BlankTexture(byte[] data, string name)
		{
			bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			Texture2D texture = new Texture2D(png ? BigEndian(data, 16) : 1, png ? BigEndian(data, 20) : 1);
			texture.name = name;
			return texture;
		}

		static int BigEndian(byte[] data, int at)
		{
			return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
		}

		static AudioClip ReadAudio(byte[] data, string name)
		{
			int channels = 1, frequency = 44100, bits = 16, samples = frequency;
			if (data.Length >= 12 && System.Text.Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && System.Text.Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
				for (int at = 12; at + 8 <= data.Length; at += 8 + BitConverter.ToInt32(data, at + 4))
				{
					string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
					if (id == "fmt ")
					{
						channels = BitConverter.ToInt16(data, at + 10);
						frequency = BitConverter.ToInt32(data, at + 12);
						bits = BitConverter.ToInt16(data, at + 22);
					}
					else if (id == "data")
						samples = BitConverter.ToInt32(data, at + 4) / (channels * bits / 8);
				}
			return AudioClip.Create(name, samples, channels, frequency, false);
		}
	}

	public class TextAsset : Object
	{
		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			this.text = text;
			bytes = System.Text.Encoding.UTF8.GetBytes(text);
		}

		public string text { get; private set; }
		public byte[] bytes { get; internal set; }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// This is complete from the start, with isDone true and progress 1 at once, whereas
		/// Unity's operations finish over later frames.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}
}
