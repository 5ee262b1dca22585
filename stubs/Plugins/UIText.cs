// Stands in for the outside UI toolkit plug-in: bitmap-font text and its instances.
using System.Collections.Generic;
using UnityEngine;

public enum UITextAlignMode
{
	Left,
	Center,
	Right
}

public enum UITextVerticalAlignMode
{
	Top,
	Middle,
	Bottom
}

public class UIText
{
	public UIToolkit manager;
	internal float lineHeight = 32f;
	internal string textureFilename;
	private float _defaultAdvance = 16f;
	private Dictionary<int, float> _advances = new Dictionary<int, float>();

	public UIText( UIToolkit manager, string fontFilename, string textureFilename )
	{
		this.manager = manager;
		this.textureFilename = textureFilename;
		TextAsset font = Resources.Load( fontFilename ) as TextAsset;
		if( font == null )
			return;
		// This stub reads only the line height and each character's xadvance from the font file,
		// and gives every letter the whole font texture's UV rectangle. UIToolkit also reads each
		// glyph's position, size and offsets and uses them to cut that glyph out of the texture.
		foreach( string line in font.text.Split( '\n' ) )
		{
			if( line.StartsWith( "common " ) )
				lineHeight = fieldValue( line, "lineHeight" );
			else if( line.StartsWith( "char " ) )
				_advances[(int)fieldValue( line, "id" )] = fieldValue( line, "xadvance" );
		}
	}

	private static float fieldValue( string line, string key )
	{
		int start = line.IndexOf( " " + key + "=" );
		if( start < 0 )
			return 0f;
		start += key.Length + 2;
		int end = line.IndexOf( ' ', start );
		if( end < 0 )
			end = line.Length;
		return float.Parse( line.Substring( start, end - start ).Trim(), System.Globalization.CultureInfo.InvariantCulture );
	}

	internal float advanceFor( char c )
	{
		float advance;
		return _advances.TryGetValue( c, out advance ) ? advance : _defaultAdvance;
	}

	internal float widthOf( string line )
	{
		float width = 0f;
		foreach( char c in line )
			width += advanceFor( c );
		return width;
	}

	internal List<string> wrap( string text, float wrapWidth )
	{
		List<string> lines = new List<string>();
		foreach( string paragraph in text.Split( '\n' ) )
		{
			string line = "";
			foreach( string word in paragraph.Split( ' ' ) )
			{
				string candidate = line.Length == 0 ? word : line + " " + word;
				if( wrapWidth > 0f && line.Length > 0 && widthOf( candidate ) > wrapWidth )
				{
					lines.Add( line );
					candidate = word;
				}
				line = candidate;
			}
			lines.Add( line );
		}
		return lines;
	}

	public UITextInstance addTextInstance( string text, float xPos, float yPos )
	{
		return addTextInstance( text, xPos, yPos, 1f, 1, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Top );
	}

	public UITextInstance addTextInstance( string text, float xPos, float yPos, float scale, int depth, Color color, UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode )
	{
		return new UITextInstance( this, text, xPos, yPos, scale, depth, color, alignMode, verticalAlignMode );
	}
}

public class UITextInstance : UIObject
{
	public List<UISprite> textSprites = new List<UISprite>();
	private UIText _parentText;
	private string _text = "";
	private float _textScale;
	private UITextAlignMode _alignMode;
	private UITextVerticalAlignMode _verticalAlignMode;
	private float _wrapWidth;
	private float _width;
	private float _height;

	public UITextInstance( UIText parentText, string text, float xPos, float yPos, float scale, int depth, Color color, UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode )
	{
		_parentText = parentText;
		manager = parentText.manager;
		_localPosition = new Vector3( xPos, -yPos, depth );
		_textScale = scale;
		_color = color;
		_alignMode = alignMode;
		_verticalAlignMode = verticalAlignMode;
		this.text = text;
	}

	public string text
	{
		get { return _text; }
		set
		{
			_text = value ?? "";
			layout();
		}
	}

	public float textScale
	{
		get { return _textScale; }
		set
		{
			_textScale = value;
			layout();
		}
	}

	public UITextAlignMode alignMode
	{
		get { return _alignMode; }
		set
		{
			_alignMode = value;
			layout();
		}
	}

	public UITextVerticalAlignMode verticalAlignMode
	{
		get { return _verticalAlignMode; }
		set
		{
			_verticalAlignMode = value;
			layout();
		}
	}

	public float wrapWidth
	{
		get { return _wrapWidth; }
		set
		{
			_wrapWidth = value;
			layout();
		}
	}

	public float width
	{
		get { return _width; }
	}

	public float height
	{
		get { return _height; }
	}

	public override Color color
	{
		get { return base.color; }
		set
		{
			base.color = value;
			setColorForAllLetters( value );
		}
	}

	public override bool hidden
	{
		get { return base.hidden; }
		set
		{
			base.hidden = value;
			foreach( UISprite letter in textSprites )
				letter.hidden = value;
		}
	}

	public void setColorForAllLetters( Color color )
	{
		foreach( UISprite letter in textSprites )
			letter.color = color;
	}

	private void layout()
	{
		foreach( UISprite letter in textSprites )
			children.Remove( letter );
		textSprites.Clear();

		List<string> lines = _parentText.wrap( _text, _wrapWidth );
		float lineHeight = _parentText.lineHeight * _textScale;
		_width = 0f;
		foreach( string line in lines )
			_width = Mathf.Max( _width, _parentText.widthOf( line ) * _textScale );
		_height = lines.Count * lineHeight;

		float top = _verticalAlignMode == UITextVerticalAlignMode.Top ? 0f : _verticalAlignMode == UITextVerticalAlignMode.Middle ? -_height / 2 : -_height;
		UIUVRect uv = ( manager != null ? manager : UI.firstToolkit ).textureInfoForFilename( _parentText.textureFilename ).uvRect;
		for( int i = 0; i < lines.Count; i++ )
		{
			float lineWidth = _parentText.widthOf( lines[i] ) * _textScale;
			float x = _alignMode == UITextAlignMode.Left ? 0f : _alignMode == UITextAlignMode.Center ? -lineWidth / 2 : -lineWidth;
			foreach( char c in lines[i] )
			{
				float advance = _parentText.advanceFor( c ) * _textScale;
				if( c != ' ' )
				{
					UISprite letter = new UISprite( new Rect( 0f, 0f, advance, lineHeight ), 0, uv );
					letter.name = c.ToString();
					letter.manager = manager;
					letter.color = _color;
					letter.hidden = _hidden;
					letter.ParentTo( this );
					letter.localPosition = new Vector3( x, -( top + i * lineHeight ), 0f );
					textSprites.Add( letter );
				}
				x += advance;
			}
		}
	}
}
