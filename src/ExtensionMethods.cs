/*
 * Helpers for Transform, GameObject and List. The searches and layer changes walk a hierarchy
 * depth-first, checking the object itself before its children. The rest play sounds, play
 * animations on every child, and pick random list elements.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ExtensionMethods
{
	public static Transform FindByName(this Transform transform, string name)
	{
		// Names match by substring, so "Hand" finds "LeftHand". The first match in depth-first
		// order wins.
		if(transform.name.Contains(name))
		{
			return transform;
		}
		foreach(Transform child in transform)
		{
			Transform found = child.FindByName(name);
			if(found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static T FindComponent<T>(this Transform transform) where T : Component
	{
		// A component on this object wins over any on its children; after that, children are
		// searched in order.
		T[] components = transform.GetComponents<T>();
		if(components.Length > 0)
		{
			return components[0];
		}
		foreach(Transform child in transform)
		{
			T found = child.FindComponent<T>();
			if(found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static T[] FindComponents<T>(this Transform transform) where T : Component
	{
		List<T> list = new List<T>();
		CollectComponents(transform, list);
		return list.ToArray();
	}

	private static void CollectComponents<T>(Transform transform, List<T> list) where T : Component
	{
		list.AddRange(transform.GetComponents<T>());
		foreach(Transform child in transform)
		{
			CollectComponents(child, list);
		}
	}

	public static void PlayAnimationInChildren(this Transform transform, string name, params string[] postfixes)
	{
		if(postfixes != null && postfixes.Length > 0)
		{
			// A postfix is chosen at random and appended to the name. For example, "attack" with
			// "1" and "2" plays "attack1" or "attack2" on every Animation in the hierarchy.
			name += postfixes[Random.Range(0, postfixes.Length)];
		}
		foreach(Animation anim in transform.FindComponents<Animation>())
		{
			anim.Play(name);
		}
	}

	public static void ChangeLayersRecursively(this GameObject gameObject, string fromLayer, string toLayer)
	{
		int from = LayerMask.NameToLayer(fromLayer);
		int to = LayerMask.NameToLayer(toLayer);
		// Only objects on fromLayer are moved, but the children of other objects are still
		// visited.
		if(gameObject.layer == from)
		{
			gameObject.layer = to;
		}
		foreach(Transform child in gameObject.transform)
		{
			child.gameObject.ChangeLayersRecursively(fromLayer, toLayer);
		}
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach(Transform child in gameObject.transform)
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	public static void PlaySound(this GameObject gameObject, string name, bool loop = false)
	{
		SoundManager.PlaySound(gameObject, name, loop);
	}

	public static T GetRandomElement<T>(this List<T> list)
	{
		// The integer Random.Range excludes its upper bound, so every index is valid. On an empty
		// list, index 0 is out of range and the indexer throws.
		return list[Random.Range(0, list.Count)];
	}

	public static T PopRandomElement<T>(this List<T> list)
	{
		// The picked element is removed, so repeated pops never return the same position twice.
		int index = Random.Range(0, list.Count);
		T element = list[index];
		list.RemoveAt(index);
		return element;
	}
}
