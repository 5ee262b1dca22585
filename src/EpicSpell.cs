/*
 * Drives one enemy spell object from spawn to removal, with behavior chosen by its SpellType.
 * Start sets up each kind: mirror images spawn hidden copies and hide the caster, a meteor storm
 * installs a quest handler, a multi-fireball spawns eight fireballs and destroys itself, and heal
 * or fireball pick a target and a heading. Update counts down the timed kinds and restores things
 * when time runs out, or moves the projectile kinds. A projectile ends through Remove, which the
 * trigger handler calls on a hit and Update calls when the target is gone or the spell leaves the
 * arena.
 */
using System;
using UnityEngine;

public class EpicSpell : MonoBehaviour
{
	public enum SpellType
	{
		Heal,
		Fireball,
		MultiFireball,
		MeteorStorm,
		MirrorImage
	}

	public float speed = 1f;

	public float fireballProportionalDamage = 0.3f;

	public float casualFireballProportionalDamage = 0.2f;

	private GameCharacter target;

	public GameObject effect;

	public SpellType type;

	private Vector3 difference;

	public bool proportionalDamage;

	public int fixedDamage = 2;

	public int casualFixedDamage = 1;

	public Vector3 predeterminedDirection;

	public bool usePredeterminedDirection;

	public GameCharacter caster;

	public float duration;

	public string mirrorImageGroup;

	private EpicEnemy[] spawnedEnemies;

	public bool setLookRotation = true;

	public int mirrorImagesCap = 2;

	private bool removed;

	public string hitSound;

