/*
 * Adds a cooldown, a weapon check and interruption to BaseAttack. HandleAttack counts
 * attackInterval down on each call; once it reaches zero, it asks the subclass's EpicHandleAttack
 * to attack the current target, and it restarts the cooldown only if that attack succeeds.
 * Interrupted restarts the same cooldown without attacking. It also raises a flag that stays set
 * until a successful attack or ClearInterrupted.
 */
using UnityEngine;

///<summary>
/// Epic specific extension to BaseAttack.
/// Handles a few extra cases.
///</summary>
public abstract class EpicAttack : BaseAttack {
	///Time between attacks
	private float attackInterval;
    public bool canBeInterrupted = true;
    protected bool attackInterrupted;
    private EpicItem equippedWeapon;

    ///<summary>
    /// EpicHandleAttack replaces BaseAttack:HandleAttack
    /// This function returns true if the attack was succesfull.
    ///</summary>
    protected abstract bool EpicHandleAttack(GameCharacter target);

    public bool wasInterrupted {
        get {
            return attackInterrupted;
        }
    }

    public void ClearInterrupted() {
        attackInterrupted = false;
    }

    protected override void HandleAttack() {
		if (attackInterval > 0f) {
            attackInterval -= Time.deltaTime;
        }

        // The "as EpicItem" cast yields null for other item types, so such weapons are fetched
        // again on every call and never block attacking.
        if (equippedWeapon == null) {
            RefreshEquippedWeapon();
        }

        if (character.isActive && attackInterval <= 0f) {
            if ((equippedWeapon == null || equippedWeapon.canAttack)) {
                GameCharacter target = targeting.GetTarget<GameCharacter>();
                if (EpicHandleAttack(target)) {
                    attackInterrupted = false;
                    // The cooldown is the Attack Interval stat, halved in turbo mode: a stat of
                    // 1.2 gives 0.6 seconds.
                    attackInterval = character.GetStatAsFloat("Attack Interval", -1) / (EpicDebugger.instance.turbo ? 2f : 1f);
                }
            }
        }
	}

    public void RefreshEquippedWeapon() {
        if (inventory != null) {
            equippedWeapon = inventory.GetEquippedWeapon() as EpicItem;
        }
    }

    public void Interrupted() {
        if (!canBeInterrupted) return;
        attackInterval = character.GetStatAsFloat("Attack Interval", -1f) / (EpicDebugger.instance.turbo ? 2f : 1f);
        attackInterrupted = true;
        EpicEnemyControls epicEnemyControls = GetComponent<EpicEnemyControls>();
        if (epicEnemyControls != null) {
            epicEnemyControls.Interrupted();
        }
    }

    protected override void StartAttack () {
        // Attack animation playback speed follows the Attack Speed stat, defaulting to 1.
        animation[attackAnimationName].speed = character.GetStatAsFloat("Attack Speed", 1f);
        base.StartAttack();
    }
}
