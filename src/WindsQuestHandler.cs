/*
 * Spawns the wind collider prefab at the tilemap origin when the quest starts and gives every
 * WindCollider in it the same random direction along z. Only the first collider plays the wind
 * sound.
 */
using UnityEngine;

public class WindsQuestHandler : EpicQuestHandler
{
	GameObject windsCollider;

	protected override void OnQuestCompleted ()
	{

	}

	protected override void OnStart ()
	{
		windsCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Objects/epic_wind_colliders"));
		windsCollider.transform.parent = RandomTilemap.instance.transform;
		windsCollider.transform.localPosition = new Vector3(0, 0, 0);

		
		// Normalizing (0, 0, z) leaves only the sign of the random value, so the wind starts along
		// +z or -z.
		Vector3 direction = new Vector3(0, 0, Random.Range(-1f,1f));
		direction.y = 0;
		direction.Normalize();

		bool setSound = false;

		foreach(var wind in windsCollider.transform.FindComponents<WindCollider>())
		{
			wind.direction = direction;

			if(!setSound)
			{
				wind.SetAsSoundPlayer();
				setSound = true;
			}
		}
	}

	public override void OnUpdate ()
	{
		
	}
}
