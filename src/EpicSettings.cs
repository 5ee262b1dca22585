/*
 * Static game settings stored in PlayerPrefs as 1 or 0 integers. Some setters also push the value
 * into the music player, the sound manager or the joystick. Load must run before floatingControls
 * is set, because that setter uses the stored joystick.
 */
using UnityEngine;

public class EpicSettings
{
	public static bool _trial = false;
	static EpicGhostJoystick joystic;
	static bool _virtualController;
	public static void Load (EpicGhostJoystick js)
	{
		joystic = js;
		// Assigning each setting to itself reads the stored value and runs its setter, which
		// applies it to the music player, sound manager and joystick.
		music = music;
		sound = sound;
		floatingControls = floatingControls;
		// The virtual controller flag is cached in a field and is on when it has never been saved.
		virtualController = PlayerPrefs.GetInt("virtual", 1) == 1;
	}
	
	public static bool trial
	{
		get
		{
			return _trial;
		}
	}
	
	public static bool lowEndDevice
	{
		get
		{
			if (Application.isEditor && EpicDebugger.instance.forceLowEndDevice)
			{
				return true;
			}
			// systemMemorySize is in megabytes, so devices under 520 MB count as low end.
			return SystemInfo.systemMemorySize < 520;
		}
	}
	
	public static int GetState (string name)
	{
		// A missing key reads as 0.
		return PlayerPrefs.GetInt(name);
	}
	
	public static bool music
	{
		get
		{
			return PlayerPrefs.GetInt("music", 1) == 1;
		}
		set
		{
			MusicPlayer.isEnabled = value;
			PlayerPrefs.SetInt("music", value ? 1 : 0);
		}
	}
	
	public static bool showJoystick
	{
		get
		{
			if (Application.isEditor)
			{
				return EpicDebugger.instance.showJoystic;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iPhone the on-screen joystick shows only when no hardware controllers are
				// connected.
				return AppleControllerPlugin.GetControllers() == 0;
			}
			else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.MetroPlayerARM)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	
	public static bool casual
	{
		get
		{
			return PlayerPrefs.GetInt("casual", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("casual", value ? 1 : 0);
		}
	}
	
	public static bool gameExists
	{
		get
		{
			return PlayerPrefs.GetInt("gameExists", 0) == 1;
		}
		set
		{
			if (!value)
			{
				// Setting this to false also resets difficultyLevelSet; setting it to true leaves
				// difficultyLevelSet unchanged.
				difficultyLevelSet = false;
			}
			PlayerPrefs.SetInt("gameExists", (value ? 1 : 0));
		}
	}
	
	public static bool permadeath
	{
		get
		{
			return PlayerPrefs.GetInt("permadeath", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("permadeath", value ? 1 : 0);
		}
	}
	
	public static bool virtualController
	{
		get
		{
			return _virtualController;
		}
		set
		{
			_virtualController = value;
			PlayerPrefs.SetInt("virtual", value ? 1 : 0);
		}
	}

	public static bool EnableEveryplay
	{
		get { return false; }
	}
	
	public static bool tapToMove
	{
		get
		{
			return PlayerPrefs.GetInt("tapToMove", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("tapToMove", value ? 1 : 0);
		}
	}
	public static bool sound
	{
		get
		{
			return PlayerPrefs.GetInt("sound", 1) == 1;
		}
		set
		{
			SoundManager.enabled = value;
			PlayerPrefs.SetInt("sound", value ? 1 : 0);
		}
	}
	
	public static bool floatingControls
	{
		get
		{
			return PlayerPrefs.GetInt("floating", 0) == 1;
		}
		set
		{
			joystic.floating = value;
			PlayerPrefs.SetInt("floating", value ? 1 : 0);
		}
	}
	
	public static bool difficultyLevelSet
	{
		get
		{
			return PlayerPrefs.GetInt("difficultyLevelSet", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("difficultyLevelSet", value ? 1 : 0);
		}
	}
}
