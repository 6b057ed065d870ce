/*
 * A recipe slot pairs a slot definition from the database with its index and the recipe currently
 * placed in it. Slot definitions are XML data that give a slot its ingredient count, prerequisites
 * and effect descriptors. GetRecipeSlotDefinition turns a slot index into a definition by ranking
 * all definitions by name. Recipe relies on that ranking to find the effects of its own slot.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


public class RecipeSlot : ISerializable
{
    public RecipeSlot() {}
    
    public RecipeSlot(RecipeSlotDefinition definition, int index)
    {
        Game.AssertNotNull(definition);
        this.RecipeSlotDefinition = definition;
        this.Index = index;
    }

    /// <summary>
    /// Nothing is stored as an attribute, and Index is not part of the saved data at all.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) { }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        IDatabase<RecipeSlotDefinition> recipeSlotDefinitions = Databases.GetDatabase<RecipeSlotDefinition>(false);
        // Saves only a reference into the slot-definition database; on read the reference is
        // resolved back to the database instance.
        this.RecipeSlotDefinition = (RecipeSlotDefinition)serializer.SerializeElement<DatabaseElementSerializer<RecipeSlotDefinition>>("RecipeSlotDefinitionReference", new DatabaseElementSerializer<RecipeSlotDefinition>(this.RecipeSlotDefinition, recipeSlotDefinitions));
        // Recipe is saved in full, through its own SerializeAttributes and SerializeElements.
        this.Recipe = serializer.SerializeElement<Recipe>("Recipe", this.Recipe);
    }

    public RecipeSlotDefinition RecipeSlotDefinition { get; private set; }
    public Recipe Recipe { get; set; }
    public int Index { get; set; }
}

public class RecipeSlotDefinition : UnlockDatatableElement, IPrerequisiteProvider
{
    private SimulationDescriptor[] effectDescriptors;

    [XmlAttribute(AttributeName = "NumberOfIngredients")]
    public int NumberOfIngredients { get; set; }

    [XmlIgnore()]
    public virtual Prerequisite[] Prerequisites { get { return this.XmlSerializablePrerequisites; } }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlIgnore()]
    public SimulationDescriptor[] EffectDescriptors { get { return this.effectDescriptors ?? Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors); } }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences { get; set; }

    /// <summary>
    /// A slot index is the definition's rank when all definitions are sorted by Name. For example,
    /// with definitions named SlotA, SlotB and SlotC, index 1 gives SlotB. The values are copied
    /// and sorted again on every call, and the index must be within 0 to count - 1.
    /// </summary>
    public static RecipeSlotDefinition GetRecipeSlotDefinition(int slotIndex)
    {
        IDatabase<RecipeSlotDefinition> recipeSlotDefinitions = Databases.GetDatabase<RecipeSlotDefinition>(false);
        Game.AssertNotNull(recipeSlotDefinitions);
        List<RecipeSlotDefinition> simulationElements = new List<RecipeSlotDefinition>(recipeSlotDefinitions.GetValues());
        Game.Assert(slotIndex >= 0 && simulationElements.Count > slotIndex);
        simulationElements.Sort((RecipeSlotDefinition a, RecipeSlotDefinition b) => a.Name.CompareTo(b.Name));
        return simulationElements[slotIndex];
    }

    /// <summary>
    /// Ensures the descriptor references are an empty array, never null, before EffectDescriptors
    /// resolves them.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if ((this.XmlSerializableEffectDescriptorReferences == null))
        {
            this.XmlSerializableEffectDescriptorReferences = new SimulationDescriptorReference[0];
        }
    }
}
