/*
 * XML-mapped data for one battle action: an optional event prerequisite, a list of general
 * prerequisites, and the contexts that say which battle effects are applied to which filtered
 * targets.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

[XmlRoot("BattleAction")]
[XmlType("BattleAction")]
public class BattleActionDefinition : DatatableElement, IPrerequisiteProvider
{
    public BattleActionDefinition()
    {
    }

    [XmlElement(typeof(EncounterEventPrerequisiteDefinition), ElementName = "EventPrerequisite")]
    public EncounterEventPrerequisiteDefinition EventPrerequisite { get; set; }

    /// <summary>
    /// Both element names fill this one array in document order, and each element is deserialized
    /// as its own subtype.
    /// </summary>
    [XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public virtual Prerequisite[] Prerequisites { get; set; }

    [XmlElement(typeof(BattleEffectApplicationContextDefinition), ElementName = "BattleEffectApplicationContext")]
    public BattleEffectApplicationContextDefinition[] EffectApplicationContexts { get; set; }
}
