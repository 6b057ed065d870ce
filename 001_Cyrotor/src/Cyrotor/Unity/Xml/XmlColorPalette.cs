namespace Cyrotor.Unity.Xml
{
    using Cyrotor.Unity.Framework;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Named, XML-loaded list of ColorReference elements that acts as a datatable element. The
    /// StaticString name is serialized through a string attribute.
    /// </summary>
    public class XmlColorPalette : IDatatableElement
    {
        [XmlElement(Type=typeof(XmlColorReference), ElementName="ColorReference")]
        public XmlColorReference[] Colors { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when Colors was never set; an index outside the array
        /// throws from the array itself.
        /// </summary>
        public XmlColorReference this[int index]
        {
            get
            {
                if (this.Colors == null)
                {
                    throw new InvalidOperationException();
                }
                return this.Colors[index];
            }
        }

        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlAttribute(AttributeName="Name")]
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

        /// <summary>
        /// Empty virtual hook that subclasses can override.
        /// </summary>
        public virtual void PostDeserialization()
        {
        }
    }
}
