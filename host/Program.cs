using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// Starts the game as a player would: registers the scenes, loads the first one and runs frames.
public static class Program
{
	public static int Main (string[] args)
	{
		string scene = "Splash";
		Engine.SetScreen (1280, 720);
		int frames = -1;
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
			case "--scene": scene = value; i++; break;
			case "--screen":
				string[] size = value.Split ('x');
				Engine.SetScreen (int.Parse (size[0]), int.Parse (size[1]));
				i++;
				break;
			case "--platform": Engine.platform = (RuntimePlatform)Enum.Parse (typeof(RuntimePlatform), value); i++; break;
			case "--editor": Engine.isEditor = true; break;
			case "--debug": Engine.isDebugBuild = true; break;
			case "--press": Engine.PressButton (value); i++; break;
			case "--data": Engine.persistentDataPath = value; i++; break;
			case "--frames": frames = int.Parse (value); i++; break;
			case "--news": UseNewsServer (int.Parse (value)); i++; break;
			default:
				Console.Error.WriteLine ("usage: host [--scene NAME] [--screen WxH] [--platform NAME] [--editor] [--debug] [--press LABEL] [--data DIR] [--frames N] [--news PORT]");
				return 2;
			}
		}
		Scenes.Register ();
		Engine.LoadScene (scene);
		Stopwatch clock = Stopwatch.StartNew ();
		for (int frame = 0; frames < 0 || frame < frames; frame++)
		{
			Keys.Poll ();
			Engine.Step ();
			if (Engine.quitRequested)
			{
				break;
			}
			if (frames < 0)
			{
				int wait = (int)((frame + 1) * 1000 / 30 - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					Thread.Sleep (wait);
				}
			}
		}
		if (!Engine.quitRequested)
		{
			Application.Quit ();
		}
		Engine.Reset ();
		return 0;
	}

	public static void UseNewsServer (int port)
	{
		Engine.RedirectHost ("www.game-news.example", "127.0.0.1:" + port);
		Engine.RedirectHost ("www.notifications.example", "127.0.0.1:" + port);
	}
}

// Keys typed in the terminal become Input: a terminal sends no key-up, so a key is held for a few frames.
// Piped input is a script of one character per frame: a letter, a digit, space, Escape, or anything else for none.
// B, H, Q and E are the controller's buttons 1, 3, 4 and 6, which the menus read: keys the game does not read.
static class Keys
{
	const int holdFrames = 6;
	static readonly System.Collections.Generic.Dictionary<KeyCode, int> held = new System.Collections.Generic.Dictionary<KeyCode, int> ();
	static readonly System.Collections.Generic.Dictionary<char, KeyCode> buttons = new System.Collections.Generic.Dictionary<char, KeyCode> {
		{ 'b', KeyCode.JoystickButton1 }, { 'h', KeyCode.JoystickButton3 }, { 'q', KeyCode.JoystickButton4 }, { 'e', KeyCode.JoystickButton6 }
	};

	public static void Poll ()
	{
		while (!Console.IsInputRedirected && Console.KeyAvailable)
		{
			KeyCode key;
			ConsoleKeyInfo typed = Console.ReadKey (true);
			if (typed.Key == ConsoleKey.Enter)
			{
				Press (KeyCode.Return);
			}
			else if (Key (typed.KeyChar, out key) || Enum.TryParse (typed.Key.ToString (), out key))
			{
				Press (key);
			}
		}
		int c = Console.IsInputRedirected ? Console.Read () : -1;
		KeyCode scripted;
		if (c > 0 && Key ((char)c, out scripted))
		{
			Press (scripted);
		}
		foreach (KeyCode key in new System.Collections.Generic.List<KeyCode> (held.Keys))
		{
			if (--held[key] <= 0)
			{
				held.Remove (key);
				Engine.SetKey (key, false);
			}
		}
	}

	static void Press (KeyCode key)
	{
		Engine.SetKey (key, true);
		held[key] = holdFrames;
	}

	static bool Key (char c, out KeyCode key)
	{
		c = char.ToLowerInvariant (c);
		if (c == ' ' || c == 27)
		{
			key = c == ' ' ? KeyCode.Space : KeyCode.Escape;
			return true;
		}
		if (c >= '0' && c <= '9')
		{
			key = KeyCode.Alpha0 + (c - '0');
			return true;
		}
		return buttons.TryGetValue (c, out key) || c >= 'a' && c <= 'z' && Enum.TryParse (c.ToString ().ToUpperInvariant (), out key);
	}
}
