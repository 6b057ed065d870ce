/*
 * Holds the politics name tied to an entity action, read from an XML attribute and normalized
 * after deserialization.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class EntityActionGuiElement : ExtendedGuiElement
{
    [XmlIgnore]
    public StaticString AssociatedPoliticsName { get; set; }

    [XmlAttribute("AssociatedPolitics")]
    public string XmlSerializableAssociatedPoliticsName
    {
        get { return AssociatedPoliticsName; }
        set { AssociatedPoliticsName = value; }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Turns a null or empty name into StaticString.Empty, so later code sees a single value
        // meaning no politics.
        if (StaticString.IsNullOrEmpty(AssociatedPoliticsName))
        {
            AssociatedPoliticsName = StaticString.Empty;
        }
    }
}
