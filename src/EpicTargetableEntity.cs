/*
 * Base for world objects the player builds or buys by hitting them while the UI targets them.
 * Every instance joins a shared static list that serves the closest-instance lookup and gold-based
 * enabling; the first instance creates the list and it is dropped when the last one is destroyed.
 * HandleHit counts hits and, on confirmation, charges price and calls the subclass's Confirmed.
 * LateUpdate shows or hides the build indicator each frame by player distance.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EpicTargetableEntity : Entity
{
	private int hitsSustained;

	public int numberOfHitsBeforeBuilt = 3;

	public float flashDuration = 0.05f;

	public string textId;

	private string _text;

	public int goldNeeded;

	private Renderer[] renderers;

	public float range = 1.5f;

	public bool needsConfirmation = true;

	private GameUI gameUI;

	private GameCharacter _player;

	public int price;

	private GameObject targetCircle;

	public bool playHitAnimation;

	private static List<EpicTargetableEntity> allTargetables;

	private bool firstInstance;

	public Color targetCircleColor;

	private EpicTargetableEntity closest;

	protected bool canBeTargeted;

	public bool prop;

	/// <summary>
	/// Looked up from textId on first read and cached; a null result is looked up again on the next
	/// read.
	/// </summary>
	public string text
	{
		get
		{
			if (_text == null)
			{
				_text = Strings.Get(textId);
			}
			return _text;
		}
	}

	private bool canBuild => true;

	private void SetTargetCircleColor(Color color)
	{
		if (!prop && targetCircle != null)
		{
			targetCircle.renderer.material.SetColor("_TintColor", color);
		}
	}

	/// <summary>
	/// Linear scan by cachedPosition; ties keep the earlier entry, and null comes back when no
	/// instances exist.
	/// </summary>
	public static EpicTargetableEntity GetClosestsTo(Vector3 position)
	{
		EpicTargetableEntity result = null;
		float closestDistance = float.PositiveInfinity;
		if (allTargetables == null)
		{
			return null;
		}
		foreach (EpicTargetableEntity targetable in allTargetables)
		{
			if (Vector3.Distance(targetable.cachedPosition, position) < closestDistance)
			{
				closestDistance = Vector3.Distance(targetable.cachedPosition, position);
				result = targetable;
			}
		}
		return result;
	}

	private void FlashHitMaterial(float duration, Color color)
	{
		foreach (Renderer renderer in renderers)
		{
			if (!(renderer == null))
			{
				// materials gives this renderer its own material copies, so the flash does not
				// tint shared materials; each one gets its own coroutine.
				Material[] materials = renderer.materials;
				foreach (Material mat in materials)
				{
					StartCoroutine(EpicEffects.FlashMaterial(mat, duration, color));
				}
			}
		}
	}

	private void SetAsFirstInstance()
	{
		firstInstance = true;
	}

	public virtual void Acquired(ThroneRoomData data)
	{
	}

	public void Disable()
	{
		base.gameObject.SetActive(value: false);
		canBeTargeted = false;
	}

	/// <summary>
	/// Instances whose goldNeeded is at most gold get the Acquired hook, and the rest are
	/// deactivated and made untargetable; with gold 50, goldNeeded 50 acquires and 60 disables.
	/// </summary>
	public static void CheckExistingTargetTables(int gold, ThroneRoomData data)
	{
		if (allTargetables == null)
		{
			return;
		}
		foreach (EpicTargetableEntity targetable in allTargetables)
		{
			if (gold >= targetable.goldNeeded)
			{
				targetable.Acquired(data);
			}
			else
			{
				targetable.Disable();
			}
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		renderers = GetComponentsInChildren<Renderer>();
		if (!prop && ExtensionMethods.FindByName(base.transform, "effect_targeted") != null)
		{
			targetCircle = ExtensionMethods.FindByName(base.transform, "effect_targeted").gameObject;
		}
		if (UIBase.instance != null)
		{
			gameUI = (GameUI)UIBase.instance;
		}
		if (allTargetables == null)
		{
			allTargetables = new List<EpicTargetableEntity>();
			SetAsFirstInstance();
		}
		allTargetables.Add(this);
		// canBuild is always true, so the circle takes targetCircleColor.
		SetTargetCircleColor(canBuild ? targetCircleColor : EpicData.epicInstance.notInteractableColor);
		if (targetCircle != null)
		{
			targetCircle.SetActive(value: false);
		}
		// Props stay untargetable.
		if (!prop)
		{
			canBeTargeted = true;
		}
	}

	private void ActivateTargetable()
	{
		canBeTargeted = true;
	}

	protected override void HandleHit(Entity attacker)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// Only hits that land while the UI targets this transform count.
		if (prop || !gameUI.IsTargeted(base.transform))
		{
			return;
		}
		// When confirmation is required, hits after the final one are ignored.
		if (hitsSustained == numberOfHitsBeforeBuilt && needsConfirmation)
		{
			return;
		}
		base.HandleHit(attacker);
		FlashHitMaterial(flashDuration, canBuild ? Color.white : EpicData.epicInstance.notInteractableColor);
		if (playHitAnimation)
		{
			PlayAnimationInChildren("hit", "_A", "_B");
		}
		// With the default 3 and confirmation required, hits one and two only flash, and hit three
		// charges price and calls Confirmed; without confirmation, every hit charges and confirms.
		if (++hitsSustained == numberOfHitsBeforeBuilt || !needsConfirmation)
		{
			if (price > 0)
			{
				ThroneRoom.instance.AddGold(-price);
			}
			Confirmed();
		}
	}

	protected abstract void Confirmed();

	protected override void OnOnDestroy()
	{
		base.OnOnDestroy();
		if (allTargetables == null)
		{
			return;
		}
		allTargetables.Remove(this);
		// The first-instance mark passes to whichever entry is now at index 0.
		if (firstInstance && allTargetables.Count > 0)
		{
			allTargetables[0].SetAsFirstInstance();
		}
		if (allTargetables.Count == 0)
		{
			// Nulling the list lets the next OnAwake recreate it and mark a new first instance.
			allTargetables = null;
		}
		if (gameUI != null)
		{
			gameUI.RemoveBuildIndicator();
		}
	}

	private void OnEnable()
	{
		if (targetCircle != null && prop)
		{
			targetCircle.SetActive(value: false);
		}
	}

	private void ShowUI(GameUI gameUI)
	{
		gameUI.ShowBuildIndicatorOn(base.transform, price, text, needsConfirmation);
	}

	private void PlayerExitedRange()
	{
		gameUI.HideFloatingText(base.transform);
	}

	protected virtual void OnLateUpdate()
	{
	}

	private void Update()
	{
		if (targetCircle != null && gameUI != null)
		{
			targetCircle.SetActive(gameUI.IsTargeted(myTransform));
		}
	}

	private void LateUpdate()
	{
		if (gameUI == null)
		{
			gameUI = (GameUI)UIBase.instance;
		}
		if (_player == null)
		{
			_player = GameData.instance.GetPlayer();
		}
		if (_player == null)
		{
			return;
		}
		// The show range grows with the Size stat: within 0.5 + Size units, the indicator is
		// refreshed every frame; outside it, floating text is hidden only while this object is
		// still targeted.
		if (Vector3.Distance(_player.cachedPosition, base.transform.position) < 0.5f + GetStatAsFloat("Size"))
		{
			ShowUI(gameUI);
		}
		else if (gameUI.IsTargeted(myTransform))
		{
			PlayerExitedRange();
		}
		// Subclass hook that runs after the range check and is skipped while no player exists.
		OnLateUpdate();
	}
}
