using Cyrotor.Xml.Serialization;
using System;
using System.Xml;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Serialization;


namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Xml datatable elements.
	/// </summary>
	public static class Datatable
	{
		/// <summary>
		/// Xml serialization support.
		/// </summary>
		public static class XmlSerialization
		{
			/// <summary>
			/// Held as object and compared by reference against the arrays passed in.
			/// </summary>
			static object extraTypes;
			static object overrides;

			/// <summary>
			/// Gets or sets the type of the data serialized. See <see cref="XmlSerializer"/> creation upon the first serialization in a given type.
			/// </summary>
			private static Type DataType
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets the xml serializer used in the very first serialization. This serializer will be reused as long as the data type is the same as before.
			/// </summary>
			private static System.Xml.Serialization.XmlSerializer XmlSerializer
			{
				get;
				set;
			}

			/// <summary>
			/// Clears the xml serializer state.
			/// </summary>
			public static void Clear()
			{
				// After clearing, the next GetXmlSerializer returns null until one is set again.
				DataType = null;
				overrides = null;
				extraTypes = null;
				XmlSerializer = null;
			}

			/// <summary>
			/// Gets the <see cref="T:System.Xml.Serialization.XmlSerializer"/> for the specific <typeparamref name="T"/>.
			/// </summary>
			/// <typeparam name="T">The serialized object type.</typeparam>
			/// <param name="overrides">The overrides.</param>
			/// <param name="extraTypes">The extra types.</param>
			/// <returns>The <see cref="T:System.Xml.Serialization.XmlSerializer"/> instance.</returns>
			internal static System.Xml.Serialization.XmlSerializer GetXmlSerializer<T>(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
			{
				// A hit needs the same T and the very same override and extra-type array
				// instances. Equal contents in new arrays miss. Two nulls match.
				if (DataType == typeof(T) && Datatable.XmlSerialization.overrides == overrides && Datatable.XmlSerialization.extraTypes == extraTypes)
				{
					return XmlSerializer;
				}

				// Null tells the caller to build a serializer and store it with SetXmlSerializer.
				return null;
			}

			/// <summary>
			/// Sets the <see cref="T:System.Xml.Serialization.XmlSerializer"/> for the specific <typeparamref name="T"/>.
			/// This serializer can be reused as long as its serialized T.
			/// </summary>
			/// <typeparam name="T">The serialized object type.</typeparam>
			/// <param name="overrides">The overrides.</param>
			/// <param name="extraTypes">The extra types.</param>
			/// <param name="serializer">The <see cref="T:System.Xml.Serialization.XmlSerializer"/> instance.</param>
			internal static void SetXmlSerializer<T>(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes, System.Xml.Serialization.XmlSerializer serializer)
			{
				// There is a single cached slot, so setting one for another T replaces the
				// previous one.
				DataType = typeof(T);
				Datatable.XmlSerialization.overrides = overrides;
				Datatable.XmlSerialization.extraTypes = extraTypes;
				XmlSerializer = serializer;
			}
		}
	}
}
