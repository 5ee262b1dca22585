// Stands in for the outside UI toolkit plug-in: the base of every UI element, with its tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlike UIToolkit's UIObject, this stub has no GameObject or Transform; its position is a plain
/// vector summed up the parent chain.
/// </summary>
public class UIObject
{
	public string name;
	public string group;
	public UIToolkit manager;
	public UIObject parent;
	public Vector3 originalScale = Vector3.one;
	public Vector3 eulerAngles;

	internal List<UIObject> children = new List<UIObject>();
	protected Vector3 _localPosition;
	protected Vector3 _scale = Vector3.one;
	protected Color _color = Color.white;
	protected bool _hidden;

	public Vector3 localPosition
	{
		get { return _localPosition; }
		set
		{
			_localPosition = value;
			transformChanged();
		}
	}

	public Vector3 position
	{
		get { return parent == null ? _localPosition : parent.position + _localPosition; }
		set { localPosition = parent == null ? value : value - parent.position; }
	}

	public virtual Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			transformChanged();
		}
	}

	public virtual Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public float alpha
	{
		get { return color.a; }
		set
		{
			Color c = color;
			c.a = value;
			color = c;
		}
	}

	public virtual bool hidden
	{
		get { return _hidden; }
		set { _hidden = value; }
	}

	public int depth
	{
		get { return (int)position.z; }
		set
		{
			Vector3 p = position;
			p.z = value;
			position = p;
		}
	}

	public void ParentTo( UIObject newParent )
	{
		Vector3 world = position;
		if( parent != null )
			parent.children.Remove( this );
		parent = newParent;
		if( parent != null )
			parent.children.Add( this );
		position = world;
	}

	protected virtual void transformChanged()
	{
		foreach( UIObject child in children )
			child.transformChanged();
	}

	/// <summary>
	/// In this stub the tween methods return nothing, unlike UIToolkit, whose positionTo and the
	/// like return the UIAnimation they start.
	/// </summary>
	public void positionTo( float duration, Vector3 target, Func<float, float> ease )
	{
		positionFromTo( duration, position, target, ease );
	}

	public void positionFromTo( float duration, Vector3 start, Vector3 target, Func<float, float> ease )
	{
		animate( "position", duration, ease, t => position = start + ( target - start ) * t );
	}

	public void scaleTo( float duration, Vector3 target, Func<float, float> ease )
	{
		scaleFromTo( duration, scale, target, ease );
	}

	public void scaleFromTo( float duration, Vector3 start, Vector3 target, Func<float, float> ease )
	{
		animate( "scale", duration, ease, t => scale = start + ( target - start ) * t );
	}

	public void alphaTo( float duration, float target, Func<float, float> ease )
	{
		alphaFromTo( duration, alpha, target, ease );
	}

	public void alphaFromTo( float duration, float start, float target, Func<float, float> ease )
	{
		animate( "alpha", duration, ease, t => alpha = start + ( target - start ) * t );
	}

	private void animate( string property, float duration, Func<float, float> ease, Action<float> apply )
	{
		UIToolkit toolkit = manager != null ? manager : UI.firstToolkit;
		toolkit.animations.RemoveAll( a => a.target == this && a.property == property );
		apply( ease( 0f ) );
		toolkit.animations.Add( new UIAnimation( this, property, duration, ease, apply ) );
	}
}

internal class UIAnimation
{
	public UIObject target;
	public string property;
	private float duration;
	private float elapsed;
	private Func<float, float> ease;
	private Action<float> apply;

	public UIAnimation( UIObject target, string property, float duration, Func<float, float> ease, Action<float> apply )
	{
		this.target = target;
		this.property = property;
		this.duration = duration;
		this.ease = ease;
		this.apply = apply;
	}

	public bool step( float deltaTime )
	{
		elapsed += deltaTime;
		float t = duration <= 0f ? 1f : Mathf.Clamp01( elapsed / duration );
		apply( ease( t ) );
		return t >= 1f;
	}
}
