/*
 * Wraps a touchable sprite as an invisible button whose touch callbacks are forwarded to events.
 * The constructor registers the sprite with the given toolkit, refreshes its vertices and sets it
 * hidden. The create overloads resolve the texture's UV rect from the filename, and default to
 * UI.firstToolkit and depth 1.
 */
using System;
using UnityEngine;

public class EpicGhostButton:UITouchableSprite
{
	private Rect hitRect;

	public EpicGhostButton( UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame ) : base( frame, depth, uvFrame )
	{
		manager.addTouchableSprite( this );
		
		frame = new Rect(0f,0f,0f,0f);
		updateVertPositions();
		hidden = true;
	}
	
	
	public static EpicGhostButton create( string filename, Rect hitRect)
	{
		return create(UI.firstToolkit, filename, hitRect);
	}
	
	public static EpicGhostButton create( UIToolkit manager, string filename, Rect hitRect)
	{
		return create( manager, filename, hitRect, 1 );
	}
	
	
	public static EpicGhostButton create( UIToolkit manager, string filename, Rect hitRect, int depth)
	{
		var info = manager.textureInfoForFilename( filename );
		
		return new EpicGhostButton( manager, hitRect, depth, info.uvRect);
	}
	
	/// <summary>
	/// Raises onTouchDown with the button as sender. With no subscribers the touch start is
	/// ignored.
	/// </summary>
	public override void onTouchBegan( Touch touch, Vector2 touchPos)
	{
		if(onTouchDown != null)
			onTouchDown(this);
	}
	
	public event Action<EpicGhostButton> onTouchUpInside;
	public event Action<EpicGhostButton> onTouchDown;
	public event Action<EpicGhostButton> onTouchLeft;
	
	/// <summary>
	/// Exactly one of onTouchUpInside or onTouchLeft fires per ended touch. Which one depends on
	/// whether the touch ended inside the touch frame.
	/// </summary>
	public override void onTouchEnded( Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame )
	{
		if( touchWasInsideTouchFrame )
			if(onTouchUpInside != null)
				onTouchUpInside(this);
		
		if(!touchWasInsideTouchFrame )
			if(onTouchLeft != null)
				onTouchLeft(this);
	}
}
