/*
 * Drives a burrowing attacker through an underground/surface cycle. OnStart either hides it,
 * unhittable, with a random popup delay, or shows it facing the player. EpicHandleAttack brings it
 * to the surface and starts the Attack1 phase, either once the delay has passed or, if
 * alwaysAttackWhenCloseToPlayer is set, after 2 seconds with the target in swing range. Attack
 * then hits the target if it is in range, makes the character hittable and schedules Disappear.
 * HasDisappeared sends it back underground and rolls a new delay. Arm gives it a randomly chosen
 * object to carry.
 */
using UnityEngine;
using System;

public class TentacleSpikerAttack : EpicAttack
{
    public float minTimeUnderground;

    private float popupTime;

    private bool onGround;

    public bool isAttackingIsAlwaysFalse;

    private float swingRange;

    private float startTime;

    private GameCharacter currentTarget;

    private EffectSequencer sequencer;

    public bool visibleInStart;

    private float timeElapsedFromStart;

    public bool alwaysAttackWhenCloseToPlayer;

    public float popupProbability = 0.2f;

    public float maxTimeUnderground = 1f;

    public float onGrondTime = 2f;

    public override bool isAttacking
    {
        get
        {
            // Being on the surface counts as attacking unless isAttackingIsAlwaysFalse is set.
            if (isAttackingIsAlwaysFalse)
            {
                return false;
            }
            return onGround;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        startTime = Time.time;
        if (character.HasStat("Swing Range"))
        {
            swingRange = character.GetStatAsFloat("Swing Range");
        }
        else
        {
            swingRange = character.GetStatAsFloat("Attack Range");
        }
        sequencer = GetComponent<EffectSequencer>();
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (!visibleInStart)
        {
            character.SetVisible(false, false);
            onGround = false;
            character.SetHittable(false);
            popupTime = UnityEngine.Random.Range(minTimeUnderground, maxTimeUnderground);
        }
        else
        {
            onGround = true;
            base.transform.LookAt(GameData.instance.GetPlayer().cachedPosition);
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        timeElapsedFromStart += Time.deltaTime;
    }

    protected override bool EpicHandleAttack(GameCharacter target)
    {
        // Nothing new starts while on the surface; every path returns true.
        if ((isAttackingIsAlwaysFalse && onGround) || isAttacking)
        {
            return true;
        }
        currentTarget = target;
        // Close-range surfacing is allowed only 2 seconds after start. Timed surfacing needs a
        // positive popupTime, so a zero delay never pops up by timer.
        if (alwaysAttackWhenCloseToPlayer && timeElapsedFromStart > 2f && base.IsWithinRange(target, swingRange))
        {
            onGround = true;
            sequencer.SetCurrentPhase(CharacterEvent.Attack1);
            character.OnAttack(0);
        }
        else if (popupTime > 0f && Time.time - startTime > popupTime)
        {
            onGround = true;
            sequencer.SetCurrentPhase(CharacterEvent.Attack1);
            character.OnAttack(0);
        }
        return true;
    }

    public void Arm()
    {
        ObjectCarrier carrier = GetComponent<ObjectCarrier>();
        GameObject carried = null;
        // Weighted pick: of the ten entries, 4 carry a bomb, 3 a spawned enemy, 2 a large treasure
        // and 1 a small health collectible.
        int[] choices = new int[] { 1, 1, 1, 1, 2, 2, 2, 4, 4, 3 };
        int index = UnityEngine.Random.Range(0, choices.Length);
        int choice = choices[index];
        if (choice == 1)
        {
            carried = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/epic_bomb"));
            carrier.throwPower = 1f;
        }
        if (choice == 3)
        {
            carrier.throwPower = 0.5f;
            carried = carrier.GrabCollectible("collectible_hp_small");
        }
        if (choice == 2)
        {
            carried = RandomTilemap.instance.SpawnEnemy("Blockold Stealer", base.transform.position, true);
            carried.GetComponent<EpicEnemy>().canHaveHat = false;
            carrier.throwPower = 1f;
        }
        if (choice == 4)
        {
            carrier.throwPower = 0.5f;
            carried = carrier.GrabCollectible("collectible_treasure_large");
        }
        carried.transform.localScale = Vector3.one;
        carrier.StartCarrying(carried, null);
        carried.transform.localScale = Vector3.one;
    }

    private void DisappearBurrower()
    {
        // Disappear is invoked by name after 0.1 seconds.
        base.Invoke("Disappear", 0.1f);
    }

    private void Disappear()
    {
        if (character.isDead)
        {
            return;
        }
        (character as EpicEnemy).Disappear(false, true);
    }

    public void Attack()
    {
        // Disappear is scheduled even when the attack was interrupted; an interrupt only clears
        // the flag and skips the hit.
        base.Invoke("Disappear", onGrondTime);
        if (attackInterrupted)
        {
            attackInterrupted = false;
            return;
        }
        base.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.LookRotation(currentTarget.cachedPosition - character.cachedPosition));
        Vector3 difference = character.GetDifferenceTo(currentTarget.cachedPosition, false);
        if (base.IsWithinRange(currentTarget, -1f))
        {
            currentTarget.Hit(character, difference);
        }
        base.rigidbody.isKinematic = true;
        gameObject.ChangeLayersRecursively("UndergroundCharacters", "Characters");
        character.SetHittable(true);
    }

    public void HasDisappeared()
    {
        // Reverses Attack's layer change and kinematic setting, and restarts the underground timer
        // from now with a fresh delay.
        gameObject.ChangeLayersRecursively("Characters", "UndergroundCharacters");
        onGround = false;
        startTime = Time.time;
        popupTime = UnityEngine.Random.Range(minTimeUnderground, maxTimeUnderground);
        attackInterrupted = false;
        base.rigidbody.isKinematic = false;
    }
}
