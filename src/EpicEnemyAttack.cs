/*
 * Runs an enemy's melee attack in two phases. EpicHandleAttack starts the swing when the controls
 * ask for it and the target is in range inside a wide cone. After the stat-driven delay,
 * AttackCoroutine checks range and angle again and lands the hit through Attack, which uses the
 * narrower hit cone. OnUpdate draws both cones as debug rays.
 */
using UnityEngine;
using System.Collections;

public class EpicEnemyAttack : EpicAttack
{
	/// <summary>
	/// attackAngle, which is angle plus this value, is the cone for starting a swing. hitAngle,
	/// which is angle alone, is the cone for landing it.
	/// </summary>
	public float attackAngleDifference = 0;
	public float angle = 60.0f;

	protected float attackAngle {
		get { return angle + attackAngleDifference; }
	}
	protected float hitAngle {
		get { return angle; }
	}
	
	public override bool isAttacking {
		get { return animation.IsPlaying(attackAnimationName); }
	}
	
	private AnimationState myState;
	
	void OnCacheStatValues() {
		// -1 is used when the enemy has no "Swing Range" stat.
		startAttackRange = character.GetStatAsFloat("Swing Range", -1);
	}
	
	protected override bool EpicHandleAttack(GameCharacter target) {
		if(EpicDebugger.debug && EpicDebugger.instance.disableEnemyAttacking) {
			return false;
		}
		// Enemies do not attack until their delayed level start has fired.
		if(!(character as EpicEnemy).levelStarted) {
			return false;
		}
		if(target != null && controls.GetAttack() && !isAttacking && character.visible) {
			Vector3 difference = character.GetDifferenceTo(target.cachedPosition);
			// CanHit compares against half the cone. With angle 60 and a difference of 20, a swing
			// starts when the target is within 40 degrees of forward.
			if(IsWithinRange(target, startAttackRange) && CanHit(difference, false)) {
				StartAttack();
				float delay = character.GetStatAsFloat("Attack Delay", 0.2f);
				StartCoroutine(AttackCoroutine(target, delay));
				return true;
			}
		}
		
		return false;
	}

	protected IEnumerator AttackCoroutine(GameCharacter target, float delay = 0.2f) {
		yield return new WaitForSeconds(delay);
		Vector3 difference = character.GetDifferenceTo(target.cachedPosition);
		// After the delay, the target is checked for range again and against the full angle, not
		// half of it. Attack then requires half of hitAngle. For example, with angle 60 a target
		// at 45 degrees passes here but is not hit.
		if(target != null && IsWithinRange(target, -1) && !character.isDead){
			float targetAngle = Vector3.Angle(difference, transform.forward);
			if(targetAngle < angle) {
				Attack(target, difference);
			}
		}
	}
	
	bool CanHit(Vector3 difference, bool hit) {
		float tempAngle = Vector3.Angle(difference, myTransform.forward);
		return tempAngle < (hit ? hitAngle : attackAngle) / 2;
	}
	
	protected virtual void Attack(GameCharacter target, Vector3 difference) {
		if(character.isDead){
			return;
		}
		// An interruption consumes its flag and cancels only this one hit.
		if(attackInterrupted){
			attackInterrupted = false;
			return;
		}
		
		if(CanHit(difference, true)) {
			target.Hit(character, difference);
		}
	}
	
	
	protected override void OnUpdate() {
		base.OnUpdate();
		
		// Blue rays show the hit cone and green rays the start cone. Both start one character size
		// behind the enemy's position.
		Vector3 original = transform.forward * (GetAttackRange() + character.size);
		
		Vector3 left = Quaternion.Euler(0, angle / 2, 0) * original;
		Vector3 right = Quaternion.Euler(0, -angle / 2, 0) * original;
		Debug.DrawRay(transform.position + transform.forward * -character.size, left, Color.blue);
		Debug.DrawRay(transform.position + transform.forward * -character.size, right, Color.blue);
		
		left = Quaternion.Euler(0, attackAngle / 2, 0) * original;
		right = Quaternion.Euler(0, -attackAngle / 2, 0) * original;
		Debug.DrawRay(transform.position + transform.forward * -character.size, left, Color.green);
		Debug.DrawRay(transform.position + transform.forward * -character.size, right, Color.green);
	}
}
