/*
 * Describes, as data read from XML, a population event: its category pair, whether it targets a
 * star system or a whole empire, how many turns it lasts, and which stopping conditions may end it
 * early. Subclasses turn a definition into PopulationEventModifier instances, either for every
 * population reached from a raising context or for one given population. PopulationEventModifier
 * reads Scale and IsContextBased to decide which repository changes it listens to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public abstract class PopulationEventDefinition : DatatableElement, ICategoryProvider
{
    public enum PopulationEventScale
    {
        System,
        Empire
    }

    [XmlIgnore]
    public virtual StaticString Category { get; protected set; }

    [XmlIgnore]
    public virtual StaticString SubCategory { get; protected set; }

    /// <summary>
    /// String facade over the StaticString Category so the XML serializer can read and write it as
    /// a plain attribute; XmlSerializableSubCategory below works the same way for SubCategory.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }
        set
        {
            this.Category = value;
        }
    }

    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            return this.SubCategory;
        }
        set
        {
            this.SubCategory = value;
        }
    }

    [XmlAttribute("Scale")]
    public PopulationEventScale Scale { get; set; }

    [XmlAttribute("Duration")]
    public int Duration { get; set; }

    /// <summary>
    /// Each XML element name selects the concrete stopping-condition type to create, and the array
    /// stays null when no condition is listed. Modifiers clone these entries instead of binding
    /// them directly.
    /// </summary>
    [DefaultValue(null)]
    [XmlElement("StoppingCondition_HappinessChanged", typeof(PopulationEventModifierStoppingCondition_HappinessChanged))]
    [XmlElement("StoppingCondition_MothershipDetached", typeof(PopulationEventModifierStoppingCondition_MothershipDetached))]
    [XmlElement("StoppingCondition_DiplomaticAbilityChanged", typeof(PopulationEventModifierStoppingCondition_DiplomaticAbilityChanged))]
    [XmlElement("StoppingCondition_AcademyOwnerChanged", typeof(PopulationEventModifierStoppingCondition_AcademyOwnerChanged))]
    [XmlElement("StoppingCondition_SimulationDescriptorChange", typeof(PopulationEventModifierStoppingCondition_SimulationDescriptorChange))]
    [XmlElement("StoppingCondition_StarSystemImprovementCollectionChanged", typeof(PopulationEventModifierStoppingCondition_StarSystemImprovementCollectionChanged))]
    [XmlElement("StoppingCondition_HeroAssignationChanged", typeof(PopulationEventModifierStoppingCondition_HeroAssignationChanged))]
    [XmlElement("StoppingCondition_InfluenceStateChanged", typeof(PopulationEventModifierStoppingCondition_InfluenceStateChanged))]
    public PopulationEventModifierStoppingCondition[] StoppingConditions { get; set; }

    /// <summary>
    /// True as soon as one stopping condition reports itself context-based, and false for a missing
    /// array; for an Empire-scale event this decides whether a modifier watches for removal of its
    /// context entity.
    /// </summary>
    [XmlIgnore]
    public bool IsContextBased
    {
        get
        {
            if (this.StoppingConditions == null)
            {
                return false;
            }

            for (int i = 0; i < this.StoppingConditions.Length; i++)
            {
                if (this.StoppingConditions[i].IsContextBased)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public abstract IEnumerable<PopulationEventModifier> CreatePopulationEventModifiers(PopulationEventRaisingContext populationEventRaisingContext);

    public abstract IEnumerable<PopulationEventModifier> CreatePopulationEventModifiers(Population population, PopulationEventRaisingContext populationEventRaisingContext);
}
