/*
 * Reads or writes one object graph on a stream, using a BinaryReader or a BinaryWriter according
 * to the mode. The SerializeElement overloads frame each element with BeginWriteElement and
 * EndWriteElement, or with BeginReadElement and EndReadElement. They pass the content to
 * SerializeContent for ISerializable objects or to SerializeValue for anything else, and
 * collections hand their items to SerializeSubElement. While reading, elementEnds holds the end of
 * every open element; EndReadElement jumps there and IsStartOfElement uses it as its limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// The binary form of the framework's serialization, over BinaryWriter/BinaryReader. Attributes
	/// follow each other in the order of the calls; each element is written as its name, the length
	/// of its content and the content, so a reader checks the names as XmlSerializer does and Skip
	/// can pass over an element that an older version wrote. Every ISerializable starts with its
	/// version (0 for a type without one), so data written before a type had a version still reads.
	/// The stream must be seekable.
	/// </summary>
	public class BinarySerializer : Serializer
	{
		public new class Settings : Serializer.Settings
		{
			public Settings(bool autorizeInstantiationOfObjectsWithoutDefaultConstructor = false)
				: base(autorizeInstantiationOfObjectsWithoutDefaultConstructor)
			{
			}
		}

		private BinaryReader reader;

		private BinaryWriter writer;

		/// <summary>
		/// Absolute stream positions where the open elements end, innermost on top;
		/// BeginReadElement pushes them and EndReadElement pops them.
		/// </summary>
		private readonly Stack<long> elementEnds = new Stack<long>();

		public BinarySerializer(Stream stream, SerializationMode mode, Settings settings)
			: base(stream, mode, settings)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (mode == SerializationMode.Read)
			{
				// The last argument leaves the stream open when the reader or writer is disposed.
				reader = new BinaryReader(stream, Encoding.UTF8, true);
			}
			else
			{
				writer = new BinaryWriter(stream, Encoding.UTF8, true);
			}
		}

		public override T SerializeAttribute<T>(string attributeName, T value)
		{
			if (string.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentNullException("attributeName");
			}
			// The attribute name must not be empty, but it is never written to the stream.
			return SerializeValue(value);
		}

		public override T SerializeElement<T>(string elementName, T value, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return value;
			}
			if (Mode == SerializationMode.Write)
			{
				long start = BeginWriteElement(elementName);
				// The element content starts with a null flag, then a type name that is empty
				// unless SerializeTypeName is set, then the value.
				writer.Write(value == null);
				if (value != null)
				{
					writer.Write((serializationOptions & SerializationOption.SerializeTypeName) != 0 ? GetAssemblyTypeName(value.GetType()) : string.Empty);
					SerializeContent(value);
				}
				EndWriteElement(start);
				return value;
			}
			BeginReadElement(elementName);
			if (reader.ReadBoolean())
			{
				value = default(T);
			}
			else
			{
				string typeName = reader.ReadString();
				// Reading into a null non-string target needs an instance first; a string is read
				// whole by SerializeValue instead.
				if (value == null && typeof(T) != typeof(string))
				{
					if ((serializationOptions & SerializationOption.DontInstantiateElements) != 0)
					{
						// With DontInstantiateElements the target stays null and EndReadElement
						// jumps over the stored content.
						EndReadElement();
						return value;
					}
					try
					{
						value = CreateInstance<T>(typeName);
					}
					catch (Exception) when ((serializationOptions & SerializationOption.IgnoreWhenInstantiationFail) != 0)
					{
						EndReadElement();
						return default(T);
					}
				}
				value = SerializeContent(value);
			}
			EndReadElement();
			return value;
		}

		public override T[] SerializeElement<T>(string elementName, T[] array, string subElementName, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return array;
			}
			List<T> elementList = array != null ? new List<T>(array) : null;
			// The array is read through a list copy with AppendContent removed, so outside
			// DontInstantiateElements the copy is cleared and refilled, and the old array is put
			// in front afterwards when AppendContent is set: array [a, b] with stored [c] gives
			// [a, b, c].
			elementList = SerializeElement(elementName, elementList, subElementName, serializationOptions & ~SerializationOption.AppendContent);
			if (Mode == SerializationMode.Write || elementList == null)
			{
				return Mode == SerializationMode.Write ? array : null;
			}
			if ((serializationOptions & SerializationOption.AppendContent) != 0 && array != null)
			{
				elementList.InsertRange(0, array);
			}
			return elementList.ToArray();
		}

		public override List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return list;
			}
			// Items default to the element name plus Item, so Units holds UnitsItem elements.
			subElementName = subElementName ?? elementName + "Item";
			if (Mode == SerializationMode.Write)
			{
				long start = BeginWriteElement(elementName);
				writer.Write(list == null);
				if (list != null)
				{
					// Items whose ISerializationFilter asks to be skipped are dropped before the
					// count is written, so the count matches the items that follow.
					List<T> kept = list.FindAll(item => !(item is ISerializationFilter filter) || !filter.SkipSerialization);
					writer.Write(kept.Count);
					for (int index = 0; index < kept.Count; index++)
					{
						SerializeSubElement(subElementName, kept[index], serializationOptions);
					}
				}
				EndWriteElement(start);
				return list;
			}
			BeginReadElement(elementName);
			if (reader.ReadBoolean())
			{
				list = null;
			}
			else
			{
				int count = reader.ReadInt32();
				// Fill mode reads into the items already in the list, by index, and never adds;
				// stored items beyond the list's length are passed through without being stored.
				bool fill = (serializationOptions & SerializationOption.DontInstantiateElements) != 0;
				if (list == null)
				{
					list = new List<T>(count);
				}
				else if (!fill && (serializationOptions & SerializationOption.AppendContent) == 0)
				{
					list.Clear();
				}
				// Outside fill mode with AppendContent, new items go after the existing ones: with
				// 2 items present and 3 stored, indices 2 to 4 are added, giving 5.
				int offset = fill ? 0 : list.Count;
				for (int index = 0; index < count; index++)
				{
					T item = fill && index < list.Count ? list[index] : default(T);
					item = SerializeSubElement(subElementName, item, serializationOptions);
					if (offset + index < list.Count)
					{
						list[offset + index] = item;
					}
					else if (!fill)
					{
						list.Add(item);
					}
				}
			}
			EndReadElement();
			return list;
		}

		public override Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return dictionary;
			}
			if (Mode == SerializationMode.Write)
			{
				long start = BeginWriteElement(elementName);
				writer.Write(dictionary == null);
				if (dictionary != null)
				{
					writer.Write(dictionary.Count);
					foreach (KeyValuePair<TKey, TValue> pair in dictionary)
					{
						SerializeSubElement("Key", pair.Key, serializationOptions);
						SerializeSubElement("Value", pair.Value, serializationOptions);
					}
				}
				EndWriteElement(start);
				return dictionary;
			}
			BeginReadElement(elementName);
			if (reader.ReadBoolean())
			{
				dictionary = null;
			}
			else
			{
				int count = reader.ReadInt32();
				if (dictionary == null)
				{
					dictionary = new Dictionary<TKey, TValue>(count);
				}
				else if ((serializationOptions & SerializationOption.AppendContent) == 0)
				{
					dictionary.Clear();
				}
				for (int index = 0; index < count; index++)
				{
					TKey key = SerializeSubElement("Key", default(TKey), serializationOptions);
					// A null key cannot index the dictionary, so the data is rejected.
					if (key == null)
					{
						throw new InvalidDataException("Dictionary key should not be null.");
					}
					// The existing value for the key is passed in so it is read into; a key stored
					// twice keeps its last value.
					dictionary.TryGetValue(key, out TValue value);
					dictionary[key] = SerializeSubElement("Value", value, serializationOptions);
				}
			}
			EndReadElement();
			return dictionary;
		}

		public override void Skip(string elementName)
		{
			if (Mode == SerializationMode.Read && IsStartOfElement(elementName))
			{
				reader.ReadString();
				int length = reader.ReadInt32();
				// Moves past the content without reading it; if the next element has another name,
				// nothing is consumed.
				Stream.Position += length;
			}
		}

		protected override bool IsStartOfElement(string elementName)
		{
			// At or past the end of the current element, or of the stream at top level, no element
			// can start here.
			if (Stream.Position >= (elementEnds.Count > 0 ? elementEnds.Peek() : Stream.Length))
			{
				return false;
			}
			long position = Stream.Position;
			// The name is only peeked and the position restored, so a later BeginReadElement reads
			// it again.
			bool found = reader.ReadString() == elementName;
			Stream.Position = position;
			return found;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// The writer is flushed before disposal so that buffered bytes reach the stream,
				// which stays open.
				writer?.Flush();
				writer?.Dispose();
				reader?.Dispose();
			}
			writer = null;
			reader = null;
		}

		private T SerializeContent<T>(T value)
		{
			ISerializable serializable = value as ISerializable;
			if (serializable == null)
			{
				return SerializeValue(value);
			}
			VersionProvider versionProvider = GetVersionProvider(serializable);
			if (Mode == SerializationMode.Write)
			{
				// The version precedes the attributes so that VersionNumber is set before
				// SerializeAttributes and SerializeElements can branch on it.
				writer.Write(versionProvider.VersionNumber);
			}
			else
			{
				versionProvider.VersionNumber = reader.ReadUInt32();
			}
			serializable.SerializeAttributes(this, versionProvider);
			serializable.SerializeElements(this, versionProvider);
			ReleaseVersionProvider(versionProvider);
			return (T)serializable;
		}

		/// <summary>
		/// A value of a primitive type goes as itself; any other as its text (null kept apart).
		/// </summary>
		private T SerializeValue<T>(T value)
		{
			Type type = typeof(T);
			if (Mode == SerializationMode.Write)
			{
				// Each case also tests typeof(T), because the reader picks its branch from
				// typeof(T) alone; an int held in an object-typed T therefore goes as text on both
				// sides.
				switch ((object)value)
				{
				case bool boolean when type == typeof(bool):
					writer.Write(boolean);
					break;
				case int integer when type == typeof(int):
					writer.Write(integer);
					break;
				case uint unsigned when type == typeof(uint):
					writer.Write(unsigned);
					break;
				case long integer64 when type == typeof(long):
					writer.Write(integer64);
					break;
				case ulong unsigned64 when type == typeof(ulong):
					writer.Write(unsigned64);
					break;
				case float single when type == typeof(float):
					writer.Write(single);
					break;
				case double number when type == typeof(double):
					writer.Write(number);
					break;
				default:
					// A null value matches no case and ends here; the bool flag lets the reader
					// tell null from empty text.
					string valueText = ToString(value);
					writer.Write(valueText != null);
					if (valueText != null)
					{
						writer.Write(valueText);
					}
					break;
				}
				return value;
			}
			if (type == typeof(bool))
			{
				return (T)(object)reader.ReadBoolean();
			}
			if (type == typeof(int))
			{
				return (T)(object)reader.ReadInt32();
			}
			if (type == typeof(uint))
			{
				return (T)(object)reader.ReadUInt32();
			}
			if (type == typeof(long))
			{
				return (T)(object)reader.ReadInt64();
			}
			if (type == typeof(ulong))
			{
				return (T)(object)reader.ReadUInt64();
			}
			if (type == typeof(float))
			{
				return (T)(object)reader.ReadSingle();
			}
			if (type == typeof(double))
			{
				return (T)(object)reader.ReadDouble();
			}
			return FromString(reader.ReadBoolean() ? reader.ReadString() : null, value);
		}

		private long BeginWriteElement(string elementName)
		{
			writer.Write(elementName);
			// This is a placeholder for the content length, which EndWriteElement fills in once
			// the content has been written.
			writer.Write(0);
			// Flush so that Stream.Position counts every byte the writer holds.
			writer.Flush();
			return Stream.Position;
		}

		private void EndWriteElement(long start)
		{
			writer.Flush();
			long end = Stream.Position;
			// The length sits in the four bytes just before start; the writer then goes back to
			// end so that writing continues after the element.
			Stream.Position = start - sizeof(int);
			writer.Write((int)(end - start));
			writer.Flush();
			Stream.Position = end;
		}

		private void BeginReadElement(string elementName)
		{
			string name = reader.ReadString();
			if (name != elementName)
			{
				throw new InvalidDataException(string.Format("Element '{0}' expected, '{1}' found.", elementName, name));
			}
			int length = reader.ReadInt32();
			// EndReadElement seeks to this end, so any content the reading type left unread is
			// skipped.
			elementEnds.Push(Stream.Position + length);
		}

		private void EndReadElement()
		{
			Stream.Position = elementEnds.Pop();
		}
	}
}
