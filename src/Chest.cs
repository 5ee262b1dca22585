/*
 * Models a breakable chest that a character can carry and that opens once its hitpoints reach
 * zero. HandleHit counts hits and flashes every material through FlashHitMaterial. On the final
 * hit it chooses what to spawn from the chest type and, for normal chests, from randomType, which
 * GetRandomType can supply. Opening also kills a living carrier, drops the chest to ground height,
 * raises the treasure event, plays the open animation and sound, and removes the collider. Items
 * spawned on ordinary hits are counted so that OnSpawnedItemDestroyed can free room under
 * maxNumberOfItemsSimultaneously.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ExplodeItems))]
public class Chest : CarryableEntity
{
    public bool spawnItemsOnEveryHit = false;
    /// <summary>
    /// When true, hits leave hitpoints unchanged, so hitting opens the chest only if hitpoints is
    /// already zero.
    /// </summary>
    public bool immortal = false;
    public int amount = 10;
    /// <summary>
    /// Hits remaining; the chest opens on the hit that brings this to exactly zero, e.g. a value of
    /// 5 opens on the fifth counted hit.
    /// </summary>
    public int hitpoints = 5;
    public float hitEffectDuration = 0f;
    public bool launchTreasureOpenedEvent = true;
    public float fadeOutDuration = 2f;
    public float fadeOutDelay = 3f;

    /// <summary>
    /// Values of randomType and results of GetRandomType; RANDOM_TYPES is the exclusive upper
    /// bound, so the range is 0 to 3.
    /// </summary>
    private const int RANDOM_TREASURE = 0;
    private const int RANDOM_MONSTER = 1;
    private const int RANDOM_BOMB = 2;
    private const int RANDOM_HEALTH = 3;
    private const int RANDOM_TYPES = 4;

    protected override bool canBeAttacked
    {
        get
        {
            return !opened;
        }
    }

    public bool isOpen
    {
        get
        {
            return opened;
        }
    }

    private Renderer[] renderers;
    private bool opened = false;
    public GameObject spawnWhenOpened;

    public string openSound = "Chest-open";

    /// <summary>
    /// Limit on spawn batches from per-hit spawning still out; numberOfItemsOut counts them, raised
    /// in HandleHit and lowered by OnSpawnedItemDestroyed.
    /// </summary>
    public int maxNumberOfItemsSimultaneously;
    private int numberOfItemsOut;

    public bool spawnCoinsOnHit = false;

    public int maxMonsterSpawns = 0;
    public int minMonsterSpawns = 0;

    public string bombPrefab = "Prefabs/Objects/epic_bomb";
    public int numberOfBombs = 1;

    public ChestType type;
    public ItemSlot itemSlot;

    /// <summary>
    /// Chooses the contents of a Normal chest on opening; it should be one of the RANDOM_
    /// constants, and any other value spawns nothing.
    /// </summary>
    public int randomType = 0;

    /// <summary>
    /// Caches child renderers once; FlashHitMaterial and FadeOut use this array.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        renderers = GetComponentsInChildren<Renderer>();
    }

    /// <summary>
    /// Draws one of the four content kinds uniformly; with canSpawnMonsters false a monster roll
    /// becomes treasure, so treasure then comes up 2 times in 4.
    /// </summary>
    public static int GetRandomType(bool canSpawnMonsters = true)
    {
        int type = Random.Range(0, RANDOM_TYPES);

        if (!canSpawnMonsters)
        {
            if (type == RANDOM_MONSTER)
            {
                type = RANDOM_TREASURE;
            }
        }

        return type;
    }

    /// <summary>
    /// Callback handed to ExplodeItems.Explode in HandleHit; it frees one slot under
    /// maxNumberOfItemsSimultaneously.
    /// </summary>
    private void OnSpawnedItemDestroyed(GameObject item)
    {
        numberOfItemsOut--;
    }

    protected override void HandleHit(Entity attacker)
    {
        // Open chests and bomb hits return before the base handler runs, so neither costs
        // hitpoints nor flashes.
        if (opened)
        {
            return;
        }
        else if (attacker is EpicBomb)
        {
            return;
        }

        base.HandleHit(attacker);
               
        if (!immortal)
        {
            hitpoints--;
        }

        FlashHitMaterial(hitEffectDuration);

        // Equality is tested, and the open flag plus the removed collider keep this branch from
        // running twice.
        if (hitpoints == 0)
        {
            // Golden and Silver chests burst into treasure; Normal chests branch on randomType
            // below.
            if (type == ChestType.Golden || type == ChestType.Silver)
            {
                GetComponent<ExplodeItems>().Explode(1);
            }

            if (type == ChestType.Normal)
            {
                switch (randomType)
                {
                    case RANDOM_BOMB:
                        GetComponent<ExplodeItems>().SpawnCustomItems(numberOfBombs, bombPrefab);
                        break;

                    case RANDOM_MONSTER:
                        GetComponent<ExplodeItems>().SpawnMonster("Blockold Stealer");
                        break;

                    case RANDOM_TREASURE:
                        GetComponent<ExplodeItems>().Explode(1);
                        break;
                    case RANDOM_HEALTH:
                        GetComponent<ExplodeItems>().SpawnCustomItems(EpicData.epicInstance.GetChestHealthAmount(), "Prefabs/Collectibles/collectible_hp_small");
                        break;
                }
            }
            
            // A living carrier is killed when the chest opens in its hands, and the chest is set
            // down at ground height beneath its cached position.
            if (carrier != null && !carrier.isDead)
            {   
                EpicCharacter aCarrier = carrier;

                carrier.Die(false);

                aCarrier.PlayHitAnimation(-1f);

                Vector3 aPos = cachedPosition;
                aPos.y = GameData.instance.groundHeight;
                myTransform.position = aPos;
            }

            if (launchTreasureOpenedEvent)
            {
                EpicData.epicInstance.OnTreasureOpened();
            }
            
            PlayAnimationInChildren("open");

            // From here canBeAttacked returns false and HandleHit returns at once.
            opened = true;

            SoundManager.PlaySound(gameObject, openSound);

            if (spawnWhenOpened != null)
            {
                GameObject spawnedObject = Instantiate(spawnWhenOpened) as GameObject;
                spawnedObject.transform.parent = transform;
                spawnedObject.transform.localPosition = Vector3.zero;
            }

            Destroy(collider);
        }
        else
        {
            // Per-hit spawning runs only while fewer batches are out than the limit; with a limit
            // of 2, a third hit spawns nothing until a spawned item reports its destruction.
            if (spawnItemsOnEveryHit && numberOfItemsOut < maxNumberOfItemsSimultaneously)
            {
                GetComponent<ExplodeItems>().Explode(amount, false, OnSpawnedItemDestroyed);
                numberOfItemsOut++;
            }

            if (spawnCoinsOnHit)
            {
                GetComponent<ExplodeItems>().Explode(1);
            }

            PlayAnimationInChildren("hit", new string[] { "_A", "_B" });
        }
    }

    /// <summary>
    /// Waits delay seconds, then lerps every renderer's color from white to clear before destroying
    /// the chest. t rises by 1/duration each frame, so with duration 2 the loop draws two frames (t
    /// = 0 and 0.5) before the final clear color is set.
    /// </summary>
    IEnumerator FadeOut(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);

        float t = 0f;

        while (t < 1f)
        {
            Color c = Color.Lerp(Color.white, Color.clear, t);

            foreach (Renderer r in renderers)
            {
                r.material.color = c;
            }

            yield return null;

            t += (1f / duration);
        }

        foreach (Renderer r in renderers)
        {
            r.material.color = Color.clear;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Starts one flash coroutine per material on every cached renderer; renderer.materials gives
    /// that renderer's own material instances.
    /// </summary>
    private void FlashHitMaterial(float duration)
    {
        foreach (Renderer renderer in renderers)
        {
            foreach (Material material in renderer.materials)
            {
                StartCoroutine(EpicEffects.FlashMaterial(material, duration, null));
            }
        }
    }
}
