/*
 * Runs the behaviour of an enemy character: a delayed level start, an optional witch hat, periodic
 * spell casting, death handling and sinking into the ground. OnAwake decides whether a hat is
 * worn, and OnStart then builds it. The hat changes the AI to flee, disables the normal attack and
 * enables casting in OnUpdate. CastSpell loads a spell prefab and keeps castTimeElapsed negative
 * to delay the next cast. OnKilled drops loot, awards achievements, releases a possessing
 * character, checks quest conditions and starts FloatDown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class EpicEnemy : EpicCharacter
{
	public bool underground;
	private bool _levelStarted;

	protected virtual bool boss{
		get { return false; }
	}

	public bool levelStarted {
		get { return _levelStarted; }
	}

	public float startDelay;
	
	public EpicEnemyHat myHat = EpicEnemyHat.None;
	private EpicCharacter possessingCharacter;
	
	public bool useStartRotation;
	public Vector3 startRotation;
	protected EffectSequencer sequencer;

	public bool canHaveHat = true;
	
	public string hatBone = "Jaw_Upper";
	
	public Vector3 hatOffset = Vector3.zero;
	public Vector3 hatRotation = Vector3.zero;
	public Vector3 hatScale = Vector3.one;

	public float HatProbability = 0.2f;
	
	public bool floatDown = true;

	/// <summary>
	/// Without quickStart, Started runs after startDelay seconds. Until then levelStarted is false,
	/// and the enemy attack refuses to attack.
	/// </summary>
	public virtual void OnLevelStarted(bool quickStart = false) {
		if(quickStart){
			Started();
		} else {
			Invoke("Started", startDelay);
		}
	}

	private void Started() {
		_levelStarted = true;
		// "(Clone)" is removed so that instantiated copies are recorded under their prefab's name.
		// Nothing is recorded while a boss exists or for bosses.
		if(!boss && !EpicBoss.exists && !ThroneRoomData.RecordAchievementProgress("EnemiesMet", name.Replace("(Clone)", string.Empty))){

		}
	}

	protected override void OnStart() {
		base.OnStart();
		if (useStartRotation) {
			myTransform.rotation = Quaternion.Euler(startRotation);
		}
		
		InitializeHat();
	}

	void InventoryLoaded() {
		// A witch whose inventory has a weapon equipped gets the derp wand equipped in its place.
		if(myHat == EpicEnemyHat.Witch){
			if(myInventory.GetEquipped(ItemSlot.Weapon) != null){
				myInventory.Equip(myInventory.AddPrefab(Item.Load("epic_derp_wand")));
			}
		}
	}

	protected void InitializeHat(){
		string prefabName = null;
		
		// Only Witch has a case here, so any other hat value leaves prefabName null and no hat is
		// created.
		switch(myHat){
		case EpicEnemyHat.Witch:
			var ai = controls as SteeringAIControl;
			if(ai != null){
				ai.steeringMode = SteeringMode.FleeUnderGaze;
				ai.lookAtPlayerWhenIdle = false;
			}
			if(baseAttack != null){
				baseAttack.enabled = false;
			}
			prefabName = "Prefabs/Objects/epic_witch_hat";
			if(myInventory != null && myInventory.GetEquipped(ItemSlot.Weapon) != null){
				myInventory.Equip(myInventory.AddPrefab(Item.Load("epic_derp_wand")));
			}
			break;
		}
		
		if(prefabName != null){
			var hat = (GameObject)Instantiate(Resources.Load(prefabName));
			// The hat is parented to the bone found by hatBone. It copies the body mesh's
			// visibility so it does not show on a hidden enemy.
			hat.transform.parent = transform.FindByName(hatBone);
			hat.transform.localPosition = hatOffset;
			hat.transform.localRotation = Quaternion.Euler(hatRotation);
			hat.transform.localScale = hatScale;
			hat.renderer.enabled = skinnedMeshRenderer.enabled;
		}
	}
	
	protected override bool OnHit(GameCharacter attacker) {
		// Only when the base class accepts the hit does the enemy spill one item's worth of loot
		// and interrupt any attack in progress.
		if(base.OnHit(attacker)){
			var explodeItems = GetComponent<ExplodeItems>();
			if(explodeItems != null){
				var numberOfItemsToExplode = 1;
				explodeItems.Explode(explodeItems.GetAmount(numberOfItemsToExplode), false);
			}
			var attack = GetComponent<EpicAttack>();
			if(attack != null){
				attack.Interrupted();
			}
			return true;
		}
		return false;
	}
	
	public void Possess(EpicCharacter possessingCharacter) {
		// The possessing character travels as a child of this enemy until OnKilled releases it.
		possessingCharacter.transform.parent = transform;
		this.possessingCharacter = possessingCharacter;
	}
	
	protected override float OnKilled() {
		var explodeItems = GetComponent<ExplodeItems>();
		CurrentGameData.instance.enemiesKilledInPreviousLevel = true;
		if(spellCastingEffect != null){
			Destroy(spellCastingEffect);
		}
		if(immobile){
			// Immobile enemies occupy a spawn tile that must be released when they die.
			RandomTilemap.instance.FreeSpawnTile(this);
		}
		// The name checks are independent, so one name containing several of these words advances
		// several achievements.
		if(name.ToLower().Contains("blockold")){
			SocialWrapper.AdvanceAchievement("DW_EPIC_ADVENTURE_BLOCKOLDS");
		}
		if(name.ToLower().Contains("derp")){
			SocialWrapper.AdvanceAchievement("DW_EPIC_ADVENTURE_DERPS");
		}
		if(name.ToLower().Contains("tentacle")){
			SocialWrapper.AdvanceAchievement("DW_EPIC_ADVENTURE_TENTACLES");
		}
		if(name.ToLower().Contains("jelly")){
			SocialWrapper.AdvanceAchievement("DW_EPIC_ADVENTURE_JELLIES");
		}
		if(explodeItems != null){
			// Ordinary enemies drop their "Treasure" stat worth of items, 1 by default. While a
			// boss is involved they only drop a carried item, and not when they died by falling.
			if(!boss && !EpicBoss.exists){
				explodeItems.Explode(GetStatAsInt("Treasure", 1));
			} else if(explodeItems.HasCarriedItem() && !deadByDropping) {
				explodeItems.DropCarriedItem();
			}
		}
		if(possessingCharacter != null){
			// The possessing character is moved back under the tilemap, reactivated and told that
			// its host died.
			possessingCharacter.transform.parent = RandomTilemap.instance.transform;
			possessingCharacter.gameObject.SetActive(true);
			possessingCharacter.OnPossessedDied();
		}
		EpicData.epicInstance.CheckQuestConditions();
		
		// The sinking runs as a coroutine in parallel, and base.OnKilled still supplies the return
		// value.
		if(floatDown) {
			StartCoroutine(FloatDown());
		}
		return base.OnKilled();
	}

	public virtual void Disappear(bool completely, bool runEvents = true){
		if(isDead){
			return;
		}
		if(runEvents){
			sequencer.SetCurrentPhase(CharacterEvent.Disappear);
		}
		SetHittable(false);
		// Only a complete disappearance moves the object to the underground layers; Appear moves
		// it back. Both do nothing on a dead enemy.
		if(completely){
			gameObject.ChangeLayersRecursively("Characters", "UndergroundCharacters");
		}
	}

	public void Appear(){
		if(isDead){
			return;
		}
		sequencer.SetCurrentPhase(CharacterEvent.Reappear);
		SetHittable(true);
		gameObject.ChangeLayersRecursively("UndergroundCharacters", "Characters");
	}

	public virtual void LoadProperties(LevelProperties levelProperties){

	}

	public virtual void SaveProperties(LevelProperties levelProperties){

	}

	protected override void OnAwake() {
		base.OnAwake();
		if(canHaveHat){
			// && binds tighter than ||, so either the random roll succeeds, or debugging is on
			// with alwaysHaveHats. For example, HatProbability 0.2 gives a hat to about one enemy
			// in five.
			if(Random.value < HatProbability || EpicDebugger.debug && EpicDebugger.instance.alwaysHaveHats) {
				myHat = EpicEnemyHat.Witch;
			}
		}
		sequencer = GetComponent<EffectSequencer>();
		
	}

	/// <summary>
	/// After a wait, the body eases down by decayDistance. t grows by deltaTime times decaySpeed,
	/// so the descent takes about 1/decaySpeed seconds, for example 2 seconds at 0.5.
	/// </summary>
	protected IEnumerator FloatDown() {
		yield return new WaitForSeconds(EpicData.epicInstance.waitBeforeDecay);
		float startY = cachedPosition.y;
		float endY = startY - EpicData.epicInstance.decayDistance;
		Vector3 pos = cachedPosition;
		float t = 0;
		while(t < 1) {
			pos.y = Interpolation.EaseIn(startY, endY, t);
			transform.position = pos;
			yield return null;
			t += Time.deltaTime * EpicData.epicInstance.decaySpeed;
		}
	}
	
	public Vector3 spellCastingEffectOffset = Vector3.zero;
	private float castTimeElapsed;
	public float castInterval = 5;
	public float castProbability = 0.75f;
	public float castSpeed = 0.3f;
	public float castTime = 1.85f;
	public string[] spells = new string[]{"_fireball"};

	public string[] castOrder;
	private int lastSpellIndex;

	/// <summary>
	/// Set when the enemy falls below y = -3, so OnKilled does not drop the carried item that was
	/// already returned.
	/// </summary>
	private bool deadByDropping;
	public string castingSound = "cast-spell";
	protected GameObject spellCastingEffect;
	
	public GameObject spellCastingEffectPrefab;
	
	protected override void OnUpdate() {
		base.OnUpdate();

		Vector3 position = myTransform.position;
		// Falling below this height returns any carried object and kills the enemy without the
		// usual hit.
		if(position.y < -3){
			deadByDropping = true;
			var objectCarrier = GetComponent<ObjectCarrier>();
			if(objectCarrier != null){
				objectCarrier.ReturnItem();
			}
			Die(false);
		}

		// Casting only advances while the enemy is visible.
		if (visible) {
			switch (myHat) {
				case EpicEnemyHat.Witch:
					castTimeElapsed += Time.deltaTime;
						// Each interval there is a castProbability chance to cast; a fireball's
						// cast sets the timer to minus its wait, and after a cast the timer starts
						// at minus the spell duration, pushing the next cast back.
						if(castTimeElapsed > castInterval) {
						castTimeElapsed = 0;
						if(Random.value < castProbability) {
							StartCoroutine(CastSpell());
						}
					}
					break;
			}
		}
	}

	IEnumerator CastSpell(){
		var target = GameData.instance.GetPlayer();
		if(target == null){
			yield break;
		}
		
		string prefabName = "Prefabs/Objects/epic_spell";

		// castOrder cycles through its spells in order. Otherwise a spell is picked at random from
		// spells. The suffix is appended to the path, as in "Prefabs/Objects/epic_spell" +
		// "_fireball".
		if(castOrder != null && castOrder.Length > 0){
			prefabName += castOrder[lastSpellIndex];
			lastSpellIndex++;
			if(lastSpellIndex == castOrder.Length){
				lastSpellIndex = 0;
			}
		} else {
			prefabName += spells[Random.Range(0, spells.Length)];
		}
		if(animation[baseAttack.attackAnimationName] != null){
			animation[baseAttack.attackAnimationName].speed = castSpeed;
		}
		var isFireball = prefabName.Contains("fireball");
		if(isFireball && spellCastingEffectPrefab != null){
			// The casting effect is created once and then reused by replaying its particle
			// systems.
			if(spellCastingEffect == null){
				spellCastingEffect = (GameObject)Instantiate(spellCastingEffectPrefab);
				spellCastingEffect.transform.parent = myTransform;
				spellCastingEffect.transform.localPosition = spellCastingEffectOffset;
			} else {
				foreach(var ps in spellCastingEffect.transform.FindComponents<ParticleSystem>()){
					ps.Play();
				}
			}
		}
		if(isFireball){
			SoundManager.PlaySound(gameObject, castingSound);
			baseAttack.PlayAttackAnimation();
		}

		// The AI is idled and the enemy turned flat toward the player, with y zeroed, so the spell
		// is aimed along the ground.
		var ai = GetComponent<SteeringAIControl>();
		if(ai != null){
			ai.Idle();
		}

		var difference = (target.transform.position - transform.position).normalized;
		difference.y = 0;
		controller.SetLookRotation(Quaternion.LookRotation(difference));
		(baseAttack as EpicAttack).ClearInterrupted();

		if(isFireball){
			// For a fireball the wait is the slowed animation length times castTime. A 1 s
			// animation at castSpeed 0.3 and castTime 1.85 gives 1 / 0.3 * 1.85, about 6.17 s. The
			// timer is held at minus that value, so no new cast starts meanwhile. Other spells
			// skip this wait.
			castTimeElapsed = -(animation[baseAttack.attackAnimationName].length / castSpeed) * castTime;
			yield return new WaitForSeconds(-castTimeElapsed);
		}
		// The spell is spawned half a unit up only if the attack was not interrupted and the
		// caster is alive. Otherwise the interrupt flag is cleared for the next cast.
		if(!(baseAttack as EpicAttack).wasInterrupted && !isDead){
			var go = (GameObject)Instantiate(Resources.Load(prefabName), transform.position + Vector3.up / 2, Quaternion.identity);
			var spell = go.GetComponent<EpicSpell>();
			spell.caster = this;
			castTimeElapsed = -spell.duration;
		} else {
			(baseAttack as EpicAttack).ClearInterrupted();
		}
	}
}

public enum EpicEnemyHat
{
	None,
	Witch,
	Mushroom,
}
