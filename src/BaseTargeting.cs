/*
 * Default targeting picks the player character from GameData as the target. When this component is
 * on the player itself, there is no target. GetTargets wraps that single target in an array, which
 * is empty when there is none.
 */
using UnityEngine;

public class BaseTargeting : MonoBehaviour
{
	protected GameCharacter gameCharacter;

	void Awake()
	{
		gameCharacter = GetComponent<GameCharacter>();
		OnAwake();
	}

	protected virtual void OnAwake()
	{
	}

	public virtual Entity GetTarget()
	{
		GameCharacter player = GameData.instance.GetPlayer();
		return player != gameCharacter ? player : null;
	}

	public T GetTarget<T>() where T : Entity
	{
		return GetTarget() as T;
	}

	public virtual Entity[] GetTargets()
	{
		Entity target = GetTarget();
		return target != null ? new Entity[] { target } : new Entity[0];
	}
}
