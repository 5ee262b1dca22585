/*
 * Turns screen touches into a movement vector, a held action flag and short-tap detection on top
 * of UIGhostJoystick. The first finger down becomes the movement touch. Its offset from its start
 * point feeds moveVector, or, after a pause without motion, its offset from the player's screen
 * position does. Every touch also arms the tap timing that GetTap reads. Unless GameUI.tapToMove
 * is set, left-half touches drive the base joystick, and right-half touches set the action flag
 * and fade in the action ghost. SetVisible, HideUI and SetGhostVisibility use both ghosts
 * directly, so SetGhosts must run before them.
 */
using UnityEngine;

public class EpicGhostJoystick : UIGhostJoystick 
{
	private bool _action;
	
	private UISprite joystickGhost;
	private UISprite actionGhost;

	public EpicGhostJoystick( UIToolkit manager, Rect frame, int depth, UISprite joystickSprite ) : base( manager, frame, depth, joystickSprite ) {
		// The dead zone is 1% of screen width on each axis. On a 1000 px wide screen that is 10
		// px, so a vector must have a squared length above 200 (about 14.1 px) to count.
		tapToMoveDeadZone = new Vector2( Screen.width * 0.01f, Screen.width * 0.01f );
	}

	/// <summary>
	/// Each field uses -1 to mean no finger. The roles are independent, so one finger can be the
	/// movement, tap and joystick finger at once.
	/// </summary>
	private int joystickFingerId = -1;
	private int movementTouch = -1;
	private int actionFingerId = -1;
	private int tapFinger = -1;
	
	public bool autofire;
	private Rect _touchFrame;
	
	public Vector2 lastTouchPosition;
	public bool isTouch;

	private Vector2 movementTouchStart;
	private Vector2 _moveVector;
	private Vector2 tapToMoveDeadZone;

	public Vector2 moveVector{
		get{
			// Squared lengths are compared to avoid a square root. Anything inside the dead zone
			// reads as no movement.
			if ( _moveVector.sqrMagnitude > tapToMoveDeadZone.sqrMagnitude ) {
				return _moveVector;
			}
			return Vector2.zero;
		}
	}
	public override Rect touchFrame {
		get {
			// A zero width is treated as unset, so the frame is filled with the full screen on
			// first use.
			if ( _touchFrame.width == 0 ) {
				_touchFrame = new Rect( 0, 0, Screen.width, Screen.height);
			}
			return _touchFrame;
		}
	}

	public bool action {
		get {
			return _action;
		}
	}
	
	public override bool inBackground {
		get {
			return true;
		}
	}
	
	public void DisableGhosts(){
		if( showJoystick == true ){
			if( joystickGhost != null ){
				joystickGhost.alphaTo(0.1f, 0.2f, Easing.Linear.easeOut);
			}
			if( actionGhost != null ){
				actionGhost.alphaTo(0.1f, 0.2f, Easing.Linear.easeOut);
			}
		}
	}

	public void SetVisible( bool visible){
		joystickGhost.hidden = !visible;
		actionGhost.hidden = !visible;
		_joystickSprite.hidden = !visible;
		showJoystick = visible;
	}
	
	private Vector3 _defaultPosition;
	public void SetGhosts( UISprite joystickGhost, UISprite actionGhost ){
		this.joystickGhost = joystickGhost;
		// Stores the ghost's centre. It adds half the width to the right and subtracts half the
		// height, since y grows negative downward here; _joystickDefaultPosition returns this
		// centre.
		_defaultPosition = joystickGhost.position + new Vector3(joystickGhost.width / 2, -joystickGhost.height / 2, 0);
		this.actionGhost = actionGhost;
	}
	
	new public static EpicGhostJoystick create( string joystickFilename, Rect hitArea ) {
		return create( UI.firstToolkit, joystickFilename, hitArea );
	}

	protected override Vector3 _joystickDefaultPosition {
		get {
			return _defaultPosition;
		}
	}

	new public static EpicGhostJoystick create( UIToolkit manager, string joystickFilename, Rect hitArea ) {
		UISprite joystickSprite = manager.addSprite( joystickFilename, 0, 0, 1, true );
		
		return new EpicGhostJoystick( manager, hitArea, 1, joystickSprite );
	}

	public void ConsumeAction(){
		_action = false;
	}
	

	private float lastTapTime;
	private float _tapTime;
	private float movementStartTime;
	private Vector2 nextMovementStartPosition;
	private bool hasNextMovementStartPosition;
	private Vector2 lastMovementTouchPosition;
	private bool hasTouchMovedAtAll;
	private bool moveTowards;
	private Vector2 tapPosition;
	
	void DisableGhost( UISprite ghost){
		ghost.hidden = true;
	}
	
	public void SetVisibleAndNonTransparent(){
		_joystickSprite.hidden = false;
		_joystickSprite.alphaTo( 0.1f, 1, Easing.Linear.easeIn );
		actionGhost.hidden = false;
		actionGhost.alphaTo( 0.1f, 1, Easing.Linear.easeIn );
	}

	public void HideUI(bool value){
		if ( showJoystick == true ) {
			_joystickSprite.hidden = value;
			joystickGhost.hidden = value;
			actionGhost.hidden = value;
		}
	}

	public bool GetTap(){
		if (tapFinger == -1) {
			// A tap counts only if the finger was held for more than 0 and under 0.5 s. Resetting
			// _tapTime means each release is reported once.
			bool didTap = _tapTime > 0 && _tapTime < 0.5f;
			_tapTime = 0;
			return didTap;
		}
		return false;
	}

