/*
 * A gold pile that registers with the "Throne Room" object on start and rises as gold grows. It
 * accepts collectibles except items, experience rewards unless acceptExperience is set, and HP
 * recovery, and its Collect methods do nothing.
 */
using UnityEngine;

public class GoldPile : Collector {

	public int startGold;
	public int endGold;
	public float height;
	public bool acceptExperience;
  	private float startY;
	private float endY;
	private ThroneRoom throneRoom;

	protected override void OnStart() {
		startY = transform.position.y;
		endY = startY + height;
		throneRoom = GameObject.Find("Throne Room").GetComponent<ThroneRoom>();

        throneRoom.AddGoldPile(this);
	
	}

	public override bool Accept(Collectible collectible) {
		if (collectible.GetComponent<EpicItem>() != null) {
			return false;
		} 

		if (collectible.experienceReward > 0 && !acceptExperience) {
			return false;
		}
		
		if (collectible.hpRecovery > 0) {
			return false;
		}

		return true;
	}

    public void UpdatePosition(int gold) {
		// Equal start and end gold would divide by zero, so the pile stays where it is.
		if (endGold - startGold == 0) {
			return;
		}

        // With startGold 0, endGold 100 and gold 50, p is 0.5 and the pile sits halfway to endY;
        // Mathf.Lerp clamps p, so gold outside the range keeps it at an end.
        var p = (gold - startGold) / (float)(endGold - startGold);

        var newPos = transform.position;
        newPos.y = Mathf.Lerp(startY, endY, p);
        transform.position = newPos;
    }

	public override void Collect(Collectible collectible) {
	}

	public override void Collect(EpicItem item)
	{
	}
}
