/*
 * Controls a single fireplace. Light plays the fire particles and looping sound, saves the
 * waypoint level and tells the game UI. It then spawns each spawningItem that has no targetable
 * component or whose goldNeeded the gold stash covers. Items appear 4 units above their tile and
 * slide down with SlideDown. spawningItems, itemLocations and itemRotations are parallel arrays
 * matched by index.
 */
using UnityEngine;
using System.Collections;

public class Fireplace : MonoBehaviour {
	static Fireplace instance;
	
	public GameObject[] spawningItems;
	public Point[] itemLocations;
	public Vector3[] itemRotations;
	
	ParticleSystem[] fireParticles;
	
	public string sound = "campfire-loop";
	public string dropSound = "falling-object";
	
	void Awake () {
		instance = this;
		transform.rotation = Quaternion.Euler(270, 0, 0);
		fireParticles = transform.FindComponents<ParticleSystem>();
	}
	
	public static bool Exists(){
		return instance != null;
	}
	
	// Tween, lol.
	static IEnumerator SlideDown(Transform transform) {
		float targetHeight = GameData.instance.groundHeight;
		Vector3 start = transform.localPosition;
		Vector3 end = transform.localPosition;
		end.y = targetHeight;

		GameCharacter player = GameData.instance.GetPlayer();
		Vector3 distance;
		do {
			distance = player.cachedPosition - transform.position;
			distance.y = 0;
			yield return null;
			
		}while(distance.magnitude < 1);
		
		
		float time = 0;
		while(time < 1) {
			transform.localPosition = Vector3.Lerp(start, end, time);
			yield return null;
			time += Time.deltaTime;
		}
		
		transform.localPosition = end;
		transform.gameObject.PlaySound("falling-object");
		transform.PlayAnimationInChildren("hit", "_A","_B");
	}

	public static void Light() {
		
		if(instance != null) {
			// Without current level properties the fire is not lit and nothing spawns.
			if(CurrentGameData.instance.currentLevelProperties == null)
				return;
			// Turn on the fire.
			foreach (ParticleSystem particle in instance.fireParticles)
			{
				particle.Play();
			}
			
			instance.gameObject.PlaySound(instance.sound, true);
			ThroneRoomData roomData = ThroneRoomData.SaveWaypointLevel(CurrentGameData.instance.currentLevelProperties.levelNumber, 
			                                    CurrentGameData.instance.currentLevelProperties.levelType, CurrentGameData.instance.currentAdventure);

			
			// Animate the fire
			((GameUI)UIBase.instance).LightFireplace(CurrentGameData.instance.currentLevelProperties.levelNumber);

			// Spawn & animate some objects!
			for (int i = 0; i < instance.spawningItems.Length; i++) {
				
				EpicTargetableEntity targetable = instance.spawningItems[i].GetComponent<EpicTargetableEntity>();
				
				if(targetable == null || roomData.goldStash >= targetable.goldNeeded)
				{
					Point point = instance.itemLocations[i];
					
					Vector3 pos = RandomTilemap.instance.GetTile(point.x, point.y).transform.position + Vector3.up * 4;

					GameObject spawned = (GameObject) Instantiate(instance.spawningItems[i], pos, Quaternion.identity);
					
					spawned.transform.parent = RandomTilemap.instance.transform;
					spawned.transform.rotation = Quaternion.Euler(instance.itemRotations[i]);
					
					instance.StartCoroutine(SlideDown(spawned.transform));
				}
			}
		}
	}
}
