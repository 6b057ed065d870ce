/*
 * Dictionary that maps each key to a list of values, so one key can hold several values, including
 * equal ones. Add creates the list the first time a key is used, and Remove deletes one value from
 * that list. EnumerateValues walks every list in turn. Clear and Dispose empty each list and then
 * the map, and SerializeElements writes the whole map as one element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Collections;
using Cyrotor.Serialization;

namespace Cyrotor.Collections
{
	public sealed class MultiMap<TKey, TValue> : Dictionary<TKey, List<TValue>>, IDisposable, ISerializable
	{
		public MultiMap()
		{
		}

		/// <summary>
		/// A null key or value throws NullReferenceException. Duplicates are not checked, so adding
		/// the same value twice stores it twice.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			if (key == null)
			{
				throw new NullReferenceException("key");
			}

			if (value == null)
			{
				throw new NullReferenceException("value");
			}

			if (!this.ContainsKey(key))
			{
				// The two-argument call here resolves to the dictionary's own Add, which stores
				// the new empty list under the key.
				this.Add(key, new List<TValue>());
			}

			this[key].Add(value);
		}

		public void Remove(TKey key, TValue value)
		{
			if (key == null)
			{
				throw new NullReferenceException("key");
			}

			if (value == null)
			{
				throw new NullReferenceException("value");
			}

			List<TValue> list;
			// A missing key and a missing value each throw InvalidOperationException instead of
			// returning false.
			if (this.TryGetValue(key, out list) == false)
			{
				throw new InvalidOperationException("key not found.");
			}

			if (list.Contains(value) == false)
			{
				throw new InvalidOperationException("value not found.");
			}

			// Removes only the first equal entry. A list emptied this way stays under its key, so
			// ContainsKey still returns true.
			list.Remove(value);
		}

		/// <summary>
		/// Yields values list by list in the dictionary's enumeration order, then by index within
		/// each list.
		/// </summary>
		public IEnumerator<TValue> EnumerateValues()
		{
			foreach (List<TValue> list in this.Values)
			{
				int i = 0;
				while (i < list.Count)
				{
					yield return list[i];
					i++;
				}
			}
			yield break;
		}

		/// <summary>
		/// Hides the dictionary's Clear and empties each list first, so anyone still holding one of
		/// those lists sees it empty too.
		/// </summary>
		public new void Clear()
		{
			foreach (var kvp in this)
			{
				kvp.Value.Clear();
			}
			base.Clear();
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		/// <summary>
		/// Each value keeps its type, so a value of a derived type (a pirate lair among colonised star
		/// systems) reads back as that type.
		/// </summary>
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			serializer.SerializeElement<TKey, List<TValue>>("Values", this, SerializationOption.SerializeTypeName);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Clear();
			}
		}
	}
}
