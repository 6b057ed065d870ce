/*
 * Wraps a System.Xml.XmlReader that skips comments and whitespace. It adds typed reads that turn
 * attribute and text values into T, through Enum.Parse for enums and Convert.ChangeType otherwise;
 * a failed conversion is logged and replaced by a default. IXmlSerializable objects are read from
 * an element named after their type or after a given name. An element named "nullref" in that
 * place stands for a null object. Version attributes are keyed on the calling type's full name,
 * with a plain "Version" attribute as fallback.
 */
#region StdUsing
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using LinqCS = System.Linq;
using Cyrotor.Xml.Serialization;
#endregion StdUsing

namespace Cyrotor.Xml
{
    #region Class XmlReader
    /// <summary>
    /// Instances come only from Create. Reader exposes the inner reader for direct calls and
    /// returns null once the object is disposed.
    /// </summary>
    public class XmlReader : IDisposable
    {
        #region Constructors
        private XmlReader(System.Xml.XmlReader reader)
        {
            if (reader == null) throw new InvalidOperationException();
            this.reader = reader;
        }
        /// <summary>
        /// Dispose(bool) closes the reader whatever the flag, and nulls the field. A finalizer run
        /// after an explicit Dispose therefore finds nothing to close.
        /// </summary>
        ~XmlReader()
        {
            this.Dispose(false);
            GC.SuppressFinalize(this);
        }
        #endregion Constructors
        #region Public Methods and Operators
        public static XmlReader Create(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            // A stream that cannot be read yields null rather than an exception, so callers must
            // check the result.
            if (stream.CanRead)
            {
                // Skipping comments and whitespace means the IsStartElement and NodeType checks
                // below only see markup and text nodes.
                XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true };
                System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings);
                if (reader != null) return new XmlReader(reader);
            }
            return null;
        }
        public void Dispose()
        {
            this.Dispose(true);
        }
        public string GetAttribute(string name)
        {
            return this.Reader.GetAttribute(name);
        }
        /// <summary>
        /// A missing attribute returns default(T) without logging. Text that does not convert is
        /// logged and also gives default(T). Convert.ChangeType parses with the current culture.
        /// </summary>
        public T GetAttribute<T>(string name)
        {
            string value = this.Reader.GetAttribute(name);
            try
            {
                if (value != null)
                {
                    // Enum.Parse accepts a member name such as "Red" or a numeric string such as
                    // "2", and is case-sensitive.
                    if (typeof(T).IsEnum) // 'System.Convert.ChangeType' dont support enum cast
                    {
                        return (T)Enum.Parse(typeof(T), value);
                    }
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch
            {
                Cyrotor.Diagnostics.LogError("Error while converting from string '{0}' to value type '{1}'.", value, typeof(T));
            }
            return default(T);
        }
        /// <summary>
        /// Same conversion as the previous overload, but both a missing attribute and a failed
        /// conversion return the caller's defaultValue.
        /// </summary>
        public T GetAttribute<T>(string name, T defaultValue)
        {
            string value = this.Reader.GetAttribute(name);
            try
            {
                if (value != null)
                {
                    if (typeof(T).IsEnum) // 'System.Convert.ChangeType' dont support enum cast
                    {
                        return (T)Enum.Parse(typeof(T), value);
                    }
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch
            {
                Cyrotor.Diagnostics.LogError("Error while converting from string '{0}' to value type '{1}'.", value, typeof(T));
            }
            return defaultValue;
        }
        public bool IsEmptyElement()
        {
            return this.Reader.IsEmptyElement;
        }
        /// <summary>
        /// IsStartElement first moves to the next content node, so this call can advance the reader
        /// past non-content nodes.
        /// </summary>
        public bool IsNullElement()
        {
            return this.reader.IsStartElement("nullref");
        }
        public bool IsStartElement()
        {
            return this.reader.IsStartElement();
        }
        public bool IsStartElement(string name)
        {
            return this.reader.IsStartElement(name);
        }
        /// <summary>
        /// The expected element name is the simple type name without namespace, so it matches
        /// WriteElementSerializable output only when the object's runtime type is T itself.
        /// </summary>
        public T ReadElementSerializable<T>() where T : IXmlSerializable
        {
            string name = typeof(T).Name;
            if (this.Reader.IsStartElement(name))
            {
                // Creates an instance of the object without calling any constructor
                Type type = typeof(T);
                // Creating the object without a constructor lets types with no parameterless
                // constructor be read. When a public parameterless constructor exists, it is then
                // run on the same instance to set field defaults. Otherwise every field stays zero
                // or null until ReadXml fills it.
                T serializable = (T)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);

                // Call the object constructor to initialize default values
                ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                constructor?.Invoke(serializable, null);

                // ReadXml must consume the start tag and the content. The close tag is then
                // consumed only if the reader is left on a matching EndElement, so an empty
                // element or a ReadXml that already read past its close tag is tolerated.
                serializable.ReadXml(this);
                this.ReadEndElement(name);
                return serializable;
            }
            // A "nullref" placeholder is skipped together with any content it has, and gives null
            // for reference types.
            if (this.reader.IsStartElement("nullref"))
            {
                this.Reader.Skip();
                return default(T);
            }
            // When neither name matches, the reader is not advanced: the same node is still
            // current after the error is logged.
            Cyrotor.Diagnostics.LogError("Error while reading element of type '{0}' from node '{1}' of type '{2}'.", typeof(T), this.Reader.Name, this.Reader.NodeType);
            return default(T);
        }
        /// <summary>
        /// The element name is given explicitly and the object is built with new T(), so
        /// constructors and field initializers run in the usual way.
        /// </summary>
        public T ReadElementSerializable<T>(string name) where T : IXmlSerializable, new()
        {
            if (this.Reader.IsStartElement(name))
            {
                T serializable = new T();
                serializable.ReadXml(this);
                this.ReadEndElement(name);
                return serializable;
            }
            if (this.reader.IsStartElement("nullref"))
            {
                this.Reader.Skip();
                return default(T);
            }
            Cyrotor.Diagnostics.LogError("Error while reading element of type '{0}' from node '{1}' of type '{2}'.", typeof(T), this.Reader.Name, this.Reader.NodeType);
            return default(T);
        }
        public void ReadElementSerializable<T>(ref T serializable) where T : IXmlSerializable
        {
            // The existing instance is filled in place, and its runtime type name picks the
            // element, so a null reference is rejected up front.
            if (serializable == null) throw new ArgumentNullException("serializable");
            string name = serializable.GetType().Name;
            if (this.Reader.IsStartElement(name))
            {
                serializable.ReadXml(this);
                this.ReadEndElement(name);
            }
            else if (this.reader.IsStartElement("nullref"))
            {
                this.Reader.Skip();
                // The caller's reference is replaced, so the instance passed in is dropped when a
                // "nullref" or an unexpected node is found.
                serializable = default(T);
            }
            else
            {
                Cyrotor.Diagnostics.LogError("Error while reading element of type '{0}' from node '{1}' of type '{2}'.", typeof(T), this.Reader.Name, this.Reader.NodeType);
                serializable = default(T);
            }
        }
        /// <summary>
        /// Like the ref overload above, but the element name comes from the caller instead of the
        /// instance's type.
        /// </summary>
        public void ReadElementSerializable<T>(string name, ref T serializable) where T : IXmlSerializable
        {
            if (serializable == null) throw new ArgumentNullException("serializable");

            if (this.Reader.IsStartElement(name))
            {
                serializable.ReadXml(this);
                this.ReadEndElement(name);
            }
            else if (this.reader.IsStartElement("nullref"))
            {
                this.Reader.Skip();
                serializable = default(T);
            }
            else
            {
                Cyrotor.Diagnostics.LogError("Error while reading element of type '{0}' from node '{1}' of type '{2}'.", typeof(T), this.Reader.Name, this.Reader.NodeType);
                serializable = default(T);
            }
        }
        public string ReadElementString(string name)
        {
            return this.Reader.ReadElementString(name);
        }
        public T ReadElementString<T>(string name)
        {
            // The read runs outside the try block, so an element missing or holding child elements
            // throws from System.Xml rather than being logged.
            string value = this.Reader.ReadElementString(name);
            try
            {
                if (typeof(T).IsEnum) // 'System.Convert.ChangeType' dont support enum cast
                {
                    return (T)Enum.Parse(typeof(T), value);
                }

                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                Cyrotor.Diagnostics.LogError("Error while converting from string '{0}' to value type '{1}'.", value, typeof(T));
            }
            return default(T);
        }
        public void ReadEndElement()
        {
            this.Reader.ReadEndElement();
        }
        /// <summary>
        /// A no-op unless the reader sits on this exact end tag, which lets callers call it even
        /// when the tag was already consumed.
        /// </summary>
        public void ReadEndElement(string name)
        {
            if ((this.Reader.Name == name) && (this.Reader.NodeType == XmlNodeType.EndElement))
            {
                this.Reader.ReadEndElement();
            }
        }
        public void ReadOuterXml()
        {
            this.Reader.ReadOuterXml();
        }
        /// <summary>
        /// Only skips when the current node is a start element with this name; otherwise the
        /// position is kept.
        /// </summary>
        public void ReadOuterXml(string name)
        {
            if (this.Reader.IsStartElement(name))
            {
                this.Reader.ReadOuterXml();
            }
        }
        public void ReadStartElement()
        {
            this.Reader.ReadStartElement();
        }
        public void ReadStartElement(string name)
        {
            this.Reader.ReadStartElement(name);
        }
        public string ReadString()
        {
            return this.Reader.ReadString();
        }
        /// <summary>
        /// Reads the current text content and converts it like the attribute readers; a failed
        /// conversion is logged and yields default(T).
        /// </summary>
        public T ReadString<T>()
        {
            string value = this.Reader.ReadString();
            try
            {
                if (typeof(T).IsEnum) // 'System.Convert.ChangeType' dont support enum cast
                {
                    return (T)Enum.Parse(typeof(T), value);
                }
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                Cyrotor.Diagnostics.LogError("Error while converting from string '{0}' to value type '{1}'.", value, typeof(T));
            }
            return default(T);
        }
        /// <summary>
        /// StackFrame(1) is the method that called this one, so the attribute name comes from the
        /// caller's declaring type. The '+' that separates nested type names is not allowed in XML
        /// names and is replaced by '-', for example "Game.Unit+Stats" gives
        /// "Game.Unit-Stats.Version".
        /// </summary>
        public int ReadVersionAttribute()
        {
            // Construct version name
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
            string name = frame.GetMethod().DeclaringType.FullName + ".Version";
            name = name.Replace('+', '-');

            // First try with 'Owner.FullName.With.NamespaceAndContainingType.Version'
            string value = this.Reader.GetAttribute(name);
            // An empty value or one that int.Parse rejects falls through silently to the next
            // attempt.
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    return int.Parse(value);
                }
                catch
                {
                }
            }

            // Secondly try with 'Version'
            value = this.Reader.GetAttribute("Version");
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    return int.Parse(value);
                }
                catch 
                {
                }
            }

            // Defaults to version 1 for xml compatibility
            return 1;
        }
        /// <summary>
        /// Reads forward until a start element with this name is current, or until Read reports the
        /// end of the stream, in which case the reader is left at the end. If the reader is already
        /// on such an element it does not move.
        /// </summary>
        public void Seek(string elementName)
        {
            while (!this.Reader.IsStartElement(elementName))
            {
                if (!this.Reader.Read()) break; // Reach the end of the stream
            }
        }
        public void Skip()
        {
            this.Reader.Skip();
        }
        /// <summary>
        /// Skips the element and its subtree only when it is the current start element with this
        /// name.
        /// </summary>
        public void Skip(string name)
        {
            if (this.Reader.IsStartElement(name))
            {
                this.Reader.Skip();
            }
        }
        #endregion Public Methods and Operators
        #region Public Properties
        public System.Xml.XmlReader Reader { get { return this.reader; } }
        #endregion Public Properties
        #region Private Methods
        /// <summary>
        /// The disposing flag is ignored. Once the reader is closed the field becomes null, and any
        /// later call through Reader throws NullReferenceException.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.reader != null)
            {
                this.reader.Close();
                this.reader = null;
            }
        }
        #endregion Private Methods
        #region Fields
        private System.Xml.XmlReader reader;
        #endregion Fields
    }
    #endregion Class XmlReader
}
