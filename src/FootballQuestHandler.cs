/*
 * On quest start, loads the football prefab and places it one unit above tile (0, 1), parented to
 * the tilemap. Completion and update do nothing.
 */
using UnityEngine;

public class FootballQuestHandler : EpicQuestHandler {
	
	protected override void OnStart () {
		GameObject football = (GameObject)Resources.Load("Prefabs/Objects/epic_football");
		
		Vector3 cornerOfMasterRoom = RandomTilemap.instance.GetTile(0, 1).transform.position;
		GameObject spawnedBall = (GameObject) Instantiate(football, cornerOfMasterRoom + Vector3.up*1, Quaternion.identity);
		spawnedBall.transform.parent = RandomTilemap.instance.transform;
	}
	
	protected override void OnQuestCompleted () {
		
	}
	
	public override void OnUpdate () {
		
	}
}
