/*
 * An enemy attack variant whose attack step does nothing.
 */
using UnityEngine;

public class ThrowAttack : EpicEnemyAttack 
{
	protected override void Attack(GameCharacter target, Vector3 difference)
	{
	}
}
