/*
 * Sets up the game's collision layers and maps scene names to the builder methods that create each
 * scene's objects in code. The Test builder builds a throne room: shared game data, a camera, the
 * room's colliders, prefabs loaded from Resources, and an overlay. Make creates an object with
 * chosen components at a position relative to a parent. Place does the same for a prefab. Box adds
 * a collider to an object, either solid or as a trigger.
 */
using UnityEngine;

// The scenes the game loads by name: each builder makes the objects that scene holds.
public static partial class Scenes
{
	public static void Register ()
	{
		// The collision rules below use these same numbers: 8 is Characters and 11 is
		// UndergroundCharacters.
		Engine.SetLayerName (8, "Characters");
		Engine.SetLayerName (9, "Collectibles");
		Engine.SetLayerName (10, "NoColObjects");
		Engine.SetLayerName (11, "UndergroundCharacters");
		// Characters pass through each other, and through underground characters.
		Physics.IgnoreLayerCollision (8, 8);
		Physics.IgnoreLayerCollision (8, 11);
		// These are the names that Engine.LoadScene looks up; the host loads "Splash" unless it is
		// told to load another scene.
		Engine.RegisterScene ("Splash", BuildSplash);
		Engine.RegisterScene ("Debug", BuildDebug);
		Engine.RegisterScene ("Test", BuildTest);
	}

	static void BuildSplash ()
	{
		// The loading text starts hidden with a 200 by 40 pixel inset. It reaches the Splash
		// component only through that component's loadingText field.
		GameObject loading = new GameObject ("Loading Text", typeof(GUITexture));
		GUITexture loadingText = loading.GetComponent<GUITexture> ();
		loadingText.pixelInset = new Rect (0, 0, 200, 40);
		loadingText.enabled = false;
		GameObject splash = new GameObject ("Splash", typeof(GUITexture), typeof(Splash));
		splash.GetComponent<Splash> ().loadingText = loadingText;
	}

	static void BuildDebug ()
	{
		new GameObject ("Debug", typeof(DebugScene));
	}

