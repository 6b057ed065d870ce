namespace Cyrotor.Unity.Framework
{
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// The elements of one type, one datatable per revision of <see cref="Databases"/>. A name is
	/// found in the latest revision that holds it; loads, Add and Touch write to the current
	/// revision, so that rolling back to a revision drops all that was written since.
	/// </summary>
	public class Database<T> : IDatabase<T>, IDatabaseControl where T : IDatatableElement
	{
		private readonly List<Datatable<T>> datatables = new List<Datatable<T>>();

		public void Add(T element)
		{
			this.GetCurrentDatatable().Add(element.Name, element);
		}

		public bool ContainsKey(StaticString name)
		{
			T element;
			return this.TryGetValue(name, out element);
		}

		/// <summary>
		/// Default when no revision holds the name.
		/// </summary>
		public T GetValue(StaticString name)
		{
			return this.GetValue(name, default(T));
		}

		public T GetValue(StaticString name, T defaultValue)
		{
			T element;
			return this.TryGetValue(name, out element) ? element : defaultValue;
		}

		/// <summary>
		/// Each name once, as its latest revision holds it.
		/// </summary>
		public T[] GetValues()
		{
			Dictionary<StaticString, T> elements = new Dictionary<StaticString, T>();
			for (int i = 0; i < this.datatables.Count; i++)
			{
				foreach (KeyValuePair<StaticString, T> pair in this.datatables[i])
				{
					elements[pair.Key] = pair.Value;
				}
			}

			T[] values = new T[elements.Count];
			elements.Values.CopyTo(values, 0);
			return values;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)this.GetValues()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Takes the name out of the latest revision that holds it, so an element that a later
		/// revision touched over an earlier one gives way to that one again.
		/// </summary>
		public bool Remove(T element)
		{
			for (int i = this.datatables.Count - 1; i >= 0; i--)
			{
				if (this.datatables[i].Remove(element.Name))
				{
					return true;
				}
			}

			return false;
		}

		public void RemoveFromAllRevisions(T element)
		{
			for (int i = 0; i < this.datatables.Count; i++)
			{
				this.datatables[i].Remove(element.Name);
			}
		}

		/// <summary>
		/// Sets the element under its name in the current revision, over any earlier one.
		/// </summary>
		public void Touch(T element)
		{
			this.GetCurrentDatatable()[element.Name] = element;
		}

		public bool TryGetValue(StaticString name, out T element)
		{
			// No revision holds a null name (a caller's lookup of nothing, as the end game's politics with no history).
			if (name == null)
			{
				element = default(T);
				return false;
			}
			for (int i = this.datatables.Count - 1; i >= 0; i--)
			{
				if (this.datatables[i].TryGetValue(name, out element))
				{
					return true;
				}
			}

			element = default(T);
			return false;
		}

		/// <summary>
		/// The hashes of the files loaded, revision after revision.
		/// </summary>
		public byte[] ComputeHash()
		{
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < this.datatables.Count; i++)
			{
				if (this.datatables[i].HashBytes != null)
				{
					bytes.AddRange(this.datatables[i].HashBytes);
				}
			}

			return bytes.ToArray();
		}

		public bool LoadFile(string path, XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
		{
			return this.GetCurrentDatatable().LoadFromFile(path, overrides, extraTypes);
		}

		public bool LoadFile(TextAsset textAsset, XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
		{
			return this.GetCurrentDatatable().LoadFromTextAsset(textAsset, overrides, extraTypes);
		}

		/// <summary>
		/// Drops the datatables of the given revision and of every later one.
		/// </summary>
		public void RollbackTo(int revision)
		{
			this.datatables.RemoveAll(datatable => datatable.Revision >= revision);
		}

		private Datatable<T> GetCurrentDatatable()
		{
			int count = this.datatables.Count;
			if (count == 0 || this.datatables[count - 1].Revision != Databases.CurrentRevision)
			{
				this.datatables.Add(new Datatable<T>(Databases.CurrentRevision));
			}

			return this.datatables[this.datatables.Count - 1];
		}
	}
}
