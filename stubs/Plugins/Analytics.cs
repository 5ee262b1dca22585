// Stand-in for the analytics plug-in: records the session and events in a list on this machine and sends nothing.
using System.Collections.Generic;

public static class Analytics
{
	public class Event
	{
		public string name;
		public bool timed;
		public bool ended;
		public Dictionary<string, string> parameters;
	}

	public static bool started;
	public static readonly List<Event> events = new List<Event>();

	public static void Start()
	{
		started = true;
	}

	public static void LogEvent(string eventName, bool timed, Dictionary<string, string> parameters)
	{
		events.Add(new Event { name = eventName, timed = timed, parameters = parameters });
	}

	public static void EndTimedEvent(string eventName)
	{
		Event last = events.FindLast(e => e.name == eventName && e.timed && !e.ended);
		if (last != null)
		{
			last.ended = true;
		}
	}
}
