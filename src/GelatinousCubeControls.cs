/*
 * Wandering movement for the cube, which never attacks: it picks a random free tile as a
 * destination, asks the tilemap for a free tile next to the cube toward it and turns gradually to
 * head there. The destination and heading are renewed each time the timer passes
 * directionRefreshInterval.
 */
using UnityEngine;

public class GelatinousCubeControls : BaseControls {

	public float directionRefreshInterval = 3;

	private Point lastPoint;
	private Point randomDestination;
	private Vector3 direction;
	private float timeElapsed;

	private Vector3 lastDirection;
	private Vector3 rotation;


	private float idleTimer;

	public override bool GetAttack() {
		return false;
	}

	public override void WasHit(GameCharacter attacker) {
		base.WasHit(attacker);

		// Resetting the timer keeps the heading toward the attacker for a full interval, because
		// the block that picks a heading only runs once the timer passes it.
		timeElapsed = 0;
		direction = (attacker.cachedPosition - gameCharacter.cachedPosition).normalized;		
		direction.y = 0;
		
		

	}

	public override Vector2 GetMovementVector() {
		if (!(gameCharacter as EpicEnemy).levelStarted) {
			return Vector3.zero;
		}


		if (idleTimer > 0) {
			idleTimer -= Time.deltaTime;
			lastDirection = Vector3.zero;
			return Vector3.zero;
		}

		var charPoint = RandomTilemap.instance.GetCharacterPoint(gameCharacter);

		timeElapsed += Time.deltaTime;

		if (randomDestination == null || timeElapsed > directionRefreshInterval) {
			var tile = RandomTilemap.instance.GetAllNonBlockedTiles(false).GetRandomElement();
			randomDestination = tile.GetComponent<EpicTile>().location;
		}

		if (lastPoint == null || timeElapsed > directionRefreshInterval) {
			
			var freeTile = RandomTilemap.instance.FindFreeTileAround(charPoint, randomDestination);

			if (freeTile == null) {
				return Vector3.zero;
			}


			lastPoint = charPoint;

			// Reaching the destination clears it, so the next call picks a new random tile.
			if (freeTile == randomDestination) {
				randomDestination = null;
			} 


			direction = (RandomTilemap.instance.GetTile(freeTile).transform.position - transform.position).normalized;
			direction.y = 0;


		} 

		if (timeElapsed > directionRefreshInterval) {
			// Spreads refreshes out: with interval 3 the next refresh comes 2 to 3 seconds later.
			timeElapsed = Random.Range(0, directionRefreshInterval / 3);
		}

		// Turns at most PI times Movement Speed radians per second, half a turn at speed 1; the
		// length may change by 1 per call, so it grows from zero to full at once.
		lastDirection = Vector3.RotateTowards(lastDirection, direction, Mathf.PI * gameCharacter.GetStatAsFloat("Movement Speed") * Time.deltaTime, 1f);

		return new Vector2(lastDirection.x, lastDirection.z);
	}
}
