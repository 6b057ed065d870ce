using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// Base of the framework's serializers (XmlSerializer, BinarySerializer). One instance either
	/// writes or reads a stream (Mode); ISerializable objects describe themselves once through
	/// SerializeAttributes/SerializeElements, and the same calls serve both directions.
	/// </summary>
	public abstract class Serializer : IAttributesSerializer, IElementsSerializer, IDisposable
	{
		/// <summary>
		/// Read and Write are the two modes; the other names are the ones some callers use for them.
		/// </summary>
		public enum SerializationMode
		{
			Read = 0,
			Write = 1,
			Reading = Read,
			Load = Read,
			Deserialize = Read,
			Create = Read,
			AttributesAndElementsRead = Read,
			AttributesAndElementsWrite = Write,
		}

		public class Settings
		{
			/// <summary>
			/// When set, a class without a parameterless constructor is created uninitialized on read.
			/// </summary>
			public bool AutorizeInstantiationOfObjectsWithoutDefaultConstructor;

			public Settings(bool autorizeInstantiationOfObjectsWithoutDefaultConstructor = false)
			{
				AutorizeInstantiationOfObjectsWithoutDefaultConstructor = autorizeInstantiationOfObjectsWithoutDefaultConstructor;
			}
		}

		/// <summary>
		/// The version of one serialized object: the number of the nearest [SerializationVersion] of
		/// its type, replaced on read by the number the data holds.
		/// </summary>
		protected class VersionProvider : IVersionProvider
		{
			public string VersionID;

			public uint VersionNumber;

			public uint GetVersionNumber()
			{
				return VersionNumber;
			}
		}

		private static readonly Dictionary<Type, KeyValuePair<string, uint>> versionsByType = new Dictionary<Type, KeyValuePair<string, uint>>();

		private readonly Stack<VersionProvider> versionProviderPool = new Stack<VersionProvider>();

		protected Serializer(Stream stream, SerializationMode mode, Settings settings)
		{
			Stream = stream;
			Mode = mode;
			SerializerSettings = settings ?? new Settings();
		}

		public SerializationMode Mode { get; private set; }

		protected Stream Stream { get; private set; }

		protected Settings SerializerSettings { get; private set; }

		public abstract T SerializeAttribute<T>(string attributeName, T value);

		public abstract T SerializeElement<T>(string elementName, T value, SerializationOption serializationOptions);

		public abstract T[] SerializeElement<T>(string elementName, T[] array, string subElementName, SerializationOption serializationOptions);

		public abstract List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName, SerializationOption serializationOptions);

		public abstract Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary, SerializationOption serializationOptions);

		public T SerializeElement<T>(string elementName, T value)
		{
			return SerializeSubElement(elementName, value, SerializationOption.Default);
		}

		T IElementsSerializer.SerializeElement<T>(string elementName, T value, SerializationOption serializationOptions)
		{
			return SerializeSubElement(elementName, value, serializationOptions);
		}

		public T[] SerializeElement<T>(string elementName, T[] array)
		{
			return SerializeElement(elementName, array, null, SerializationOption.Default);
		}

		public T[] SerializeElement<T>(string elementName, T[] array, string subElementName)
		{
			return SerializeElement(elementName, array, subElementName, SerializationOption.Default);
		}

		public T[] SerializeElement<T>(string elementName, T[] array, SerializationOption serializationOptions)
		{
			return SerializeElement(elementName, array, null, serializationOptions);
		}

		public List<T> SerializeElement<T>(string elementName, List<T> list)
		{
			return SerializeElement(elementName, list, null, SerializationOption.Default);
		}

		public List<T> SerializeElement<T>(string elementName, List<T> list, string subElementName)
		{
			return SerializeElement(elementName, list, subElementName, SerializationOption.Default);
		}

		public List<T> SerializeElement<T>(string elementName, List<T> list, SerializationOption serializationOptions)
		{
			return SerializeElement(elementName, list, null, serializationOptions);
		}

		public Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string elementName, Dictionary<TKey, TValue> dictionary)
		{
			return SerializeElement(elementName, dictionary, SerializationOption.Default);
		}

		public abstract void Skip(string elementName);

		/// <summary>
		/// Whether the next element to read has this name.
		/// </summary>
		protected abstract bool IsStartOfElement(string elementName);

		/// <summary>
		/// An Optional element that the data lacks (a save written before it existed) leaves the value as
		/// it is on read.
		/// </summary>
		protected bool IsMissingOptionalElement(string elementName, SerializationOption serializationOptions)
		{
			return Mode == SerializationMode.Read && (serializationOptions & SerializationOption.Optional) != 0 && !IsStartOfElement(elementName);
		}

		/// <summary>
		/// Called once the root element has been serialized; a reader checks that it ends there.
		/// </summary>
		public virtual void CheckStreamIntegrityAfterSerialization()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// An element whose type is an array, a List or a Dictionary (as a dictionary's value or a list's
		/// item can be) goes as that collection; any other as a single element.
		/// </summary>
		protected T SerializeSubElement<T>(string elementName, T value, SerializationOption serializationOptions)
		{
			if (CollectionElement<T>.Serialize != null)
			{
				return CollectionElement<T>.Serialize(this, elementName, value, serializationOptions);
			}
			return SerializeElement(elementName, value, serializationOptions);
		}

		private static TItem[] SerializeArrayElement<TItem>(Serializer serializer, string elementName, TItem[] array, SerializationOption serializationOptions)
		{
			return serializer.SerializeElement(elementName, array, null, serializationOptions);
		}

		private static List<TItem> SerializeListElement<TItem>(Serializer serializer, string elementName, List<TItem> list, SerializationOption serializationOptions)
		{
			return serializer.SerializeElement(elementName, list, null, serializationOptions);
		}

		private static Dictionary<TKey, TValue> SerializeDictionaryElement<TKey, TValue>(Serializer serializer, string elementName, Dictionary<TKey, TValue> dictionary, SerializationOption serializationOptions)
		{
			return serializer.SerializeElement(elementName, dictionary, serializationOptions);
		}

		private static class CollectionElement<T>
		{
			public static readonly Func<Serializer, string, T, SerializationOption, T> Serialize = Create();

			private static Func<Serializer, string, T, SerializationOption, T> Create()
			{
				Type type = typeof(T);
				string methodName = null;
				Type[] arguments = null;
				if (type.IsArray && type.GetArrayRank() == 1)
				{
					methodName = nameof(SerializeArrayElement);
					arguments = new Type[] { type.GetElementType() };
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					methodName = nameof(SerializeListElement);
					arguments = type.GetGenericArguments();
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					methodName = nameof(SerializeDictionaryElement);
					arguments = type.GetGenericArguments();
				}
				if (methodName == null)
				{
					return null;
				}
				MethodInfo method = typeof(Serializer).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(arguments);
				return (Func<Serializer, string, T, SerializationOption, T>)method.CreateDelegate(typeof(Func<Serializer, string, T, SerializationOption, T>));
			}
		}

		protected VersionProvider GetVersionProvider(ISerializable serializable)
		{
			VersionProvider versionProvider = versionProviderPool.Count > 0 ? versionProviderPool.Pop() : new VersionProvider();
			KeyValuePair<string, uint> version;
			lock (versionsByType)
			{
				if (!versionsByType.TryGetValue(serializable.GetType(), out version))
				{
					version = new KeyValuePair<string, uint>(null, 0u);
					for (Type type = serializable.GetType(); type != null && version.Key == null; type = type.BaseType)
					{
						foreach (SerializationVersionAttribute attribute in Attribute.GetCustomAttributes(type, typeof(SerializationVersionAttribute), false))
						{
							version = new KeyValuePair<string, uint>(type.FullName, System.Math.Max(version.Value, attribute.Version));
						}
					}
					versionsByType.Add(serializable.GetType(), version);
				}
			}
			versionProvider.VersionID = version.Key;
			versionProvider.VersionNumber = version.Value;
			return versionProvider;
		}

		/// <summary>
		/// Writes the version of a versioned type, or reads the version the data was written with
		/// (0 when the data holds none).
		/// </summary>
		protected VersionProvider SerializeVersionAttribute(VersionProvider versionProvider)
		{
			if (versionProvider != null && versionProvider.VersionID != null)
			{
				versionProvider.VersionNumber = SerializeAttribute(GetVersionAttributeNameFromVersionID(versionProvider.VersionID), versionProvider.VersionNumber);
			}
			return versionProvider;
		}

		protected void ReleaseVersionProvider(VersionProvider versionProvider)
		{
			if (versionProvider != null)
			{
				versionProviderPool.Push(versionProvider);
			}
		}

		protected virtual string GetVersionAttributeNameFromVersionID(string versionID)
		{
			return "Version." + versionID;
		}

		protected static string GetAssemblyTypeName(Type type)
		{
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		/// <summary>
		/// Creates the object to read into: of the written type when one was written, else of T.
		/// A value that is not ISerializable is read from its text, so none is created for it.
		/// </summary>
		protected T CreateInstance<T>(string typeName)
		{
			Type type = typeof(T);
			if (!string.IsNullOrEmpty(typeName))
			{
				type = Type.GetType(typeName, true);
				if (!typeof(T).IsAssignableFrom(type))
				{
					throw new InvalidCastException(string.Format("Type {0} is not a {1}.", type.FullName, typeof(T).FullName));
				}
			}
			if (!typeof(ISerializable).IsAssignableFrom(type))
			{
				// A value read from its text: when another type was written (into an object), an empty
				// value of that type tells FromString what to parse.
				bool parsed = CanSerializeTypeAsAttribute(type) || TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string));
				if (type == typeof(T) || !parsed || (!type.IsValueType && type != typeof(string) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null))
				{
					return default(T);
				}
				return type == typeof(string) ? (T)(object)string.Empty : (T)Activator.CreateInstance(type, true);
			}
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return (T)Activator.CreateInstance(type, true);
			}
			if (SerializerSettings.AutorizeInstantiationOfObjectsWithoutDefaultConstructor)
			{
				return (T)RuntimeHelpers.GetUninitializedObject(type);
			}
			throw new MissingMethodException(string.Format("Type {0} has no parameterless constructor.", type.FullName));
		}

		protected static bool CanSerializeTypeAsAttribute(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Type)
				|| IsStringConvertible(type);
		}

		protected static string ToString<T>(T value)
		{
			object boxedValue = value;
			switch (boxedValue)
			{
			case null:
				return null;
			case string text:
				return text;
			case Type type:
				return GetAssemblyTypeName(type);
			case bool boolean:
				return boolean ? "true" : "false";
			case IFormattable formattable:
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}
			Type valueType = boxedValue.GetType();
			if (IsStringConvertible(valueType))
			{
				return (string)valueType.GetMethod("ConvertToString", Type.EmptyTypes).Invoke(boxedValue, null);
			}
			TypeConverter converter = TypeDescriptor.GetConverter(valueType);
			if (converter.CanConvertTo(typeof(string)))
			{
				return converter.ConvertToInvariantString(boxedValue);
			}
			return boxedValue.ToString();
		}

		/// <summary>
		/// Parses the text as T, or into an object as the type of the value it replaces (the type that
		/// CreateInstance made from the written type name).
		/// </summary>
		protected static T FromString<T>(string text, T current)
		{
			if (text == null)
			{
				return default(T);
			}
			return (T)FromString(text, typeof(T) == typeof(object) && current != null ? current.GetType() : typeof(T));
		}

		protected static T FromString<T>(string text)
		{
			return text == null ? default(T) : (T)FromString(text, typeof(T));
		}

		private static object FromString(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			if (type == typeof(Type))
			{
				return Type.GetType(text, true);
			}
			if (IsStringConvertible(type))
			{
				object receiver = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
				return type.GetMethod("ConvertFromString", new Type[] { typeof(string) }).Invoke(receiver, new object[] { text });
			}
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}

		/// <summary>
		/// What the serializers' own unit tests (UnitTest_XmlSerializer) write and read back.
		/// </summary>
		[SerializationVersion(1)]
		public class TestData : ISerializable
		{
			public int Number;

			public string Text;

			public List<float> Values;

			public Dictionary<string, int> Counts;

			public TestData Child;

			public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
			{
				Number = serializer.SerializeAttribute("Number", Number);
				Text = serializer.SerializeAttribute("Text", Text);
			}

			public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
			{
				Values = serializer.SerializeElement("Values", Values);
				Counts = serializer.SerializeElement("Counts", Counts);
				Child = serializer.SerializeElement("Child", Child);
			}

			public override bool Equals(object obj)
			{
				TestData other = obj as TestData;
				return other != null && Number == other.Number && Text == other.Text && Equals(Child, other.Child)
					&& (Values == null ? other.Values == null : other.Values != null && System.Linq.Enumerable.SequenceEqual(Values, other.Values))
					&& (Counts == null ? other.Counts == null : other.Counts != null && Counts.Count == other.Counts.Count && System.Linq.Enumerable.All(Counts, pair => other.Counts.TryGetValue(pair.Key, out int count) && count == pair.Value));
			}

			public override int GetHashCode()
			{
				return Number;
			}
		}

		protected static TestData GetTestDataInstance()
		{
			return new TestData
			{
				Number = 42,
				Text = "Text & <markup>",
				Values = new List<float> { 0.1f, -2.5f, float.MaxValue },
				Counts = new Dictionary<string, int> { { "A", 1 }, { "B", 2 } },
				Child = new TestData { Number = -1, Text = string.Empty },
			};
		}

		private static bool IsStringConvertible(Type type)
		{
			return typeof(IStringConvertible<>).MakeGenericType(type).IsAssignableFrom(type);
		}
	}
}
