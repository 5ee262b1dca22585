/*
 * Stores the elements that a layout parser builds, by name, with their layout positions and their
 * atlas and group memberships, so callers can look them up, show or hide a group, and move it. A
 * subclass's Parse fills these tables through AddElement. Atlas and group lists hold names, which
 * Collect resolves through elements, dropping any that are not of the requested type.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UIParser {
	protected Dictionary<string, UIObject> elements = new Dictionary<string, UIObject> ();
	protected Dictionary<string, Vector2> positions = new Dictionary<string, Vector2> ();
	protected Dictionary<string, List<string>> groups = new Dictionary<string, List<string>> ();
	protected Dictionary<string, List<string>> atlases = new Dictionary<string, List<string>> ();

	public abstract void Parse (string layout);

	public abstract void RefreshUI ();

	protected void AddElement (string name, UIObject element, Vector2 position, string atlas, string[] groupNames) {
		// Adding a name again replaces its element and position but appends the name to its atlas
		// and group lists once more, so Collect can then return that element twice.
		elements[name] = element;
		positions[name] = position;
		AddTo (atlases, atlas, name);
		if (groupNames != null) {
			foreach (string group in groupNames) {
				AddTo (groups, group, name);
			}
		}
	}

	static void AddTo (Dictionary<string, List<string>> lists, string key, string name) {
		if (!lists.ContainsKey (key)) {
			lists.Add (key, new List<string> ());
		}
		lists[key].Add (name);
	}

	public T GetElement<T> (string name) where T : class {
		UIObject element;
		elements.TryGetValue (name, out element);
		return element as T;
	}

	public List<T> GetGroup<T> (string group) where T : class {
		return Collect<T> (groups, group);
	}

	public List<T> GetAllFromAtlas<T> (string atlas) where T : class {
		return Collect<T> (atlases, atlas);
	}

	List<T> Collect<T> (Dictionary<string, List<string>> lists, string key) where T : class {
		List<T> found = new List<T> ();
		if (lists.ContainsKey (key)) {
			foreach (string name in lists[key]) {
				T element = elements[name] as T;
				if (element != null) {
					found.Add (element);
				}
			}
		}
		return found;
	}

	/// <summary>
	/// An unknown name throws KeyNotFoundException, whereas GetElement returns null.
	/// </summary>
	public Vector2 GetPosition (string name) {
		return positions[name];
	}

	public Vector2 GetSizeFor (string filename, string atlas) {
		Rect frame = UIToolkit.instances[atlas].textureInfoForFilename (filename).frame;
		return new Vector2 (frame.width, frame.height);
	}

	public void SetVisible (string group, bool visible) {
		foreach (UIObject element in GetGroup<UIObject> (group)) {
			element.hidden = !visible;
		}
	}

	public void PositionGroup (string group, Vector2 position) {
		if (groups.ContainsKey (group)) {
			foreach (string name in groups[group]) {
				// Each element is placed at the group position plus its own stored position, and
				// Place keeps its z; e.g. stored (10,-20) with group position (100,0) gives
				// (110,-20).
				Place (elements[name], position + positions[name]);
			}
		}
	}

	protected void Place (UIObject element, Vector2 position) {
		element.position = new Vector3 (position.x, position.y, element.position.z);
	}
}
