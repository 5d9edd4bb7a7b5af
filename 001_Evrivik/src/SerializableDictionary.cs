using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary that keeps its entries in two serialized lists, keys and values, so that it can be
/// stored in assets and JSON. The lists are read into the dictionary on first lookup.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue>
{
	[SerializeField] private List<TKey> keys = new List<TKey>();
	[SerializeField] private List<TValue> values = new List<TValue>();

	[NonSerialized] private Dictionary<TKey, TValue> dictionary;

	private Dictionary<TKey, TValue> Dictionary
	{
		get
		{
			if (dictionary == null)
			{
				dictionary = new Dictionary<TKey, TValue>();
				int count = keys != null && values != null ? Math.Min(keys.Count, values.Count) : 0;
				for (int i = 0; i < count; i++)
				{
					dictionary[keys[i]] = values[i];
				}
			}
			return dictionary;
		}
	}

	public bool ContainsKey(TKey key)
	{
		return Dictionary.ContainsKey(key);
	}

	public TValue this[TKey key]
	{
		get { return Dictionary[key]; }
	}
}
