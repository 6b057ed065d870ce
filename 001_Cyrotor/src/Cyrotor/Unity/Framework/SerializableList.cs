/*
 * Wraps a settable List<T> named Elements, which is null until assigned.
 */
namespace Cyrotor.Unity.Framework
{
	using System.Collections.Generic;

	public class SerializableList<T>
	{
		public SerializableList()
		{
		}

		public List<T> Elements
		{
			get;
			set;
		}
	}
}
