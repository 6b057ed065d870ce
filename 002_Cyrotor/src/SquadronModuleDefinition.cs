/*
 * Describes a squadron module, with its Fighter or Bomber type, prefab paths and two named
 * references. A stance selector and a default formation are resolved from those references on
 * first read. Each resolved definition is cached in a private field. A reference that does not
 * resolve leaves its field null, so the next read tries again. Its category and required class
 * name feed the shared ModuleDefinition post-load check.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Xml;

[XmlRoot("SquadronModule"), XmlType("SquadronModule")]
public class SquadronModuleDefinition : ModuleDefinition
{
    /// <summary>
    /// Cache for StanceSelectorDefinition. It stays null until the reference resolves.
    /// </summary>
    private SquadronStanceSelectorDefinition stanceSelectorDefinition;

    private SquadronFormationDefinition defaultFormationDefinition;

    public SquadronModuleDefinition()
    {
    }

    #region ModuleDefinition Members
    [XmlIgnore]
    public override ModuleCategory Category
    {
        get { return ModuleCategory.Squadron; }
    }

    [XmlIgnore]
    public override StaticString RequestedSimulationClass
    {
        get { return requestedSimulationClass; }
    }
    #endregion

    #region xml properties
    /// <summary>
    /// XmlSerializer reads the enum by member name, so the attribute value must be "Fighter" or
    /// "Bomber". Any other text fails deserialisation.
    /// </summary>
    [XmlAttribute("Type")]
    public SquadronType Type { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "StanceSelectorReference")]
    public XmlNamedReference StanceSelectorReference { get; set; }

    /// <summary>
    /// Resolves once the result is non-null. After that, changes to StanceSelectorReference are not
    /// reflected.
    /// </summary>
    [XmlIgnore]
    public SquadronStanceSelectorDefinition StanceSelectorDefinition
    {
        get
        {
            if (this.stanceSelectorDefinition == null)
            {
                XmlNamedReference.GetInstanceFromXmlReference(this.StanceSelectorReference, ref this.stanceSelectorDefinition);
            }
            return this.stanceSelectorDefinition;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "DefaultFormationReference")]
    public XmlNamedReference DefaultFormationReference { get; set; }

    /// <summary>
    /// Works like StanceSelectorDefinition, with DefaultFormationReference as the source.
    /// </summary>
    [XmlIgnore]
    public SquadronFormationDefinition DefaultFormationDefinition
    {
        get
        {
            if (this.defaultFormationDefinition == null)
            {
                XmlNamedReference.GetInstanceFromXmlReference(this.DefaultFormationReference, ref this.defaultFormationDefinition);
            }
            return this.defaultFormationDefinition;
        }
    }

    /// <summary>
    /// Stored as plain text, with no check made here that the path exists.
    /// </summary>
    [XmlElement("ProjectilePrefabPath")]
    public string ProjectilePrefabPath { get; set; }

    [XmlElement("FlakProjectilePrefabPath")]
    public string FlakProjectilePrefabPath { get; set; }
    #endregion

    public enum SquadronType
    {
        Fighter,
        Bomber
    }

    private static StaticString requestedSimulationClass = "ClassModuleSquadron";
}