	static void BuildTest ()
	{
		// Game data comes first. The King prefab is the player, there is one reward with
		// probability 1, and three clips are made in code, each 44100 samples at 44100 Hz in one
		// channel, which is one second long.
		EpicData data = Make ("EpicData", null, Vector3.zero, typeof(EpicData)).GetComponent<EpicData> ();
		data.playerPrefab = (GameObject)Resources.Load ("Prefabs/Characters/King");
		data.defaultRewards = new ExplodeItems.Reward[] { new ExplodeItems.Reward { probability = 1, name = "collectible_treasure" } };
		data.bossFanfare = AudioClip.Create ("boss_fanfare", 44100, 1, 44100, false);
		data.bossTheme = AudioClip.Create ("boss_theme", 44100, 1, 44100, false);
		data.endFanfare = AudioClip.Create ("end_fanfare", 44100, 1, 44100, false);
		// The collectible amounts 1, 5 and 20 are paired with the names small, medium and large.
		data.collectibleSizes = new NumberStringPair[] { new NumberStringPair { number = 1, name = "small" }, new NumberStringPair { number = 5, name = "medium" }, new NumberStringPair { number = 20, name = "large" } };
		Make ("Exit Target", null, new Vector3 (40, 0, 0));
		Make ("Enter Target", null, new Vector3 (-40, 0, 0));
		BuildGameUI ();
		// The camera sits 12 units up and 9 back, pitched 50 degrees about the x axis, so it looks
		// down at the room near the origin.
		GameObject camera = Make ("Main Camera", null, new Vector3 (0, 12, -9), typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.rotation = Quaternion.Euler (50, 0, 0);

		// The room is at the origin with no parent. Everything below is parented to it, so local
		// positions here are also world positions.
		ThroneRoom room = Make ("Throne Room", null, Vector3.zero, typeof(ThroneRoom)).GetComponent<ThroneRoom> ();
		Transform t = room.transform;
		Make ("frame", t, Vector3.zero, typeof(MeshRenderer)).transform.localScale = new Vector3 (14, 1, 10);
		// The floor is 14 by 10 and 1 thick, centred at -0.5, so its top is at y 0. The walls
		// stand at z ±5.5, x -8 and x 7.5.
		Box (Make ("floor", t, new Vector3 (0, -0.5f, 0)), new Vector3 (14, 1, 10), false);
		Box (Make ("Wall North", t, new Vector3 (0, 1, 5.5f)), new Vector3 (18, 2, 1), false);
		Box (Make ("Wall South", t, new Vector3 (0, 1, -5.5f)), new Vector3 (18, 2, 1), false);
		Box (Make ("Wall West", t, new Vector3 (-8, 1, 0)), new Vector3 (1, 2, 10), false);
		Box (Make ("Wall East", t, new Vector3 (7.5f, 1, 0)), new Vector3 (1, 2, 10), false);
		// The Exit is a solid 1x2x2 block at x -7. The Open Doors Area is a trigger that spans the
		// room's full depth of 10 at x -5, so it reports overlaps instead of blocking.
		Box (Make ("Exit", t, new Vector3 (-7, 1, 0), typeof(Exit)), new Vector3 (1, 2, 2), false);
		Box (Make ("Open Doors Area", t, new Vector3 (-5, 1, 0), typeof(OpenDoors)), new Vector3 (1, 2, 10), true);
		Make ("Window", t, new Vector3 (0, 3, 5), typeof(MeshRenderer), typeof(FadeWindowMaterials));
		GoldPile pile = Make ("Gold Pile", t, new Vector3 (4, 0, 3), typeof(GoldPile)).GetComponent<GoldPile> ();
		pile.endGold = 1000;
		pile.height = 1;
		// The collection area is a 3x2x3 trigger that holds a reference back to the room it
		// belongs to.
		GameObject area = Make ("Collection Area", t, new Vector3 (3, 1, 2), typeof(CollectionArea));
		area.GetComponent<CollectionArea> ().throneRoom = room;
		Box (area, new Vector3 (3, 2, 3), true);
		Place ("epic_anvil", t, new Vector3 (1, 0, 3));
		Place ("epic_armor_stand", t, new Vector3 (-4, 0, 4));
		Place ("epic_health_dispenser", t, new Vector3 (-2, 0, 4));
		Place ("epic_buildbox_statue", t, new Vector3 (-1, 0, -4));
		Place ("epic_social_table", t, new Vector3 (1, 0, -4));
		Place ("epic_orb", t, new Vector3 (3, 0, -4));
		Place ("epic_notification_orb", t, new Vector3 (5, 0, -3));
		room.entryPoint = Make ("Entry Point", t, new Vector3 (-3, 0, 0)).transform;
		// Only the first of the two throne prefabs is instantiated, at local (5, 0, 0). The price
		// and level arrays have two entries each, the same count as the thrones.
		room.thrones = new GameObject[] { (GameObject)Resources.Load ("Prefabs/Objects/epic_throne_1"), (GameObject)Resources.Load ("Prefabs/Objects/epic_throne_2") };
		room.sceneThrone = (GameObject)Object.Instantiate (room.thrones[0]);
		room.sceneThrone.transform.parent = t;
		room.sceneThrone.transform.localPosition = new Vector3 (5, 0, 0);
		room.thronePrices = new int[] { 0, 500 };
		room.throneRoomLevels = new int[] { 0, 500 };
		// The terrain arrays are empty arrays rather than null.
		room.unlockableTerrains = new string[0];
		room.unlockableTerrainPrices = new int[0];
		room.upgradeStatsTextAsset = (TextAsset)Resources.Load ("Upgrades/upgrade_stats", typeof(TextAsset));
		room.upgradeCosts = (TextAsset)Resources.Load ("Upgrades/upgrade_costs", typeof(TextAsset));
		room.introBlockold = (GameObject)Resources.Load ("Prefabs/Characters/Blockold");
		room.introPositions = new Transform[] { Make ("Intro 0", t, new Vector3 (-7, 0, -2)).transform, Make ("Intro 1", t, new Vector3 (2, 0, -2)).transform, Make ("Intro 2", t, new Vector3 (4, 0, -1)).transform, Make ("Intro 3", t, new Vector3 (-8, 0, -2)).transform };
		room.kingPosition = new Vector2 (0.7f, 0.5f);
		room.music = AudioClip.Create ("throne_room", 44100, 1, 44100, false);
		// The player spawn is at world (5, 0, 0), which is where the throne stands, because the
		// room sits at the origin.
		Make ("PlayerSpawn", null, new Vector3 (5, 0, 0), typeof(PlayerSpawn));

		// Both overlay textures are blank, sized 1x1 and 256x256. The scale curve runs linearly
		// from 0 at time 0 to 8 at time 1.
		Overlay overlay = Make ("Overlay", null, Vector3.zero, typeof(Overlay)).GetComponent<Overlay> ();
		overlay.overlay = new Texture2D (1, 1);
		overlay.hole = new Texture2D (256, 256);
		overlay.material = new Material (Shader.Find ("Diffuse"));
		overlay.scale = AnimationCurve.Linear (0, 0, 1, 8);
	}

	/// <summary>
	/// The parent is set before localPosition, so the position is relative to the parent, or is a
	/// world position when the parent is null.
	/// </summary>
	static GameObject Make (string name, Transform parent, Vector3 position, params System.Type[] components)
	{
		GameObject g = new GameObject (name, components);
		g.transform.parent = parent;
		g.transform.localPosition = position;
		return g;
	}

	static GameObject Place (string prefab, Transform parent, Vector3 position)
	{
		// The name is reset to the prefab name, which drops the "(Clone)" suffix that Instantiate
		// adds.
		GameObject g = (GameObject)Object.Instantiate (Resources.Load ("Prefabs/Objects/" + prefab));
		g.name = prefab;
		g.transform.parent = parent;
		g.transform.localPosition = position;
		return g;
	}

	static void Box (GameObject g, Vector3 size, bool trigger)
	{
		// The box is centred on the object. A trigger reports overlaps without blocking movement.
		BoxCollider box = g.AddComponent<BoxCollider> ();
		box.size = size;
		box.isTrigger = trigger;
	}
}
