/*
 * Opens the throne room exit and starts a new random adventure the first time a collider named
 * with "Player" enters.
 */
using UnityEngine;

public class OpenDoors : MonoBehaviour {
    bool open = false;

    public void OpenTheDoors()
    {
        Exit.Activate(true, EpicLevelType.ThroneRoom);
        ThroneRoom.instance.RandomizeNewAdventure(1);
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.name.Contains("Player") && !open)
        {
            OpenTheDoors();
            open = true;
        }
    }
}
