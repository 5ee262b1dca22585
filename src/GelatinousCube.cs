/*
 * A cube enemy that leaves a trail of dropping prefabs while it moves and, when killed, tells its
 * trigger collider component, can split into two smaller clones, hides its renderers and spawns a
 * death effect.
 */
using UnityEngine;

public class GelatinousCube : EpicEnemy {

	public int cubeSize = 4;
	public GameObject deathEffect;
	public float distanceBetweenDroppings = 1f;
	public bool splitInDeath;
	public Transform droppingPrefab;

	private Transform lastDropping;
	private float timeElapsed;

	protected override void OnStart() {
		base.OnStart();

		transform.FindComponent<GelatinousCubeCollider>().enabled = true;
	}

	private void DeathSplat() {
		foreach (var r in transform.FindComponents<Renderer>()) {
			r.enabled = false;
		}

		Instantiate(deathEffect, transform.position, Quaternion.Euler(0, 0, 0));
	}

	private void Split() {
		GameObject[] gos = new GameObject[2];
		for (int i = 0; i < gos.Length; i++) {
			var randomOffset = Random.insideUnitSphere * 0.5f;
			randomOffset.y = 0;
			// Clones this whole GameObject, so each copy starts with this cube's field values, and
			// the lines below then override size, stats, speed and scale; with cubeSize 4 the
			// clones get size 2, their clones size 1, and those no longer split because OnKilled
			// requires cubeSize above 1.
			var go = (GameObject)Instantiate(gameObject, transform.position + randomOffset, transform.rotation);
			go.transform.parent = RandomTilemap.instance.transform;
			go.rigidbody.AddExplosionForce(200, transform.position, 100);
			GelatinousCube gc = go.GetComponent<GelatinousCube>();
			gc.OnLevelStarted(true);
			gc.cloned = true;
			gc.cubeSize = this.cubeSize / 2;
			// With maxHitpoints 25 each clone gets (int)12.5 = 12 hitpoints, while Size and local
			// scale shrink only to 0.75.
			gc.SetStat("Hitpoints", ((int)(this.maxHitpoints * 0.5f)).ToString());
			gc.SetStat("Current Hitpoints", ((int)(this.maxHitpoints * 0.5f)).ToString());
			gc.SetStat("Size", (GetStatAsFloat("Size") * 0.75f).ToString());
			gc.speed = this.speed * 1.5f;
			go.transform.localScale = transform.localScale * 0.75f;

			gc.canHaveHat = false;
			gc.myHat = EpicEnemyHat.None;
			var hat = gc.transform.FindByName("hat");
			if (hat != null) {
				Destroy(hat.gameObject);
			}

			// Integer division, so a damage of 1 becomes 0 in the clones.
			gc.transform.FindComponent<GelatinousCubeCollider>().damage = this.transform.FindComponent<GelatinousCubeCollider>().damage / 2;
			gc.transform.FindComponent<GelatinousCubeCollider>().slow = this.transform.FindComponent<GelatinousCubeCollider>().slow / 2;

			gos[i] = go;
		}
	}

	protected override float OnKilled() {
		transform.FindComponent<GelatinousCubeCollider>().Killed();

		if (splitInDeath && cubeSize > 1) {
			Split();
		}

		DeathSplat();
		return base.OnKilled();
	}

	protected override void OnUpdate() {
		base.OnUpdate();

		timeElapsed += Time.deltaTime;

		if (droppingPrefab != null && timeElapsed > 1) {
			// The first dropping comes once a second has passed; after that, a new one only spawns
			// when the cube is more than distanceBetweenDroppings from the previous one, compared
			// squared so no square root is needed, or at once if that dropping was destroyed.
			if (lastDropping == null || (cachedPosition - lastDropping.position).sqrMagnitude > distanceBetweenDroppings * distanceBetweenDroppings) {
				lastDropping = (Transform)Instantiate(droppingPrefab, cachedPosition, Quaternion.identity);
				lastDropping.parent = RandomTilemap.instance.transform;
			}
		}
	}
}
