/*
 * Tracks every live pickup in a shared static list and pulls each one toward a Collector once it
 * has been claimed. CollectAround scans the list and calls Collect on pickups within range.
 * Collect stores the collector and switches to a kinematic body and a trigger collider. Update
 * then moves the pickup toward the collector and hands it over once close. Unity runs Awake before
 * OnEnable, which matters here: Awake creates the list and records the animated child's pose, and
 * OnEnable restores that pose on reuse from the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class Collectible : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; created in the first Awake, added to in OnEnable and removed from
    /// in OnDisable and OnDestroy, so it holds only enabled pickups.
    /// </summary>
    static List<Collectible> collectibles;

    public static int count
    {
        get
        {
            if (collectibles == null) return 0;
            return collectibles.Count;
        }
    }

    /// <summary>
    /// Seconds since the last enable; CollectAround skips a pickup until this exceeds the
    /// collector's suctionDelay.
    /// </summary>
    private float timeElapsed = 0f;

    private Transform myTransform;

    public int experienceReward = 0;
    public int hpRecovery = 0;
    public int gold = 0;

    private Collector myCollector;

    public string mySound;

    /// <summary>
    /// Static pickups are pulled in only within half the collector's radius.
    /// </summary>
    public bool isStatic = false;

    /// <summary>
    /// Reuse from the pool resets physics to a solid, non-kinematic body, since Collect and
    /// OnDisable leave it kinematic. Loose pickups are parented under the tilemap so that
    /// GetNearest will consider them.
    /// </summary>
    void OnEnable()
    {
        collectibles.Add(this);
        timeElapsed = 0f;

        if (RandomTilemap.instance != null && myTransform.parent == null)
        {
            myTransform.parent = RandomTilemap.instance.transform;
        }

        if (rigidbody != null)
        {
            rigidbody.isKinematic = false;
        }

        if (collider != null)
        {
            collider.isTrigger = false;
        }

        // Restores the pose of the first animated child, recorded in Awake.
        foreach (Transform child in transform)
        {
            if (child.animation != null)
            {
                child.localRotation = originalRotation;
                child.localPosition = originalPosition;
                break;
            }
        }
    }

    private Quaternion originalRotation;
    private Vector3 originalPosition;

    void Awake()
    {
        myTransform = transform;

        if (collectibles == null)
        {
            collectibles = new List<Collectible>();
        }

        // On low-end devices the glow child is destroyed once, at creation.
        if (EpicSettings.lowEndDevice)
        {
            Transform glow = transform.FindByName("effect_glowplane");

            if (glow != null)
            {
                Destroy(glow.gameObject);
            }
        }

        foreach (Transform child in transform)
        {
            if (child.animation != null)
            {
                originalRotation = child.localRotation;
                originalPosition = child.localPosition;
                break;
            }
        }
    }

    void OnDisable()
    {
        // Clearing the collector stops suction if the pickup is disabled in flight; motion is then
        // zeroed and the body frozen so a pooled object carries no momentum.
        myCollector = null;

        collectibles.Remove(this);

        if (rigidbody != null && !rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.isKinematic = true;
        }
    
    }

    void OnDestroy()
    {
        collectibles.Remove(this);
    }

    /// <summary>
    /// Marks the pickup as claimed; the trigger collider and kinematic body let Update move it
    /// straight toward the collector without collisions.
    /// </summary>
    public void Collect(Collector collector)
    {
        myCollector = collector;

        if (collider != null)
        {
            collider.isTrigger = true;
        }

        if (rigidbody != null)
        {
            rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// While held, animation, this component and the collider are off and physics is frozen.
    /// Setting enabled false also runs OnDisable, which drops the pickup from the shared list until
    /// it is released. A Rigidbody is added if missing.
    /// </summary>
    public void Grabbed(bool grabbed)
    {
        transform.FindComponent<Animation>().enabled = !grabbed;
        enabled = !grabbed;
        collider.enabled = !grabbed;

        if (rigidbody == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }

        rigidbody.isKinematic = grabbed;

        if (!grabbed)
        {
            SetDefaultRotation();
        }
    }

    public void SetDefaultRotation()
    {
        transform.rotation = Quaternion.Euler(EpicData.epicInstance.collectibleRotation);
    }

    void Update()
    {
        // Below -3 on the y axis the pickup counts as lost: items go back to the player through
        // Reclaim, and anything else returns to the pool.
        if (transform.position.y < -3f)
        {
            Item item = GetComponent<EpicItem>();

            if (item != null)
            {
                King player = GameData.instance.GetPlayer() as King;

                if (player != null)
                {
                    player.Reclaim(item);
                }
            }
            else
            {
                PooledObject.ReturnToPool(gameObject);
            }
        }

        timeElapsed += Time.deltaTime;

        if (myCollector != null)
        {
            Vector3 aTarget = myCollector.myTransform.position + new Vector3(0f, 0.3f, 0f);
            
            // Lerp with a factor of deltaTime times speed closes a fixed share of the remaining
            // gap each frame, so the item slows as it nears the collector.
            myTransform.position = Vector3.Lerp(myTransform.position, aTarget, Time.deltaTime * EpicData.epicInstance.collectibleSuctionSpeed);

            // Handover happens within about 0.22 units (the square root of 0.05) of a point 0.3
            // above the collector. The collector receives the collectible and, for items, the item
            // as well; other pickups return to the pool.
            if ((aTarget - myTransform.position).sqrMagnitude < 0.05f)
            {
                if (string.IsNullOrEmpty(mySound))
                {
                    Debug.LogWarning("Collectible " + name + " is missing a sound!");
                }
                else
                {
                    SoundManager.PlaySound(myCollector.gameObject, mySound);
                }

                myCollector.Collect(this);

                EpicItem item = GetComponent<EpicItem>();

                if (item != null)
                {
                    myCollector.Collect(item);
                }
                else
                {
                    PooledObject.ReturnToPool(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Linear scan returning the closest pickup parented directly under the tilemap, or null if
    /// none qualifies or the list is not yet created.
    /// </summary>
    public static Collectible GetNearest(Vector3 position)
    {
        if (collectibles == null)
        {
            return null;
        }

        Collectible retVal = null;
        float minimumDistance = Mathf.Infinity;

        foreach(Collectible c in collectibles)
        {
            if (RandomTilemap.instance != null && c.transform.parent == RandomTilemap.instance.transform && Vector3.Distance(c.transform.position, position) < minimumDistance)
            {
                minimumDistance = Vector3.Distance(c.transform.position, position);
                retVal = c;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns the shared list itself, which is null before any Awake, so changes made by callers
    /// alter the registry.
    /// </summary>
    public static List<Collectible> GetAll()
    {
        return collectibles;
    }

    /// <summary>
    /// Collects every collectible that is within the specified radius.
    /// </summary>
    /// <param name="collector">The character or object that is collecting.</param>
    public static void CollectAround(Collector collector, float radius)
    {
        if (collectibles == null)
        {
            return;
        }

        if (EpicDebugger.collectionDisabled)
        {
            return;
        }

        // Squared distances avoid square roots; radius 5 gives 25 for normal pickups and 6.25 for
        // static ones.
        float staticRadius = radius / 2f;

        float staticSqrRadius = staticRadius * staticRadius;
        float sqrRadius = radius * radius;

        if (collectibles.Count > 0)
        {
            foreach (Collectible c in collectibles)
            {
                // Only horizontal distance counts; height is filtered separately against
                // collectibleSuctionMaxHeight.
                Vector3 offset = collector.myTransform.position - c.myTransform.position;
                offset.y = 0f;

                if (c.myTransform.position.y < EpicData.epicInstance.collectibleSuctionMaxHeight)
                {
                    // A pickup is claimed only if it is in range, unclaimed, older than the
                    // suction delay, accepted by the collector and enabled.
                    if (offset.sqrMagnitude < (c.isStatic ? staticSqrRadius : sqrRadius) && c.myCollector == null && c.timeElapsed > collector.suctionDelay && collector.Accept(c) && c.enabled)
                    {
                        c.Collect(collector);
                    }
                }
            }
        }
    }
}
