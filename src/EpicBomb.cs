/*
 * Carryable bomb that explodes after a random fuse time or when struck by another bomb. The blast
 * pushes nearby collectibles, hits entities in range and kills its carrier, then the bomb returns
 * to the object pool. Over the fuse time its color multiplier rises to 0.5 and the fuse turns to
 * 90 degrees. OnEnable and OnDisable pair up for pooling: enabling resets the timer, the flag and
 * the material values and turns physics on; disabling stops the body and makes it kinematic.
 */
using UnityEngine;

public class EpicBomb : CarryableEntity {
    private float detonationTime = 10;
    public float maxDetonationTime = 12;
    public float minDetonationTime = 8;
    private float elapsedTime;
    private float currentMultiplier;
    public float explosionRange = 3;
    public float explosionPower = 3;
    public float explosionPowerUpwards = 1f;
    public Transform fuse;
    private float fuseAngle;
    private Vector3 fuseRotation;
    public GameObject explosionEffect;
    public float hitForce = 5f;
    public Vector3 onHitVector = new Vector3(0f, 1f, 0f);
    private bool exploded;
    public bool explodeWhenHitByBombs = true;
    public float pushSpeed = 3;
    public float pushTime = 0.5f;
    public float stunTime = 0.5f;
    public float flashMaterialDuration = 0.5f;
    public string explodeSound = "rock-fall";

    public bool useProportionalDamage = true;
    public float proportionalDamage = 0.3f;
    public float casualProportionalDamage = 0.2f;
    public int fixedDamage = 2;
    public int fixedDamageCasual = 1;

    /// <summary>
    /// Unhittable bombs are made kinematic, so physics no longer moves them.
    /// </summary>
    public override void SetHittable(bool b) {
        base.SetHittable(b);
        if (rigidbody != null) {
            rigidbody.isKinematic = !b;
        }
    }

    protected override void HandleHit(Entity attacker) {
        base.HandleHit(attacker);
        // The exploded flag keeps a chain of bomb hits from detonating this bomb twice.
        if (explodeWhenHitByBombs && attacker is EpicBomb) {
            if (!exploded) {
                exploded = true;
                Explode();
            }
        } else {
            // Other hits knock the bomb away from the attacker, plus onHitVector, as an impulse
            // scaled by hitForce, and flash its material.
            Vector3 diff = cachedPosition - attacker.cachedPosition;
            rigidbody.AddForce((diff + onHitVector) * hitForce, ForceMode.Impulse);
            StartCoroutine(EpicEffects.FlashMaterial(renderer.material, flashMaterialDuration));
        }
    }

    protected override void OnAwake() {
        base.OnAwake();
        currentMultiplier = 0f;
        if (fuse != null) {
            fuseRotation = fuse.localRotation.eulerAngles;
        }
        // Each bomb picks its fuse length once, in Awake. Reuse from the pool keeps the same
        // length and only resets the elapsed time and the exploded flag.
        detonationTime = Random.Range(minDetonationTime, maxDetonationTime);
    }

    new void OnDisable() {
        if (rigidbody != null && !rigidbody.isKinematic) {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.isKinematic = true;
        }
    }

    void OnEnable() {
        elapsedTime = 0f;
        exploded = false;

        // Resets the shader multipliers on every material of the renderers found under this
        // transform, so a reused bomb starts untinted.
        Renderer[] renderers = transform.FindComponents<Renderer>();
        foreach(Renderer r in renderers) {
            foreach(Material m in r.materials) {
                m.SetFloat("_TextureMultiplier", 1f);
                m.SetFloat("_ColorMultiplier", 0f);
            }
        }

        if (rigidbody != null) {
            rigidbody.isKinematic = false;
        }
    }

    void Update() {
        elapsedTime += Time.deltaTime;
        // Both lerps clamp at the end of the fuse; with a 10-second fuse, at 5 seconds the
        // multiplier is 0.25 and the fuse angle is 45 degrees.
        currentMultiplier = Mathf.Lerp(0f, 0.5f, elapsedTime / detonationTime);
        if (renderer.material.color != Color.white) {
            renderer.material.SetFloat("_ColorMultiplier", currentMultiplier);
        }
        fuseAngle = Mathf.Lerp(0f, 90f, elapsedTime / detonationTime);
        fuseRotation.y = fuseAngle;
        if (fuse != null) {
            fuse.localRotation = Quaternion.Euler(fuseRotation);
        }
        if (elapsedTime > detonationTime) {
            Explode();
        }
    }

    public void Explode() {
        exploded = true;
        GameObject expl = (GameObject)Instantiate(explosionEffect, transform.position, Quaternion.identity);
        SoundManager.PlaySound(expl, explodeSound, false, 0f);

        // Comparing squared distances avoids a square root; a range of 3 gives 9.
        float rangeSquared = explosionRange * explosionRange;
        if (Collectible.count > 0) {
            foreach(Collectible collectible in Collectible.GetAll()) {
                if (collectible.rigidbody != null) {
                    Vector3 diffVector = collectible.transform.position - transform.position;
                    if (diffVector.sqrMagnitude < rangeSquared) {
                        collectible.rigidbody.AddExplosionForce(explosionPower, transform.position, explosionRange, explosionPowerUpwards, ForceMode.Impulse);
                    }
                }
            }
        }
        
        foreach(Entity e in GameData.instance.FindEntitiesWithinOf(this, explosionRange)) {
            if (e != this) {
                King king = e as King;
                // Slow motion starts only when this blast takes a living King to zero hitpoints,
                // not when the King was already dead.
                bool wasDead = false;
                if (king != null) {
                    wasDead = king.isDead;
                }
                e.Hit(this);
                if (king != null && king.GetStatAsInt("Current Hitpoints") <= 0 && !wasDead) {
                    Time.timeScale = 0.2f;
                }
            }
        }

        // A bomb that is still carried explodes in its carrier's hands; the carrier dies and plays
        // a hit animation.
        if (carrier != null && !carrier.isDead) {
            EpicCharacter c = carrier;
            c.Die(false);
            c.PlayHitAnimation(-1f);
        }

        // Carrying ends before the object goes back to the pool.
        EndedCarrying();
        PooledObject.ReturnToPool(gameObject);
    }

    public override void EndedCarrying() {
        base.EndedCarrying();
    }
}
