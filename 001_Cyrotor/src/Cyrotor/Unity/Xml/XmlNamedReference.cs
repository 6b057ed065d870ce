/*
 * Reference to a database element by name, with helpers that resolve one or many references.
 * Results are kept in caller-owned ref caches, so a resolved value is looked up only once. The
 * name is read and written as a "Name" attribute, both through the XmlReader/XmlWriter methods and
 * through the attribute serializer. Implicit conversions expose the name as a StaticString or
 * string.
 */
namespace Cyrotor.Unity.Xml
{
    using Cyrotor;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;
    using System;
    using System.Xml.Serialization;

    public class XmlNamedReference : ISerializable, Cyrotor.Xml.Serialization.IXmlSerializable
    {
        public XmlNamedReference()
        {
        }

        public XmlNamedReference(string reference)
        {
            this.Name = reference;
        }

        /// <summary>
        /// A non-null cache is returned without a lookup. A null reference or a missing database
        /// returns default and leaves the cache untouched. A missing element stores default in the
        /// cache, so with reference types a later call looks it up and warns again.
        /// </summary>
        public static T GetInstanceFromXmlReference<T>(XmlNamedReference xmlReference, ref T cache) where T: IDatatableElement
        {
            if (cache != null)
            {
                return cache;
            }
            if (xmlReference == null)
            {
                return default(T);
            }
            IDatabase<T> database = Databases.GetDatabase<T>(false);
            if (database == null)
            {
                Diagnostics.LogError("Can't retrieve {0} database.", new object[] { typeof(T) });
                return default(T);
            }
            if (database.TryGetValue(xmlReference, out cache))
            {
                return cache;
            }
            cache = default(T);
            Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Can't find the element '{0}' in database of '{1}'.", new object[] { xmlReference, typeof(T) });
            return cache;
        }

        /// <summary>
        /// Shorthand for when the database's element type and the requested type are the same.
        /// </summary>
        public static T[] GetInstancesFromXmlReferences<T>(XmlNamedReference[] xmlReferences, ref T[] cache) where T: IDatatableElement
        {
            return GetInstancesFromXmlReferences<T, T>(xmlReferences, ref cache);
        }

        /// <summary>
        /// Looks up in the database of D and keeps only entries that are also T. The result always
        /// has one slot per reference, with default where an element is missing or of the wrong
        /// type. Example: [a, b] where b is a D but not a T gives [a, default] and one warning. The
        /// array is stored in the cache before the database check, so even an empty or all-default
        /// result counts as resolved later.
        /// </summary>
        public static T[] GetInstancesFromXmlReferences<T, D>(XmlNamedReference[] xmlReferences, ref T[] cache) where T: D where D: IDatatableElement
        {
            if (cache != null)
            {
                return cache;
            }
            if (xmlReferences == null)
            {
                // A null input is cached as an empty array, which later calls return as-is.
                cache = new T[0];
                return cache;
            }
            cache = new T[xmlReferences.Length];
            IDatabase<D> database = Databases.GetDatabase<D>(false);
            if (database == null)
            {
                Diagnostics.LogError("Can't retrieve {0} database.", new object[] { typeof(T) });
                return cache;
            }
            for (int i = 0; i < xmlReferences.Length; i++)
            {
                D local;
                if (database.TryGetValue(xmlReferences[i], out local))
                {
                    if (local is T)
                    {
                        cache[i] = (T) local;
                    }
                    else
                    {
                        cache[i] = default(T);
                        Diagnostics.LogWarning("The element '{0}' is not of type '{1}'.", new object[] { xmlReferences[i], typeof(T) });
                    }
                    continue;
                }
                cache[i] = default(T);
                Diagnostics.LogWarning("Can't find the element '{0}' in database of '{1}'.", new object[] { xmlReferences[i], typeof(T) });
            }
            return cache;
        }

        public static implicit operator StaticString(XmlNamedReference reference)
        {
            // A null reference becomes a null StaticString rather than throwing.
            if (ReferenceEquals(reference, null))
            {
                return null;
            }
            return reference.Name;
        }

        /// <summary>
        /// A null reference gives null, but a reference with an empty name gives string.Empty.
        /// </summary>
        public static implicit operator string(XmlNamedReference reference)
        {
            if (ReferenceEquals(reference, null))
            {
                return null;
            }
            if (StaticString.IsNullOrEmpty(reference.Name))
            {
                return string.Empty;
            }
            return reference.Name.ToString();
        }

        public void ReadXml(XmlReader reader)
        {
            this.XmlSerializableName = reader.GetAttribute<string>("Name");
            reader.ReadStartElement();
        }

        /// <summary>
        /// The serializer's return value is assigned back, so the same call serves both reading and
        /// writing.
        /// </summary>
        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        public override string ToString()
        {
            if (StaticString.IsNullOrEmpty(this.Name))
            {
                return string.Empty;
            }
            return this.Name.ToString();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.XmlSerializableName);
        }

        /// <summary>
        /// Changed only by the constructor, XmlSerializableName, ReadXml and SerializeAttributes.
        /// </summary>
        [XmlIgnore]
        public StaticString Name { get; private set; }

        /// <summary>
        /// String form of Name for XmlSerializer, since Name itself is excluded with XmlIgnore.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }
    }
}
