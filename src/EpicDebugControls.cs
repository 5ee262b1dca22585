/*
 * Drives a character automatically by producing attack and movement input each frame.
 * GetMovementVector picks a goal in a fixed order: the nearest live enemy that can hit, then a
 * boss, then collectibles, a chest or an exit, or in the throne room the anvil or an exit. It then
 * steers along a tilemap path toward that goal. Movement and attacking share the attacked flag and
 * stuckTime, which drive a stuck check. After 15 stationary seconds the character teleports, and
 * after 45 the game restarts into the throne room. OnStart starts the upgrade data for the
 * controlled King.
 */
using UnityEngine;

public class EpicDebugControls : BaseControls
{
	private float attackProbability;
	public static int deathCount;

	protected override void OnAwake()
	{
		base.OnAwake();
		// Drawn once per instance, so each debug character attacks in a different fraction of the
		// frames where an attack is possible, for example about 45% of them at 0.45.
		attackProbability = Random.Range(0.2f, 0.7f);
	}
	
	public override bool GetAttack()
	{
		// The roll happens before the menu check, so Random.value advances even while menus are
		// open.
		bool attack = Random.value < attackProbability;
		if(UIBase.instance != null && ((GameUI)UIBase.instance).menusOpen){
			return false;
		}
		attacked = false;
		// The verdict comes from the last targetable entity in the array, because each targetable
		// entity sets canAttack to true again before the open-chest and non-hitting checks. Open
		// chests and characters that cannot hit are not worth swinging at.
		Entity[] entities = EpicData.epicInstance.FindEntitiesWithinOf(gameCharacter,0.5f);
		bool canAttack = false;
		
		if(entities != null && entities.Length > 0){
			foreach(Entity ent in entities){
				if(ent.targetable){
					canAttack = true;
					if(ent is Chest && (ent as Chest).isOpen){
						canAttack = false;
					}
					if(ent is EpicCharacter && !(ent as EpicCharacter).anyUseHitting){
						canAttack = false;
					}
				}
			}
		}
		
		if(canAttack){
			// A real attack counts as progress, so the 45-second restart timer starts over.
			stuckTime = 0;
			attacked = attack;
			return attack;
		}
		
		// Standing next to the remembered chest still returns the random roll, but attacked stays
		// false, so the stuck timers keep running while the character hits the chest.
		if(chest != null && gameCharacter.IsWithinRange(chest,0.5f)){
			attacked = false;
			return attack;
		}
		
		return false;
	}
	
	private Chest chest;
	/// <summary>
	/// When set by the last GetAttack, GetMovementVector skips its stuck timers for that frame.
	/// </summary>
	private bool attacked;
	/// <summary>
	/// Set once a chest has been found or an enemy has been chased, and cleared by a teleport.
	/// </summary>
	private bool huntCollectibles = false;
	
	Vector3 lastPosition;
	float stuckTime;
	float teleportStuckTime;
	private bool exit;
	
