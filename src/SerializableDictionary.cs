/*
 * Dictionary subclass marked serializable. The protected constructor lets BinaryFormatter rebuild
 * it through Dictionary's serialization support.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
	public SerializableDictionary()
	{
	}

	protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
