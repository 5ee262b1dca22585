// Stands in for the outside UI toolkit plug-in: the UI settings, the toolkits that hold the sprites, texture info.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UI : MonoBehaviour
{
	public static UI instance;
	public static UIToolkit firstToolkit;
	public float customScale = 1f;
	public float scale;
	public string resolution;

	void Awake()
	{
		instance = this;
		RefreshUI();
	}

	public void RefreshUI()
	{
		scale = Screen.height / 720f;
		resolution = Screen.height > 720 ? "HD" : "SD";
	}
}

public struct UIUVRect
{
	public Vector2 lowerLeftUV;
	public Vector2 uvDimensions;

	public UIUVRect( int x, int y, int width, int height, Vector2 textureSize )
	{
		lowerLeftUV = new Vector2( x / textureSize.x, 1f - ( y + height ) / textureSize.y );
		uvDimensions = new Vector2( width / textureSize.x, height / textureSize.y );
	}
}

public struct UITextureInfo
{
	public Rect frame;
	public Rect spriteSourceSize;
	public UIUVRect uvRect;
}

public class UIToolkit : MonoBehaviour
{
	public static Dictionary<string, UIToolkit> instances = new Dictionary<string, UIToolkit>();
	private const int placeholderSize = 64;

	private List<UISprite> _sprites = new List<UISprite>();
	internal List<UIAnimation> animations = new List<UIAnimation>();
	private List<UITouchableSprite> _touchables = new List<UITouchableSprite>();
	private Dictionary<int, UITouchableSprite> _touchOwners = new Dictionary<int, UITouchableSprite>();
	private Vector3 _lastMousePosition;

	public Material material
	{
		get { return renderer.material; }
	}

	void Awake()
	{
		instances[gameObject.name] = this;
		if( UI.firstToolkit == null )
			UI.firstToolkit = this;
		if( renderer == null )
			gameObject.AddComponent<MeshRenderer>();
		if( renderer.sharedMaterial == null )
		{
			Material atlasMaterial = new Material( Shader.Find( "Particles/Alpha Blended" ) );
			atlasMaterial.SetColor( "_TintColor", Color.gray );
			renderer.material = atlasMaterial;
		}
	}

	void OnDestroy()
	{
		UIToolkit registered;
		if( instances.TryGetValue( gameObject.name, out registered ) && registered == this )
			instances.Remove( gameObject.name );
	}

	/// <summary>
	/// The filename is ignored and every sprite gets the same 64-pixel frame over the whole
	/// texture, unlike the real toolkit, which looks the frame up in the atlas it has loaded.
	/// </summary>
	public UITextureInfo textureInfoForFilename( string filename )
	{
		UITextureInfo info = new UITextureInfo();
		info.frame = new Rect( 0, 0, placeholderSize, placeholderSize );
		info.spriteSourceSize = info.frame;
		info.uvRect = new UIUVRect( 0, 0, placeholderSize, placeholderSize, new Vector2( placeholderSize, placeholderSize ) );
		return info;
	}

	/// <summary>
	/// This always answers true, where the real toolkit answers true only for filenames its atlas
	/// holds.
	/// </summary>
	public bool hasTexture( string filename )
	{
		return true;
	}

	public UISprite addSprite( string filename, int xPos, int yPos, int depth = 1, bool gameObjectOriginInCenter = false )
	{
		UITextureInfo info = textureInfoForFilename( filename );
		UISprite sprite = new UISprite( new Rect( xPos, yPos, info.frame.width, info.frame.height ), depth, info.uvRect );
		sprite.filename = filename;
		if( gameObjectOriginInCenter )
			sprite.centerize();
		addSprite( sprite );
		return sprite;
	}

	public void addSprite( UISprite sprite )
	{
		sprite.manager = this;
		_sprites.Add( sprite );
	}

	public void addTouchableSprite( UITouchableSprite touchableSprite )
	{
		addSprite( touchableSprite );
		_touchables.Add( touchableSprite );
	}

	public void removeElement( UISprite sprite )
	{
		_sprites.Remove( sprite );
		_touchables.Remove( sprite as UITouchableSprite );
		animations.RemoveAll( a => a.target == sprite );
	}

	public void sort()
	{
		_sprites = _sprites.OrderByDescending( s => s.depth ).ToList();
	}

	void Update()
	{
		foreach( UIAnimation animation in animations.ToArray() )
		{
			if( animation.step( Time.deltaTime ) )
				animations.Remove( animation );
		}

		if( Input.touchCount > 0 )
		{
			foreach( Touch touch in Input.touches )
				handleTouch( touch );
		}
		else if( Input.GetMouseButton( 0 ) || Input.GetMouseButtonUp( 0 ) )
		{
			Touch touch = new Touch();
			touch.fingerId = 0;
			touch.position = Input.mousePosition;
			touch.deltaPosition = Input.mousePosition - _lastMousePosition;
			touch.phase = Input.GetMouseButtonDown( 0 ) ? TouchPhase.Began : Input.GetMouseButtonUp( 0 ) ? TouchPhase.Ended : touch.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
			handleTouch( touch );
		}
		_lastMousePosition = Input.mousePosition;
	}

	private void handleTouch( Touch touch )
	{
		Vector2 touchPos = new Vector2( touch.position.x, Screen.height - touch.position.y );
		UITouchableSprite owner;
		if( touch.phase == TouchPhase.Began )
		{
			owner = touchableAt( touchPos );
			if( owner == null )
				return;
			_touchOwners[touch.fingerId] = owner;
			owner.onTouchBegan( touch, touchPos );
		}
		else if( _touchOwners.TryGetValue( touch.fingerId, out owner ) )
		{
			if( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled )
			{
				_touchOwners.Remove( touch.fingerId );
				owner.onTouchEnded( touch, touchPos, owner.touchFrame.Contains( touchPos ) );
			}
			else
			{
				owner.onTouchMoved( touch, touchPos );
			}
		}
	}

	private UITouchableSprite touchableAt( Vector2 touchPos )
	{
		UITouchableSprite hit = null;
		foreach( UITouchableSprite touchable in _touchables )
		{
			if( touchable.hidden || !touchable.touchFrame.Contains( touchPos ) )
				continue;
			if( hit == null || ( hit.inBackground && !touchable.inBackground ) || ( hit.inBackground == touchable.inBackground && touchable.depth < hit.depth ) )
				hit = touchable;
		}
		return hit;
	}
}
