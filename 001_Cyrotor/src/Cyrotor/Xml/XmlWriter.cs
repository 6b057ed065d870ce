#region StdUsing
using System;
using System.IO;
using System.Xml;
using U = UnityEngine;
using Cyrotor.Xml.Serialization;
#endregion StdUsing

namespace Cyrotor.Xml
{
    #region Class XmlWriter
    public class XmlWriter : IDisposable
    {
        #region Constructors
        private XmlWriter(System.Xml.XmlWriter writer)
        {
            if (writer == null) throw new InvalidOperationException();
            this.writer = writer;
        }
        ~XmlWriter()
        {
            this.Dispose(false);
            GC.SuppressFinalize(this);
        }
        #endregion Constructors
        #region Public Methods and Operators
        public static XmlWriter Create(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (stream.CanWrite)
            {
                XmlWriterSettings settings
                    = new XmlWriterSettings
                    {
                        Encoding = System.Text.Encoding.UTF8,
                        Indent = true,
                        IndentChars = "  ",
                        NewLineChars = "\r\n",
                        NewLineHandling = NewLineHandling.Replace,
                        OmitXmlDeclaration = false
                    };
                #if UNITY_EDITOR
                settings.CheckCharacters = true;
                #else
                settings.Indent = false;
                settings.NewLineChars = string.Empty;
                settings.NewLineHandling = NewLineHandling.None;
                settings.CheckCharacters = false;
                #endif

                System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, settings);
                if (writer != null) return new XmlWriter(writer);
            }
            return null; 
        }
        public void Dispose()
        {
            this.Dispose(true);
        }
        public void WriteAttributeString(string localName, string value)
        {
            this.Writer.WriteAttributeString(localName, value);
        }
        public void WriteAttributeString<T>(string localName, T value)
        {
            if (typeof(T) == typeof(float))
            {
                this.Writer.WriteAttributeString(localName, Convert.ToSingle(value).ToString("R")); // "R" round-trip required for editor serialization
            }
            else
            {
                this.Writer.WriteAttributeString(localName, value.ToString());
            }
        }
        public void WriteEndElement()
        {
            this.Writer.WriteEndElement();
        }
        public void WriteElementSerializable<T>(ref T serializable) where T : IXmlSerializable
        {
            if (serializable == null)
            {
                this.writer.WriteStartElement("nullref");
                this.writer.WriteEndElement();
            }
            else
            {
                string name = serializable.GetType().Name;
                this.Writer.WriteStartElement(name);
                serializable.WriteXml(this);
                this.Writer.WriteEndElement();
            }
        }
        public void WriteElementSerializable<T>(string localName, ref T serializable) where T : IXmlSerializable
        {
            if (serializable == null)
            {
                this.writer.WriteStartElement("nullref");
                this.writer.WriteEndElement();
            }
            else
            {
                this.Writer.WriteStartElement(localName);
                serializable.WriteXml(this);
                this.Writer.WriteEndElement();
            }
        }
        public void WriteElementString(string localName, string value)
        {
            this.Writer.WriteElementString(localName, value);
        }
        public void WriteElementString<T>(string localName, T value)
        {
            if (typeof(T) == typeof(float))
            {
                this.Writer.WriteElementString(localName, Convert.ToSingle(value).ToString("R")); // "R" round-trip required for editor serialization
            }
            else
            {
                this.Writer.WriteElementString(localName, value.ToString());
            }
        }
        public void WriteStartElement(string localName)
        {
            this.Writer.WriteStartElement(localName);
        }
        public void WriteString(float value)
        {
            this.Writer.WriteString(value.ToString("R")); // "R" round-trip required for editor serialization
        }
        public void WriteString(string text)
        {
            this.Writer.WriteString(text);
        }
        public void WriteString<T>(T value)
        {
            if (typeof(T) == typeof(float))
            {
                this.Writer.WriteString(Convert.ToSingle(value).ToString("R")); // "R" round-trip required for editor serialization
            }
            else
            {
                this.Writer.WriteString(value.ToString());
            }
        }
        public int WriteVersionAttribute(int version)
        {
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
            string name = frame.GetMethod().DeclaringType.FullName + ".Version";
            name = name.Replace('+', '-');

            this.Writer.WriteAttributeString(name, version.ToString());
            return version;
        }
        #endregion Public Methods and Operators
        #region Public Properties
        public System.Xml.XmlWriter Writer { get { return this.writer; } }
        #endregion Public Properties
        #region Private Methods
        private void Dispose(bool disposing)
        {
            if (disposing && this.writer != null)
            {
                this.writer.Flush();
                this.writer.Close();
                this.writer = null;
            }
        }
        #endregion Private Methods
        #region Private Fields
        private System.Xml.XmlWriter writer;
        #endregion Private Fields
    }
    #endregion Class XmlWriter
}
