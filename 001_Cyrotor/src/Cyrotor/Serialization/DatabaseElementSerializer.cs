using Cyrotor.Unity.Framework;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// Serializes a datatable element by reference: the name of the element is written, and on read
	/// the element of that name is looked up in the database. An element that the database no longer
	/// holds reads back as null, with its ReferenceName kept for the caller to report.
	/// </summary>
	public class DatabaseElementSerializer<T> : ISerializable where T : IDatatableElement
	{
		private readonly IDatabase<T> database;

		public DatabaseElementSerializer(T element, IDatabase<T> database)
		{
			this.database = database;
			Element = element;
			ReferenceName = element != null ? element.Name : null;
		}

		public T Element { get; private set; }

		public StaticString ReferenceName { get; private set; }

		public static implicit operator T(DatabaseElementSerializer<T> serializer)
		{
			return serializer == null ? default(T) : serializer.Element;
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			ReferenceName = serializer.SerializeAttribute("ReferenceName", ReferenceName);
			if (serializer.Mode == Serializer.SerializationMode.Read)
			{
				T element = default(T);
				if (!StaticString.IsNullOrEmpty(ReferenceName) && database != null)
				{
					database.TryGetValue(ReferenceName, out element);
				}
				Element = element;
			}
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
