/*
 * Controls that read the shared Controller: the joystick moves the character and button 0 attacks.
 * Both are blocked while the GameUI has controls disabled, and they stay on when there is no
 * GameUI.
 */
using UnityEngine;

public class DirectionalPadControls : BaseControls
{
	bool controlsEnabled
	{
		get
		{
			GameUI ui = UIBase.instance as GameUI;
			return ui == null || ui.controlsEnabled;
		}
	}

	public override Vector2 GetMovementVector()
	{
		return controlsEnabled ? Controller.player.GetJoystick() : Vector2.zero;
	}

	public override bool GetAttack()
	{
		return controlsEnabled && Controller.player.GetButton(0);
	}
}
