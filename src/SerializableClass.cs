/*
 * Base for classes that save themselves through .NET ISerializable and record the name of every
 * value they write. When saving, GetObjectData keeps the SerializationInfo, starts an empty name
 * list, and lets the subclass call AddValue in OnGetObjectData; the list is then stored under
 * "entries". When loading, the constructor restores that list and calls OnDeserialize, where the
 * subclass reads values back with GetValue. GetValue returns null for a name that was not
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[System.Serializable]
public abstract class SerializableClass : ISerializable
{
	private SerializationInfo info;
	private List<string> entries;

	public SerializableClass ()
	{
		if (entries == null)
		{
			entries = new List<string> ();
		}
	}			
	
	public SerializableClass (SerializationInfo info, StreamingContext context)
	{
		this.info = info;
		// SerializationInfo.GetValue throws if "entries" was never written.
		string[] arr = (string[])info.GetValue ("entries", typeof(string[]));
		entries = new List<string>(arr);
		
		OnDeserialize ();
	}	
	
	protected void RemoveEntry (string entry)
	{
		if (entries != null && HasEntry (entry))
		{
			entries.Remove (entry);
		}
	}

	protected object GetValue (string name, Type type)
	{
		if (entries == null || !HasEntry (name))
		{
			// A missing name is logged rather than passed to SerializationInfo, which would throw.
			ZenderixDebug.Log("Trying to fetch a non-existent entry: " + name + " (" + entries + ")");
			return null;
		}

		return info.GetValue (name, type);
	}
	
	protected abstract void OnDeserialize ();

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		this.info = info;
		// Starting a new list stops names from an earlier save from being written again.
		entries = new List<string>();
		
		OnGetObjectData ();
		
		// This runs after OnGetObjectData, so the list holds every name the subclass added.
		info.AddValue ("entries", entries.ToArray (), typeof(string[]));
	}	
	
	protected abstract void OnGetObjectData ();

	protected void AddValue (string entry, object value, Type type)
	{
		entries.Add (entry);
		info.AddValue (entry, value, type);
	}
	
	protected bool HasEntry (string entry)
	{
		if (entries == null)
		{
			return false;
		}

		return entries.Contains (entry);
	}
}
