/*
 * Chooses the next attack animation in turn and passes it and its index to EpicAttack. On attack
 * input it hits every target the targeting component returns. The last entry of attackAnimations
 * is reached only while hasShield holds.
 */
using UnityEngine;

public class KingAttack : EpicAttack
{
	public string[] attackAnimations = { "attack", "attackB" };
	string lastAttackAnimation;
	int animationIndex;
	int lastAttackIndex;
	Inventory myInventory;

	protected override void OnAwake()
	{
		base.OnAwake();
		myInventory = GetComponent<Inventory>();
	}

	bool hasShield { get {
			// Counts as having a shield unless hasShieldAttack is set, in which case a shield must
			// be equipped.
			if(hasShieldAttack)
				return myInventory.GetEquipped(ItemSlot.Shield) != null;
			else
				return true;
		}
	}
	public bool hasShieldAttack = false;
	protected override int attackIndex { get { return lastAttackIndex; } }
	protected override string actualAttackAnimation { get { return lastAttackAnimation; } }
	public override void PlayAttackAnimation()
	{
		lastAttackAnimation = attackAnimations[animationIndex];
		lastAttackIndex = animationIndex;

		animationIndex++;
		// With two animations and a shield the index cycles 0, 1, 0. Without a shield the limit is
		// 1, so it stays at 0 and only "attack" plays.
		if(animationIndex >= (hasShield ? attackAnimations.Length : attackAnimations.Length-1))
		{
			animationIndex = 0;
		}

		base.PlayAttackAnimation();
	}

	protected override bool hasAttackAnimation { get { return true; } }
	/// <summary>
	/// Only the first 60% of the current attack animation counts as attacking.
	/// </summary>
	public override bool isAttacking { get { return animation.IsPlaying(lastAttackAnimation) && animation[lastAttackAnimation].normalizedTime < 0.6f; } }
	protected override bool EpicHandleAttack(GameCharacter defaultTarget)
	{
		// defaultTarget is not used. Every returned target is hit, and true means an attack
		// started.
		if(controls.GetAttack())
		{
			StartAttack();
			foreach(Entity target in targeting.GetTargets())
			{
				if(target!=null) target.Hit(character);
			}
			return true;
		}
		return false;
	}
}
