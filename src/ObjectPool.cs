using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton pool of prefabs keyed by Resources path, plus up to poolSize inactive instances per
/// path waiting to be reused.
/// </summary>
public class ObjectPool : ScriptableObject {
    static ObjectPool instance;

    Dictionary<string, GameObject> pooledObjects;
    Dictionary<string, GameObject[]> scenePool;

    GameObject pooledObjectsRoot;

    int poolSize = 20;

    public static void Create()
    {
        // Create must run before any static call, since every static member reads instance without
        // a check.
        instance = ScriptableObject.CreateInstance<ObjectPool>();
        instance.pooledObjects = new Dictionary<string, GameObject>();
        // Preloads collectible prefabs so their first spawn skips Resources.Load.
        instance.PoolCollectibles();

        instance.pooledObjectsRoot = new GameObject("Object Pool");
        // Returned objects sit far off-screen under an inactive root, so they stay hidden even if
        // something reactivates them.
        instance.pooledObjectsRoot.transform.position = new Vector3(10000, 10000, 10000);
        instance.pooledObjectsRoot.SetActive(false);

        instance.scenePool = new Dictionary<string, GameObject[]>();
    }

    //pools an object in the resource pack
    void PoolObject(string path)
    {
        GameObject prefab = (GameObject)Resources.Load(path);

        if (prefab == null)
        {
            Debug.LogError("Can't find object: " + path);
        }

        // Dictionary.Add throws on a repeated path, so callers only pool a path once; a missing
        // prefab is still stored as null after the error.
        pooledObjects.Add(path, prefab);
    }

    public static void ReturnToPool(string path, GameObject gameObject)
    {
        gameObject.SetActive(false);
        // Parenting under the inactive root keeps returned objects out of the active scene until
        // taken back.
        gameObject.transform.parent = instance.pooledObjectsRoot.transform;
        gameObject.transform.localPosition = Vector3.zero;
        
        if (instance.scenePool.ContainsKey(path))
        {
            //if it contains the path of our object, add it to the array of that kind of object
            GameObject[] slots = instance.scenePool[path];

            for(int i = 0; i < instance.poolSize; i++)
            {
                //place it as soon as we find a spot available
                if(slots[i] == null)
                {
                    slots[i] = gameObject;
                    return;
                }
            }

            //if we get to this point, it means we didn't find an empty spot, so we destroy the object
            Destroy(gameObject);
        }
        else
        {
            //if it's the first time we have a kind of object, create an array and set it's first object
            GameObject[] slots = new GameObject[instance.poolSize];
            // The first return of a path creates its array with every other slot empty.
            slots[0] = gameObject;

            instance.scenePool.Add(path, slots);

        }
    }

    GameObject GetObjectFromPool(string path)
    {
        if (scenePool.ContainsKey(path))
        {
            GameObject[] slots = scenePool[path];

            for (int i = 0; i < poolSize; i++)
            {
                //place it as soon as we find a spot available
                if (slots[i] != null)
                {
                    GameObject foundObject = slots[i];
                    foundObject.SetActive(true);
                    // Detaching from the inactive root is required, otherwise the object would
                    // stay hidden despite SetActive(true).
                    foundObject.transform.parent = null;
                    // Clearing the slot lets a later return refill it.
                    slots[i] = null;
                    return foundObject;
                }
            }

        }

        return null;
    }

    public static GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
    {
        if (path == null)
        {
            Debug.LogError("No path");
        }

        // Reuse is tried first; a new instance is made only when no returned copy of this path is
        // waiting.
        GameObject foundObject = instance.GetObjectFromPool(path);

	    if(foundObject == null)
	    {
			if(!instance.pooledObjects.ContainsKey(path))
			{
				instance.PoolObject(path);
			}

            foundObject = (GameObject)Object.Instantiate(instance.pooledObjects[path]);
            // Copying the prefab name drops the "(Clone)" suffix, so names stay stable for checks
            // such as name.Contains.
            foundObject.name = instance.pooledObjects[path].name;
	    }

	    // Tags the instance with its path so PooledObject.ReturnToPool can find the right array
	    // later.
	    PooledObject.Pooled(path, foundObject);

        foundObject.transform.position = position;
        foundObject.transform.rotation = rotation;

        return foundObject;
    }

    void PoolCollectibles()
    {
        foreach (ExplodeItems.Reward reward in EpicData.epicInstance.defaultRewards)
        {
            string name = reward.name;
            string prefabDirectory = "Prefabs/Collectibles/";

            bool hasSizes = false;

            //go through the collectibles that have sizes
            foreach (string rewardWithSize in EpicData.epicInstance.rewardsWithSizes)
            {
                if (reward.name == rewardWithSize)
                {
                    hasSizes = true;

                    foreach (NumberStringPair pair in EpicData.epicInstance.collectibleSizes)
                    {
                        // Sized collectibles load one prefab per size, e.g. a reward "coin" with
                        // size "big" loads Prefabs/Collectibles/coin_big.
                        PoolObject(prefabDirectory + name + "_" + pair.name);
                    }
                }
            }

            //in the case that we have a collectible with no size, use _small
            if (!hasSizes)
            {
                PoolObject(prefabDirectory + name + "_small");
            }
        }
    }
}
