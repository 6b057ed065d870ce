/*
 * Describes a recipe special effect loaded from XML: the effect descriptors it grants, whether it
 * is hidden, the ingredients it needs, and its category. References to descriptors and needed
 * ingredients are resolved on first access and then cached in private fields. Recipe keeps the
 * chosen special effects and gathers their descriptors through GetSpecialDescriptors, apart from
 * the ingredient effects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;


public class RecipeSpecialEffectDefinition : DatatableElement, IDescriptorEffectProvider, ICategoryProvider
{
    public static readonly StaticString DefaultClassReadOnly = new StaticString("ClassColonizedStarSystem");
    
    private SimulationDescriptor[] effectDescriptors;

    private RecipeIngredientDefinition[] neededIngredients;

    public RecipeSpecialEffectDefinition()
    {
    }

    public StaticString DefaultClass { get { return DefaultClassReadOnly; } }

    /// <summary>
    /// The resolver fills effectDescriptors through ref, so resolution happens once.
    /// </summary>
    [XmlIgnore()]
    public SimulationDescriptor[] EffectDescriptors { get { return this.effectDescriptors ?? Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors); } }

    /// <summary>
    /// The attribute may be omitted in XML, and the effect then stays visible.
    /// </summary>
    [XmlAttribute("Hidden")]
    [DefaultValue(false)]
    public bool Hidden { get; set; }

    /// <summary>
    /// Turns the ingredient references into database instances on first access and reuses that
    /// array afterwards.
    /// </summary>
    [XmlIgnore()]
    public IEnumerable<RecipeIngredientDefinition> NeededIngredients
    {
        get
        {
            {
                return this.neededIngredients ?? Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<RecipeIngredientDefinition>(this.XmlSerializableRecipeIngredientReferences, ref this.neededIngredients);
            }
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "RecipeIngredientReference")]
    public XmlNamedReference[] XmlSerializableRecipeIngredientReferences { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences { get; set; }

    [XmlIgnore()]
    public StaticString Category { get; private set; }

    [XmlIgnore()]
    public StaticString SubCategory { get { return StaticString.Empty; } }

    /// <summary>
    /// Converts between the XML string and the StaticString used by Category.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory { get { return (string)Category; } set { Category = (StaticString)value; } }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.EffectDescriptors;
    }
}
