using UnityEngine;

public class DirectionalPadControls : BaseControls
{
	public override Vector2 GetMovementVector()
	{
		return Controller.player.GetJoystick();
	}

	public override bool GetAttack()
	{
		return Controller.player.GetButton(0);
	}
}
