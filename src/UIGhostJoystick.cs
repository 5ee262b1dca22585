/*
 * Turns touches in a hit area into a thumbstick reading. The knob sprite follows the finger, and
 * its offset from a centre is clamped to maxJoystickMovement. joystickPosition holds that offset
 * divided by the limit, so its length is at most 1. On touch start the centre moves under the
 * finger when floating is set, and otherwise it is the default centre from SetCenter, which is the
 * origin until SetCenter is called. Touch end puts the knob back on the default centre with a zero
 * reading.
 */
using UnityEngine;

public class UIGhostJoystick : UITouchableSprite {
	public Vector2 joystickPosition;
	public float maxJoystickMovement = 50;
	public bool floating;

	protected UISprite _joystickSprite;
	protected bool showJoystick = true;
	private Vector3 _defaultCenter;
	private Vector3 _center;

	public UIGhostJoystick (UIToolkit manager, Rect frame, int depth, UISprite joystickSprite) : base (frame, depth, new UIUVRect ()) {
		_joystickSprite = joystickSprite;
		manager.addTouchableSprite (this);
	}

	public static UIGhostJoystick create (string joystickFilename, Rect hitArea) {
		return create (UI.firstToolkit, joystickFilename, hitArea);
	}

	public static UIGhostJoystick create (UIToolkit manager, string joystickFilename, Rect hitArea) {
		UISprite joystickSprite = manager.addSprite (joystickFilename, 0, 0, 1, true);
		return new UIGhostJoystick (manager, hitArea, 1, joystickSprite);
	}

	protected virtual Vector3 _joystickDefaultPosition {
		get {
			return _defaultCenter;
		}
	}

	public void SetCenter (Vector2 center) {
		_defaultCenter = new Vector3 (center.x, center.y, _joystickSprite.position.z);
		resetJoystick ();
	}

	public void resetJoystick () {
		_center = _joystickDefaultPosition;
		MoveStick (Vector2.zero);
	}

	void MoveStick (Vector2 offset) {
		joystickPosition = offset / maxJoystickMovement;
		_joystickSprite.position = _center + (Vector3)offset;
	}

	void Follow (Vector2 touchPos) {
		// Touch y grows downward while the centre is stored with y negated, so the touch y is
		// flipped before subtracting; e.g. centre (100,-200) and touch (130,240) give offset
		// (30,-40), of length 50, so with the default limit of 50 joystickPosition becomes
		// (0.6,-0.8).
		Vector2 offset = new Vector2 (touchPos.x - _center.x, -touchPos.y - _center.y);
		MoveStick (Vector2.ClampMagnitude (offset, maxJoystickMovement));
	}

	public override void onTouchBegan (Touch touch, Vector2 touchPos) {
		highlighted = true;
		_center = floating ? new Vector3 (touchPos.x, -touchPos.y, _center.z) : _joystickDefaultPosition;
		Follow (touchPos);
	}

	public override void onTouchMoved (Touch touch, Vector2 touchPos) {
		Follow (touchPos);
	}

	public override void onTouchEnded (Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame) {
		highlighted = false;
		resetJoystick ();
	}
}
