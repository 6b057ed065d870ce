/*
 * Marks a subtree that the traversal visits only when no game object was supplied or fallbacks are
 * forced. Its Type is always "Fallback".
 */
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.View.Mapping.Xml.Advanced
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Fallback")]
    [XmlType(TypeName = "Fallback")]
    public class XmlFallbackNode : XmlMappingNode
    {
        public XmlFallbackNode()
        {
            this.Type = "Fallback";
        }
    }
}
