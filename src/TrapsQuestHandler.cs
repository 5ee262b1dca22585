/*
 * Places trap objects on random free tiles when the quest starts, then raises and lowers them one
 * trap or one group at a time on a timer. OnStart spawns the traps. When TrapDuration is positive,
 * it marks them as rhythm traps and either shuffles them or splits them round-robin into
 * TrapGroups groups. OnUpdate then alternates between an interval phase and a duration phase,
 * using Time.deltaTime. PlayerHit makes canHitPlayer false until the next lowering. DisableTraps
 * halts the cycle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrapsQuestHandler : EpicQuestHandler
{
	/// <summary>
	/// All spawned traps. When TrapGroups is zero, this becomes the shuffled stepping order.
	/// </summary>
	List<EpicTrap> traps;
	float trapDuration;
	float timeElapsed;
	int trapIndex;
	int trapGroupCount;
	float trapInterval;

	bool isInterval;

	/// <summary>
	/// Stays null unless TrapGroups is nonzero; SetTrapsDown tests that null to choose between
	/// single-trap and group stepping.
	/// </summary>
	List<EpicTrap>[] trapGroups;
	int maxIndex;
	
	bool playerHit;

	bool disabled;

	public bool canHitPlayer
	{
		get
		{
			return !playerHit;
		}
	}

	public void PlayerHit()
	{
		playerHit = true;
	}

	/// <summary>
	/// Does nothing before OnStart has built the list. Once called, the disabled flag also stops
	/// OnUpdate from moving traps again.
	/// </summary>
	public void DisableTraps()
	{
		if(traps != null)
		{
			disabled = true;

			foreach(var trap in traps)
			{
				trap.Disable();
			}
		}
	}

	protected override void OnQuestCompleted ()
	{
		DisableTraps();
	}

	void CreateTrap(Point location)
	{

		GameObject prefab = (GameObject)Resources.Load ("Prefabs/Objects/epic_trap");
		GameObject instance = (GameObject)GameObject.Instantiate ( prefab, RandomTilemap.instance.GetTile(location.x, location.y).transform.position, prefab.transform.rotation );
		instance.transform.parent = RandomTilemap.instance.transform;

		traps.Add( instance.GetComponent<EpicTrap>() );
	}

	protected override void OnStart ()
	{
		List<Tile> nonBlockedTiles = RandomTilemap.instance.GetAllNonBlockedTiles(true);

		traps = new List<EpicTrap>();

		// don't put a trap on the treasure.
		Tile treasure = null;
		// Removes the first free tile at the treasure location, so no trap can be placed on it.
		foreach(var tile in nonBlockedTiles)
		{				
			if(tile.GetComponent<EpicTile>().location == RandomTilemap.instance.GetTreasureLocation())
			{
				treasure = tile;
				break;
			}
		}
		if(treasure != null)
		{
			nonBlockedTiles.Remove(treasure);
		}


		// Each trap gets a distinct tile because the chosen tile is removed. If there are fewer
		// free tiles than TrapCount, placement stops early with a warning.
		for(int c = 0; c < (int)myQuest.GetParameter("TrapCount"); c++)
		{
			if(nonBlockedTiles.Count == 0)
			{
				Debug.LogWarning("No possible trap tiles!");
				break;
			}

			Tile t = nonBlockedTiles[UnityEngine.Random.Range(0, nonBlockedTiles.Count)];
			Point p = t.GetComponent<EpicTile>().location;

			CreateTrap(p);

			nonBlockedTiles.Remove(t);
		}

		trapDuration = myQuest.GetParameter("TrapDuration");
		trapGroupCount = (int)myQuest.GetParameter("TrapGroups");
		trapInterval = myQuest.GetParameter("TrapInterval");

		if(trapDuration > 0)
		{
			if(trapGroupCount == 0)
			{
				List<EpicTrap> newOrder = new List<EpicTrap>();

				// put them in random order
				for(int c = traps.Count, c2 = 0; c2 < c; c2++)
				{

					// Draws traps in random order into newOrder, so the stepping sequence differs
					// on each start.
					EpicTrap originalTrap = traps.PopRandomElement();
					originalTrap.rhythmTrap = true;
					newOrder.Add(originalTrap);
				}

				traps = newOrder;
			}else{			
				int count = 0;

				// organize into groups
				trapGroups = new List<EpicTrap>[trapGroupCount];

				// Deals traps round-robin. For example, 5 traps and 2 groups gives group 0 traps
				// 0, 2 and 4, and group 1 traps 1 and 3.
				foreach(var trap in traps)
				{
					trap.rhythmTrap = true;

					if(trapGroups[count] == null)
					{
						trapGroups[count] = new List<EpicTrap>();
					}

					trapGroups[count].Add(trap);

					count++;

					if(count == trapGroupCount)
						count = 0;
				}
			}

			// Number of steps in one full cycle: one per trap when ungrouped, otherwise one per
			// group.
			maxIndex = trapGroups == null ? traps.Count : trapGroupCount;
			
			// With a positive interval, the first phase is a wait before raising step 0. Otherwise
			// the first phase lowers step 0, and the zero-length interval raises the next step on
			// the following frame.
			if(trapInterval > 0)
				isInterval = true;
		}
	}

	void SetGroupDown(int group, bool down)
	{
		foreach(var trap in trapGroups[group])
		{
			if(down)
				trap.GoDown();
			else
				trap.GoUp();
		}
	}

	void SetTrapsDown(int index, bool down)
	{
		if(trapGroups == null)
		{
			if(down)
				traps[index].GoDown();
			else
				traps[index].GoUp();
		}else{
			SetGroupDown(index, down);
		}
	}

	/// <summary>
	/// For example, with interval 1 and duration 2, it waits 1s and raises step 0, waits 2s and
	/// lowers step 0, then moves to step 1 and wraps to 0 after maxIndex steps.
	/// </summary>
	public override void OnUpdate ()
	{
		if(trapDuration > 0 && questActive && !disabled)
		{
		
			timeElapsed += Time.deltaTime;

			if(isInterval)
			{
				if(timeElapsed > trapInterval)
				{
					timeElapsed = 0;
					
					SetTrapsDown(trapIndex, false);

					isInterval = false;
				}
			}else{
				if(timeElapsed > trapDuration)
				{
					timeElapsed = 0;

					SetTrapsDown(trapIndex, true);
				
					// Lets the player be hit once more by the next raised trap or group.
					playerHit = false;

					isInterval = true;

					trapIndex++;
			
					if(trapIndex == maxIndex)	
					{
						trapIndex = 0;
					}
				}
			}
		}
	}
}