	public float tapTime {
		get {
			return _tapTime;
		}
	}
	
	public override void onTouchBegan( Touch touch, Vector2 touchPos ) {
		isTouch = true;
		lastTouchPosition = touch.position;
		// Only a finger arriving while no movement touch exists becomes the movement touch.
		if( movementTouch == -1 ) {
			movementTouch = touch.fingerId;
			movementTouchStart = touch.position;
			movementStartTime = Time.time;
			hasNextMovementStartPosition = false;
			hasTouchMovedAtAll = false;
			lastMovementTouchPosition = touch.position;
			moveTowards = false;
		}

		// Every new touch takes over tap tracking, so only the latest finger's release is timed.
		tapFinger = touch.fingerId;
		lastTapTime = Time.time;

		if ( GameUI.tapToMove ) {
			return;
		}

		if( touchPos.x < Screen.width / 2 ){
			
			if( joystickGhost != null && !joystickGhost.hidden ){
				DisableGhost( joystickGhost );
			}
			
			// check if we're already tracking a touch for this stick
			if( joystickFingerId == -1 ) {
				joystickFingerId = touch.fingerId;
				base.onTouchBegan( touch, touchPos );
			}
		}else{
			
			// A second right-half finger leaves the first as the action finger but still sets the
			// action flag below.
			if( actionGhost != null && actionFingerId == -1 ){
				
				Vector2 newGhostPos = touchPos;
				newGhostPos.y = -newGhostPos.y;
				newGhostPos.x -= actionGhost.width / 2;
				newGhostPos.y += actionGhost.height / 2;
				
				actionFingerId = touch.fingerId;
				if( floating == false ) {
					actionGhost.alphaTo( 0.1f, 1, Easing.Circular.easeIn );
				}
			}
			_action = true;
		}
	}

	public bool hasMovement{
		get{
			return movementTouch != -1;
		}
	}

	public override void onTouchMoved( Touch touch, Vector2 touchPos ) {
		lastTouchPosition = touch.position;
		
		if ( movementTouch == touch.fingerId ) {
			// The finger is treated as still when it moved less than the dead zone since the last
			// event. After 0.2 s still, its position becomes the pending new drag origin. If the
			// touch never moved before, it switches to steering toward the touch from the player's
			// screen position.
			if( ( lastMovementTouchPosition - touch.position ).sqrMagnitude < tapToMoveDeadZone.sqrMagnitude ){
				if( Time.time - movementStartTime > 0.2f ){
					hasNextMovementStartPosition = true;
					nextMovementStartPosition = touch.position;
					if( !hasTouchMovedAtAll ){
						moveTowards = true;
						var playerPos = (Vector2)Camera.main.WorldToScreenPoint(GameData.instance.GetPlayer().cachedPosition ); 
						_moveVector = touch.position - playerPos;
					}
				}
			}else{
				// Real motion restarts the stillness timer. It also rebases the origin to the
				// pause point, so a change of direction after a pause is measured from there.
				if ( !moveTowards ) {
					hasTouchMovedAtAll = true;
				}
				movementStartTime = Time.time;
				if( hasNextMovementStartPosition ){
					hasNextMovementStartPosition = false;
					movementTouchStart = nextMovementStartPosition;
				}
			}

			// In toward-player mode the vector stays at the value computed from the player
			// position.
			if ( !moveTowards ) {
				_moveVector = touch.position - movementTouchStart;
			}
			lastMovementTouchPosition = touch.position;
		}

		if ( GameUI.tapToMove ) {
			return;
		}
		else if ( touch.fingerId == joystickFingerId )
		{
			base.onTouchMoved( touch, touchPos );
		}
	}

	public void SetGhostVisibility( bool b ){
		if( showJoystick == true ){
			actionGhost.hidden = !b;
			joystickGhost.hidden = !b;
		}
	}

	public void endTouch() {
		if( joystickFingerId != -1 )
		{
			joystickFingerId = -1;
			highlighted = false;
			resetJoystick();
		}
	}

	public Vector2 GetTapPosition(){
		return tapPosition;
	}

	public override void onTouchEnded( Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame ) {
		isTouch = false;
		if (movementTouch == touch.fingerId) {
			movementTouch = -1;
			_moveVector = Vector2.zero;
		}

		if( tapFinger == touch.fingerId ){
			// Records how long the tap finger was held, for GetTap and tapTime.
			_tapTime = Time.time - lastTapTime;
			tapPosition = touch.position;
			tapFinger = -1;
		}

		if ( GameUI.tapToMove ) {
			return;
		}
		
		if( touch.fingerId == joystickFingerId )
		{
			joystickFingerId = -1;
			// Always passes true, whatever touchWasInsideTouchFrame was.
			base.onTouchEnded( touch, touchPos, true );
		}
		else if( touch.fingerId == actionFingerId )
		{
			// Fades the action ghost over 0.5 s, to 0 when floating and otherwise to 0.2.
			actionGhost.alphaTo(0.5f, floating ? 0f : 0.2f, Easing.Circular.easeOut);
			actionFingerId = -1;
			_action = false;
		}
	}

	/// <summary>
	/// Clears the action and joystick roles but leaves the movement and tap tracking as they are.
	/// </summary>
	public void Reset(){
		actionFingerId = -1;
		_action = false;
		joystickFingerId = -1;
		resetJoystick();
		highlighted = false;
	}
}
