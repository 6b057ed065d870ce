/*
 * Effect-area encounter entity, serialized as EncounterEffectArea. It reports EffectArea as its
 * type and ClassEffectArea as its default class, and carries an optional entity filter.
 * BattleActionReference elements become battle action definitions through a ref cache field.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

[XmlRoot("EncounterEffectArea"), XmlType("EncounterEffectArea")]
public class EncounterEntityDefinition_EffectArea : EncounterEntityDefinition, IBattleActionProvider
{
    /// <summary>
    /// Shared by all instances, so the StaticString is built once.
    /// </summary>
    private static Cyrotor.StaticString defaultClass = (Cyrotor.StaticString)"ClassEffectArea";

    private BattleActionDefinition[] battleActions;

    /// <summary>
    /// Gets the default class in the DataTable
    /// </summary>
    [XmlIgnore]
    public override Cyrotor.StaticString DefaultClass
    {
        get
        {
            return defaultClass;
        }
    }

    [XmlIgnore]
    public override EncounterEntityType Type
    {
        get
        {
            return EncounterEntityType.EffectArea;
        }
    }

    [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EntityFilter")]
    public EncounterEntityFilterDefinition EntityFilter { get; set; }

    [XmlIgnore]
    public BattleActionDefinition[] BattleActions
    {
        get
        {
            // The resolver runs on each read with the cache field by ref, and the getter then
            // returns whatever the field holds.
            XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableBattleActionReferences, ref this.battleActions);
            return this.battleActions;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
    public XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

    public System.Collections.Generic.IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        // Lazy iterator that re-reads BattleActions for the length check and for each element, so
        // every step goes through the resolver again.
        int index = 0;
        while (index < this.BattleActions.Length)
        {
            yield return this.BattleActions[index];

            index++;
        }
    }
}
