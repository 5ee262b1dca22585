/*
 * Checks what chests, bombs, coins, carried objects and items do inside adventure rooms that
 * TestGame.StartAdventure loads. Spawned snapshots the tilemap root's children and runs an action.
 * After half a second it returns the names of children that were not there before, so only objects
 * parented to the tilemap are counted. Open hits a chest until it reports open. WalkOver moves the
 * king onto a thing and waits half a second for pickups. TwoBombs hits a bomb box twice and
 * returns the bombs it dropped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LootTests
{
	static List<string> Spawned (System.Action action)
	{
		List<Transform> before = RandomTilemap.instance.transform.Cast<Transform> ().ToList ();
		action ();
		Engine.RunSeconds (0.5f);
		// Unity's Transform enumerates its direct children, so grandchildren are not listed.
		return RandomTilemap.instance.transform.Cast<Transform> ().Where (t => !before.Contains (t)).Select (t => t.name).ToList ();
	}

	static void Open (Chest chest, King king)
	{
		while (!chest.isOpen)
		{
			// No attempt limit applies; a chest that never opens keeps this loop running.
			chest.Hit (king);
		}
	}

	static void WalkOver (King king, Component thing)
	{
		king.transform.position = thing.transform.position;
		Engine.RunSeconds (0.5f);
	}

	[Fact]
	public void ChestOfEachRandomTypeGivesWhatItsTypeSays ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1");
		string[] gives = { "collectible_treasure", "Blockold Stealer(Clone)", "epic_bomb", "collectible_hp_small", "collectible_treasure" };
		for (int type = 0; type < gives.Length; type++)
		{
			// Types 0 to 3 use the random chest; entry 4 uses a silver chest whose randomType
			// becomes 4 % 4 = 0.
			GameObject prefab = (GameObject)Resources.Load (type < 4 ? "Prefabs/Objects/epic_chest_random" : "Prefabs/Objects/epic_chest_silver");
			Chest chest = RandomTilemap.instance.SpawnChest (prefab, new Vector3 (0, 0, 2), true).GetComponent<Chest> ();
			chest.randomType = type % 4;
			List<string> spawned = Spawned (() => Open (chest, king));
			// Names are matched by prefix, so clones and numbered variants still pass. For type 1,
			// each spawned name must start with "Blockold Stealer(Clone)". The message lists the
			// type and everything spawned.
			Assert.True (spawned.Count > 0 && spawned.All (n => n.StartsWith (gives[type])), type + ": " + string.Join (", ", spawned));
		}
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void GoldenChestCompletesTheTreasureRoomAndOnlyItsBetterItemIsEquipped ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		Chest chest = Object.FindObjectOfType<Chest> ();
		Assert.Equal (ChestType.Golden, chest.type);
		Open (chest, king);
		Engine.Step ();
		// Opening the golden chest is enough to end the room's quest.
		Assert.False (EpicData.epicInstance.isQuestActive);
		EpicItem sword = RandomTilemap.instance.GetComponentInChildren<EpicItem> ();
		Assert.Equal ("epic_sword_t2", sword.name);
		WalkOver (king, sword);
		Assert.Same (sword, king.GetWeapon ());
		// With the tier-2 sword equipped, Max Damage reads 8.
		Assert.Equal (8, king.GetStatAsInt ("Max Damage"));
		chest.GetComponent<ExplodeItems> ().SpawnCustomItems (1, "Prefabs/Objects/epic_sword_t1");
		EpicItem worse = RandomTilemap.instance.GetComponentInChildren<EpicItem> ();
		WalkOver (king, worse);
		// The lower-tier sword is used up when walked over, yet the equipped weapon stays the
		// better sword.
		Assert.True (worse == null);
		Assert.Same (sword, king.GetWeapon ());
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void CollectedGoldAddsToTheKingsGoldAndTheCoinReturnsToThePool ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		string path = "Prefabs/Collectibles/collectible_treasure_medium";
		// The coin spawns half a unit to the king's left, close enough to be collected within the
		// second.
		GameObject coin = ObjectPool.Instantiate (path, king.transform.position + new Vector3 (-0.5f, 0, 0), Quaternion.identity);
		Engine.RunSeconds (1);
		Assert.Equal (5, king.GetStatAsInt ("Gold"));
		Assert.False (coin.activeSelf);
		// The collected coin was deactivated and handed back, so the next request for that path
		// returns the same object.
		Assert.Same (coin, ObjectPool.Instantiate (path, Vector3.zero, Quaternion.identity));
	}

	[Fact]
	public void CarriedGlobeIsThrownForward ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		Object.FindObjectOfType<Chest> ().GetComponent<ExplodeItems> ().SpawnMonster ("Blockold Stealer");
		ObjectCarrier carrier = RandomTilemap.instance.GetComponentInChildren<ObjectCarrier> ();
		GameObject globe = (GameObject)Object.Instantiate (Resources.Load ("Prefabs/Objects/epic_globe"));
		// The second argument is null here.
		carrier.StartCarrying (globe, null);
		Engine.RunSeconds (0.5f);
		Assert.True (carrier.isCarrying);
		// While carried, the globe is parented to the carrier's carrying bone.
		Assert.Same (carrier.transform.FindByName (carrier.carryingBone), globe.transform.parent);
		Vector3 start = globe.transform.position;
		Vector3 forward = carrier.transform.forward;
		carrier.Throw ();
		Assert.False (carrier.isCarrying);
		// Throwing puts the globe back under the tilemap root.
		Assert.Same (RandomTilemap.instance.transform, globe.transform.parent);
		Engine.RunSeconds (0.5f);
		// The globe must travel more than 1 unit along the carrier's forward direction, taken from
		// before the throw.
		Assert.True (Vector3.Dot (globe.transform.position - start, forward) > 1);
	}

	[Fact]
	public void BombHurtsWhatIsInRangeAndSetsOffTheNextBomb ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		Chest box = RandomTilemap.instance.SpawnChest ((GameObject)Resources.Load ("Prefabs/Objects/epic_bombbox"), Vector3.zero, true).GetComponent<Chest> ();
		box.Hit (king);
		box.Hit (king);
		EpicBomb[] bombs = RandomTilemap.instance.GetComponentsInChildren<EpicBomb> ();
		// Two hits on a bomb box drop exactly two bombs.
		Assert.Equal (2, bombs.Length);
		box.GetComponent<ExplodeItems> ().SpawnMonster ("Blockold Stealer");
		EpicEnemy thief = RandomTilemap.instance.GetComponentInChildren<EpicEnemy> ();
		thief.transform.position = new Vector3 (8, 0, 0);
		// The king is 1 unit from the bomb box at the origin, and the thief 8 units away.
		king.transform.position = new Vector3 (1, 0, 0);
		int kingHitpoints = king.hitpoints;
		int thiefHitpoints = thief.hitpoints;
		bombs[0].Explode ();
		// The first explosion sets off the second bomb at once, and hurts the king in range while
		// sparing the distant thief.
		Assert.False (bombs[1].gameObject.activeSelf);
		Assert.True (king.hitpoints < kingHitpoints);
		Assert.Equal (thiefHitpoints, thief.hitpoints);
		Assert.False (box.isOpen);
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	static EpicBomb[] TwoBombs (King king)
	{
		Chest box = RandomTilemap.instance.SpawnChest ((GameObject)Resources.Load ("Prefabs/Objects/epic_bombbox"), Vector3.zero, true).GetComponent<Chest> ();
		box.Hit (king);
		box.Hit (king);
		return RandomTilemap.instance.GetComponentsInChildren<EpicBomb> ();
	}

	[Fact]
	public void BombOnItsTimerAndTheBombItSetsOffGoOffOnceAndChainAgainWhenReused ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1", "TreasureRoom");
		// Immortality keeps the king alive through the explosions during the long wait.
		EpicDebugger.instance.immortalKing = true;
		TwoBombs (king);
		// 12.5 seconds lets both timed bombs go off and return to the pool before the three reuses
		// below.
		Engine.RunSeconds (12.5f);
		GameObject[] reused = new GameObject[3];
		for (int i = 0; i < reused.Length; i++)
		{
			reused[i] = ObjectPool.Instantiate ("Prefabs/Objects/epic_bomb", new Vector3 (0.5f * i, 0, 2), Quaternion.identity);
		}
		// Three separate pool objects must come back, not one object reused three times.
		Assert.Equal (3, reused.Distinct ().Count ());
		reused[0].GetComponent<EpicBomb> ().Explode ();
		// The reused bombs sit 0.5 units apart, so one explosion sets off the other two.
		Assert.All (reused, bomb => Assert.False (bomb.activeSelf));
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void BombWithoutAFuseGoesOffOnItsTimer ()
	{
		TestGame.StartAdventure ("Gold Chest A1");
		EpicBomb bomb = ObjectPool.Instantiate ("Prefabs/Objects/epic_bomb", new Vector3 (0, 0, 2), Quaternion.identity).GetComponent<EpicBomb> ();
		// Without a fuse the bomb still goes off when its timer runs out.
		bomb.fuse = null;
		Engine.RunSeconds (12.5f);
		Assert.False (bomb.gameObject.activeSelf);
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void KingWalkingOverAPlainItemWearsIt ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		// A plain Item, not an EpicItem, with its own collider and rigidbody.
		Item helm = new GameObject ("plain_helm", typeof(SphereCollider), typeof(Rigidbody)).AddComponent<Item> ();
		helm.slot = ItemSlot.Helm;
		helm.transform.position = new Vector3 (0, 0, 2);
		WalkOver (king, helm);
		Assert.Same (helm, king.myInventory.GetEquipped (ItemSlot.Helm));
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void SwordSwungOnceTakesItsOneEffectAlongWhenDestroyed ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1", "TreasureRoom");
		EpicItem sword = (EpicItem)king.GetWeapon ();
		GameObject effect = (GameObject)Resources.Load ("Prefabs/Objects/effect_explosion");
		// The same effect prefab is listed twice, yet one swing must produce only one instance.
		sword.effectPrefabs = new GameObject[] { effect, effect };
		sword.effectRoot = EpicItem.EffectRoot.Character;
		TestGame.Press (KeyCode.Space);
		Assert.Single (Object.FindObjectsOfType<Transform> (), t => t.name == "effect_explosion(Clone)");
		Object.Destroy (sword.gameObject);
		// Object.Destroy takes effect at the end of the frame, so a step is needed before the
		// effect can be gone.
		Engine.Step ();
		Assert.DoesNotContain (Object.FindObjectsOfType<Transform> (), t => t.name == "effect_explosion(Clone)");
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}
}
