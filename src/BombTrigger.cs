/*
 * Pressure plate that spawns bombs when pressed while a quest is active. Each press tries
 * bombSpawnAmount spawns, limited to fewer than five live bombs across all triggers and, unless
 * the per-tile cap is -1, by this tile's own cap. Counts rise on each spawn and fall through a
 * destroy callback attached to each bomb.
 */
using UnityEngine;

public class BombTrigger : ButtonTile
{
	public string bombPrefabName = "Prefabs/Objects/epic_bomb";
	/// <summary>
	/// -1 turns off the per-tile cap.
	/// </summary>
	public int maxSimultaneusBombsFromSingleTile = -1;
	public int bombSpawnAmount = 1;
	public int bombMaxRandomForce = 250;

	private GameObject _bombPrefab;
	private Transform _activeChild;
	private static int bombCount;

	private int myBombCount;

	protected override Transform activeChild
	{
		get
		{
			if(_activeChild == null)
			{
				_activeChild = transform.FindByName("pressuretile_bomb");
			}
			return _activeChild;
		}
	}

	private GameObject bombPrefab
	{
		get
		{
			if(_bombPrefab == null)
			{
				_bombPrefab = (GameObject)Resources.Load(bombPrefabName);
			}
			return _bombPrefab;
		}
	}

	private void BombDestroyed (GameObject target)
	{
		bombCount --;
		myBombCount --;
	}

	protected override void OnTileDown ()
	{
		bool spawnAllowed = true;
		
		// The per-tile cap is checked once per press, while the global limit of five is checked
		// for each bomb: with cap 2, one bomb live from this tile and a spawn amount of 3, all
		// three can spawn.
		if(maxSimultaneusBombsFromSingleTile != -1)
		{
			if(myBombCount >= maxSimultaneusBombsFromSingleTile)
			{
				spawnAllowed = false;
			}
		}
		
		for(int i = 0; i < bombSpawnAmount; i ++)
		{
			if((EpicData.epicInstance.isQuestActive) && (bombCount < 5) && spawnAllowed)
			{
				// The int overload of Random.Range excludes its maximum, so force parts are whole
				// numbers from -50 to 49, and z runs from 0 to bombMaxRandomForce minus 1.
				float x = Random.Range(-50, 50);
				float y = Random.Range(-50, 50);
				float z = Random.Range(0, bombMaxRandomForce);

				Vector3 randomOffset = Random.insideUnitSphere * 0.5f;
				// Bombs appear 3 units above the tile with a small random horizontal offset.
				randomOffset.y = 3f;
					
				GameObject bomb = (GameObject)Instantiate(bombPrefab, transform.position + randomOffset, Quaternion.Euler(EpicData.epicInstance.collectibleRotation));
				// Parented to the tile's parent so the bomb sits in the same level hierarchy.
				bomb.transform.parent = transform.parent;
				bomb.rigidbody.AddForce(x, y ,z);
				bomb.AddComponent<OnDestoyCallback>().callback = BombDestroyed;
				bombCount ++;
				myBombCount ++;
			}
		}
	}
}
