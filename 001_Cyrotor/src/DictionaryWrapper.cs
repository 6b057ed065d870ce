using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Stores the dictionary as parallel key and value lists, which the engine serializer can write,
/// then rebuilds it on load.
/// </summary>
public class DictionaryWrapper<Key, Value> : UnityEngine.ISerializationCallbackReceiver
{
	// save the dictionary to lists
	public void OnBeforeSerialize()
	{
		// Lists are rebuilt from scratch so entries removed from the dictionary do not linger.
		keys.Clear();
		values.Clear();
		foreach (var kvp in wrappedDictionary)
		{
			keys.Add(kvp.Key);
			values.Add(kvp.Value);
		}
	}

	// load dictionary from lists
	public void OnAfterDeserialize()
	{
		// Mismatched lists leave the existing dictionary untouched instead of pairing wrong
		// values.
		if (keys.Count != values.Count)
		{
			Cyrotor.Unity.Graphics.Diagnostics.LogError("Serialization error: Key and value lists doesn't match");
			return;
		}
		wrappedDictionary.Clear();
		for (int i = 0; i < keys.Count; ++i)
		{
			// Null keys are skipped because Dictionary.Add throws on them; duplicate keys still
			// throw.
			if (keys[i] == null)
				continue;
			wrappedDictionary.Add(keys[i], values[i]);
		}
	}

	// our dictionary wrapping logic here
	private Dictionary<Key, Value> wrappedDictionary;

	// desired functionality: accessing the dictionary!
	public Dictionary<Key, Value> Dictionary
	{
		get { return wrappedDictionary; }
	}

	// don't forget the initialization of the objecs in the constructors
	public DictionaryWrapper()
	{
		wrappedDictionary = new Dictionary<Key, Value>();
		keys = new List<Key>();
		values = new List<Value>();
	}

	public DictionaryWrapper(Dictionary<Key, Value> dict)
	{
		// The passed dictionary is kept by reference, so later changes to it are what gets
		// serialized.
		wrappedDictionary = dict;
		keys = new List<Key>();
		values = new List<Value>();
	}
	// serialized copies of the dictionary content
	[SerializeField]
	private List<Key> keys;
	[SerializeField]
	private List<Value> values;
}
