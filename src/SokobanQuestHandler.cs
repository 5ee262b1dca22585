/*
 * Runs a box-pushing quest. OnStart spawns one pushable object for each button tile but one,
 * dropping each above a random free tile taken from the spawn tiles. OnUpdate replaces any
 * pushable object that has been destroyed. Once every button tile is down, it completes the quest
 * and spawns a gold rain that scatters 30 items.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SokobanQuestHandler : EpicQuestHandler
{
	GameObject pushableObjectPrefab;
	GameObject[] pushableObjects;
	List<Tile> freeTiles;

	protected override void OnQuestCompleted ()
	{

	}

	/// <summary>
	/// Spawn points are the tilemap tiles at (1,1) and (2,1).
	/// </summary>
	Tile[] GetSpawnTiles()
	{
		Tile tile1 = RandomTilemap.instance.GetTile (1, 1).GetComponent<Tile> ();
		Tile tile2 = RandomTilemap.instance.GetTile (2, 1).GetComponent<Tile> ();

		Tile[] spawnTiles = new Tile[] {tile1, tile2};

		return spawnTiles;
	}

	void RefillFreetiles()
	{
		foreach (Tile tile in GetSpawnTiles())
		{
			// Tiles that carry a SpecialTile are skipped, so objects never spawn on them.
			if (tile.GetComponent<SpecialTile>() == null)
			{
				freeTiles.Add (tile);
			}
		}
	}
	
	protected override void OnStart ()
	{
		// One fewer object than buttons: for example, 4 button tiles give 3 pushable objects.
		int buttons = ButtonTile.GetAll ().Count - 1;

		if (EpicDebugger.instance.debugControls)
		{
			if (FindObjectsOfType (typeof(DoorTrigger)).Length != ButtonTile.GetAll ().Count)
			{
			}
		}

		pushableObjectPrefab = (GameObject) Resources.Load ("Prefabs/Objects/epic_pushable_object");

		pushableObjects = new GameObject[buttons];
		freeTiles = new List<Tile> ();

		RefillFreetiles ();

		for (int i = 0; i < buttons; i++)
		{
			pushableObjects[i] = CreatePushableObject ();
		}
	}

	GameObject CreatePushableObject()
	{
		GameObject po = (GameObject) GameObject.Instantiate (pushableObjectPrefab);

		po.transform.parent = RandomTilemap.instance.transform;

		Tile randomTile = freeTiles.GetRandomElement ();

		// A point inside a sphere of radius 0.5 with y set to zero gives a horizontal jitter of at
		// most 0.5, so objects dropped on the same tile don't stack exactly.
		Vector3 offset = UnityEngine.Random.insideUnitSphere * 0.5f;

		offset.y = 0f;

		if (freeTiles.Count == 0)
		{
			RefillFreetiles ();
		}

		// Objects spawn 4 units above the tile and fall onto it.
		po.transform.position = randomTile.transform.position + Vector3.up * 4f + offset;

		return po;
	}
	
	public override void OnUpdate ()
	{
		for (int i = 0; i < pushableObjects.Length; i++)
		{
			// A destroyed Unity object compares equal to null, so lost objects respawn here.
			if (pushableObjects[i] == null)
			{
				pushableObjects[i] = CreatePushableObject ();
			}
		}

		bool allPressed = true;

		// With no button tiles, allPressed stays true.
		foreach (ButtonTile bt in ButtonTile.GetAll ())
		{
			if (!bt.isDown)
			{
				allPressed = false;
				break;
			}
		}
		
		if (allPressed)
		{
			EpicData.epicInstance.QuestCompleted ();

			// The gold rain appears above tile (2,1), shifted 0.5 on x, at the height set by the
			// quest's "Gold Rain Height" parameter.
			GameObject goldRain = (GameObject) Instantiate(Resources.Load ("Prefabs/Objects/epic_gold_rain"), RandomTilemap.instance.GetTile(2,1).transform.position + new Vector3 (-0.5f, myQuest.GetParameter("Gold Rain Height"), 0f), Quaternion.identity);

			goldRain.GetComponent<ExplodeItems> ().Explode (30);
		}
	}
}
