/*
 * A data-table element read from XML that lists improvement names with integer weights, plus a
 * priority. ImprovementList copies the Items array and draws from it by weight.
 * ImprovementListItem also implements ISerializable, writing its name and weight as attributes so
 * that the remaining entries can be saved.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public class ImprovementListDefinition : DatatableElement
{
    public ImprovementListDefinition()
    {
    }

    [XmlAttribute(AttributeName = "Priority")]
    public int Priority { get; set; }

    [XmlElement(typeof(ImprovementListItem), ElementName = "Improvement")]
    [DefaultValue(null)]
    public ImprovementListItem[] Items { get; set; }

    /// <summary>
    /// A struct, so the copies held in an ImprovementList are independent values.
    /// </summary>
    public struct ImprovementListItem : ISerializable
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// A relative weight; an entry with weight zero is never chosen by ImprovementList.Pick.
        /// </summary>
        [XmlAttribute(AttributeName = "Weight")]
        public int Weight { get; set; }

        public void SerializeAttributes(IAttributesSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
        {
            Name = serializer.SerializeAttribute<string>("Name", Name);
            Weight = serializer.SerializeAttribute<int>("Weight", Weight);
        }

        public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
        {
        }
    }
}
