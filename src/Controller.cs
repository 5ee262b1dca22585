/*
 * A single shared player controller that samples the joystick and eight buttons once per frame. It
 * keeps the previous frame's values so callers can detect presses and releases. Input comes from
 * the on-screen UI when the virtual controller is on and a UI exists; otherwise it comes from the
 * input axes and the joystick button keys. Every getter calls Update first, so whichever caller
 * asks first in a frame does the sampling.
 */
using UnityEngine;

public class Controller
{
	const int BUTTONS = 8;
	const float TAP_THRESHOLD = 0.5f;

	static Controller _player;
	public static Controller player
	{
		get
		{
			if(_player == null)
			{
				_player = new Controller();
			}
			return _player;
		}
	}

	bool virtualController = true;
	int lastFrame = -1;
	Vector2 joystick;
	Vector2 lastJoystick;
	bool[] buttons = new bool[BUTTONS];
	bool[] lastButtons = new bool[BUTTONS];

	public void SetVirtualController(bool virtualController)
	{
		this.virtualController = virtualController;
	}

	public void Update()
	{
		// Repeated calls in the same frame return here, so the last-frame values stay one frame
		// behind instead of being overwritten with the current ones.
		if(lastFrame == Time.frameCount)
		{
			return;
		}
		lastFrame = Time.frameCount;

		lastJoystick = joystick;
		if(virtualController && UIBase.instance != null)
		{
			joystick = UIBase.instance.GetJoystick();
		}
		else
		{
			joystick = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
		}

		for(int i = 0; i < BUTTONS; i++)
		{
			lastButtons[i] = buttons[i];
			buttons[i] = Input.GetKey(KeyCode.JoystickButton0 + i);
		}
		// Button 0 is the action button. In virtual mode the UI's action button replaces it;
		// otherwise Space also presses it.
		if(virtualController && UIBase.instance != null)
		{
			buttons[0] = UIBase.instance.GetActionButton();
		}
		else
		{
			buttons[0] |= Input.GetKey(KeyCode.Space);
		}
	}

	public Vector2 GetJoystick()
	{
		Update();
		return joystick;
	}

	public bool GetButton(int button)
	{
		Update();
		return buttons[button];
	}

	public bool GetButtonUp(int button)
	{
		Update();
		return lastButtons[button] && !buttons[button];
	}

	public bool GetAnyButton()
	{
		Update();
		foreach(bool button in buttons)
		{
			if(button)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Direction 0 is up, 1 is down, 2 is left, and any other value is right. A tap is true only on
	/// the frame the axis first crosses 0.5: for example, y going from 0.3 to 0.8 is an up tap, but
	/// y staying at 0.8 the next frame is not.
	/// </summary>
	public bool GetTap(int direction)
	{
		Update();
		switch(direction)
		{
		case 0:
			return joystick.y > TAP_THRESHOLD && lastJoystick.y <= TAP_THRESHOLD;
		case 1:
			return joystick.y < -TAP_THRESHOLD && lastJoystick.y >= -TAP_THRESHOLD;
		case 2:
			return joystick.x < -TAP_THRESHOLD && lastJoystick.x >= -TAP_THRESHOLD;
		default:
			return joystick.x > TAP_THRESHOLD && lastJoystick.x <= TAP_THRESHOLD;
		}
	}
}
