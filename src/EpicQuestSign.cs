/*
 * A carryable sign showing a selected difficulty, reached through static members that forward to
 * the last instance awakened. A hit cycles the difficulty, drops the sign from its carrier with a
 * break effect, and one second later picks it up again showing the new sign child.
 */
using UnityEngine;
using System.Collections;

public class EpicQuestSign : CarryableEntity
{
	public Vector3 rotation;
	public Vector3 offset;

	static EpicQuestSign instance;
	int _maxDiffuculty;
	public static int maxDiffuculty
	{
		get
		{
			return instance._maxDiffuculty;
		}
		set
		{
			instance._maxDiffuculty = value;
		}
	}
	int _defaultDifficulty = 1;
	public static int defaultDifficulty
	{
		get
		{
			return instance._defaultDifficulty;
		}
		set
		{
			instance._defaultDifficulty = value;
		}
	}
	int _difficulty;
	public static int difficulty
	{
		get
		{
			return instance._difficulty;
		}
	}

	protected override void OnAwake ()
	{
		base.OnAwake();
		instance = this;
	}
	
	public static void Hit ()
	{
		instance._Hit();
	}
	
	private void _Hit ()
	{
		// Cycles from 0 to the default, then up by one, wrapping back to 1 past maxDiffuculty:
		// with a maximum of 3, a hit at 3 gives 1.
		if (_difficulty == 0)
		{
			_difficulty = _defaultDifficulty;
		}
		else
		{
			_difficulty ++;
		}
		if (_difficulty > maxDiffuculty)
		{
			_difficulty = 1;
		}
		StartCoroutine(ChangeSign());
	}
	
	public static void SetSign (int difficulty)
	{
		instance._difficulty = difficulty;
		instance._SetSign(difficulty);
	}
	
	private void _SetSign (int difficulty)
	{
		// Child names are one-based, so difficulty 0 shows QuestSign_1; children with "Frame" in
		// their name stay visible.
		string childName = "QuestSign_" + (difficulty + 1);
		foreach (Transform t in transform)
		{
			if (t.name == childName || t.name.Contains("Frame"))
			{
				t.gameObject.SetActive(true);
			}
			else
			{
				t.gameObject.SetActive(false);
			}
		}
	}
	
    public GameObject breakEffect;
	void Start ()
	{
		_SetSign(0);
	}
	
	IEnumerator ChangeSign ()
	{
		// Reads the ObjectCarrier from the sign's current carrier, so the sign needs a carrier
		// when hit.
		ObjectCarrier objectCarrier = carrier.GetComponent<ObjectCarrier>();

		gameObject.SetActive(true);
		foreach (Transform t in transform)
		{
			t.gameObject.SetActive(false);
		}
		Instantiate(breakEffect, transform.position, Quaternion.identity);
		objectCarrier.EndCarrying(gameObject);
		yield return new WaitForSeconds(1);
		objectCarrier.StartCarrying(gameObject, null);
		_SetSign(_difficulty);
	}
}
