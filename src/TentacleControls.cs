/*
 * Keeps a stationary tentacle enemy turned toward its target. OnGetMovementVector never moves it,
 * but while it is not attacking, it rotates a look vector toward the target at turnRate degrees
 * per second. That vector is reported as the look direction. GetAttack fires within swing range,
 * using stat values cached by OnCacheStatValues.
 */
using UnityEngine;

public class TentacleControls : EpicEnemyControls
{
    private float range;
    private float aggroRange;
    private Vector3 lastDifferenceToTarget;
    private Vector3 currentDifferenceToTarget;
    public bool attackInAggroRange;
    private float swingRange;
    public float turnRate = 60f;

    public override bool HasAlternativeLookDirection()
    {
        return true;
    }

    public override Vector3 GetAlternativeLookDirection()
    {
        return differenceToTarget;
    }

    private Vector3 differenceToTarget
    {
        get
        {
            return currentDifferenceToTarget;
        }
    }

    private float sqrDistanceToTarget
    {
        get
        {
            // Infinity when there is no target, so comparisons against a range read as out of
            // range.
            if (GetTarget() != null)
            {
                return differenceToTarget.sqrMagnitude;
            }
            return Mathf.Infinity;
        }
    }

    private void OnCacheStatValues()
    {
        range = gameCharacter.GetStatAsFloat("Attack Range", 0f);
        aggroRange = gameCharacter.GetStatAsFloat("Aggro Range", 10f);
        if (gameCharacter.HasStat("Swing Range"))
        {
            swingRange = gameCharacter.GetStatAsFloat("Swing Range");
        }
        else
        {
            // Without a "Swing Range" stat, swings use the attack range.
            swingRange = range;
        }
    }

    public override bool GetAttack()
    {
        return gameCharacter.IsWithinRange(GetTarget(), swingRange);
    }

    public override void InactiveUpdate()
    {
        base.InactiveUpdate();
        base.animation.CrossFade(base.gameCharacter.idleAnimation, base.gameCharacter.backgroundCrossFadeLength);
        // While inactive it plays its idle animation and, if attackInAggroRange is set, starts the
        // spawning phase once the target comes within aggro range.
        if (attackInAggroRange && GetTarget() != null && gameCharacter.IsWithinRange(GetTarget(), aggroRange))
        {
            GetComponent<EffectSequencer>().SetCurrentPhase(CharacterEvent.BeginSpawning);
        }
    }

    protected override Vector2 OnGetMovementVector()
    {
        if (GetTarget() != null && !attacking.isAttacking)
        {
            Vector3 toTarget = GetTarget().cachedPosition - gameCharacter.cachedPosition;
            toTarget.y = 0f;
            // Horizontal turn at turnRate degrees per second; lastDifferenceToTarget carries the
            // partly turned vector to the next frame.
            currentDifferenceToTarget = Vector3.RotateTowards(lastDifferenceToTarget, toTarget, turnRate * Mathf.Deg2Rad * Time.deltaTime, 10f);
            lastDifferenceToTarget = currentDifferenceToTarget;
        }
        return Vector2.zero;
    }
}
