using UnityEngine;

/// <summary>
/// This script knows its own path, so it knows in which pool it belongs when returned to the pool.
/// </summary>
public class PooledObject : MonoBehaviour {

    public string path;

    /// <summary>
    /// Reuses an existing component on pooled objects, so each object carries one PooledObject
    /// whose path is overwritten on each spawn.
    /// </summary>
    public static void Pooled(string path, GameObject gameObject)
    {
        //sometimes it won't contain one yet, so we can't look it up
        PooledObject pooledObject = gameObject.GetComponent<PooledObject>();

        //add a new pooled object manager if we don't have one already
        if(pooledObject == null)
        {
            pooledObject = gameObject.AddComponent<PooledObject>();
        }

        pooledObject.path = path;
    }

    public static void ReturnToPool(GameObject gameObject)
    {
        PooledObject pooledObject = gameObject.GetComponent<PooledObject>();

        if (pooledObject != null)
        {
            string path = pooledObject.path;

            if (path == null)
            {
                // The error is logged but the null path is still passed on to the pool.
                Debug.LogError(gameObject.name + " has no path");
            }

            //return the object
            ObjectPool.ReturnToPool(path, gameObject);
        }
        else
        {
            //just destroy the object if we can't locate a path
            Destroy(gameObject);
        }
    }
}
