using System.Collections.Generic;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// The elements side of ISerializable, beside IAttributesSerializer: each call writes the value
	/// in Write mode and returns what was read in Read mode, so the result is assigned back.
	/// </summary>
	public interface IElementsSerializer
	{
		Serializer.SerializationMode Mode { get; }

		T SerializeElement<T>(string elementName, T value);

		T SerializeElement<T>(string elementName, T value, SerializationOption serializationOptions);

		T[] SerializeElement<T>(string elementName, T[] array);

		T[] SerializeElement<T>(string elementName, T[] array, string subElementName);

		T[] SerializeElement<T>(string elementName, T[] array, SerializationOption serializationOptions);

		T[] SerializeElement<T>(string elementName, T[] array, string subElementName, SerializationOption serializationOptions);

		List<T> SerializeElement<T>(string elementName, List<T> list);

		List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName);

		List<T> SerializeElement<T>(string elementName, List<T> list, SerializationOption serializationOptions);

		List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName, SerializationOption serializationOptions);

		Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary);

		Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary, SerializationOption serializationOptions);

		/// <summary>
		/// Reads past the element when it is there (data written by an older version); writes nothing.
		/// </summary>
		void Skip(string elementName);
	}
}
