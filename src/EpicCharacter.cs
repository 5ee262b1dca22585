/*
 * A game character that adds settings-dependent stats, equipment tier queries, blocking and bomb
 * damage to its base character class. Stat reads prefer a "-casual" variant when casual mode is
 * on, and those stats drive damage, block chance and movement speed. Character attacks pass
 * through OnHit, which checks immunity, then a facing test, then a random block before rolling
 * damage; bomb hits pass through HandleHit instead. Equipping or unequipping refreshes the
 * attack's weapon, and OnKilled disables collision and the move sound before the base class runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EpicCharacter : GameCharacter {
		public bool ignoreBombs;
    public string blockAnimationName = "block";		///< The name of the animation enqueued when a block succeeds
    public string blockAnimationRoot = "Bip01 L UpperArm";
    public float blockCrossFadeLength = 0.02f;		///< Cross-fade length between current animation and blocking animation
    public string deathAnimationName = "death";
		public string moveSound;
		public string blockSoundName = "Block";
		public float maximumWalkAnimationSpeed = 1f;
		public float minimumWalkAnimationSpeed = 0.5f;
    public bool canBeDamagedByCharacters = true;
    protected int lastDamage;
    protected virtual bool vulnerable { get { return true; } }
    protected override string hitAnimation
    {
        get {
			// Once hitpoints reach zero or below, the death animation plays in place of the hit
			// animation.
			return hitpoints > 0 ? hitAnimationName : deathAnimationName;
        }
    }
		private float movementSpeed;
    private GameObject shadowPlane;

    /// <summary>
    /// For example, "Knight" loads the prefab at "Prefabs/Characters/Knight".
    /// </summary>
    public static EpicCharacter LoadCharacter(string name) {
      return ((GameObject)Resources.Load("Prefabs/Characters/" + name, typeof(GameObject))).GetComponent<EpicCharacter>();
    }

		public override float GetStatAsFloat(string stat) {
			// "Max Damage-casual" replaces "Max Damage" only when casual mode is on and the
			// character defines that stat; otherwise the plain stat is read.
			string alt = stat + "-casual";
			if(EpicSettings.casual && HasStat(alt)) {
				return base.GetStatAsFloat(alt);
			}
			return base.GetStatAsFloat(stat);
		}

		public override int GetStatAsInt(string stat) {
			string alt = stat + "-casual";
			if(EpicSettings.casual && HasStat(alt)) {
				return base.GetStatAsInt(alt);
			}
			return base.GetStatAsInt(stat);
		}

		public override void OnAttack(int attackIndex) {
	    if(myInventory != null) {
	      EpicItem item = (EpicItem)myInventory.GetEquippedWeapon();
	      if(item != null) {
	        item.Used(attackIndex);
	      }
	    }
	  }

		public int GetLowestTier() {
			// The value starts at 4 and drops to each lower equipped tier, while an empty slot
			// sets it to 1; myInventory must not be null.
			int lowest = 4;
			foreach (ItemSlot slot in Enum.GetValues(typeof(ItemSlot))) {
				EpicItem item = myInventory.GetEquipped(slot) as EpicItem;
				if(item == null) {
					lowest = 1;
				} else if(item.tier < lowest) {
					lowest = item.tier;
				}
			}
			return lowest;
		}

		public ItemSlot[] GetUpgradeableItemSlots(int maxTier = 4) {
			List<ItemSlot> slots = new List<ItemSlot>();
			foreach (ItemSlot slot in Enum.GetValues(typeof(ItemSlot))) {
				EpicItem item = myInventory.GetEquipped(slot) as EpicItem;
				
				// An empty slot counts as tier 0 and an empty weapon slot as tier 1, so with
				// maxTier 4 an empty weapon slot is listed and a tier-4 armor is not.
				int tier = 0;
				if(item != null) {
					tier = item.tier;
				} else if(slot == ItemSlot.Weapon) {
					tier = 1;
				}
				
				if(tier < maxTier) {
					slots.Add(slot);
				}
			}
			return slots.ToArray();
		}

    protected override void OnAwake() {
      base.OnAwake();

			if(!string.IsNullOrEmpty(blockAnimationName)) {
				// The block animation then affects only the bones under blockAnimationRoot, so it
				// can blend over movement.
				animation[blockAnimationName].AddMixingTransform(transform.FindByName(blockAnimationRoot));
	    }

      Transform shadowTransform = transform.FindByName("shadowplane");

      // The shadow plane is optional; SetVisible toggles its renderer.
      if(shadowTransform != null) { shadowPlane = shadowTransform.gameObject; }
    }

    public override void ItemEquipped(Item item) {
      base.ItemEquipped(item);

      if(baseAttack != null) {
        ((EpicAttack)baseAttack).RefreshEquippedWeapon();
      }
    }

    public override void ItemUnequipped(Item item) {
      base.ItemUnequipped(item);

      if(baseAttack != null) {
        ((EpicAttack)baseAttack).RefreshEquippedWeapon();
      }
    }

    public override void SetVisible(bool visible, bool recursive) {
      base.SetVisible(visible, recursive);

      if(shadowPlane != null) {shadowPlane.renderer.enabled = visible;}
    }

    protected override void OnStart() {
      base.OnStart();

			if(!string.IsNullOrEmpty(moveSound)) {
				// The move sound starts here and is stopped with audio.Stop in OnKilled.
				SoundManager.PlaySound(gameObject, moveSound, true, 0f);
	    }
    }

    protected override void OnUpdate() {
      base.OnUpdate();
    }

    protected override void HandleHit(Entity attacker) {
      // A dead character ignores hits completely, including the base handling.
      if(isDead) return;
      base.HandleHit(attacker);

      // If hit by a bomb, and we can be damaged by bombs, and we're vulnerable, damage ourselves.
      if(!ignoreBombs && attacker is EpicBomb && vulnerable) {
        EpicBomb bomb = (EpicBomb)attacker;

        if(bomb.useProportionalDamage) {
					EpicData.EnvironmentalDamage(this, bomb.proportionalDamage, bomb.casualProportionalDamage);
        } else {
          ReduceHP(EpicSettings.casual ? bomb.fixedDamageCasual : bomb.fixedDamage);
        }

        // The push direction points from the bomb toward this character, so the push moves it
        // away.
        Push(cachedPosition - attacker.cachedPosition, bomb.pushSpeed, bomb.pushTime);
        Stun(bomb.stunTime);

        // StartCoroutine fails on an inactive GameObject, so the flash is skipped in that case.
        if(gameObject.activeInHierarchy){
          StartCoroutine(EpicEffects.FlashMaterial(skinnedMeshRenderer.material, Globals.GetHitEffectDuration()));
        }
      }
    }
		
		void OnDrawGizmos() {
			// This is an editor aid: it outlines the tile under the character's rounded x and z
			// position.
			Point tpt = new Point(Mathf.RoundToInt(cachedPosition.x), Mathf.RoundToInt(cachedPosition.z));
			if(RandomTilemap.instance != null) {
				GameObject tile = RandomTilemap.instance.GetTile(tpt);
				if(tile != null) {
					Gizmos.DrawWireCube(tile.transform.position + Vector3.up * 0.5f, Vector3.one);
				}
			}
		}

		public bool anyUseHitting {
			// These are the same conditions OnHit checks before it considers a block.
			get { return vulnerable && canBeDamagedByCharacters && isActive; }
		}
		
  	protected override bool OnHit(GameCharacter attacker) {
	    if(!isActive) return false;
	    
			if(!vulnerable || !canBeDamagedByCharacters) {
				UIBase.instance.ShowFloater("Immune", this, "immune");
	      return false;
	    }

      // If attacked from the side given by the "Vulnerable Side" stat, force the block
      bool block = false;

      if(HasStat("Vulnerable Side")) {
        // The dot product of the two horizontal forward vectors is 1 when both face the same way
        // (attacker behind) and -1 face to face; with a stat of 0.5, a rear attack gives 1 > 0.5,
        // so the block roll is skipped and damage applies.
        float dp = GetStatAsFloat("Vulnerable Side", 0f);
        Vector2 a = new Vector2(myTransform.forward.x, myTransform.forward.z);
        Vector2 b = new Vector2(attacker.transform.forward.x, attacker.transform.forward.z);
        if(Vector2.Dot(a, b) > dp) {
          block = true;
        }
      }

      // If not force-blocked...
      if(!block) {
        // ... chance to block
        // Also, can't block special attacks
        if(UnityEngine.Random.value < GetStatAsFloat("Block Skill", 0f) && !attacker.HasStat("Special Attack")) {
					SoundManager.PlaySound(gameObject, blockSoundName, false, 0f);
					animation.CrossFade(blockAnimationName, blockCrossFadeLength);

          if(myInventory != null) {
            // A successful block counts as a use of the equipped armor, with index 0.
            EpicItem item = (EpicItem)myInventory.GetEquipped(ItemSlot.Armor);
            if(item != null) {
              item.Used(0);
            }
          }

					UIBase.instance.ShowFloater("Block", this, "block");
          return false;
        }
      }
      // Damage is rolled from the attacker's own stats, and the cast expects an EpicCharacter
      // attacker. In turbo, damage from enemies doubles, for example 7 to 14.
      lastDamage = ((EpicCharacter)attacker).GetDamage();
			if(EpicDebugger.instance.turbo && attacker.enemy) {
				lastDamage *= 2;
			}
		  ReduceHP(lastDamage);
      (attacker as EpicCharacter).DealtDamage(lastDamage);
      return true;
    }
    
    protected virtual void DealtDamage(int damage) {
    }
    
    public override void HitTaken(Vector3 difference, float pushSpeed, float pushTime, float stunTime, bool ignoreResist = false) {
      base.HitTaken (difference, pushSpeed, pushTime, stunTime, ignoreResist);

      StartCoroutine(EpicEffects.FlashMaterial(skinnedMeshRenderer.material, Globals.GetHitEffectDuration()));
    }
		
		public int GetDamage() {
			// Unity's integer Random.Range excludes its upper bound, so the +1 makes Max
			// inclusive: Min 3 and Max 5 yield 3, 4 or 5.
			return UnityEngine.Random.Range(GetStatAsInt("Min Damage"), GetStatAsInt("Max Damage") + 1);
		}

    protected override float OnKilled() {
      // Turning off the collider and making the rigidbody kinematic stops the corpse from
      // colliding or being simulated.
      collider.enabled = false;

			if(rigidbody != null) {
				rigidbody.isKinematic = true;
			}
      EffectSequencer sequencer = GetComponent<EffectSequencer>();
      if(sequencer != null) {
        sequencer.SetCurrentPhase(CharacterEvent.OnDie);
      }
			if(!string.IsNullOrEmpty(moveSound)) {
				audio.Stop();
			}
      return base.OnKilled();
    }
		
		protected override void CacheStatValues() {
			if(!string.IsNullOrEmpty(runAnimation)) {
        animation[runAnimation].speed = GetStatAsFloat("Movement Speed", 0f);
			}
			base.CacheStatValues();
			// Turbo scales speed by 1.5, for example 4 to 6, and the result is kept in
			// movementSpeed for GetAnimationSpeed.
			movementSpeed = (GetStatAsFloat("Movement Speed") * (EpicDebugger.instance.turbo ? 1.5f : 1f));
      speed = movementSpeed;
		}

    public virtual void OnPossessedDied() {
    }
		
		protected override float GetAnimationSpeed(string animationName) {
			if(animationName == runAnimation) {
				// Run playback equals movementSpeed times the controller's current speed, clamped:
				// 4 × 0.2 = 0.8 stays within the default 0.5 to 1.
				return Mathf.Clamp(movementSpeed * controller.velocity.magnitude, minimumWalkAnimationSpeed, maximumWalkAnimationSpeed);
			}
			return base.GetAnimationSpeed(animationName);
		}
}
