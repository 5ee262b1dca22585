/*
 * A floor button held down while any entity stands on it. Entries and exits only edit a list of
 * colliders. LateUpdate compares the list's count with the previous frame's, pressing the base
 * tile when the count rises above zero and releasing it at zero, so several entities count as one
 * press.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorTrigger : ButtonTile
{
    private int entityCount
    {
        get
        {
            if (colliders == null)
            {
                return 0;
            }

            return colliders.Count;
        }
    }

    int lastEntityCount = 0;

    protected override void OnAwake()
    {
        base.OnAwake();

        colliders = new List<Collider>();
    }

    public override void EntityEntered(Entity entity)
    {
        colliders.Add(entity.collider);
    }

    public override void EntityExited(Entity entity, bool destroyed)
    {
        colliders.Remove(entity.collider);
    }

    private EpicQuestHandler _questHandler;

    private List<Collider> colliders;

    void LateUpdate()
    {
        // The base handlers run only when the count changes; going from 1 to 2 does nothing, and
        // going from 1 to 0 releases the tile.
        if (entityCount == lastEntityCount)
        {
            return;
        }

        if (entityCount > 0)
        {
            if (!isDown)
            {
                base.EntityEntered(null);
            }
        }
        else
        {
            base.EntityExited(null, false);
        }

        lastEntityCount = entityCount;
    }

    protected override Transform activeChild
    {
        get
        {
            if (_activeChild == null)
            {
                _activeChild = transform.FindByName("empty");
            }

            return _activeChild;
        }
    }

    private Transform _activeChild;

    private float timeElapsedAsEmpty = 0f;

    protected override void OnTileDown()
    {
    }
}
