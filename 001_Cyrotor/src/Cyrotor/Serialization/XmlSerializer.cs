/*
 * Reads or writes an object graph as XML over a stream the caller owns, with the direction fixed
 * once in the constructor. In write mode the constructor opens the document and the root element,
 * each SerializeElement or SerializeAttribute call emits nodes, and Dispose closes the root and
 * flushes. In read mode the constructor positions the reader just inside the root, the same calls
 * consume nodes in the order they were written, and CheckStreamIntegrityAfterSerialization
 * consumes the root end tag. Attributes live on an element's start tag, so every attribute is
 * handled before that tag is passed: Null, Type, Count, version and the object's own attributes.
 * Collections carry a Count attribute and one child per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Cyrotor.Serialization
{
	public class XmlSerializer : Serializer
	{
		/// <summary>
		/// Options used by the constructor. RootName must be non-empty and names the root element
		/// in both directions. LightMode only affects writing: it drops indentation and new lines
		/// and turns off character checking, giving compact output.
		/// </summary>
		public class Settings : Serializer.Settings
		{
			public string RootName;

			public bool LightMode;

			public Settings(string rootName, bool lightMode = false, bool autorizeInstantiationOfObjectsWithoutDefaultConstructor = false)
				: base(autorizeInstantiationOfObjectsWithoutDefaultConstructor)
			{
				RootName = rootName;
				LightMode = lightMode;
			}
		}

		/// <summary>
		/// Only one of xmlReader and xmlWriter is created, depending on Mode, and the other stays
		/// null. Dispose relies on this to decide what to close.
		/// </summary>
		private XmlReader xmlReader;

		private XmlWriter xmlWriter;

		private static string[] reservedAttributeNames = new string[2] { "Type", "Null" };

		public XmlSerializer(Stream stream, SerializationMode mode, Settings settings)
			: base(stream, mode, settings)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (string.IsNullOrEmpty(settings.RootName))
			{
				throw new ArgumentNullException("rootName");
			}
			switch (base.Mode)
			{
			case SerializationMode.Read:
			{
				// Comments and whitespace are dropped so the reader lands only on elements and
				// text, which the element and attribute reads below depend on.
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.IgnoreComments = true;
				xmlReaderSettings.IgnoreWhitespace = true;
				xmlReader = XmlReader.Create(stream, xmlReaderSettings);
				// Moves to the root element wherever it sits, then past its start tag, so the
				// first read call sees the root's first child.
				xmlReader.ReadToDescendant(settings.RootName);
				xmlReader.ReadStartElement(settings.RootName);
				break;
			}
			case SerializationMode.Write:
			{
				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.Encoding = Encoding.UTF8;
				xmlWriterSettings.Indent = true;
				xmlWriterSettings.IndentChars = "    ";
				xmlWriterSettings.NewLineChars = "\r\n";
				xmlWriterSettings.NewLineHandling = NewLineHandling.Replace;
				xmlWriterSettings.OmitXmlDeclaration = false;
				// With CloseOutput false, closing the writer leaves the stream open, and the
				// caller remains responsible for closing it.
				xmlWriterSettings.CloseOutput = false;
				// LightMode overrides the indented layout set just above.
				if (settings.LightMode)
				{
					xmlWriterSettings.Indent = false;
					xmlWriterSettings.NewLineChars = string.Empty;
					xmlWriterSettings.NewLineHandling = NewLineHandling.None;
					xmlWriterSettings.CheckCharacters = false;
				}
				xmlWriter = XmlWriter.Create(stream, xmlWriterSettings);
				xmlWriter.WriteStartDocument();
				// The root start tag opened here is closed only in Dispose.
				xmlWriter.WriteStartElement(settings.RootName);
				break;
			}
			default:
				throw new ArgumentException("Unsuported serialization mode.", "mode");
			}
		}

		/// <summary>
		/// Rejects a null or empty attribute name, then defers to SerializeAttribute_NoCheck.
		/// </summary>
		public override T SerializeAttribute<T>(string attributeName, T value)
		{
			if (string.IsNullOrEmpty(attributeName))
			{
				throw new ArgumentNullException("attributeName");
			}
			return SerializeAttribute_NoCheck(attributeName, value);
		}

		/// <summary>
		/// In read mode the passed value is discarded and replaced by the attribute's text
		/// converted through FromString, so the reader must still be on the start tag that carries
		/// the attribute. In write mode the value is written through ToString and returned
		/// unchanged, which XmlWriter only accepts before any child content of the current element.
		/// </summary>
		public T SerializeAttribute_NoCheck<T>(string attributeName, T value)
		{
			switch (base.Mode)
			{
			case SerializationMode.Read:
			{
				string attributeText = xmlReader.GetAttribute(attributeName);
				value = FromString<T>(attributeText);
				break;
			}
			case SerializationMode.Write:
				xmlWriter.WriteAttributeString(attributeName, ToString(value));
				break;
			}
			return value;
		}

		/// <summary>
		/// Handles one element of any type. When reading, it reads the Null attribute and creates
		/// an instance when the caller passed null. ISerializable values then read their own
		/// attributes and children; other values are converted from the element's text. Writing
		/// produces the same layout. Any exception is rethrown wrapped, naming the direction and
		/// the types involved.
		/// </summary>
		public override T SerializeElement<T>(string elementName, T value, SerializationOption serializationOptions)
		{
			// An optional element that is absent leaves value unchanged.
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return value;
			}
			try
			{
				switch (base.Mode)
				{
				case SerializationMode.Read:
				{
					// Attributes are read while the reader is still on the start tag, before
					// ReadStartElement below moves past it.
					bool isNull = SerializeAttribute_NoCheck("Null", value: false);
					// Strings are converted from text and need no instance, but any other null
					// target must be created before it can be filled.
					if (!isNull && value == null && typeof(T) != typeof(string))
					{
						if ((serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
						{
							// With DontInstantiateElements a null target is not created, and its
							// whole element, children included, is skipped.
							xmlReader.Skip();
							return value;
						}
						// The Type attribute is only present when the writer used
						// SerializeTypeName.
						string baseType = SerializeAttribute_NoCheck("Type", string.Empty);
						try
						{
							value = CreateInstance<T>(baseType);
						}
						catch (Exception originalException)
						{
							// A failed creation always skips the element and returns default(T).
							// The error is logged unless IgnoreWhenInstantiationFail is set.
							if ((serializationOptions & SerializationOption.IgnoreWhenInstantiationFail) != SerializationOption.IgnoreWhenInstantiationFail)
							{
								Diagnostics.LogError("Can't instantiate element of type {0}.", string.IsNullOrEmpty(baseType) ? typeof(T).FullName : baseType);
								Diagnostics.LogException(Diagnostics.Flags.Framework, originalException);
							}
							xmlReader.Skip();
							return default(T);
						}
					}
					if (isNull)
					{
						// A null element still has its start tag consumed, so the next read begins
						// at the following sibling.
						ReadStartElement(elementName);
						value = default(T);
					}
					else
					{
						VersionProvider versionProvider = null;
						ISerializable serializable = value as ISerializable;
						if (serializable != null)
						{
							// The version attribute is read first, then the object's own
							// attributes, and all of them before ReadStartElement. This is the
							// same order the write branch emits them.
							versionProvider = GetVersionProvider(serializable);
							versionProvider = SerializeVersionAttribute(versionProvider);
							serializable.SerializeAttributes(this, versionProvider);
						}
						ReadStartElement(elementName);
						if (serializable != null)
						{
							serializable.SerializeElements(this, versionProvider);
							value = (T)serializable;
						}
						else
						{
							// Values that are not ISerializable come from the element's text.
							// FromString converts it, given the current value.
							string content = xmlReader.ReadString();
							value = FromString(content, value);
						}
						ReadEndElement(elementName);
						ReleaseVersionProvider(versionProvider);
					}
					break;
				}
				case SerializationMode.Write:
					// XmlWriter accepts attributes only before child content. So Null, Type, the
					// version attribute and the object's attributes are all written before
					// SerializeElements or the text.
					xmlWriter.WriteStartElement(elementName);
					if (value == null)
					{
						SerializeAttribute_NoCheck("Null", value: true);
					}
					else
					{
						// Type records the runtime type, letting the reader create a derived
						// instance when it is given null.
						if ((serializationOptions & SerializationOption.SerializeTypeName) != 0)
						{
							SerializeAttribute_NoCheck("Type", GetAssemblyTypeName(value.GetType()));
						}
						ISerializable serializable = value as ISerializable;
						if (serializable != null)
						{
							VersionProvider versionProvider = GetVersionProvider(serializable);
							versionProvider = SerializeVersionAttribute(versionProvider);
							serializable.SerializeAttributes(this, versionProvider);
							serializable.SerializeElements(this, versionProvider);
							ReleaseVersionProvider(versionProvider);
						}
						else if ((serializationOptions & SerializationOption.CData) != 0)
						{
							// The CData option wraps the text in a CDATA section instead of
							// escaping it.
							xmlWriter.WriteCData(ToString(value));
						}
						else
						{
							xmlWriter.WriteString(ToString(value));
						}
					}
					xmlWriter.WriteEndElement();
					break;
				}
				return value;
			}
			catch (Exception innerException)
			{
				// Both wrapping messages keep the original as InnerException. The first also names
				// the runtime type when a value is present.
				string operationName = ((base.Mode != SerializationMode.Read) ? "serialization" : "deserialization");
				if (value != null)
				{
					throw new Exception(string.Format("An exception has been thrown during the {0} of an element of type {1} (serialization type: {2})", operationName, value.GetType().Name, typeof(T).Name), innerException);
				}
				throw new Exception(string.Format("An exception has been thrown during the {0} of an element (serialization type: {1})", operationName, typeof(T).Name), innerException);
			}
		}

		/// <summary>
		/// Array form. The element holds a Count attribute and Count children, named
		/// subElementName, or elementName followed by "Item" when that is null. AppendContent and
		/// DontInstantiateElements together are rejected.
		/// </summary>
		public override T[] SerializeElement<T>(string elementName, T[] array, string subElementName, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return array;
			}
			if ((serializationOptions & SerializationOption.AppendContent) == SerializationOption.AppendContent && (serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
			{
				throw new Diagnostics.Exception("Incompatible serialization options. AppendContent and DontInstantiateElements can't be activated together.");
			}
			switch (base.Mode)
			{
			case SerializationMode.Read:
			{
				int startIndex = 0;
				bool isNull = SerializeAttribute_NoCheck("Null", value: false);
				int count = SerializeAttribute_NoCheck("Count", 0);
				if (isNull)
				{
					array = null;
				}
				else if ((serializationOptions & SerializationOption.AppendContent) == SerializationOption.AppendContent)
				{
					// AppendContent grows the array and fills only the new slots. For example, an
					// existing length of 3 with Count 2 becomes length 5, and the items go into
					// indices 3 and 4.
					int existingLength = ((array != null) ? array.Length : 0);
					int newSize = existingLength + count;
					Array.Resize(ref array, newSize);
					startIndex = existingLength;
				}
				else if ((serializationOptions & SerializationOption.DontInstantiateElements) != SerializationOption.DontInstantiateElements && (array == null || array.Length != count))
				{
					// Without AppendContent or DontInstantiateElements, the array is reallocated
					// only when it is missing or its length differs from Count. An array of the
					// right length is reused, and its elements are passed in to be filled.
					array = new T[count];
				}
				ReadStartElement(elementName);
				if (array != null)
				{
					subElementName = subElementName ?? $"{elementName}Item";
					int elementIndex = startIndex;
					int nextSearchIndex = startIndex;
					for (int i = 0; i < count; i++)
					{
						// With DontInstantiateElements, each XML item is matched to an existing
						// element by type rather than by position. The item's Type attribute, or
						// T's name when it has none, is compared with the runtime type of non-null
						// elements, searching forward from just past the last match. For example,
						// array [A, B, A] with two items typed A fills index 0, then 2; an item
						// with no match is skipped.
						if ((serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
						{
							string elementTypeName = SerializeAttribute_NoCheck("Type", string.Empty);
							if (string.IsNullOrEmpty(elementTypeName))
							{
								elementTypeName = GetAssemblyTypeName(typeof(T));
							}
							for (elementIndex = nextSearchIndex; elementIndex < array.Length && (array[elementIndex] == null || GetAssemblyTypeName(array[elementIndex].GetType()) != elementTypeName); elementIndex++)
							{
							}
						}
						if (elementIndex < array.Length)
						{
							array[elementIndex] = SerializeSubElement(subElementName, array[elementIndex], serializationOptions);
							nextSearchIndex = elementIndex + 1;
						}
						else
						{
							xmlReader.Skip();
						}
						// Outside DontInstantiateElements this advances the target slot by one per
						// item. In that mode the forward search above overwrites it.
						elementIndex++;
					}
				}
				ReadEndElement(elementName);
				break;
			}
			case SerializationMode.Write:
			{
				xmlWriter.WriteStartElement(elementName);
				if (array == null)
				{
					SerializeAttribute_NoCheck("Null", value: true);
				}
				else
				{
					int itemsToWrite = 0;
					for (int k = 0; k < array.Length; k++)
					{
						// Items whose ISerializationFilter asks to be skipped are left out of
						// Count, so the reader expects exactly the items that were written.
						if (!(array[k] is ISerializationFilter serializationFilter) || !serializationFilter.SkipSerialization)
						{
							itemsToWrite++;
						}
					}
					SerializeAttribute_NoCheck("Count", itemsToWrite);
					subElementName = subElementName ?? $"{elementName}Item";
					// The loop stops once every counted item is written, so trailing skipped items
					// are never visited.
					for (int l = 0; l < array.Length && itemsToWrite > 0; l++)
					{
						T val = array[l];
						if (val is ISerializationFilter serializationFilter && serializationFilter.SkipSerialization)
						{
							continue;
						}
						SerializeSubElement(subElementName, val, serializationOptions);
						itemsToWrite--;
					}
				}
				xmlWriter.WriteEndElement();
				break;
			}
			}
			return array;
		}

		/// <summary>
		/// List form, with the same layout as the array form. A plain read clears the list and
		/// appends one item per child. AppendContent keeps existing items and appends after them.
		/// DontInstantiateElements never changes the list's length and only fills matching elements
		/// in place.
		/// </summary>
		public override List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return list;
			}
			if ((serializationOptions & SerializationOption.AppendContent) == SerializationOption.AppendContent && (serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
			{
				throw new Diagnostics.Exception("Incompatible serialization options. AppendContent and DontInstantiateElements can't be activated together.");
			}
			switch (base.Mode)
			{
			case SerializationMode.Read:
			{
				bool isNull = SerializeAttribute_NoCheck("Null", value: false);
				// Count is also the initial capacity when a new list has to be created.
				int capacity = SerializeAttribute_NoCheck("Count", 0);
				if (isNull)
				{
					list = null;
				}
				else
				{
					if (list == null)
					{
						list = new List<T>(capacity);
					}
					if ((serializationOptions & SerializationOption.AppendContent) != SerializationOption.AppendContent && (serializationOptions & SerializationOption.DontInstantiateElements) != SerializationOption.DontInstantiateElements)
					{
						list.Clear();
					}
				}
				ReadStartElement(elementName);
				if (list != null)
				{
					subElementName = subElementName ?? $"{elementName}Item";
					int nextSearchIndex = 0;
					for (int i = 0; i < capacity; i++)
					{
						// Uses the same forward type matching as the array form. Items with no
						// matching element are skipped.
						if ((serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
						{
							string elementTypeName = SerializeAttribute_NoCheck("Type", string.Empty);
							if (string.IsNullOrEmpty(elementTypeName))
							{
								elementTypeName = GetAssemblyTypeName(typeof(T));
							}
							int elementIndex = nextSearchIndex;
							while (elementIndex < list.Count && (list[elementIndex] == null || GetAssemblyTypeName(list[elementIndex].GetType()) != elementTypeName))
							{
								elementIndex++;
							}
							if (elementIndex < list.Count)
							{
								list[elementIndex] = SerializeSubElement(subElementName, list[elementIndex], serializationOptions);
								nextSearchIndex = elementIndex + 1;
							}
							else
							{
								xmlReader.Skip();
							}
						}
						else
						{
							// default(T) is passed, so appended items never reuse an existing
							// object.
							list.Add(SerializeSubElement(subElementName, default(T), serializationOptions));
						}
					}
				}
				ReadEndElement(elementName);
				break;
			}
			case SerializationMode.Write:
			{
				xmlWriter.WriteStartElement(elementName);
				if (list == null)
				{
					SerializeAttribute_NoCheck("Null", value: true);
				}
				else
				{
					int itemsToWrite = 0;
					for (int j = 0; j < list.Count; j++)
					{
						if (!(list[j] is ISerializationFilter serializationFilter) || !serializationFilter.SkipSerialization)
						{
							itemsToWrite++;
						}
					}
					SerializeAttribute_NoCheck("Count", itemsToWrite);
					subElementName = subElementName ?? $"{elementName}Item";
					for (int k = 0; k < list.Count && itemsToWrite > 0; k++)
					{
						T val = list[k];
						if (val is ISerializationFilter serializationFilter && serializationFilter.SkipSerialization)
						{
							continue;
						}
						SerializeSubElement(subElementName, val, serializationOptions);
						itemsToWrite--;
					}
				}
				xmlWriter.WriteEndElement();
				break;
			}
			}
			return list;
		}

		/// <summary>
		/// Dictionary form. Each entry is a KeyValuePair child, and Count on the outer element
		/// drives the read loop. Keys and values go into Key and Value attributes when their types
		/// allow it, otherwise into Key and Value sub-elements.
		/// </summary>
		public override Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary, SerializationOption serializationOptions)
		{
			if (IsMissingOptionalElement(elementName, serializationOptions))
			{
				return dictionary;
			}
			if ((serializationOptions & SerializationOption.AppendContent) == SerializationOption.AppendContent && (serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
			{
				throw new Diagnostics.Exception("Incompatible serialization options. AppendContent and DontInstantiateElements can't be activated together.");
			}
			if ((serializationOptions & SerializationOption.DontInstantiateElements) == SerializationOption.DontInstantiateElements)
			{
				throw new NotImplementedException();
			}
			switch (base.Mode)
			{
			case SerializationMode.Read:
			{
				bool isNull = SerializeAttribute_NoCheck("Null", value: false);
				int capacity = SerializeAttribute_NoCheck("Count", 0);
				if (isNull)
				{
					dictionary = null;
				}
				else
				{
					if (dictionary == null)
					{
						dictionary = new Dictionary<TKey, TValue>(capacity);
					}
					// Without AppendContent the existing entries are removed. With it, keys read
					// from the XML overwrite matching entries and the rest are added.
					if ((serializationOptions & SerializationOption.AppendContent) == 0)
					{
						dictionary.Clear();
					}
				}
				ReadStartElement(elementName);
				if (dictionary != null)
				{
					bool keyAsAttribute = CanSerializeTypeAsAttribute(typeof(TKey));
					// The value becomes an attribute only when the key is one too. Attributes must
					// be read before ReadStartElement, and looking up the existing value needs the
					// key to be known already.
					bool valueAsAttribute = keyAsAttribute && CanSerializeTypeAsAttribute(typeof(TValue));
					for (int i = 0; i < capacity; i++)
					{
						TKey key = default(TKey);
						TValue val = default(TValue);
						if (keyAsAttribute)
						{
							key = SerializeAttribute_NoCheck("Key", key);
						}
						if (valueAsAttribute)
						{
							// An existing entry for the key is passed in so its value can be
							// filled in place. A missing key starts from default(TValue).
							if (!dictionary.TryGetValue(key, out val))
							{
								val = default(TValue);
							}
							val = SerializeAttribute_NoCheck("Value", val);
						}
						ReadStartElement("KeyValuePair");
						if (!keyAsAttribute)
						{
							key = SerializeSubElement("Key", key, serializationOptions);
						}
						if (!valueAsAttribute)
						{
							if (!dictionary.TryGetValue(key, out val))
							{
								val = default(TValue);
							}
							val = SerializeSubElement("Value", val, serializationOptions);
						}
						if (key == null)
						{
							throw new Exception("Dictionary key should not be null.");
						}
						// Duplicate keys in the XML do not throw; the later entry overwrites the
						// earlier one.
						if (dictionary.ContainsKey(key))
						{
							dictionary[key] = val;
						}
						else
						{
							dictionary.Add(key, val);
						}
						ReadEndElement("KeyValuePair");
					}
				}
				ReadEndElement(elementName);
				break;
			}
			case SerializationMode.Write:
			{
				xmlWriter.WriteStartElement(elementName);
				if (dictionary == null)
				{
					SerializeAttribute_NoCheck("Null", value: true);
				}
				else
				{
					SerializeAttribute_NoCheck("Count", dictionary.Count);
					bool keyAsAttribute = CanSerializeTypeAsAttribute(typeof(TKey));
					// Because the value is an attribute only when the key is, no attribute is ever
					// written after a Key sub-element, which XmlWriter would refuse.
					bool valueAsAttribute = keyAsAttribute && CanSerializeTypeAsAttribute(typeof(TValue));
					foreach (KeyValuePair<TKey, TValue> item in dictionary)
					{
						xmlWriter.WriteStartElement("KeyValuePair");
						if (keyAsAttribute)
						{
							SerializeAttribute_NoCheck("Key", item.Key);
						}
						else
						{
							SerializeSubElement("Key", item.Key, serializationOptions);
						}
						if (valueAsAttribute)
						{
							SerializeAttribute_NoCheck("Value", item.Value);
						}
						else
						{
							SerializeSubElement("Value", item.Value, serializationOptions);
						}
						xmlWriter.WriteEndElement();
					}
				}
				xmlWriter.WriteEndElement();
				break;
			}
			}
			return dictionary;
		}

		/// <summary>
		/// In read mode, skips the named element and its subtree only when the reader is on its
		/// start tag, and otherwise does nothing. In write mode it writes nothing.
		/// </summary>
		public override void Skip(string elementName)
		{
			switch (base.Mode)
			{
			default:
				if (xmlReader.IsStartElement(elementName))
				{
					xmlReader.Skip();
				}
				break;
			case SerializationMode.Write:
				break;
			}
		}

		/// <summary>
		/// Round trip under the root name Test: writes test data to test.xml, reads it back,
		/// deletes the file and compares the two. Each serializer is disposed before its stream, so
		/// the root end tag is written and flushed before the file closes.
		/// </summary>
		[Test.UnitTestMethod("Framework/Serialization", Test.TestMethodAttribute.Scope.Global)]
		public static void UnitTest_XmlSerializer()
		{
			Serializer.TestData testData = GetTestDataInstance();
			string testFilePath = Cyrotor.Unity.Framework.Path.CleanPath(Cyrotor.Unity.Framework.Path.GetFullPath("test.xml"), true);
			using (FileStream stream = new FileStream(testFilePath, FileMode.Create, FileAccess.Write))
			{
				using XmlSerializer xmlSerializer = new XmlSerializer(stream, SerializationMode.Write, new Settings("Test"));
				testData = xmlSerializer.SerializeElement("Data", testData);
			}
			Serializer.TestData readTestData = null;
			using (FileStream readStream = new FileStream(testFilePath, FileMode.Open, FileAccess.Read))
			{
				using XmlSerializer readSerializer = new XmlSerializer(readStream, SerializationMode.Read, new Settings("Test"));
				readTestData = readSerializer.SerializeElement("Data", readTestData);
			}
			File.Delete(testFilePath);
			Test.Assert.AreEqual(testData, readTestData);
		}

		protected override bool IsStartOfElement(string elementName)
		{
			return xmlReader.IsStartElement(elementName);
		}

		/// <summary>
		/// In read mode, consumes the root end tag whose start the constructor read past. Call it
		/// once all elements have been read.
		/// </summary>
		public override void CheckStreamIntegrityAfterSerialization()
		{
			if (base.Mode == SerializationMode.Read)
			{
				Settings settings = SerializerSettings as Settings;
				ReadEndElement(settings.RootName);
			}
		}

		/// <summary>
		/// In write mode, closes the root element opened by the constructor and flushes before
		/// closing the writer; the stream itself stays open. Both fields are cleared even when
		/// disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				if (xmlWriter != null)
				{
					xmlWriter.WriteEndElement();
					xmlWriter.Flush();
					xmlWriter.Close();
				}
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
			xmlWriter = null;
			xmlReader = null;
		}

		protected override string GetVersionAttributeNameFromVersionID(string versionID)
		{
			// '+' is not a legal character in XML names, so it is replaced by '-' so the base
			// version name can serve as an attribute name.
			return base.GetVersionAttributeNameFromVersionID(versionID).Replace('+', '-');
		}

		/// <summary>
		/// Consumes the named end tag only when the reader is on it. An empty element such as
		/// &lt;Items Count="0" /&gt; produces no end tag node, because ReadStartElement already
		/// moved past it, so nothing is read in that case.
		/// </summary>
		private void ReadEndElement(string name)
		{
			if (xmlReader.Name == name && xmlReader.NodeType == XmlNodeType.EndElement)
			{
				xmlReader.ReadEndElement();
			}
		}

		private void ReadStartElement(string name)
		{
			xmlReader.ReadStartElement(name);
		}
	}
}
