/*
 * Default controls that give no input: no movement, no attack and no alternative look direction.
 * Subclasses override these queries, which GameCharacter and BaseAttack read each frame. Awake
 * caches the sibling character, targeting and attack components for the subclasses to use.
 */
using UnityEngine;

public class BaseControls : MonoBehaviour
{
	protected GameCharacter gameCharacter;
	protected BaseTargeting targeting;
	protected BaseAttack attacking;

	void Awake()
	{
		gameCharacter = GetComponent<GameCharacter>();
		targeting = GetComponent<BaseTargeting>();
		attacking = GetComponent<BaseAttack>();
		OnAwake();
	}

	void Start()
	{
		OnStart();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	public virtual Vector2 GetMovementVector()
	{
		return Vector2.zero;
	}

	public virtual bool GetAttack()
	{
		return false;
	}

	public virtual bool HasAlternativeLookDirection()
	{
		return false;
	}

	public virtual Vector3 GetAlternativeLookDirection()
	{
		return Vector3.zero;
	}

	public virtual void WasHit(GameCharacter attacker)
	{
	}

	public virtual void InactiveUpdate()
	{
	}

	public GameCharacter GetTarget()
	{
		// Returns null when there is no targeting component, or when the current target is not a
		// GameCharacter.
		return targeting != null ? targeting.GetTarget<GameCharacter>() : null;
	}
}
