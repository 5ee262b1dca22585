/*
 * When the quest starts, spawns the tornado prefab under the random tilemap at the local position
 * of tile (0, 1). When the quest completes, that tornado fades out.
 */
using UnityEngine;

public class TornadoQuestHandler : EpicQuestHandler 
{
	GameObject tornado;
	
	protected override void OnStart()
	{
		tornado = Instantiate(Resources.Load("Prefabs/Objects/epic_tornado")) as GameObject;
		GameObject tile = RandomTilemap.instance.GetTile(0, 1);
		tornado.transform.parent = RandomTilemap.instance.transform;
		tornado.transform.localPosition = tile.transform.localPosition;
	}
	
	protected override void OnQuestCompleted()
	{
		// tornado is only assigned in OnStart, so OnStart must have run first.
		tornado.GetComponent<Tornado>().Kill();
	}

	public override void OnUpdate()
	{
	}
}
