/*
 * Base attack behaviour for a character. Each frame it checks three things: the character is
 * active, no attack animation is playing, and the controls ask for an attack. When all three hold,
 * it plays the attack animation, tells the character which attack index was used, and hits every
 * non-null target from targeting that is within range. Subclasses change the animation name, the
 * attack index and the hooks.
 */
using UnityEngine;

public class BaseAttack : MonoBehaviour
{
	public string attackAnimationName = "attack";
	public float startAttackRange = -1;

	protected GameCharacter character;
	protected BaseControls controls;
	protected BaseTargeting targeting;
	protected Inventory inventory;
	protected Transform myTransform;

	protected virtual int attackIndex { get { return 0; } }
	protected virtual string actualAttackAnimation { get { return attackAnimationName; } }
	/// <summary>
	/// An attack counts as animated only when there is a name, an Animation component and a clip
	/// with that name. isAttacking holds only while that clip plays, so the next attack waits for
	/// it to finish.
	/// </summary>
	protected virtual bool hasAttackAnimation { get { return !string.IsNullOrEmpty(actualAttackAnimation) && animation != null && animation[actualAttackAnimation] != null; } }
	public virtual bool isAttacking { get { return hasAttackAnimation && animation.IsPlaying(actualAttackAnimation); } }

	void Awake()
	{
		character = GetComponent<GameCharacter>();
		targeting = GetComponent<BaseTargeting>();
		inventory = GetComponent<Inventory>();
		myTransform = transform;
		// RefreshControls reads character.controls, so a GameCharacter must sit on the same
		// object. GameCharacter.SetControls calls it again whenever the controls are swapped.
		RefreshControls();
		OnAwake();
	}

	void Start()
	{
		OnStart();
	}

	void Update()
	{
		HandleAttack();
		OnUpdate();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	public void RefreshControls()
	{
		controls = character.controls;
	}

	protected virtual void HandleAttack()
	{
		if(character.isActive && !isAttacking && controls.GetAttack())
		{
			StartAttack();
			// Targets are hit in the same frame the attack starts, after the animation and the
			// OnAttack notice.
			foreach(Entity target in targeting.GetTargets())
			{
				if(target != null && IsWithinRange(target)) target.Hit(character);
			}
		}
	}

	protected virtual void StartAttack()
	{
		PlayAttackAnimation();
		character.OnAttack(attackIndex);
	}

	public virtual void PlayAttackAnimation()
	{
		if(hasAttackAnimation)
		{
			animation.Rewind(actualAttackAnimation);
			animation.Play(actualAttackAnimation);
		}
	}

	public float GetAttackRange()
	{
		return character.GetStatAsFloat("Attack Range", 0f);
	}

	/// <summary>
	/// A negative range means the "Attack Range" stat is used, or 0 when that stat is absent. The
	/// range is compared with the gap between the two characters' edges.
	/// </summary>
	public bool IsWithinRange(Entity target, float range = -1)
	{
		return character.IsWithinRange(target, range < 0 ? GetAttackRange() : range);
	}
}
