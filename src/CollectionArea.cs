/*
 * Drains the king's gold and experience into the throne room while the controllable king stands in
 * the trigger. On entry the chunk size is set to a tenth of current gold, rounded up. At each
 * suction interval OnTriggerStay removes that chunk and up to maxCrystalTransferAmount experience,
 * spills a collectible sized from the chunk, and credits the gold. Update pulls nearby pickups
 * into the active gold pile and the crystal pile.
 */
using UnityEngine;

public class CollectionArea : MonoBehaviour
{
    public ThroneRoom throneRoom;

    private float timeElapsedSinceLastSuction = 0f;

    public float goldSuctionInterval = 0.1f;
    public int maxGoldTransferAmount = 30;
    public int maxCrystalTransferAmount = 5;

    void OnTriggerEnter(Collider other)
    {
        King player = other.GetComponent<King>();

        if (player != null && player.controllable)
        {
            if (player.GetStatAsInt("Gold", 0) > 0 || player.GetStatAsInt("Experience") > 0)
            {
                // Hacky thing. maxGoldTransferAmount is not needed right now.
                goldTransferAmount = Mathf.CeilToInt(player.GetStatAsInt("Gold") / 10f);
            }
        }
    }

    public GoldPile crystalPile;

    private int goldTransferAmount;

    void OnTriggerStay(Collider other)
    {
        King player = other.GetComponent<King>();

        if (player == null)
        {
            return;
        }

        int gold = player.GetStatAsInt("Gold");

        if (player.controllable && gold > 0)
        {
            ExplodeItems explodeItems = other.GetComponent<ExplodeItems>();

            timeElapsedSinceLastSuction += Time.deltaTime;

            if (timeElapsedSinceLastSuction > goldSuctionInterval)
            {
                // Caps the chunk at the gold that remains; the cap persists, so later chunks stay
                // this size until the next entry.
                if (goldTransferAmount > gold)
                {
                    goldTransferAmount = gold;
                }

                NumberStringPair[] pairs = EpicData.epicInstance.collectibleSizes;

                int closest = 0;

                // Picks the largest collectible size not above the chunk; if none fits, closest
                // stays 0.
                foreach (NumberStringPair pair in pairs)
                {
                    if (pair.number <= goldTransferAmount && pair.number > closest)
                    {
                        closest = pair.number;
                    }
                }

                // The full chunk is removed even when no collectible size fits and closest stays
                // 0.
                player.AddIntStat("Gold", -goldTransferAmount);

                int experience = player.GetStatAsInt("Experience");

                // Collect crystals along with gold.
                if (experience > maxCrystalTransferAmount)
                {
                    // Experience moves at most maxCrystalTransferAmount per interval; 12
                    // experience with a cap of 5 goes 5, then 5, then the last 2, with the stat
                    // set to zero.
                    explodeItems.onDeathExperience = maxCrystalTransferAmount;
                    player.AddIntStat("Experience", -maxCrystalTransferAmount);
                }
                else
                {
                    explodeItems.onDeathExperience = experience;
                    player.SetStat("Experience", "0");
                }

                explodeItems.Explode(closest, true);

                ThroneRoom.instance.AddGold(goldTransferAmount);
                
                timeElapsedSinceLastSuction = 0f;
            }
        }
    }

    void Update()
    {
        // Polled every frame; both piles pull in pickups within a radius of 5.
        GoldPile gp = throneRoom.FindActiveGoldPile();
        if (gp != null)
        {
            Collectible.CollectAround(gp, 5f);
        }

        if (crystalPile != null)
        {
            Collectible.CollectAround(crystalPile, 5f);
        }
    }
}
