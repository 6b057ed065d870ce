/*
 * Loads XML-defined data elements of type T into a dictionary keyed by each element's Name, and
 * builds a running hash of every source it reads. Both loaders pick one of three serializer
 * setups: a plain List<T> under a "Datatable" root, or a SerializableList<T> whose element mapping
 * comes from GenerateOverrides when overrides or extra types are given. Each deserialized element
 * gets PostDeserialization and is then stored through AddElement, so later loads replace entries
 * with the same name. After each successful load, Hash appends the source's digest to HashBytes,
 * provided Databases.HashAlgorithm is set. The file loader also reuses and stores serializers in a
 * shared cache keyed by the overrides and extra types; the text-asset loader builds a new
 * serializer on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    internal class Datatable<T> : Dictionary<StaticString, T>
        where T : IDatatableElement
    {
        /// <summary>
        /// Stays null until the first successful load that is hashed, and then grows by one digest
        /// per load.
        /// </summary>
        byte[] hashBytes;

        public Datatable(int revision)
        {
            this.hashBytes = null;
            this.Revision = revision;
        }

        public byte[] HashBytes
        {
            get
            {
                return this.hashBytes;
            }
        }

        /// <summary>
        /// Only used in the shown code to label the duplicate-key warning in AddElement.
        /// </summary>
        public int Revision { get; private set; }

        /// <summary>
        /// Returns true only if the file was deserialized and every element was processed; any
        /// exception is logged and gives false. Elements added before the exception stay in the
        /// table.
        /// </summary>
        public bool LoadFromFile(string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                XmlRootAttribute xmlRootAttribute = new XmlRootAttribute
                {
                    ElementName = "Datatable",
                };

                // Create our XmlSerializer.
                XmlSerializer xmlSerializer = null;
                // The cache is asked first so the costly XmlSerializer construction happens once
                // per combination of overrides and extra types; a null result means one must be
                // built below.
                xmlSerializer = Datatable.XmlSerialization.GetXmlSerializer<T>(overrides, extraTypes);

                List<T> elements = null;
                // Extra types take priority: when both arguments are given, this branch handles
                // both, because GenerateOverrides receives the overrides as well.
                if (extraTypes != null)
                {
                    XmlAttributeOverrides xmlAttributeOverrides = GenerateOverrides(overrides, extraTypes);

                    if (xmlSerializer == null)
                    {
                        xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), xmlAttributeOverrides, Array.ConvertAll<XmlExtraType, Type>(extraTypes, (XmlExtraType extraType) => extraType.DataType), xmlRootAttribute, string.Empty);
                    }

                    // Execute the deserializer.
                    SerializableList<T> serializableList = (SerializableList<T>)xmlSerializer.Deserialize(stream);
                    if (serializableList == null)
                    {
                        Diagnostics.LogError("Failed to deserialize {0}!", path);
                    }
                    elements = serializableList.Elements;
                }
                else if (overrides != null)
                {
                    XmlAttributeOverrides xmlAttributeOverrides = this.GenerateOverrides(overrides, extraTypes);

                    if (xmlSerializer == null)
                    {
                        xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), xmlAttributeOverrides, null, xmlRootAttribute, string.Empty);
                    }

                    // Execute the deserializer.
                    SerializableList<T> serializableList = (SerializableList<T>)xmlSerializer.Deserialize(stream);
                    elements = serializableList.Elements;
                }
                else
                {
                    if (xmlSerializer == null)
                    {
                        // Without overrides the list maps directly under the "Datatable" root,
                        // using T's own XML attributes.
                        xmlSerializer = new XmlSerializer(typeof(List<T>), xmlRootAttribute);
                    }

                    // Execute the deserializer.
                    elements = (List<T>)xmlSerializer.Deserialize(stream);
                }

                // The serializer is stored after use, including one that came from the cache, so
                // the next load with the same arguments can skip construction.
                Datatable.XmlSerialization.SetXmlSerializer<T>(overrides, extraTypes, xmlSerializer);

                // Elements are processed in document order, so when two entries share a name, the
                // later one wins in AddElement.
                for (int i = 0; i < elements.Count; i++)
                {
                    T dataElement = elements[i];
                    dataElement.PostDeserialization();
                    this.AddElement(dataElement);
                }

                // Compute the hash bytes
                if (Databases.HashAlgorithm != null)
                {
                    // Compute the file's hash and append the result to our hashBytes array.
                    stream.Seek(0, SeekOrigin.Begin);
                    // The deserializer has already read the stream to its end, so it must be
                    // rewound first; otherwise the hash would cover no bytes. The digest covers
                    // the raw file bytes, not the parsed data.
                    byte[] bytes = Databases.HashAlgorithm.ComputeHash(stream);
                    this.Hash(bytes);
                }

                // Close the stream
                stream.Close();
                return true;
            }
            catch (Exception exception)
            {
                Diagnostics.LogError(Diagnostics.Flags.Data, "The database of type '{0}' failed to load the file '{1}'.\n\nThe following exception was raised: {2}\n{3}", typeof(T).ToString(), path, exception.ToString(), exception.StackTrace);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same steps as LoadFromFile but reads the asset's text, builds a new
        /// serializer each time without the shared cache, and hashes the asset's raw bytes.
        /// </summary>
        public bool LoadFromTextAsset(TextAsset textAsset, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
        {
            StringReader reader = null;
            try
            {
                // Create our XML stream.
                reader = new StringReader(textAsset.text);
                XmlRootAttribute xmlRootAttribute = new XmlRootAttribute
                {
                    ElementName = "Datatable", 
                };

                List<T> elements = null;
                if (extraTypes != null)
                {
                    XmlAttributeOverrides xmlAttributeOverrides = GenerateOverrides(overrides, extraTypes);
                    // Each extra type's DataType is passed as a known type so the serializer can
                    // recognise its elements inside the list.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), xmlAttributeOverrides, Array.ConvertAll<XmlExtraType, Type>(extraTypes, (XmlExtraType extraType) => extraType.DataType), xmlRootAttribute, string.Empty);

                    // Execute the deserializer.
                    SerializableList<T> serializableList = (SerializableList<T>)xmlSerializer.Deserialize(reader);
                    elements = serializableList.Elements;
                }
                else if (overrides != null)
                {
                    XmlAttributeOverrides xmlAttributeOverrides = this.GenerateOverrides(overrides, extraTypes);

                    // Create the XmlSerializer.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), xmlAttributeOverrides, null, xmlRootAttribute, string.Empty);

                    // Execute the deserializer.
                    SerializableList<T> serializableList = (SerializableList<T>)xmlSerializer.Deserialize(reader);
                    elements = serializableList.Elements;
                }
                else
                {
                    // Create the XmlSerializer.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<T>), xmlRootAttribute);

                    // Execute the deserializer.
                    elements = (List<T>)xmlSerializer.Deserialize(reader);
                }

                for (int i = 0; i < elements.Count; i++)
                {
                    T dataElement = elements[i];
                    dataElement.PostDeserialization();
                    this.AddElement(dataElement);
                }

                // Compute the hash bytes
                if (Databases.HashAlgorithm != null)
                {
                    // Compute the asset's hash and append the result to our hashBytes array.
                    byte[] bytes = Databases.HashAlgorithm.ComputeHash(textAsset.bytes);
                    this.Hash(bytes);
                }

                // Close the stream
                reader.Close();
                return true;
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("The database of type '{0}' failed to load the asset named '{1}'. The following exception was raised: {2}", typeof(T).ToString(), textAsset.name, exception.ToString());
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Elements with an empty name are logged and dropped. A repeated name replaces the stored
        /// element and logs a warning; for example, loading two sources that both define an element
        /// named "Sword" keeps only the second one.
        /// </summary>
        void AddElement(T dataElement)
        {
            if (string.IsNullOrEmpty(dataElement.Name))
            {
                Diagnostics.LogError("The database of type '{0}' failed to add an element because its name was either null or empty.", typeof(T).ToString());

                return;
            }

            if (!this.ContainsKey(dataElement.Name))
            {
                this.Add(dataElement.Name, dataElement);
            }
            else
            {
                this[dataElement.Name] = dataElement;
                Diagnostics.LogWarning(Diagnostics.Flags.Data, "The database of type '{0}' has overriden an element because its key name '{1}' was already registered for the same revision number #{2}.", typeof(T).ToString(), dataElement.Name, this.Revision);
            }
        }

        /// <summary>
        /// Builds the XML mapping for SerializableList&lt;T&gt;.Elements and for members named in
        /// overrides. Each type's element name comes from its XmlType TypeName if present, then
        /// from the entry's Name (extra types only), then from the class name.
        /// </summary>
        XmlAttributeOverrides GenerateOverrides(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
        {
            XmlAttributeOverrides xmlAttributeOverrides = new XmlAttributeOverrides();
            XmlAttributes xmlAttributes = new XmlAttributes();
            string xmlName = string.Empty;

            Type type = typeof(T);
            XmlTypeAttribute xmlType = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
            if (xmlType != null)
            {
                xmlName = xmlType.TypeName;
            }
            else
            {
                xmlName = type.Name;
            }
            // T is always accepted as a list item, so a table with extra types still reads plain T
            // entries.
            xmlAttributes.XmlElements.Add(new XmlElementAttribute(xmlName, type));

            if (extraTypes != null)
            {
                for (int i = 0; i < extraTypes.Length; i++)
                {
                    type = extraTypes[i].DataType;
                    xmlType = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
                    if (xmlType != null)
                    {
                        xmlName = xmlType.TypeName;
                    }
                    else if (!string.IsNullOrEmpty(extraTypes[i].Name))
                    {
                        xmlName = extraTypes[i].Name;
                    }
                    else
                    {
                        xmlName = type.Name;
                    }
                    xmlAttributes.XmlElements.Add(new XmlElementAttribute(xmlName, type));
                }
            }

            // Every accepted item type goes on the single "Elements" member, so one list can mix T
            // and its extra types, each told apart by its element name.
            xmlAttributeOverrides.Add(typeof(SerializableList<T>), "Elements", xmlAttributes);

            // Only overrides that carry extra types change the mapping; entries without ExtraTypes
            // pass both checks and add nothing.
            if (overrides != null)
            {
                for (int i = 0; i < overrides.Length; i++)
                {
                    XmlAttributeOverride xmlAttributeOverride = overrides[i];

                    // Skip incomplete overrides.
                    if (xmlAttributeOverride.DataType == null)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(xmlAttributeOverride.Name))
                    {
                        continue;
                    }

                    if (xmlAttributeOverride.ExtraTypes != null)
                    {
                        // A fresh XmlAttributes object is needed here because the one above is
                        // already registered for the list's Elements member.
                        xmlAttributes = new XmlAttributes();

                        System.Reflection.MemberInfo[] attrOrig = xmlAttributeOverride.DataType.GetMember(xmlAttributeOverride.Name);

                        // Get the original members & insert them to our current collection.
                        // Setting an override's extra types will reset this property to default
                        // (that is, no XmlElement defines)...
                        if (attrOrig != null)
                        {
                            // Overriding a member replaces all of its XML attributes, so the
                            // member's existing XmlElement attributes are copied in first to keep
                            // its current element names valid alongside the extra ones.
                            object[] customAttributes = attrOrig[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
                            if (customAttributes != null)
                            {
                                for (int z = 0; z < customAttributes.Length; z++)
                                {
                                    xmlAttributes.XmlElements.Add((XmlElementAttribute)customAttributes[z]);
                                }
                            }
                        }

                        // Extra types for a member use the same naming order as the list's extra
                        // types: XmlType TypeName, then the entry's Name, then the class name.
                        for (int j = 0; j < xmlAttributeOverride.ExtraTypes.Length; j++)
                        {
                            type = xmlAttributeOverride.ExtraTypes[j].DataType;
                            xmlType = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
                            if (xmlType != null)
                            {
                                xmlName = xmlType.TypeName;
                            }
                            else if (!string.IsNullOrEmpty(xmlAttributeOverride.ExtraTypes[j].Name))
                            {
                                xmlName = xmlAttributeOverride.ExtraTypes[j].Name;
                            }
                            else
                            {
                                xmlName = type.Name;
                            }
                            xmlAttributes.XmlElements.Add(new XmlElementAttribute(xmlName, type));
                        }

                        type = xmlAttributeOverride.DataType;
                        xmlName = xmlAttributeOverride.Name;
                        if (string.IsNullOrEmpty(xmlName))
                        {
                            xmlType = System.Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
                            if (xmlType != null)
                            {
                                xmlName = xmlType.TypeName;
                            }
                            else
                            {
                                xmlName = type.Name;
                            }
                        }
                        // Registers the merged attributes on the member of the declared type,
                        // under the override's member name.
                        xmlAttributeOverrides.Add(type, xmlName, xmlAttributes);

                        // NOTE: Keeps things working with classes deriving the original type...
                        if (attrOrig != null)
                        {
                            // Registers the same attributes for each type named by the member's
                            // original XmlElement attributes, so the override also applies when
                            // the member is reached through those types.
                            object[] customAttributes = attrOrig[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
                            if (customAttributes != null)
                            {
                                for (int j = 0; j < customAttributes.Length; j++)
                                {
                                    type = ((XmlElementAttribute)customAttributes[j]).Type;
                                    xmlAttributeOverrides.Add(type, xmlName, xmlAttributes);
                                }
                            }
                        }
                    }
                }
            }

            return xmlAttributeOverrides;
        }

        /// <summary>
        /// Concatenates digests instead of combining them, so the result depends on load order. For
        /// example, two 20-byte digests give a 40-byte array, with the first load's bytes first. A
        /// null digest is ignored.
        /// </summary>
        void Hash(byte[] hashBytes)
        {
            if (hashBytes == null)
            {
                return;
            }

            if (this.hashBytes == null)
            {
                this.hashBytes = hashBytes;
                return;
            }
            int originalLength = this.HashBytes.Length;
            Array.Resize<byte>(ref this.hashBytes, this.HashBytes.Length + hashBytes.Length);
            Array.Copy(hashBytes, 0, this.hashBytes, originalLength, hashBytes.Length);
        }
    }
}
