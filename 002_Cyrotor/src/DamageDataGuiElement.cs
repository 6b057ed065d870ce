/*
 * Holds damage GUI data from XML: a scope flag that defaults to false, and a list of damage
 * modifiers, each naming a property as a StaticString read through a string attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class DamageDataGuiElement : ExtendedGuiElement
{
    [XmlAttribute]
    [DefaultValue(false)]
    public bool InverseApplicationScope { get; set; }

    [XmlArray("DamageModifiers")]
    [XmlArrayItem(Type = typeof(DamageModifier), ElementName = "DamageModifier")]
    public DamageModifier[] DamageModifiers { get; set; }

    public class DamageModifier
    {
        [XmlIgnore]
        public StaticString PropertyName { get; private set; }

        [XmlAttribute("PropertyName")]
        public string XmlSerializablePropertyName
        {
            get { return PropertyName; }
            set { PropertyName = value; }
        }
    }
}
