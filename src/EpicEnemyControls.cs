/*
 * Lets the debug setting freeze all enemy movement before subclasses compute their own movement
 * vector.
 */
using UnityEngine;

public abstract class EpicEnemyControls : BaseControls
{
	public override Vector2 GetMovementVector() {
		if(EpicDebugger.debug && EpicDebugger.instance.disableEnemyMovement) {
			return Vector2.zero;
		}
		return OnGetMovementVector();
	}

	protected abstract Vector2 OnGetMovementVector();

	public virtual void Interrupted() {
		
	}
}