	private void Start()
	{
		if (type == SpellType.MirrorImage)
		{
			// Copies fill up to the cap, counting monsters already present beyond one: with
			// mirrorImagesCap 2 and one monster, 2 copies spawn; with three monsters, none do.
			int copies = mirrorImagesCap - (EpicData.epicInstance.monsters - 1);
			if (copies > 0)
			{
				RandomTilemap.instance.SpawnEnemies(GameData.instance.groundHeight, mirrorImageGroup, copies);
				// Kept so that Update can make these same enemies reappear when duration runs out.
				spawnedEnemies = RandomTilemap.instance.GetLastSpawnedEnemies();
				foreach (EpicEnemy e in spawnedEnemies)
				{
					e.Disappear(true);
					e.SetVisible(false, true);
				}
			}
			(caster as EpicEnemy).Disappear(true, true);
		}
		else if (type == SpellType.MeteorStorm)
		{
			EpicData.epicInstance.SetQuestHandler("FallingRocksQuestHandler");
		}
		else if (type == SpellType.MultiFireball)
		{
			// Eight fireballs at 0, 45, ... 315 degrees around the vertical axis, each copying
			// this spell's damage settings and flying in a fixed direction without turning the
			// caster.
			for (int i = 0; i < 360; i += 45)
			{
				GameObject fireball = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/epic_spell_fireball"), caster.transform.position + Vector3.up * 0.5f, Quaternion.identity);
				EpicSpell child = fireball.GetComponent<EpicSpell>();
				child.caster = caster;
				child.usePredeterminedDirection = true;
				child.predeterminedDirection = Quaternion.Euler(0f, i, 0f) * Vector3.forward;
				child.setLookRotation = false;
				child.fixedDamage = fixedDamage;
				child.casualFixedDamage = casualFixedDamage;
				child.proportionalDamage = proportionalDamage;
				child.casualFireballProportionalDamage = casualFireballProportionalDamage;
				child.fireballProportionalDamage = fireballProportionalDamage;
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			if (type == SpellType.Heal)
			{
				// Heal flies to an enemy that EpicData picks from the caster; every other
				// projectile aims at the player.
				target = EpicData.epicInstance.GetRandomEnemy(caster);
			}
			else
			{
				target = GameData.instance.GetPlayer();
			}
			if (target == null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			if (!usePredeterminedDirection)
			{
				// y is zeroed after normalizing, so the heading stays horizontal.
				difference = (target.transform.position - base.transform.position).normalized;
				difference.y = 0f;
			}
			else
			{
				difference = predeterminedDirection;
			}
			if (setLookRotation)
			{
				caster.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.LookRotation(difference));
			}
			// Starts the spell half a unit ahead along its heading.
			base.transform.position += difference * 0.5f;
		}
	}

	private void Update()
	{
		// Once removed, the spell stops moving and timing, and the trigger handler ignores
		// contacts too.
		if (removed)
		{
			return;
		}
		if (type == SpellType.MeteorStorm || type == SpellType.MirrorImage)
		{
			// duration is the remaining lifetime in seconds for the timed kinds; 5 gives about
			// five seconds before cleanup.
			duration -= Time.deltaTime;
			if (duration < 0f)
			{
				if (type == SpellType.MeteorStorm)
				{
					EpicData.epicInstance.RemoveQuestHandler();
				}
				if (type == SpellType.MirrorImage)
				{
					if (spawnedEnemies != null)
					{
						foreach (EpicEnemy epicEnemy in spawnedEnemies)
						{
							// Each copy is reset through OnLevelStarted and shown again, and then
							// the caster reappears as well.
							epicEnemy.OnLevelStarted(true);
							epicEnemy.Appear();
						}
					}
					(caster as EpicEnemy).Appear();
				}
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
		else
		{
			if (target != null && type == SpellType.Heal)
			{
				// Heal re-aims every frame so it follows a moving target; fireballs keep their
				// launch heading.
				difference = (target.transform.position - base.transform.position).normalized;
			}
			if (target == null)
			{
				Remove();
			}
			// Leaving the square that spans -10 to 10 on x or z removes the projectile.
			if (Mathf.Abs(base.transform.position.x) > 10f || Mathf.Abs(base.transform.position.z) > 10f)
			{
				Remove();
			}
			base.transform.Translate(difference * Time.deltaTime * speed);
		}
	}

	private void Remove()
	{
		removed = true;
		// Emission stops and every renderer is hidden at once, but the object lives one more
		// second before it is destroyed.
		base.particleSystem.Stop();
		foreach (Renderer renderer in ExtensionMethods.FindComponents<Renderer>(base.transform))
		{
			renderer.enabled = false;
		}
		UnityEngine.Object.Destroy(base.gameObject, 1f);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (target == null)
		{
			return;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!removed && !(target == null))
		{
			// For non-fireball kinds, a hit counts only when the collider belongs to the target;
			// the effect spawns at the target, and Heal restores 20 HP.
			if (type != SpellType.Fireball && other.GetComponent<GameCharacter>() == target)
			{
				UnityEngine.Object.Instantiate(effect, target.transform.position + Vector3.up * 0.5f, Quaternion.Euler(270f, 0f, 0f));
				if (type == SpellType.Heal)
				{
					target.RecoverHP(20);
				}
				Remove();
			}
			// Fireballs hit the player through this second check.
			if (type == SpellType.Fireball)
			{
				GameCharacter hitCharacter = other.GetComponent<GameCharacter>();
				if (hitCharacter != null)
				{
					if (hitCharacter == target)
					{
						SoundManager.PlaySound(base.gameObject, hitSound, loop: false, 0f);
						UnityEngine.Object.Instantiate(effect, base.transform.position, Quaternion.Euler(270f, 0f, 0f));
						if (proportionalDamage)
						{
							// Proportional damage goes through EpicData.EnvironmentalDamage with
							// the normal and casual fractions; otherwise a fixed amount applies,
							// by default 2, or 1 in casual mode.
							EpicData.EnvironmentalDamage(hitCharacter, fireballProportionalDamage, casualFireballProportionalDamage);
						}
						else
						{
							hitCharacter.ReduceHP((!EpicSettings.casual) ? fixedDamage : casualFixedDamage);
						}
						// Knockback uses the flight heading as its direction.
						target.HitTaken(difference, 0.2f, 0.3f, 0.5f);
						Remove();
					}
				}
				else if (other.name.Contains("frame"))
				{
					SoundManager.PlaySound(base.gameObject, hitSound, loop: false, 0f);
					UnityEngine.Object.Instantiate(effect, base.transform.position, Quaternion.Euler(270f, 0f, 0f));
					Remove();
				}
			}
		}
	}
}
