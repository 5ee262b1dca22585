/*
 * Drops rocks onto free tiles of the quest map at a rate that speeds up over time. OnStart reads
 * the quest parameters. It sets the ramp length by where the current level falls between Min Level
 * and Max Level. Each rock registers itself through SetHandler, so new drop points avoid tiles
 * near live rocks.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallingRocksQuestHandler : EpicQuestHandler {
	
	public bool dropRocks = true;
	
	GameObject fallingRockObjectPrefab;
	
	float timeSincePreviousRockSpawn;
	float timeElapsed;
	
	float startSpawnInterval;
	float endSpawnInterval = 0.7f;
	float spawnLerpDuration = 15f;
	
	List<FallingRock> rocks;
	
	float randomDistance;
	
	/// <summary>
	/// Example: start 2, end 0.7 and duration 15 give 1.35 at 7.5 seconds. After 15 seconds the
	/// interval stays at 0.7 because Lerp clamps.
	/// </summary>
	float spawnInterval
	{
		get
		{
			return Mathf.Lerp(startSpawnInterval, endSpawnInterval, timeElapsed/spawnLerpDuration);
		}
	}
	
	protected override void OnStart () {
		rocks = new List<FallingRock>();
		
		fallingRockObjectPrefab = (GameObject)Resources.Load("Prefabs/Objects/epic_fallingrock");
		randomDistance = myQuest.GetParameter("Random Distance");
		
		startSpawnInterval = myQuest.GetParameter("Start Interval");
		endSpawnInterval = myQuest.GetParameter("End Interval");
		
		float minLevel = myQuest.GetParameter("Min Level");
		float maxLevel = myQuest.GetParameter("Max Level");
		// InverseLerp clamps to 0..1, so levels outside the range use the start or end length.
		float lerpValue = Mathf.InverseLerp(minLevel, maxLevel, RandomTilemap.instance.currentLevel);
		
		float startLength = myQuest.GetParameter("Start Length");
		float endLength = myQuest.GetParameter("End Length");
		
		spawnLerpDuration = Mathf.Lerp(startLength, endLength, lerpValue);
	}
	
	/// <summary>
	/// The rock's height is flattened to the tile's, so only horizontal distance counts against the
	/// 0.6 spacing. A candidate tile must be unblocked and marked None, EnemySpawn or AlwaysFree.
	/// The method expects at least one candidate, since an empty list cannot be indexed.
	/// </summary>
	Vector3 GetTileDropPosition()
	{
		myQuest.DeserializeMap();
		
		// Get drop pos
		List<Vector3> available = new List<Vector3>();
		for (int i = 0; i < myQuest.width; i++) {
			for (int j = 0; j < myQuest.height; j++) {
				TileProperty prop  = myQuest.map[i, j];
				Vector3 pos = RandomTilemap.instance.GetTile(i, j).transform.position;
				
				bool outsideInteract = false;
				foreach(FallingRock rock in rocks)
				{
					Vector3 rockPos = rock.transform.position;
					rockPos.y = pos.y;
					
					if(Vector3.Distance(pos, rockPos) < 0.6f)
					{
						outsideInteract = true;
						break;
					}
				}
				
				if(!outsideInteract && !RandomTilemap.instance.IsBlocked(i, j))
				{
					if(prop == TileProperty.None || prop == TileProperty.EnemySpawn || prop == TileProperty.AlwaysFree)
					{			
						available.Add(pos);
					}
				}
			}
		}
		
		// Pick one
		return available[Random.Range(0, available.Count)];
	}
	
	public void Add(FallingRock rock){
		rocks.Add(rock);
	}
	
	public void Remove(FallingRock rock)
	{
		rocks.Remove(rock);
	}
	
	public override void OnUpdate () {
		if(!questActive || !dropRocks) return;
		
		timeSincePreviousRockSpawn += Time.deltaTime;
		
		timeElapsed += Time.deltaTime;
		
		if(timeSincePreviousRockSpawn > spawnInterval) {
			
			// The random offset can move the drop point up to randomDistance away from the tile
			// centre.
			Vector3 dropPos = GetTileDropPosition() + Random.insideUnitSphere * randomDistance;
			
			GameObject fallingRock = (GameObject) Instantiate(fallingRockObjectPrefab, dropPos, Quaternion.identity);
			fallingRock.GetComponent<FallingRock>().SetHandler(this);
			
			fallingRock.transform.parent = RandomTilemap.instance.transform;
			fallingRock.transform.rotation = Quaternion.Euler(270, Random.Range(0f, 360f), 0);
	
			// The timer resets after each spawn, so at most one rock appears per frame.
			timeSincePreviousRockSpawn = 0;
		}
	}
	
	protected override void OnQuestCompleted () {
		
	}

}
