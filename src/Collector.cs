/*
 * Abstract base for anything that pulls in collectibles; subclasses decide what they accept and
 * how they handle it, and override OnStart for setup.
 */
using UnityEngine;

public abstract class Collector : MonoBehaviour
{
    public Transform myTransform;

    public float suctionDelay;

    void Awake()
    {
        myTransform = transform;
    }

    void Start()
    {
        OnStart();
    }

    protected virtual void OnStart()
    {
    }

    public abstract void Collect(Collectible collectible);

    public abstract void Collect(EpicItem item);

    public abstract bool Accept(Collectible collectible);
}
