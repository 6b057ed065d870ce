/*
 * A Transform mapping node carrying a UniformScale attribute.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml.Advanced
{
    [XmlRoot(ElementName = "Transform")]
    [XmlType(TypeName = "Transform")]
    public class XmlGameObjectTransformNode : XmlMappingNode
    {
        public XmlGameObjectTransformNode()
        {
            this.Type = "Transform";
            // An element without a UniformScale attribute therefore keeps a scale of 1.
            this.UniformScale = 1f;
        }

        [XmlAttribute(AttributeName = "UniformScale")]
        public float UniformScale { get; set; }
    }
}
