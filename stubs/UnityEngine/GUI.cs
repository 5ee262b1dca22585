// Stands in for Unity's immediate-mode GUI: controls return their input values; the host presses buttons by label.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		internal static readonly List<string> pressed = new List<string>();

		internal static bool Pressed(string label)
		{
			return pressed.Remove(label);
		}
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Pressed(text) ? !value : value; }
		/// <summary>
		/// TextField never changes the text here, unlike Unity, which returns the text as the user
		/// edited it.
		/// </summary>
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}

	public sealed class GUILayoutOption
	{
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8
	}

	public sealed class Event
	{
		public EventType type;
		public static Event current { get; internal set; }
	}
}
