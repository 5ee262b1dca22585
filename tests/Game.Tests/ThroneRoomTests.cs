/*
 * Drives the throne room's objects through simulated hits, taps and keys: anvil upgrades, the gold
 * collection area, the health dispenser and the news orb. Enter saves a chosen gold stash, drops
 * the in-memory copy, and loads the Test scene with hasAdventured set, so the room is built from
 * that save. Hit puts the king one unit beside a table, facing it, and swings. Until steps the
 * engine against a wall-clock timeout. The news test runs a local NewsServer, points the game at
 * its port, and captures console output to see the link being opened.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ThroneRoomTests
{
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	/// <summary>
	/// before runs after Start but before the save, for setup such as presetting PlayerPrefs.
	/// </summary>
	static King Enter (int stash, Action before = null)
	{
		TestGame.Start (null);
		if (before != null)
		{
			before ();
		}
		// The stash is saved and the loaded copy reset, so the scene reads it from disk.
		ThroneRoomData.Load ().goldStash = stash;
		ThroneRoomData.Save ();
		ThroneRoomData.Reset ();
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		return (King)GameData.instance.GetPlayer ();
	}

	static bool Until (Func<bool> done, float seconds = 3)
	{
		// Uses real time with 20 ms sleeps, not engine time, so a background download has time to
		// finish. Returns the last check.
		for (DateTime end = DateTime.Now.AddSeconds (seconds); !done () && DateTime.Now < end; Thread.Sleep (20))
		{
			Engine.Step ();
		}
		return done ();
	}

	static void Hit (King king, Component table)
	{
		// Places the king on the side toward z 0: a table at z 2 puts the king at z 1 facing +z.
		Vector3 side = new Vector3 (0, 0, table.transform.position.z > 0 ? -1 : 1);
		king.transform.position = table.transform.position + side;
		king.transform.rotation = Quaternion.LookRotation (-side);
		Engine.Run (2);
		// The table must be targeted before Space is pressed.
		Assert.True (ui.IsTargeted (table.transform));
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (0.5f);
	}

	[Fact]
	public void AcceptingAnUpgradePaysItsCostAndRaisesTheKingsStat ()
	{
		King king = Enter (0);
		king.SetStat ("Gold", "50");
		Hit (king, Object.FindObjectOfType<EpicAnvil> ());
		Assert.True (ui.menusOpen);
		TestGame.Tap ("upgrade_sword");
		TestGame.Tap ("accept_upgrades");
		Engine.RunSeconds (1);
		Assert.False (ui.menusOpen);
		// One sword step takes 50 gold to 40 and raises Max Damage to 5.
		Assert.Equal (40, king.GetStatAsInt ("Gold"));
		Assert.Equal (5, king.GetStatAsInt ("Max Damage"));
		Assert.True (SaveGame.Exists ("throneroom.sav"));
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ClosingTheUpgradeMenuCancelsTheUpgrade ()
	{
		King king = Enter (0);
		king.SetStat ("Gold", "50");
		EpicAnvil anvil = Object.FindObjectOfType<EpicAnvil> ();
		// Runs the same cancel check twice: first with the close button, then with Escape.
		foreach (bool back in new bool[] { false, true })
		{
			Hit (king, anvil);
			// The preview reads 3 before the tap and 4 after. Closing must leave gold at 50 and
			// Max Damage at 4, and reopening shows 3 again.
			Assert.Equal ("3", ui.parser.GetElement<UITextInstance> ("upgrade_stat_sword").text);
			TestGame.Tap ("upgrade_sword");
			Assert.Equal ("4", ui.parser.GetElement<UITextInstance> ("upgrade_stat_sword").text);
			if (back)
			{
				TestGame.Press (KeyCode.Escape);
			}
			else
			{
				TestGame.Tap ("close_upgrades");
			}
			Engine.RunSeconds (1);
			Assert.False (ui.menusOpen);
			Assert.Equal (50, king.GetStatAsInt ("Gold"));
			Assert.Equal (4, king.GetStatAsInt ("Max Damage"));
		}
		Hit (king, anvil);
		Assert.Equal ("3", ui.parser.GetElement<UITextInstance> ("upgrade_stat_sword").text);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void AClosedMenusTierItemIsNotGivenByALaterAccept ()
	{
		King king = Enter (0);
		king.SetStat ("Gold", "1000");
		EpicAnvil anvil = Object.FindObjectOfType<EpicAnvil> ();
		Hit (king, anvil);
		// Five sword steps are queued with 1000 gold and then closed. A later accept of only the
		// shield must leave the sword at tier 1.
		for (int i = 0; i < 5; i++)
		{
			TestGame.Tap ("upgrade_sword");
		}
		TestGame.Tap ("close_upgrades");
		Engine.RunSeconds (1);
		Hit (king, anvil);
		TestGame.Tap ("upgrade_shield");
		TestGame.Tap ("accept_upgrades");
		Engine.RunSeconds (1);
		Assert.Equal ("epic_sword_t1", king.GetWeapon ().name);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void UpgradeStatsReadTheSameWhereACommaIsTheDecimalSeparator ()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Switches to a culture with a comma decimal separator and restores it in finally, so
		// later tests see the old culture.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("de-DE");
		try
		{
			King king = Enter (0);
			king.SetStat ("Gold", "50");
			Hit (king, Object.FindObjectOfType<EpicAnvil> ());
			TestGame.Tap ("upgrade_shield");
			Assert.Equal ("05%", ui.parser.GetElement<UITextInstance> ("upgrade_stat_shield").text);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void CollectionAreaMovesCarriedGoldIntoTheStashAndTheRoomFollows ()
	{
		King king = Enter (480);
		Transform pile = GameObject.Find ("Gold Pile").transform;
		// With these stashes the pile height is stash/1000: 480 gives 0.48 and 520 gives 0.52. The
		// throne prefix moves from 1 to 2.
		Assert.Equal (0.48f, pile.position.y, 3);
		Assert.StartsWith ("epic_throne_1", ThroneRoom.instance.sceneThrone.name);
		king.SetStat ("Gold", "40");
		king.transform.position = GameObject.Find ("Collection Area").transform.position;
		Engine.RunSeconds (2);
		Assert.Equal (0, king.GetStatAsInt ("Gold"));
		Assert.Equal (520, ThroneRoom.instance.GetCurrentGoldStash ());
		Assert.Equal (0.52f, pile.position.y, 3);
		Assert.StartsWith ("epic_throne_2", ThroneRoom.instance.sceneThrone.name);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void HittingATableThatNeedsConfirmationTwiceConfirmsAndChargesOnce ()
	{
		King king = Enter (100);
		// One point of damage lets the heart have an effect. The first hit only shows "Heart" and
		// charges nothing.
		king.ReduceHP (1);
		EpicHealthDispenser dispenser = Object.FindObjectOfType<EpicHealthDispenser> ();
		Hit (king, dispenser);
		Assert.Equal ("Heart", ui.parser.GetElement<UITextInstance> ("crate_name").text);
		Engine.RunSeconds (1);
		Assert.Equal (100, ThroneRoom.instance.GetCurrentGoldStash ());
		Assert.Equal (king.maxHitpoints - 1, king.hitpoints);
		Hit (king, dispenser);
		Hit (king, dispenser);
		// After the next two hits and holding Up, the stash drops from 100 to 80 only once, and
		// hitpoints are full.
		Engine.SetKey (KeyCode.UpArrow, true);
		Engine.RunSeconds (1);
		Assert.Equal (80, ThroneRoom.instance.GetCurrentGoldStash ());
		Assert.Equal (king.maxHitpoints, king.hitpoints);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void NewsOrbShowsANewNotificationOnceAndReopensAReadOneWithoutALink ()
	{
		string lines = Path.GetTempFileName ();
		// Three lines: an image name, the link the click must open, and notification number 2.
		File.WriteAllText (lines, "logo-SD.png\nhttps://news.example/pack\n2\n");
		using (NewsServer server = new NewsServer (0, lines, Path.Combine (Engine.resourcesPath, "GUI", "logo-SD.png")))
		{
			Program.UseNewsServer (server.port);
			King king = Enter (0);
			NotificationOrb orb = Object.FindObjectOfType<NotificationOrb> ();
			Assert.True (Until (() => orb.GetComponentInChildren<ParticleSystem> ().isPlaying));
			Hit (king, orb);
			Assert.True (ui.menusOpen);
			// Waits until any MeshRenderer shows a texture 400 pixels wide.
			Assert.True (Until (() => Array.Exists (Object.FindObjectsOfType<MeshRenderer> (), r => r.material.mainTexture != null && r.material.mainTexture.width == 400)));
			StringWriter log = new StringWriter ();
			TextWriter stdout = Console.Out;
			// Console output is captured so the OpenURL line logged by the center click can be
			// checked.
			Console.SetOut (log);
			Engine.SetMouse (new Vector3 (Screen.width / 2, Screen.height / 2, 0), 0, true);
			Engine.Step ();
			Engine.SetMouse (new Vector3 (Screen.width / 2, Screen.height / 2, 0), 0, false);
			Engine.Run (2);
			Console.SetOut (stdout);
			Assert.Contains ("OpenURL: https://news.example/pack", log.ToString ());
			Assert.False (ui.menusOpen);
			Assert.Equal (2, PlayerPrefs.GetInt ("lastReadNotification"));
			// Re-enters with notification 2 already marked read, so the orb's particles must not
			// start within 0.5 s.
			king = Enter (0, () => PlayerPrefs.SetInt ("lastReadNotification", 2));
			orb = Object.FindObjectOfType<NotificationOrb> ();
			Assert.False (Until (() => orb.GetComponentInChildren<ParticleSystem> ().isPlaying, 0.5f));
			// Rewrites the file with just the image name, so the reopened notification has no
			// link. The menu is then closed with the close button.
			File.WriteAllText (lines, "logo-SD.png");
			Hit (king, orb);
			Assert.True (Until (() => Array.Exists (Object.FindObjectsOfType<MeshRenderer> (), r => r.material.mainTexture != null && r.material.mainTexture.width == 400)));
			Engine.SetMouse (new Vector3 (Screen.width / 2, Screen.height / 2, 0), 0, true);
			Engine.Step ();
			Engine.SetMouse (new Vector3 (Screen.width / 2, Screen.height / 2, 0), 0, false);
			Engine.Step ();
			TestGame.Tap ("close_notifications");
			Engine.Run (2);
			Assert.False (ui.menusOpen);
		}
		// The temp file is deleted after the server is disposed.
		File.Delete (lines);
		Assert.Empty (Engine.errors);
	}
}
