namespace Cyrotor.Unity.Framework
{
	using System.Collections.Generic;

	/// <summary>
	/// The elements of one type, looked up by name. A database holds one datatable per revision of
	/// <see cref="Databases"/>: a name is found in the latest revision that holds it, and loads, Add and
	/// Touch go to the current revision, so that a rollback undoes them.
	/// </summary>
	public interface IDatabase<T> : IEnumerable<T> where T : IDatatableElement
	{
		void Add(T element);

		bool ContainsKey(StaticString name);

		T GetValue(StaticString name);

		T GetValue(StaticString name, T defaultValue);

		T[] GetValues();

		bool Remove(T element);

		void RemoveFromAllRevisions(T element);

		void Touch(T element);

		bool TryGetValue(StaticString name, out T element);
	}
}
