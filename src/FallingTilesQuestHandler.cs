/*
 * At quest start, builds the level's collectible prefab paths from the default rewards with no
 * size cap. The list is padded to at least 10 entries with small treasure. GetNextCollectible then
 * hands them out in order.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallingTilesQuestHandler : EpicQuestHandler {
	
	string[] collectibles;
	int nextCollectible = 0;
	
	protected override void OnStart () {
		Dictionary<float, string> rewardTable = ExplodeItems.CreateRewardTable(EpicData.epicInstance.defaultRewards);
		collectibles = ExplodeItems.GetCollectibleNames(EpicData.epicInstance.GetTreasureAmount(RandomTilemap.instance.currentLevel), rewardTable, -1, false);
		
		if(collectibles.Length < 10) // 10 tiles must lose
		{
			string[] newArray = new string[10];
			System.Array.Copy(collectibles, newArray, collectibles.Length);
			
			// Fill with 1 gold coin
			for (int i = collectibles.Length; i < 10; i++) {
				newArray[i] = "Prefabs/Collectibles/collectible_treasure_small";
			}
			collectibles = newArray;
		}
	}
	
	/// <summary>
	/// Each call moves to the next entry. Calling it more times than there are entries throws
	/// IndexOutOfRangeException.
	/// </summary>
	public string GetNextCollectible()
	{
		return collectibles[nextCollectible++];
	}
	
	protected override void OnQuestCompleted () {
		
	}
	
	public override void OnUpdate () {
		
	}
}
