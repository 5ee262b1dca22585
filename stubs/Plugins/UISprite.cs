// Stands in for the outside UI toolkit plug-in: sprites, touchable sprites, buttons and progress bars.
using System;
using UnityEngine;

public class UISprite : UIObject
{
	public string filename;
	protected float _width;
	protected float _height;
	private UIUVRect _uvFrame;
	private Rect _frame;
	private bool _centered;
	private bool _suspendUpdates;

	public UISprite( Rect frame, int depth, UIUVRect uvFrame )
	{
		this.uvFrame = uvFrame;
		_width = frame.width;
		_height = frame.height;
		_localPosition = new Vector3( frame.x, -frame.y, depth );
		updateVertPositions();
	}

	public virtual UIUVRect uvFrame
	{
		get { return _uvFrame; }
		set { _uvFrame = value; }
	}

	public Rect frame
	{
		get { return _frame; }
	}

	public float width
	{
		get { return _width * Mathf.Abs( scale.x ); }
	}

	public float height
	{
		get { return _height * Mathf.Abs( scale.y ); }
	}

	public void setSize( float width, float height )
	{
		_width = width;
		_height = height;
		transformChanged();
	}

	public void setSpriteImage( string filename )
	{
		this.filename = filename;
		uvFrame = ( manager != null ? manager : UI.firstToolkit ).textureInfoForFilename( filename ).uvRect;
	}

	public void centerize()
	{
		_centered = true;
		updateVertPositions();
	}

	public void beginUpdates()
	{
		_suspendUpdates = true;
	}

	public void endUpdates()
	{
		_suspendUpdates = false;
		transformChanged();
	}

	/// <summary>
	/// This stub only recomputes the frame rectangle from the position and the scaled size, unlike
	/// UIToolkit, which also rewrites the sprite's vertices in the toolkit's shared mesh.
	/// </summary>
	public virtual void updateVertPositions()
	{
		Vector3 p = position;
		float w = width;
		float h = height;
		_frame = _centered ? new Rect( p.x - w / 2, -p.y - h / 2, w, h ) : new Rect( p.x, -p.y, w, h );
	}

	protected override void transformChanged()
	{
		if( _suspendUpdates )
			return;
		updateVertPositions();
		base.transformChanged();
	}

	public void destroy()
	{
		if( manager != null )
			manager.removeElement( this );
		ParentTo( null );
	}
}

public class UITouchableSprite : UISprite
{
	private bool _highlighted;

	public UITouchableSprite( Rect frame, int depth, UIUVRect uvFrame ) : base( frame, depth, uvFrame )
	{
	}

	public virtual Rect touchFrame
	{
		get { return frame; }
	}

	public virtual bool inBackground
	{
		get { return false; }
	}

	public virtual bool highlighted
	{
		get { return _highlighted; }
		set { _highlighted = value; }
	}

	public virtual void onTouchBegan( Touch touch, Vector2 touchPos )
	{
		highlighted = true;
	}

	public virtual void onTouchMoved( Touch touch, Vector2 touchPos )
	{
		highlighted = touchFrame.Contains( touchPos );
	}

	public virtual void onTouchEnded( Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame )
	{
		highlighted = false;
	}
}

public class UIButton : UITouchableSprite
{
	public event Action<UIButton> onTouchUpInside;
	public UIUVRect highlightedUVframe;
	public UIUVRect disabledUVframe;
	public bool disabled;
	private UIUVRect _normalUVframe;

	public UIButton( UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame, UIUVRect highlightedUVframe ) : base( frame, depth, uvFrame )
	{
		this.highlightedUVframe = highlightedUVframe;
		disabledUVframe = uvFrame;
		manager.addTouchableSprite( this );
	}

	public static UIButton create( UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth = 1 )
	{
		UITextureInfo info = manager.textureInfoForFilename( filename );
		UIButton button = new UIButton( manager, new Rect( xPos, yPos, info.frame.width, info.frame.height ), depth, info.uvRect, manager.textureInfoForFilename( highlightedFilename ).uvRect );
		button.filename = filename;
		return button;
	}

	public override UIUVRect uvFrame
	{
		get { return disabled ? disabledUVframe : highlighted ? highlightedUVframe : _normalUVframe; }
		set { _normalUVframe = value; }
	}

	public override void onTouchBegan( Touch touch, Vector2 touchPos )
	{
		if( disabled )
			return;
		highlighted = true;
	}

	public override void onTouchMoved( Touch touch, Vector2 touchPos )
	{
		if( !disabled )
			base.onTouchMoved( touch, touchPos );
	}

	public override void onTouchEnded( Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame )
	{
		highlighted = false;
		if( touchWasInsideTouchFrame && !disabled && onTouchUpInside != null )
			onTouchUpInside( this );
	}
}

public class UIStateButton : UIButton
{
	private string[] _filenames;
	private UIUVRect[] _uvFrames;
	private UIUVRect[] _highlightedUVframes;
	private int _state;

	public UIStateButton( UIToolkit manager, Rect frame, int depth, string[] filenames, UIUVRect[] uvFrames, UIUVRect[] highlightedUVframes ) : base( manager, frame, depth, uvFrames[0], highlightedUVframes[0] )
	{
		_filenames = filenames;
		_uvFrames = uvFrames;
		_highlightedUVframes = highlightedUVframes;
		state = 0;
	}

	public static UIStateButton create( UIToolkit manager, string[] filenames, string[] highlightedFilenames, int xPos, int yPos, int depth = 1 )
	{
		UIUVRect[] uvFrames = new UIUVRect[filenames.Length];
		UIUVRect[] highlightedUVframes = new UIUVRect[filenames.Length];
		for( int i = 0; i < filenames.Length; i++ )
		{
			uvFrames[i] = manager.textureInfoForFilename( filenames[i] ).uvRect;
			highlightedUVframes[i] = manager.textureInfoForFilename( highlightedFilenames[i] ).uvRect;
		}
		UITextureInfo info = manager.textureInfoForFilename( filenames[0] );
		return new UIStateButton( manager, new Rect( xPos, yPos, info.frame.width, info.frame.height ), depth, filenames, uvFrames, highlightedUVframes );
	}

	public int state
	{
		get { return _state; }
		set
		{
			_state = value;
			filename = _filenames[value];
			uvFrame = _uvFrames[value];
			highlightedUVframe = _highlightedUVframes[value];
		}
	}

	public override void onTouchEnded( Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame )
	{
		if( touchWasInsideTouchFrame && !disabled )
			state = ( _state + 1 ) % _uvFrames.Length;
		base.onTouchEnded( touch, touchPos, touchWasInsideTouchFrame );
	}
}

public class UIProgressBar : UISprite
{
	private float _value = 1f;
	private float _barWidth;

	public UIProgressBar( UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame ) : base( frame, depth, uvFrame )
	{
		_barWidth = frame.width;
		manager.addSprite( this );
	}

	public static UIProgressBar create( UIToolkit manager, string barFilename, int xPos, int yPos, int depth = 1 )
	{
		UITextureInfo info = manager.textureInfoForFilename( barFilename );
		UIProgressBar bar = new UIProgressBar( manager, new Rect( xPos, yPos, info.frame.width, info.frame.height ), depth, info.uvRect );
		bar.filename = barFilename;
		return bar;
	}

	public float value
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01( value );
			setSize( _barWidth * _value, _height );
		}
	}

	public void setBarImage( string filename )
	{
		setSpriteImage( filename );
	}
}
