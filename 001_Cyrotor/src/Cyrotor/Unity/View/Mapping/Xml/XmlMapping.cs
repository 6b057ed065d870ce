/*
 * A named, deserializable list of top-level mapping nodes. The Name is held as a StaticString and
 * converted to and from a string through SerializableName for the XML attribute. OnPostDeserialize
 * passes the call to each top-level node, which recurses into its own children.
 */
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml
{
    using System;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.View.Mapping.Xml.Advanced;

    public class XmlMapping : IDatatableElement
    {
        public XmlMapping()
        {
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        /// <summary>
        /// Top-level elements may be Node, Fallback, GameObject or Variation. Transform is mapped
        /// only as a child element of a node.
        /// </summary>
        [XmlElement(Type = typeof(XmlMappingNode), ElementName = "Node")]
        [XmlElement(Type = typeof(XmlFallbackNode), ElementName = "Fallback")]
        [XmlElement(Type = typeof(XmlGameObjectNode), ElementName = "GameObject")]
        [XmlElement(Type = typeof(XmlVariationNode), ElementName = "Variation")]
        public XmlMappingNode[] Nodes { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string SerializableName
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

        public virtual void PostDeserialization()
        { }

        /// <summary>
        /// Separate from the empty PostDeserialization hook, and this method does not call that
        /// hook.
        /// </summary>
        internal void OnPostDeserialize()
        {
            if (this.Nodes != null)
            {
                foreach (var node in this.Nodes)
                {
                    node.OnPostDeserialize();
                }
            }
        }
    }
}
