/*
 * XML-loaded description of adding or removing one diplomatic ability, named by reference and
 * guarded by an array of prerequisites. Operation defaults to Add, which is the enum's zero value,
 * so an element without an Operation attribute reads as Add.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DiplomaticAbilityChange : IPrerequisiteProvider
{
    public enum AbilityOperation
    {
        Add = 0,
        Remove = 1,
    }

    public DiplomaticAbilityChange()
    {
    }

    [XmlAttribute("Operation"), DefaultValue(AbilityOperation.Add)]
    public AbilityOperation Operation { get; set; }

    [XmlIgnore]
    public StaticString DiplomaticAbilityReference { get; set; }

    /// <summary>
    /// The StaticString property is XmlIgnore'd, so this string property is what the serializer
    /// reads and writes, converting in both directions.
    /// </summary>
    [XmlAttribute("DiplomaticAbilityReference")]
    public string XmlSerializableDiplomaticAbilityReference
    {
        get
        {
            return (string)this.DiplomaticAbilityReference;
        }

        set
        {
            this.DiplomaticAbilityReference = value;
        }
    }

    /// <summary>
    /// Both element names go into this one array in document order, without a wrapping element.
    /// </summary>
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }
}
