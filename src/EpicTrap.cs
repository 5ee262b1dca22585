/*
 * Moves a spike trap between its raised and lowered heights and hurts the King when it strikes
 * while rising. GoUp and GoDown start a Slide coroutine, which plays a warning effect and waits
 * warnTime before a rise, then eases the trap and keeps rising set only during the rise.
 * Non-rhythm traps lower themselves on timers; rhythm traps start lowered and report hits to the
 * TrapsQuestHandler. After a strike the collider turns into a trigger so the King passes through,
 * and it becomes solid again once he leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EpicTrap : MonoBehaviour
{
	public float proportionalDamage = 0.3f;

	public float casualProportionalDamage = 0.2f;

	public int fixedDamage = 2;

	public int fixedDamageCasual = 1;

	public float pushSpeed;

	public float pushTime;

	public float stunTime;

	private bool rising;

	private bool isUp;

	private bool active;

	public bool rhythmTrap;

	private float startTime;

	private float duration;

	private float originalY;

	public float height;

	public float warnTime;

	public float riseSpeed;

	public float lowerSpeed;

	public bool useProportionalDamage;

	public string upSound = "spike-trap";

	public string downSound = "spike-trap-withdraw";

	private TrapsQuestHandler handler;

	public int GetDamage(GameCharacter target)
	{
		// With maxHitpoints 10, this gives ceil(3.0) = 3, or ceil(2.0) = 2 in casual mode.
		return Mathf.CeilToInt((float)target.maxHitpoints * ((!EpicSettings.casual) ? proportionalDamage : casualProportionalDamage));
	}

	private void Awake()
	{
		// Starting as up lets the first GoDown lower the trap.
		isUp = true;
		active = true;
	}

	private IEnumerator Slide(float startY, float endY, float speed)
	{
		Vector3 start = base.transform.localPosition;
		Vector3 end = start;
		start.y = startY;
		end.y = endY;
		if (endY > startY)
		{
			ExtensionMethods.FindComponent<ParticleSystem>(base.transform).Play();
			yield return new WaitForSeconds(warnTime);
			rising = true;
		}
		if (active)
		{
			if (startY < endY)
			{
				SoundManager.PlaySound(base.gameObject, upSound, loop: false, 0f);
			}
			else
			{
				SoundManager.PlaySound(base.gameObject, downSound, loop: false, 0f);
			}
			float t = 0f;
			// t advances by speed per second, so speed 4 covers the slide in about a quarter
			// second; the end position is then set exactly.
			while (t < 1f)
			{
				base.transform.localPosition = Vector3.Lerp(start, end, t);
				yield return null;
				t += Time.deltaTime * speed;
			}
			rising = false;
			base.transform.localPosition = end;
		}
	}

	private void Start()
	{
		originalY = base.transform.localPosition.y;
		if (!rhythmTrap)
		{
			Invoke("GoDown", 3f);
		}
		else
		{
			GoDownImmediate();
		}
		handler = EpicData.epicInstance.GetQuestHandler() as TrapsQuestHandler;
	}

	public void Disable()
	{
		GoDown();
		// active is cleared after GoDown starts, so the lowering slide, which checks active before
		// its first yield, still runs.
		active = false;
	}

	public void GoDownImmediate()
	{
		Vector3 localPosition = base.transform.localPosition;
		localPosition.y = originalY - height;
		base.transform.localPosition = localPosition;
		isUp = false;
	}

	public void GoDown()
	{
		if (isUp)
		{
			isUp = false;
			StartCoroutine(Slide(originalY, originalY - height, lowerSpeed));
		}
	}

	public void GoUp()
	{
		if (!isUp)
		{
			base.collider.isTrigger = false;
			base.renderer.enabled = true;
			if (!rhythmTrap)
			{
				Invoke("GoDown", 1f);
			}
			isUp = true;
			StartCoroutine(Slide(originalY - height, originalY, riseSpeed));
		}
	}

	private void OnEnable()
	{
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<King>() != null)
		{
			base.collider.isTrigger = false;
		}
	}

	private void OnCollisionEnter(Collision hit)
	{
		Collider collider = hit.collider;
		// Only contacts during a rise can strike, and damage and knockback also need the handler
		// to allow hits.
		if (!active || !rising)
		{
			return;
		}
		King king = collider.GetComponent<King>();
		if (!(king != null))
		{
			return;
		}
		if (handler.canHitPlayer)
		{
			Vector3 direction = collider.transform.position - base.transform.position;
			if (useProportionalDamage)
			{
				EpicData.EnvironmentalDamage(king, proportionalDamage, casualProportionalDamage);
			}
			else
			{
				king.ReduceHP((!EpicSettings.casual) ? fixedDamage : fixedDamageCasual);
			}
			king.HitTaken(direction, pushSpeed, pushTime, stunTime);
		}
		if (!rhythmTrap)
		{
			GoUp();
		}
		else
		{
			handler.PlayerHit();
		}
		base.collider.isTrigger = true;
	}
}
