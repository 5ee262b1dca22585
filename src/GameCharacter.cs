/*
 * A character built on Entity. Each frame it ages its timed states and reads movement from its
 * controls. It then moves a RigidbodyController and picks the idle or run animation. Hits lead to
 * a push, a stun and a hit animation. Stat reads add equipped-item bonuses and multiply by state
 * modifiers. Speed and size are cached, and the cache is refreshed when states, items or level
 * change. Sibling components are looked up on first use and kept. Saving and loading go through a
 * string dictionary, and the names of equipped items are written to the Items stat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCharacter : Entity
{
	public string idleAnimationName = "idle";
	public string runAnimationName = "run";
	public string hitAnimationName = "hit";
	public float backgroundCrossFadeLength = 0.2f;
	public float hitCrossFadeLength = 0.05f;
	public bool startAsActive = true;
	public bool visibleWhenInactive = true;
	public bool immobile;
	public bool cloned;
	public bool canMove = true;
	public float speed;
	public bool sizeCached;
	/// <summary>
	/// Awake replaces this instance with a new one before any stats are loaded.
	/// </summary>
	public CharacterStates characterStates = new CharacterStates();

	private float _size;
	private bool _isActive;
	private bool _isDead;
	private bool _visible = true;
	private bool _started;
	private bool _isMoving;
	private bool stopped;
	private bool firstMovementCaught;
	private float stunEndTime;
	private float pushEndTime;
	private Vector3 pushVelocity;
	private string idleVariation = "";
	private string runVariation = "";
	private string currentAnimation;
	private BaseControls _controls;
	private RigidbodyController _controller;
	private BaseAttack _baseAttack;
	private BaseTargeting _targeting;
	private Inventory _inventory;
	private SkinnedMeshRenderer _skinnedMeshRenderer;

	public BaseControls controls
	{
		get
		{
			if(_controls == null)
			{
				_controls = GetComponent<BaseControls>();
			}
			return _controls;
		}
	}

	public RigidbodyController controller
	{
		get
		{
			if(_controller == null)
			{
				_controller = GetComponent<RigidbodyController>();
			}
			return _controller;
		}
	}

	public BaseAttack baseAttack
	{
		get
		{
			if(_baseAttack == null)
			{
				_baseAttack = GetComponent<BaseAttack>();
			}
			return _baseAttack;
		}
	}

	public BaseTargeting targeting
	{
		get
		{
			if(_targeting == null)
			{
				_targeting = GetComponent<BaseTargeting>();
			}
			return _targeting;
		}
	}

	public Inventory myInventory
	{
		get
		{
			if(_inventory == null)
			{
				_inventory = GetComponent<Inventory>();
			}
			return _inventory;
		}
	}

	public SkinnedMeshRenderer skinnedMeshRenderer
	{
		get
		{
			if(_skinnedMeshRenderer == null)
			{
				_skinnedMeshRenderer = myTransform.FindComponent<SkinnedMeshRenderer>();
			}
			return _skinnedMeshRenderer;
		}
	}

	public int hitpoints
	{
		// Current hitpoints are stored as the "Current Hitpoints" stat string and read back
		// rounded; they are 0 when the stat is absent.
		get { return HasStat("Current Hitpoints") ? Mathf.RoundToInt(float.Parse(GetStat("Current Hitpoints"))) : 0; }
		set { SetStat("Current Hitpoints", value.ToString()); }
	}

	public int maxHitpoints
	{
		get { return GetStatAsInt("Hitpoints"); }
	}

	public float size
	{
		get
		{
			// Size is read once and kept until CacheStatValues clears the flag.
			if(!sizeCached)
			{
				_size = GetStatAsFloat("Size", 0f);
				sizeCached = true;
			}
			return _size;
		}
	}

	public bool isDead { get { return _isDead; } }
	public bool visible { get { return _visible; } }
	public bool started { get { return _started; } }
	public bool isMoving { get { return _isMoving; } }
	public bool isPlayerCharacter { get { return gameObject.CompareTag("Player"); } }
	public bool enemy { get { return !isPlayerCharacter; } }
	public bool isAttacking { get { return baseAttack != null && baseAttack.isAttacking; } }
	public string idleAnimation { get { return idleAnimationName + idleVariation; } }
	public string runAnimation { get { return runAnimationName + runVariation; } }

	public bool isActive
	{
		get { return _isActive; }
		set
		{
			_isActive = value;
			// Deactivating a character also clears its moving flag, so it stops showing the run
			// animation.
			if(!value)
			{
				_isMoving = false;
			}
		}
	}

	protected virtual bool canLoseHP { get { return true; } }
	protected virtual bool catchFirstMovement { get { return false; } }
	protected virtual string hitAnimation { get { return hitAnimationName; } }

	void Awake()
	{
		// States must exist before LoadStats, because CacheStatValues reads their modifiers.
		characterStates = new CharacterStates();
		OnAwake();
		LoadStats();
		// Enemies register with GameData here, and OnOnDestroy removes them again.
		if(this is EpicEnemy && GameData.instance != null)
		{
			GameData.instance.AddEnemy(this);
		}
	}

	void Start()
	{
		isActive = startAsActive;
		// A character that starts inactive and should not be seen has every renderer under it
		// hidden.
		if(!isActive && !visibleWhenInactive)
		{
			SetVisible(false, true);
		}
		OnStart();
		_started = true;
	}

	void OnCollisionEnter(Collision collision)
	{
		Entity entity = collision.collider.GetComponent<Entity>();
		if(entity != null)
		{
			OnHitEntity(entity);
		}
	}

	protected override void OnOnDestroy()
	{
		base.OnOnDestroy();
		if(GameData.instance != null)
		{
			GameData.instance.ForgetEnemy(this);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// Stats are recached only on frames when a state was added, removed or expired.
		if(characterStates.Update(Time.deltaTime))
		{
			CacheStatValues();
		}
		if(isDead)
		{
			return;
		}
		BaseControls currentControls = controls;
		Vector2 input = currentControls != null ? currentControls.GetMovementVector() : Vector2.zero;
		// This check comes before the inactive return, so Moved is called on the first non-zero
		// input even while the character is inactive.
		if(catchFirstMovement && !firstMovementCaught && input.sqrMagnitude > 0f)
		{
			Moved();
		}
		if(!isActive)
		{
			// While inactive, the character gets a zero move and the controls get InactiveUpdate.
			// There is no facing or animation update.
			if(controller != null && controller.enabled)
			{
				controller.SimpleMove(Vector3.zero);
			}
			if(currentControls != null)
			{
				currentControls.InactiveUpdate();
			}
			return;
		}
		Vector3 direction = new Vector3(input.x, 0f, input.y);
		Vector3 movement = Vector3.zero;
		bool pushed = Time.time < pushEndTime;
		// A push replaces input until pushEndTime. A stun blocks input movement but not a push.
		// For example, speed 4 with a multiplier of 1.5 and a full stick gives a movement of 6
		// units.
		if(pushed)
		{
			movement = pushVelocity;
		}
		else if(canMove && !stopped && !immobile && Time.time >= stunEndTime)
		{
			movement = direction * speed * GetStatAsFloat("Movement Speed Multiplier", 1f);
		}
		// Being pushed does not count as moving, so the idle clip plays during a push.
		_isMoving = !pushed && movement.sqrMagnitude > 0f;
		RigidbodyController currentController = controller;
		if(currentController != null && currentController.enabled)
		{
			currentController.SimpleMove(movement);
			if(_isMoving)
			{
				// Movement is non-zero only when the direction is non-zero, so the look rotation
				// always has a valid direction.
				currentController.SetLookRotation(Quaternion.LookRotation(direction));
			}
			else if(currentControls != null && currentControls.HasAlternativeLookDirection())
			{
				Vector3 look = currentControls.GetAlternativeLookDirection();
				look.y = 0f;
				if(look.sqrMagnitude > 0f)
				{
					currentController.SetLookRotation(Quaternion.LookRotation(look));
				}
			}
		}
		UpdateBackgroundAnimation();
	}

	void UpdateBackgroundAnimation()
	{
		Animation anim = animation;
		// The background animation waits while the character attacks, or while the clip last
		// started by PlayAnimation is still playing, so hit and effect clips are not crossfaded
		// away.
		if(anim == null || isAttacking || (!string.IsNullOrEmpty(currentAnimation) && anim.IsPlaying(currentAnimation)))
		{
			return;
		}
		string animationName = isMoving ? runAnimation : idleAnimation;
		if(string.IsNullOrEmpty(animationName) || anim[animationName] == null)
		{
			return;
		}
		// The speed comes from GetAnimationSpeed, which by default returns the clip's current
		// speed, so subclasses can change it.
		anim[animationName].speed = GetAnimationSpeed(animationName);
		anim.CrossFade(animationName, backgroundCrossFadeLength);
	}

	protected virtual float GetAnimationSpeed(string animationName)
	{
		return animation[animationName].speed;
	}

	public override float GetStatAsFloat(string stat, float defaultValue)
	{
		bool found = HasStat(stat);
		// A base stat that is absent counts as 0 when items supply the stat. For example, base
		// Attack 10, a sword with +5 and a modifier of 1.2 give 18.
		float value = found ? base.GetStatAsFloat(stat, defaultValue) : 0f;
		Inventory inventory = myInventory;
		if(inventory != null)
		{
			foreach(Item item in inventory.GetAllEquippedItems())
			{
				if(item != null && item.HasStat(stat))
				{
					value += item.GetStatAsFloat(stat);
					found = true;
				}
			}
		}
		if(!found)
		{
			// When neither the base stat nor any item has the stat, the default is used, and it is
			// still multiplied by the state modifier.
			value = defaultValue;
		}
		return value * characterStates.GetModifier(stat);
	}

	protected virtual void CacheStatValues()
	{
		sizeCached = false;
		speed = GetStatAsFloat("Movement Speed");
		// After a drop in maximum hitpoints, current hitpoints are clamped down to the new
		// maximum.
		UpdateMaxHitpoints();
		SendMessage("OnCacheStatValues", SendMessageOptions.DontRequireReceiver);
	}

	public void UpdateMaxHitpoints()
	{
		if(hitpoints > maxHitpoints)
		{
			hitpoints = maxHitpoints;
		}
	}

	protected virtual void LoadStats()
	{
		if(myInventory != null)
		{
			// Item names saved in the Items stat are parsed and loaded into the inventory before
			// any stats are cached.
			myInventory.Load(StringTools.ParseCommaSeparatedList(GetStat("Items")));
			SendMessage("InventoryLoaded", SendMessageOptions.DontRequireReceiver);
			SendMessage("OnInventoryLoaded", SendMessageOptions.DontRequireReceiver);
		}
		// A character with no saved current hitpoints starts at full health.
		if(!HasStat("Current Hitpoints"))
		{
			hitpoints = maxHitpoints;
		}
		CacheStatValues();
		SendMessage("OnStatsLoaded", SendMessageOptions.DontRequireReceiver);
	}

	protected virtual void SaveStats()
	{
		if(myInventory != null)
		{
			List<string> names = new List<string>();
			foreach(Item item in myInventory.GetAllEquippedItems())
			{
				if(item != null)
				{
					names.Add(item.name);
				}
			}
			// The equipped item names are joined with ", ", and LoadStats reads them back through
			// ParseCommaSeparatedList.
			SetStat("Items", string.Join(", ", names.ToArray()));
		}
	}

	public SerializableDictionary<string, string> GetSaveData()
	{
		// Saving stats first makes the Items stat match the current equipment before the copy is
		// taken.
		SaveStats();
		SerializableDictionary<string, string> values = new SerializableDictionary<string, string>();
		foreach(KeyValuePair<string, string> stat in data.stats)
		{
			values[stat.Key] = stat.Value;
		}
		return values;
	}

	public void Load(SerializableDictionary<string, string> values)
	{
		// All stats are replaced, then LoadStats rebuilds the inventory, fills in hitpoints and
		// recaches the stats.
		data.SetAll(values);
		LoadStats();
	}

	public void ReduceHP(int amount)
	{
		if(isDead || !canLoseHP)
		{
			return;
		}
		// Hitpoints stop at 0. For example, 5 hitpoints and a hit of 8 leave 0, ChangedHP still
		// receives -8, and the character dies.
		hitpoints = Mathf.Max(0, hitpoints - amount);
		ChangedHP(-amount);
		if(hitpoints <= 0)
		{
			Die();
		}
	}

	public void RecoverHP(int amount)
	{
		if(isDead)
		{
			return;
		}
		// Recovery stops at the maximum, and ChangedHP receives the requested amount, not the
		// amount actually gained.
		hitpoints = Mathf.Min(maxHitpoints, hitpoints + amount);
		ChangedHP(amount);
	}

	void ChangedHP(int amount)
	{
		OnChangedHP(amount);
		if(isPlayerCharacter && UIBase.instance != null)
		{
			UIBase.instance.UpdatePlayerHitpoints();
		}
	}

	protected virtual void OnChangedHP(int amount)
	{
	}

	public void Die(bool disappear = false)
	{
		// The isDead guard makes later calls do nothing, so OnKilled and the removal from GameData
		// run only once.
		if(isDead)
		{
			return;
		}
		_isDead = true;
		_isMoving = false;
		hitpoints = 0;
		if(controller != null)
		{
			controller.SimpleMove(Vector3.zero);
		}
		// The delay is the length of the hit clip. It times the player's destruction and, with
		// disappear set, the hiding of the character.
		float delay = OnKilled();
		if(GameData.instance != null)
		{
			GameData.instance.RemoveEnemy(this);
		}
		if(isPlayerCharacter)
		{
			Destroy(gameObject, delay);
		}
		if(disappear)
		{
			// A coroutine needs an object that is active in the hierarchy, so an inactive
			// character, or one with no delay, is hidden at once.
			if(delay > 0f && gameObject.activeInHierarchy)
			{
				StartCoroutine(DisappearAfter(delay));
			}
			else
			{
				SetVisible(false, true);
			}
		}
	}

	IEnumerator DisappearAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		SetVisible(false, true);
	}

	protected virtual float OnKilled()
	{
		// Once unhittable, the character is no longer targetable, so Entity.Hit ignores any
		// further hits.
		SetHittable(false);
		Animation anim = animation;
		return anim != null && anim[hitAnimation] != null ? anim[hitAnimation].length : 0f;
	}

	protected override void HandleHit(Entity attacker)
	{
		base.HandleHit(attacker);
		GameCharacter character = attacker as GameCharacter;
		// Only GameCharacter attackers count, and only while OnHit agrees, which by default means
		// this character is active. The push and stun values come from the attacker's stats.
		if(character != null && OnHit(character))
		{
			if(controls != null)
			{
				controls.WasHit(character);
			}
			HitTaken(hitDifference, character.GetStatAsFloat("Push Speed", 0f), character.GetStatAsFloat("Push Time", 0f), character.GetStatAsFloat("Stun Time", 0f));
		}
	}

	protected virtual bool OnHit(GameCharacter attacker)
	{
		return isActive;
	}

	public virtual void HitTaken(Vector3 difference, float pushSpeed, float pushTime, float stunTime, bool ignoreResist = false)
	{
		if(!ignoreResist)
		{
			// Weight divides the push speed: a speed of 10 against a weight of 2 pushes at 5.
			pushSpeed /= GetStatAsFloat("Weight", 1f);
		}
		Push(difference, pushSpeed, pushTime);
		Stun(stunTime);
		PlayHitAnimation();
	}

	public void Push(Vector3 difference, float pushSpeed, float pushTime)
	{
		difference.y = 0f;
		// A push with no speed, no time or no horizontal direction is ignored. Otherwise it
		// replaces any earlier push.
		if(pushSpeed <= 0f || pushTime <= 0f || difference.sqrMagnitude == 0f)
		{
			return;
		}
		pushVelocity = difference.normalized * pushSpeed;
		pushEndTime = Time.time + pushTime;
	}

	public void Stun(float stunTime)
	{
		// A stun only extends: the later of the two end times is kept, so a short stun never cuts
		// a longer one short.
		stunEndTime = Mathf.Max(stunEndTime, Time.time + stunTime);
	}

	public void Stop(bool stop)
	{
		stopped = stop;
		if(stop)
		{
			_isMoving = false;
			if(controller != null)
			{
				controller.SimpleMove(Vector3.zero);
			}
		}
	}

	protected virtual void Moved()
	{
		firstMovementCaught = true;
	}

	public void PlayHitAnimation(float crossFadeLength = -1f)
	{
		PlayAnimation(hitAnimation, crossFadeLength < 0f ? hitCrossFadeLength : crossFadeLength);
	}

	public void PlayAnimation(string animationName, float crossFadeLength)
	{
		Animation anim = animation;
		if(anim == null || string.IsNullOrEmpty(animationName) || anim[animationName] == null)
		{
			return;
		}
		currentAnimation = animationName;
		// Rewinding first restarts the clip even if it is already playing. Recording
		// currentAnimation holds off the background animation until the clip ends.
		anim.Rewind(animationName);
		anim.CrossFade(animationName, crossFadeLength);
	}

	public void SetIdleAnimationVariation(string variation)
	{
		idleVariation = variation;
	}

	public void SetRunAnimationVariation(string variation)
	{
		runVariation = variation;
	}

	public void SetTexture(Texture texture)
	{
		skinnedMeshRenderer.material.mainTexture = texture;
	}

	public void Activate(float delay = 0f)
	{
		if(delay > 0f)
		{
			// A delayed activation waits in a coroutine and then calls this method again with no
			// delay.
			StartCoroutine(ActivateAfter(delay));
			return;
		}
		isActive = true;
		if(controller != null)
		{
			controller.enabled = true;
		}
		if(!visible)
		{
			SetVisible(true, true);
		}
	}

	IEnumerator ActivateAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		Activate();
	}

	public virtual void SetVisible(bool visible, bool recursive)
	{
		_visible = visible;
		// Recursive mode toggles every renderer under the character; otherwise only the skinned
		// mesh renderer changes.
		if(recursive)
		{
			foreach(Renderer r in myTransform.FindComponents<Renderer>())
			{
				r.enabled = visible;
			}
		}
		else if(skinnedMeshRenderer != null)
		{
			skinnedMeshRenderer.enabled = visible;
		}
	}

	public void SetControls(BaseControls newControls)
	{
		// The old controls are disabled and the new ones enabled. The attack component is
		// refreshed because it keeps its own reference to the controls.
		if(_controls != null && _controls != newControls)
		{
			_controls.enabled = false;
		}
		_controls = newControls;
		if(newControls != null)
		{
			newControls.enabled = true;
		}
		if(baseAttack != null)
		{
			baseAttack.RefreshControls();
		}
	}

	public virtual void OnAttack(int attackIndex)
	{
	}

	protected virtual void OnHitEntity(Entity entity)
	{
	}

	public virtual void ItemEquipped(Item item)
	{
		CacheStatValues();
	}

	public virtual void ItemUnequipped(Item item)
	{
		CacheStatValues();
	}

	public virtual void Reclaim(Item item)
	{
		item.transform.parent = myTransform;
		item.gameObject.SetActive(true);
	}

	public Item GetWeapon()
	{
		return myInventory != null ? myInventory.GetEquippedWeapon() : null;
	}

	public void AwardXP(int xp)
	{
		AddIntStat("Experience", xp);
		if(HasStat("Experience Per Level"))
		{
			// Level is experience divided by experience per level, plus one, using integer
			// division. For example, 250 experience at 100 per level gives level 3. Level is only
			// ever raised, and LevelGained runs once even when several levels are gained at the
			// same time.
			int level = GetStatAsInt("Experience") / GetStatAsInt("Experience Per Level") + 1;
			if(level > GetStatAsInt("Level", 1))
			{
				SetStat("Level", level.ToString());
				LevelGained();
			}
		}
	}

	protected virtual void LevelGained()
	{
		CacheStatValues();
	}

	public Vector3 GetDifferenceTo(Vector3 position, bool flatten = true)
	{
		Vector3 difference = position - cachedPosition;
		if(flatten)
		{
			difference.y = 0f;
		}
		return difference;
	}

	public float GetSqrDistanceTo(Vector3 position)
	{
		return GetDifferenceTo(position).sqrMagnitude;
	}

	public float GetSqrDistanceTo(Vector2 position)
	{
		// This overload compares positions on the ground plane, using x and z.
		return (new Vector2(cachedPosition.x, cachedPosition.z) - position).sqrMagnitude;
	}

	public bool IsWithinRange(Entity target, float range)
	{
		if(target == null)
		{
			return false;
		}
		GameCharacter character = target as GameCharacter;
		float targetSize = character != null ? character.size : target.GetStatAsFloat("Size", 0f);
		// Range is measured between the edges of the two characters: the distance minus both
		// sizes. For example, a distance of 5 with sizes 1 and 1.5 leaves 2.5, which is within a
		// range of 3.
		return GetDifferenceTo(target.cachedPosition).magnitude - size - targetSize <= range;
	}
}
