/*
 * Supplies a target that is either the player or a statue from a sequence, indexed by
 * currentStatue and advanced by PossessedStatue.
 */
using UnityEngine;
using System.Collections.Generic;

public class EpicPantsTargeting : BaseTargeting
{

	
	bool targetPlayer = true;
	EpicEnemy[] statues;
	int currentStatue;
	GameCharacter _player;
	
	public void SetTargetPlayer (bool b)
	{
		targetPlayer = b;
	}
	
	GameCharacter player
	{
		get
		{
			// The player is looked up once and then cached.
			if (_player == null)
			{
				_player = GameData.instance.GetPlayer();
				
			}
			return _player;
		}
	}

	public int GetCurrentStatue ()
	{
		return currentStatue;
	}

	public float progress
	{
		get
		{
			if (currentStatue == 0)
			{
				return 1f;
			}
			return 3f / (float) currentStatue;
		}
	}
	public bool finalStatue
	{
		get
		{
			return currentStatue == 3;
		}
	}
	public void PossessedStatue ()
	{
		currentStatue++;
	}
	
	public override Entity GetTarget ()
	{
		
		if (targetPlayer)
		{
			return player;
		}
		// On the first statue request, the enemy list minus this character is collected and null
		// is returned; later calls return the statue at currentStatue. If no enemies exist yet,
		// the collection is retried on the next call.
		if (statues == null)
		{
			List<EpicEnemy> temp = new List<EpicEnemy>();
			foreach (GameCharacter g in GameData.instance.GetEnemies())
			{
				if (g != gameCharacter)
				{
					temp.Add(g as EpicEnemy);
				}
			}
			if (temp.Count > 0)
			{
				statues = temp.ToArray();
			}
			return null;
		}
		return statues[currentStatue];
	}
	
	public override Entity[] GetTargets ()
	{
		return base.GetTargets();
	}
}
