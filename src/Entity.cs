/*
 * Base for anything that can be hit and carries string stats. Unity's Awake, Start, Update and
 * OnDestroy calls are forwarded to virtual hooks for subclasses. Stats live in an EntityData
 * component, which is added on first access if it is missing. Hit checks that the entity is
 * targetable before handing the hit to HandleHit.
 */
using UnityEngine;

public class Entity : MonoBehaviour
{
	private Transform _myTransform;
	private EntityData _data;
	private bool hittable = true;
	protected Vector3 hitDifference;

	public Transform myTransform
	{
		get
		{
			if(_myTransform == null)
			{
				_myTransform = transform;
			}
			return _myTransform;
		}
	}

	public Vector3 cachedPosition
	{
		get { return myTransform.position; }
	}

	protected EntityData data
	{
		get
		{
			if(_data == null)
			{
				_data = GetComponent<EntityData>();
				if(_data == null)
				{
					_data = gameObject.AddComponent<EntityData>();
				}
			}
			return _data;
		}
	}

	protected virtual bool canBeAttacked
	{
		get { return true; }
	}

	public bool targetable
	{
		// An entity is targetable only if SetHittable has not turned it off and the subclass
		// allows attacks.
		get { return hittable && canBeAttacked; }
	}

	void Awake()
	{
		OnAwake();
	}

	void Start()
	{
		OnStart();
	}

	void Update()
	{
		OnUpdate();
	}

	void OnDestroy()
	{
		OnOnDestroy();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnOnDestroy()
	{
	}

	public void Hit(Entity attacker)
	{
		// The hit direction runs from the attacker to this entity and is flattened to the
		// horizontal plane.
		Vector3 difference = cachedPosition - attacker.cachedPosition;
		difference.y = 0;
		Hit(attacker, difference);
	}

	public void Hit(Entity attacker, Vector3 difference)
	{
		if(targetable)
		{
			// The direction is stored before HandleHit runs, so overrides can read it from
			// hitDifference.
			hitDifference = difference;
			HandleHit(attacker);
		}
	}

	protected virtual void HandleHit(Entity attacker)
	{
	}

	public virtual void SetHittable(bool b)
	{
		hittable = b;
	}

	public void PlayAnimationInChildren(string animationName, params string[] variations)
	{
		myTransform.PlayAnimationInChildren(animationName, variations);
	}

	public virtual bool HasStat(string stat)
	{
		return data.Has(stat);
	}

	public virtual string GetStat(string stat)
	{
		return data.Get(stat);
	}

	public virtual void SetStat(string stat, string value)
	{
		data.Set(stat, value);
	}

	public virtual void RemoveStat(string stat)
	{
		data.Remove(stat);
	}

	public void AddIntStat(string stat, int amount)
	{
		// The current value is parsed as a float and rounded, so a stored "2.6" plus 1 becomes
		// "4".
		int value = HasStat(stat) ? Mathf.RoundToInt(float.Parse(GetStat(stat))) : 0;
		SetStat(stat, (value + amount).ToString());
	}

	public virtual float GetStatAsFloat(string stat)
	{
		return GetStatAsFloat(stat, 0f);
	}

	public virtual float GetStatAsFloat(string stat, float defaultValue)
	{
		// Calls here go through the virtual GetStatAsFloat, so subclass overrides of it also
		// change the int results.
		return HasStat(stat) ? float.Parse(GetStat(stat)) : defaultValue;
	}

	public virtual int GetStatAsInt(string stat)
	{
		return GetStatAsInt(stat, 0);
	}

	public virtual int GetStatAsInt(string stat, int defaultValue)
	{
		// The value is rounded to the nearest whole number, so 2.6 becomes 3.
		return Mathf.RoundToInt(GetStatAsFloat(stat, defaultValue));
	}
}
