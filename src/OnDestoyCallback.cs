/*
 * Invokes an assigned callback with its own GameObject when that object is destroyed; if no
 * callback is assigned, nothing happens.
 */
using UnityEngine;

public class OnDestoyCallback : MonoBehaviour
{
	public delegate void GameObjectDestroyed(GameObject gameObject);

	public GameObjectDestroyed callback;

	void OnDestroy()
	{
		if(callback != null)
		{
			callback(gameObject);
		}
	}
}
