// Stands in for UnityEngine.Input: key, button, mouse and touch state that the host or a test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		/// <summary>
		/// Only these button names exist here, and any other name throws; Unity's default input
		/// settings also define buttons such as Fire2 and Fire3.
		/// </summary>
		static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
		{
			{ "Fire1", new KeyCode[] { KeyCode.Space, KeyCode.LeftControl, KeyCode.Mouse0 } },
			{ "Jump", new KeyCode[] { KeyCode.Space } },
			{ "Submit", new KeyCode[] { KeyCode.Return } },
			{ "Start", new KeyCode[] { KeyCode.Return } },
			{ "Cancel", new KeyCode[] { KeyCode.Escape } },
			{ "Back", new KeyCode[] { KeyCode.Escape } },
		};

		public static Vector3 mousePosition { get; internal set; }
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }

		internal static void Set(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key))
				down.Add(key);
			else if (!pressed && held.Remove(key))
				up.Add(key);
		}

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
		}

		internal static void Clear()
		{
			held.Clear();
			EndFrame();
			mousePosition = Vector3.zero;
			touches = new Touch[0];
		}

		static KeyCode Parse(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1 && char.IsDigit(n[0]))
				return KeyCode.Alpha0 + (n[0] - '0');
			if (n == "up" || n == "down" || n == "left" || n == "right")
				n += "arrow";
			return (KeyCode)Enum.Parse(typeof(KeyCode), n.Replace(" ", ""), true);
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Parse(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		static KeyCode[] Button(string name)
		{
			KeyCode[] keys;
			if (!buttons.TryGetValue(name, out keys))
				throw new ArgumentException("Input Button " + name + " is not setup.");
			return keys;
		}

		public static bool GetButton(string name) { return Array.Exists(Button(name), GetKey); }
		public static bool GetButtonDown(string name) { return Array.Exists(Button(name), GetKeyDown); }
		public static bool GetButtonUp(string name) { return Array.Exists(Button(name), GetKeyUp); }

		public static float GetAxisRaw(string name)
		{
			switch (name)
			{
				case "Horizontal":
					return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Vertical":
					return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				case "Mouse X":
				case "Mouse Y":
					// Mouse axes always read 0 here, unlike Unity, which reports how far the mouse
					// moved.
					return 0f;
			}
			throw new ArgumentException("Input Axis " + name + " is not setup.");
		}

		public static float GetAxis(string name)
		{
			// This returns the raw value with no smoothing, unlike Unity, which eases keyboard
			// axes toward their target using the axis gravity and sensitivity.
			return GetAxisRaw(name);
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7
	}
}
