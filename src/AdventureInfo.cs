/*
 * Serializable map node for one adventure: names, map position, type, difficulty and area, its UI
 * sprites, and runtime flags for completion, locking and animation, plus a link to the previous
 * node.
 */
using UnityEngine;

[System.Serializable]
public class AdventureInfo
{
	public int id = -1;
	public string locationName;
	public string adventureName;
	public Vector3 position;
	public AdventureType type;
	public UISprite sprite;
	public UISprite glowSprite;
	public int difficulty;
	public int area;

	private bool _animating;
	private AdventureInfo _previous;
	private bool _completed;
	private bool _locked;

	public AdventureInfo ()
	{
	}
	
	public bool completed
	{
		get
		{
			return _completed;
		}
		set
		{
			_completed = value;
		}
	}

	public bool selectable
	{
		// False when the node is locked, has no sprite, or its sprite is hidden.
		get { return !_locked && sprite != null && !sprite.hidden;}
	}

	/// <summary>
	/// Hashes by position alone, while Equals is not overridden, so equality stays by reference.
	/// </summary>
	public override int GetHashCode ()
	{
		return position.GetHashCode ();
	}

	public bool locked
	{
		get
		{
			return _locked;
		}
		set
		{
			_locked = value;
		}
	}

	public bool animating
	{
		get
		{
			return _animating;
		}
		set
		{
			_animating = value;
		}
	}
	
	public AdventureInfo previous
	{
		get
		{
			return _previous;
		}
		set
		{
			_previous = value;
		}
	}

}
