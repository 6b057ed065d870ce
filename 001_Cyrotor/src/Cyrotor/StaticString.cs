/*
 * Interns strings into integer handles, so equality and hashing compare ints instead of
 * characters. A shared dictionary maps each text to its handle, and a parallel list maps handles
 * back to text. Handle 0 is always the empty string; each new text takes the next list index, and
 * entries are never removed. An instance stores only its handle, so instances built from equal
 * text are equal. The XML, string-conversion and TypeConverter members let the type be read and
 * written as plain text.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Globalization;

using Cyrotor.Serialization;

namespace Cyrotor
{
	[System.ComponentModel.TypeConverter(typeof(StaticStringTypeConverter))]
	public class StaticString : IXmlSerializable, IComparable<StaticString>, IStringConvertible<StaticString>
	{
		// Fields
		internal int Handle;

		// Static fields
		private static System.Collections.Generic.Dictionary<string, int> handles;
		/// <summary>
		/// Indexed by handle. It grows together with handles under a lock on handles, so strings[h]
		/// is the text whose handles entry is h.
		/// </summary>
		private static System.Collections.Generic.List<string> strings;

		/// <summary>
		/// Reserves handle 0 for the empty string before Empty is created with that handle.
		/// </summary>
		static StaticString()
		{
			handles = new System.Collections.Generic.Dictionary<string, int>();
			handles.Add(string.Empty, 0);

			strings = new System.Collections.Generic.List<string>();
			strings.Add(string.Empty);

			StaticString.Empty = new StaticString();
		}

		/// <summary>
		/// Null text maps to handle 0, the same as the empty string. An unseen text gets the next
		/// index: with only the empty string registered, the first new text gets handle 1.
		/// </summary>
		public StaticString(string x)
		{
			if (ReferenceEquals(x, null))
			{
				this.Handle = 0;
			}
			else
			{
				lock (handles)
				{
					int handle;
					if (handles.TryGetValue(x, out handle))
					{
						this.Handle = handle;
					}
					else
					{
						this.Handle = strings.Count;
						strings.Add(x);
						handles.Add(x, this.Handle);
					}
				}
			}
		}

		public StaticString(StaticString x)
		{
			if (ReferenceEquals(x, null))
			{
				this.Handle = 0;
			}
			else
			{
				this.Handle = x.Handle;
			}
		}

		public StaticString()
		{
			this.Handle = 0;
		}

		public static StaticString Empty { get; private set; }

		/// <summary>
		/// A null reference converts to the empty string rather than to null.
		/// </summary>
		public static implicit operator string(StaticString x)
		{
			if (ReferenceEquals(x, null))
			{
				return string.Empty;
			}

			return strings[x.Handle];
		}

		public static implicit operator StaticString(string x)
		{
			return new StaticString(x);
		}

		/// <summary>
		/// Equal when both are null or both hold the same handle. A null reference and Empty are
		/// unequal here, although IsNullOrEmpty treats both as empty.
		/// </summary>
		public static bool operator ==(StaticString x, StaticString y)
		{
			bool aNull = ReferenceEquals(x, null);
			bool bNull = ReferenceEquals(y, null);

			// If both null, return true.
			if (aNull && bNull)
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (aNull || bNull)
			{
				return false;
			}

			return x.Handle == y.Handle;
		}

		public static bool operator !=(StaticString x, StaticString y)
		{
			if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
			{
				return false;
			}

			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
			{
				return true;
			}

			return x.Handle != y.Handle;
		}

		/// <summary>
		/// Returns 0 for equal handles, otherwise compares the texts ordinally. A null argument
		/// converts to the empty string first.
		/// </summary>
		public static int Compare(StaticString x, StaticString y)
		{
			if (x == y)
			{
				return 0;
			}

			return string.CompareOrdinal(x, y);
		}

		public static bool IsNullOrEmpty(StaticString x)
		{
			if (object.ReferenceEquals(x, null))
			{
				return true;
			}

			if (x.Handle == 0)
			{
				return true;
			}

			return false;
		}

		public static string Join(string separator, StaticString[] collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			if (collection.Length == 0)
				return string.Empty;

			// A single element is returned through the implicit conversion, so a null entry yields
			// the empty string.
			if (collection.Length == 1)
				return collection[0];

			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < collection.Length; i++)
			{
				if (i > 0)
					builder.Append(separator);
				builder.Append(collection[i]);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Null or empty text always counts as registered, since it is handle 0. Other texts are
		/// only looked up, never added.
		/// </summary>
		public static bool Exists(string x)
		{
			if (string.IsNullOrEmpty(x))
			{
				return true;
			}

			return handles.ContainsKey(x);
		}

		public static string GetStringFromHandle(int handle)
		{
			return strings[handle];
		}

		/// <summary>
		/// The same find-or-add as the string constructor, under the same lock.
		/// </summary>
		public static int GetHandleFromString(string staticString)
		{
			lock (handles)
			{
				int handle;
				if (handles.TryGetValue(staticString, out handle))
				{
					return handle;
				}
				else
				{
					handle = strings.Count;
					strings.Add(staticString);
					handles.Add(staticString, handle);
					return handle;
				}
			}
		}

		// Overrides

		public override bool Equals(object x)
		{
			if (object.ReferenceEquals(x, null))
			{
				return false;
			}

			if (x.GetType() == typeof(StaticString))
			{
				return (x as StaticString).Handle == this.Handle;
			}
			else if (x.GetType() == typeof(string))
			{
				return (x as string).Equals(this);
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Each text has a unique handle, so the handle serves directly as the hash.
			return this.Handle;
		}

		// IComparable

		public int CompareTo(StaticString obj)
		{
			return string.CompareOrdinal(strings[this.Handle], strings[obj.Handle]);
		}

		/// <summary>
		/// Orders by registration order, not by text. If "b" is interned before "a",
		/// CompareHandleTo puts b first while CompareTo puts a first.
		/// </summary>
		public int CompareHandleTo(StaticString obj)
		{
			return this.Handle.CompareTo(obj.Handle);
		}

		public int CompareHandleTo(int otherHandle)
		{
			return this.Handle.CompareTo(otherHandle);
		}

		#region Overrides

		public override string ToString()
		{
			return strings[this.Handle];
		}
		#endregion

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Reads the element's text and interns it.
			this.Handle = StaticString.GetHandleFromString(reader.ReadString());
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteString(this.ToString());
		}

		#endregion

		#region IStringConvertible Members

		public string ConvertToString()
		{
			return this.ToString();
		}

		public StaticString ConvertFromString(string value)
		{
			return new StaticString(value);
		}

		#endregion
	}

	/// <summary>
	/// Lets TypeDescriptor-based code convert between string and StaticString through the implicit
	/// conversions. Any other type goes to the base converter.
	/// </summary>
	public class StaticStringTypeConverter : TypeConverter
	{
		#region Constructors

		public StaticStringTypeConverter()
		{ }

		#endregion

		#region TypeConverter

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			else
			{
				return base.CanConvertFrom(context, sourceType);
			}
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				StaticString staticString = (string)value;
				return staticString;
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return true;
			}
			else
			{
				return base.CanConvertTo(context, destinationType);
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is StaticString)
			{
				string text = (StaticString)value;
				return text;
			}
			else
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		public override bool IsValid(ITypeDescriptorContext context, object value)
		{
			return base.IsValid(context, value);
		}

		#endregion
	}
}
