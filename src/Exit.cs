/*
 * Controls a level's two doorways through static slots: current holds the exit onward and entry
 * the door back, chosen in Awake by returnToThroneRoom. Activate opens them according to level
 * type, and SetOpen toggles the collider trigger, wall, gate animation, ray fade and sound. When
 * the player enters an open doorway, OnTriggerEnter either restarts into the throne room or world
 * map, or changes to the next level. Enemies touching a doorway are removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Exit : MonoBehaviour
{
	private static Exit current;

	public bool returnToThroneRoom;

	public bool increaseLevelCount = true;

	public bool activate;

	private static Exit entry;

	public GameObject wall;

	public string openSound = "door";

	public GameObject spawnPoint;

	private Animation[] animations;

	public GameObject rays;

	private bool fading;

	private Color originalColor;

	private static bool throne;

	public static bool IsOpen()
	{
		return current.activate;
	}

	public static void Disable()
	{
		current.gameObject.SetActive(value: false);
	}

	private void Awake()
	{
		if (!returnToThroneRoom)
		{
			current = this;
		}
		else
		{
			entry = this;
		}
		activate = false;
		animations = ExtensionMethods.FindComponents<Animation>(base.transform);
		if (rays != null)
		{
			rays.SetActive(value: false);
			originalColor = rays.renderer.material.GetColor("_TintColor");
		}
	}

	public static Vector3 GetClosestExitPoint(Vector3 position, bool includeEntry = true)
	{
		// With both open and the entry allowed, the nearer doorway by squared distance wins; when
		// neither is usable, the input position comes back.
		if (current.activate && entry != null && entry.activate && includeEntry)
		{
			if ((position - current.transform.position).sqrMagnitude < (position - entry.transform.position).sqrMagnitude)
			{
				return current.transform.position;
			}
			return entry.transform.position;
		}
		if (current.activate)
		{
			return current.transform.position;
		}
		if (includeEntry)
		{
			if (entry != null)
			{
				return entry.transform.position;
			}
			return position;
		}
		return position;
	}

	public static void CloseEntrance()
	{
		entry.OpenGate(-1f);
	}

	private void FadeRays(bool fadeIn)
	{
		if (rays != null && base.gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeRaysCo(fadeIn));
		}
	}

	private IEnumerator FadeRaysCo(bool fadeIn)
	{
		// Waits for a running fade to finish so that fades on this object never overlap; each
		// lasts about one second.
		while (fading)
		{
			yield return null;
		}
		fading = true;
		Color start = (fadeIn ? Color.clear : originalColor);
		Color end = (fadeIn ? originalColor : Color.clear);
		if (fadeIn)
		{
			rays.renderer.material.color = start;
			rays.SetActive(value: true);
		}
		float t = 0f;
		while (t < 1f)
		{
			rays.renderer.material.SetColor("_TintColor", Color.Lerp(start, end, t));
			yield return null;
			t += Time.deltaTime;
		}
		if (!fadeIn)
		{
			rays.SetActive(value: false);
			rays.renderer.material.SetColor("_TintColor", start);
		}
		else
		{
			rays.renderer.material.SetColor("_TintColor", end);
		}
		fading = false;
	}

	private void SetOpen(bool open)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		base.collider.isTrigger = open;
		if (wall != null)
		{
			wall.SetActive(!open);
		}
		// The gate animation runs only when the state changes, while the sound plays on every
		// call.
		if (activate != open)
		{
			OpenGate(open ? 1 : (-1));
		}
		activate = open;
		string soundName = openSound;
		if (activate)
		{
			soundName += "-open";
		}
		else
		{
			soundName += "-close";
		}
		// With openSound "door", opening outside the throne room gives "door-open-level", and in
		// the throne room it gives "door-open-throne-room".
		if (throne)
		{
			soundName += "-throne-room";
		}
		else if (openSound.Contains("door"))
		{
			soundName += "-level";
		}
		SoundManager.PlaySound(base.gameObject, soundName, loop: false, 0f);
	}

	private static void SetOpen(bool entry, bool exit)
	{
		if (Exit.entry != null)
		{
			Exit.entry.SetOpen(entry);
		}
		if (current != null)
		{
			current.SetOpen(exit);
		}
	}

	public static void Activate(bool activate, EpicLevelType levelType)
	{
		throne = levelType == EpicLevelType.ThroneRoom;
		if (activate)
		{
			switch (levelType)
			{
			case EpicLevelType.Normal:
				SetOpen(false, true);
				break;
			case EpicLevelType.Waypoint:
				SetOpen(true, true);
				break;
			case EpicLevelType.Boss:
				SetOpen(true, false);
				break;
			case EpicLevelType.ThroneRoom:
				SetOpen(true, true);
				break;
			case EpicLevelType.Gate:
				// The exit is switched to the return path, so walking through it leads to the
				// world map.
				current.returnToThroneRoom = true;
				SetOpen(false, true);
				break;
			}
		}
		else
		{
			SetOpen(false, false);
		}
	}

	public static void PlayAnim(string animName)
	{
		foreach (Animation animation in current.animations)
		{
			// Rewinds each clip to its start at normal speed before queueing it.
			animation[animName].normalizedTime = 0f;
			animation[animName].speed = 1f;
			animation.PlayQueued(animName);
		}
	}

	private void OpenGate(float speed = 1f)
	{
		FadeRays(speed > 0f);
		foreach (Animation animation in animations)
		{
			foreach (AnimationState item in animation)
			{
				// Only a speed of exactly -1 jumps to the end, so the clips play backward into the
				// closed pose.
				if (speed == -1f)
				{
					item.normalizedTime = 1f;
				}
				item.speed = speed;
			}
			animation.Play();
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (activate && collider.name.Contains("Player"))
		{
			// The player is snapped onto the doorway, and activate is cleared so the doorway fires
			// once.
			collider.transform.position = base.transform.position;
			activate = false;
			(EpicData.epicInstance.GetPlayer() as King).ReclaimItems(null);
			(UIBase.instance as GameUI).LevelExited();
			if (CurrentGameData.instance.currentAdventure != null)
			{
				CurrentGameData.instance.lastVisitedLocation = CurrentGameData.instance.currentAdventure.name;
			}
			if (RandomTilemap.instance != null)
			{
				Analytics.EndTimedEvent("Level Started");
			}
			if (returnToThroneRoom)
			{
				EpicData.goldSpared = GameData.instance.GetPlayer().GetStatAsInt("Gold");
				// A doorway other than current, such as the entry, leads to the throne room and
				// creates a gate; a current exit on the return path leads to the world map.
				bool createGate = this != current;
				NextLocation state = createGate ? NextLocation.ThroneRoom : NextLocation.WorldMap;
				EpicData.epicInstance.RestartGame(base.transform.parent.gameObject, state, createGate, false);
				King.Save(true);
				GameData.instance.Reset();
				LevelProperties.Delete();
			}
			else
			{
				// An active throne room is disabled; otherwise the next location is set to the
				// next level.
				if (ThroneRoom.instance != null && ThroneRoom.instance.gameObject.activeInHierarchy)
				{
					ThroneRoom.instance.enabled = false;
					(UIBase.instance as GameUI).RemoveMarker();
				}
				else
				{
					CurrentGameData.instance.nextLocation = NextLocation.NextLevel;
				}
				EpicData.epicInstance.ChangeLevel(base.transform.parent.gameObject, collider.transform, increaseLevelCount, false);
				(UIBase.instance as GameUI).acceptInput = false;
			}
		}
		// Runs whether or not the doorway is open: an enemy returns anything it carries, dies and
		// is destroyed.
		EpicEnemy enemy = collider.GetComponent<EpicEnemy>();
		if (enemy != null)
		{
			ObjectCarrier carrier = enemy.GetComponent<ObjectCarrier>();
			if (carrier != null)
			{
				carrier.ReturnItem();
			}
			enemy.Die(disappear: true);
			UnityEngine.Object.Destroy(collider.gameObject);
		}
	}
}