	public override Vector2 GetMovementVector()
	{

		if(((GameUI)UIBase.instance).menusOpen){
			return Vector2.zero;
		}
		GameCharacter[] others = GameData.instance.GetEnemies();
		
		GameCharacter enemy = null;
		GameCharacter boss = null;
		float closest = float.MaxValue;

		if(others != null){
			foreach(GameCharacter other in others){
				if(other == null) {
					continue;
				}
				// Enemies whose names contain these strings are killed on sight rather than pathed
				// to.
				if(other.name.Contains("Slammer") || other.name.Contains("Statue 1")) {
					other.Die(false);
					continue;
				}
				if(!(other as EpicCharacter).anyUseHitting) {
					continue;
				}
				// A boss is only used as the target when no ordinary hitting enemy is found.
				if(other is EpicBoss){
					boss = other;
					continue;
				}
				float sqrDistance = other.GetSqrDistanceTo(gameCharacter.cachedPosition);
				if(sqrDistance < closest){
					closest = sqrDistance;
					enemy = other;
				}
			}
		}
		
		if(enemy == null){
			enemy = boss;
		}

		Vector3 goTo;
		if(enemy == null || enemy.isDead || !enemy.targetable){
			if(ThroneRoom.instance != null && ThroneRoom.instance.gameObject.activeInHierarchy){
				// The exit flag makes the doors open only once per controls instance.
				if(!exit){
					exit = true;
					GameObject.Find("Open Doors Area").GetComponent<OpenDoors>().OpenTheDoors();
				}
				if(UpgradeData.instance.CanAffordNewUpgradesWith()){
					goTo = GameObject.Find("epic_anvil").transform.position;
				} else {
					goTo = Exit.GetClosestExitPoint(gameCharacter.cachedPosition, true);
				}
			} else {
				if(chest == null){
					// The search runs every frame while chest is null. Chests named with "bomb"
					// and chests already open are discarded, so they are searched for again on the
					// next frame.
					chest = (Chest)GameObject.FindObjectOfType(typeof(Chest));
					if(chest != null){
						if(chest.name.Contains("bomb") || chest.isOpen){
							chest = null;
						}
					}
				}
				if(chest != null){
					huntCollectibles = true;
				}
				if (huntCollectibles &&  Collectible.GetNearest(gameCharacter.cachedPosition) != null) {
					goTo = Collectible.GetNearest(gameCharacter.cachedPosition).transform.position;
				}
				else if (chest != null && !chest.isOpen) {
					goTo = chest.transform.position;
				}
				else {
					// The second argument is true after more than five deaths or while the exit is
					// closed.
					goTo = Exit.GetClosestExitPoint(gameCharacter.cachedPosition, deathCount > 5 || !Exit.IsOpen());
					exit = true;
				}

				// Rocks are destroyed outright so they cannot block the path to the goal.
				if(RandomTilemap.instance.HasRocks()){
					foreach(EpicRock rock in GameObject.FindObjectsOfType(typeof(EpicRock))){
						GameObject.Destroy(rock.gameObject);
					}
				}
			}
		} else {
			var directionToEnemy = (enemy.cachedPosition - gameCharacter.cachedPosition);
			// The goal stops short of the enemy by 1.5 times its size plus this character's size.
			// For example, at a distance of 10 with an enemy size of 1 and an own size of 0.5, the
			// goal lies 10 - 1.5 - 0.5 = 8 units toward the enemy. A negative result points the
			// goal away from the enemy.
			var goalDistance = directionToEnemy.magnitude - enemy.size*1.5f - gameCharacter.size;
			directionToEnemy = directionToEnemy.normalized * goalDistance;
			// Only an enemy that is both immobile and named with "Slammer" is walked onto
			// directly.
			if(!enemy.immobile || !enemy.name.Contains("Slammer")){
				goTo = gameCharacter.cachedPosition + directionToEnemy;
			} else {
				goTo = enemy.cachedPosition;
			}
			huntCollectibles = true;
		}


		// The timers only grow while the character moves less than 0.05 units per frame, and they
		// are not cleared by moving. Stationary frames therefore add up until a threshold resets
		// them.
		if (!attacked && Vector3.Distance(transform.position, lastPosition) < 0.05f && RandomTilemap.instance != null) {
			stuckTime += Time.deltaTime;
			teleportStuckTime += Time.deltaTime;
			if (stuckTime > 45) {
				stuckTime = 0;
				// After 45 seconds the run is abandoned. The game restarts into the throne room,
				// items are reclaimed, the previous quest is cleared, the King is saved, and the
				// game data and level properties are wiped.
				EpicData.epicInstance.RestartGame(RandomTilemap.instance.gameObject, NextLocation.ThroneRoom, true);
				(EpicData.epicInstance.GetPlayer() as King).ReclaimItems();
				CurrentGameData.instance.previousQuest = null;
				King.Save();
				GameData.instance.Reset();
				LevelProperties.Delete();
			}
			if (teleportStuckTime > 15) {
				if (Exit.IsOpen())
				{
					// The tile chosen depends on whether the exit is open. huntCollectibles is
					// cleared so the character does not walk straight back to the spot it was
					// stuck at.
					transform.position = RandomTilemap.instance.GetTile(0, 1).transform.position;
				}
				else
				{
					transform.position = RandomTilemap.instance.GetTile(3, 1).transform.position;
				}
				teleportStuckTime = 0;
				huntCollectibles = false;
			}
		}
		lastPosition = transform.position;
		Vector3 direction;


		if(RandomTilemap.instance != null)
		{
			Point goalPoint = RandomTilemap.instance.GetClosestPointTo(goTo);
			// Start and goal are snapped to grid points by rounding x and z.
			Point fromPoint = new Point(Mathf.RoundToInt(gameCharacter.cachedPosition.x), Mathf.RoundToInt(gameCharacter.cachedPosition.z));
			GameObject tile = RandomTilemap.instance.GetTile(goalPoint);
			GameObject startTile = RandomTilemap.instance.GetTile(fromPoint);
			// An unwalkable start is moved first, then an unwalkable goal is searched around the
			// new start.
			if(startTile != null && !startTile.GetComponent<Tile>().walkable)
			{
				fromPoint = RandomTilemap.instance.FindFreeTileAround(fromPoint, goalPoint);
			}
			if(tile != null && !tile.GetComponent<Tile>().walkable)
			{
				goalPoint = RandomTilemap.instance.FindFreeTileAround(goalPoint, fromPoint);
			}
			// The path drawing below is visual only and does not affect the result.
			Point[] path = RandomTilemap.instance.GetPath(fromPoint, goalPoint);
			if (path != null) {
				Point lastPoint = new Point(Mathf.RoundToInt(gameCharacter.cachedPosition.x), Mathf.RoundToInt(gameCharacter.cachedPosition.z));
				foreach (Point point in path) {
					GameObject fromTile = RandomTilemap.instance.GetTile(lastPoint);
					GameObject toTile = RandomTilemap.instance.GetTile(point);
					if (fromTile != null && toTile != null) {
						Vector3 fromPos = fromTile.transform.position;
						Vector3 toPos = toTile.transform.position;
						Debug.DrawLine(fromPos, toPos, Color.green);
						lastPoint = point;
					}
					
				}
			}
			
			// With more than two points the character heads for path[1]. With a null path or a
			// path of one or two points it heads straight at goTo.
			if (path != null && path.Length > 2) {
				direction = RandomTilemap.instance.GetTile(path[1]).transform.position - gameCharacter.cachedPosition;
			} else {
				direction = goTo - gameCharacter.cachedPosition;
			}
		}
		else
		{
			direction = goTo - gameCharacter.cachedPosition;
		}
		
		Debug.DrawLine(gameCharacter.cachedPosition, gameCharacter.cachedPosition + direction*5, Color.blue);
		// The vector is not normalized, so its length equals the remaining distance on the XZ
		// plane.
		return new Vector2(direction.x, direction.z);
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		UpgradeData.instance.Start(gameCharacter as King);
	}
}
