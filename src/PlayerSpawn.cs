/*
 * Creates the player at this object's transform on Start, applies any pending hide request, and
 * tells the throne room once the player has started.
 */
using UnityEngine;

public class PlayerSpawn : MonoBehaviour {
    public static PlayerSpawn instance = null;

    GameCharacter player;

    bool hideAfterSpawn = false;

    /// <summary>
    /// Can run before Spawn; the request is then kept in hideAfterSpawn and applied right after
    /// creation.
    /// </summary>
    public void HideAfterSpawn()
    {
        if (player != null)
        {
            player.SetVisible(false, true);
        }
        else
        {
            hideAfterSpawn = true;
        }
    }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    public void Spawn () {
        player = GameData.instance.CreatePlayer(transform);

        if (hideAfterSpawn)
        {
            player.SetVisible(false, true);
        }
	}

    void Start()
    {
        Spawn();
    }
	
	// Update is called once per frame
	void Update () {
        // Polls each frame until the player has started, then disables itself so PlayerSpawned is
        // not repeated.
        if (player.started)
        {
            ThroneRoom.instance.PlayerSpawned();
            enabled = false;
        }
	}
}
