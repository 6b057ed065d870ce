/*
 * Records a built recipe as an improvement: the constructor copies the recipe's ingredient and
 * special-effect descriptors and sets Level to its ingredient count. Saving writes both lists as
 * named references and, from serialization version 1, the level; loading resolves the names back
 * into descriptors. GetDescriptors joins the recipe class descriptor with both lists on first use
 * and caches the result. For a recipe with three ingredients, Level is 3 and RecipeName is
 * Recipe3.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Unity.Xml;

/// <summary>
/// Defines a class that denotes a "colonization" of a star system.
/// </summary>
[SerializationVersion(1)]
public class RecipeImprovement : Improvement, ISerializable
{
    #region Readonly and Static Fields

    public static readonly StaticString ReadOnlyClassName = "ClassRecipeImprovement";
    private static readonly StaticString ReadOnlyDefaultClass = "ClassColonizedStarSystem";

    #endregion

    /// <summary>
    /// Built on the first GetDescriptors call and reused afterwards, so later changes to the two
    /// lists below do not reach it.
    /// </summary>
    private List<SimulationDescriptor> descriptors;
    /// <summary>
    /// These start empty so an instance made by the parameterless constructor has empty lists
    /// rather than null.
    /// </summary>
    private List<SimulationDescriptor> ingredientsDescriptors = new List<SimulationDescriptor>();
    private List<SimulationDescriptor> specialEffectsDescriptors = new List<SimulationDescriptor>();

    public RecipeImprovement(GameEntityGUID guid, Recipe recipe)
        : base(guid, "RecipeImprovement")
    {
        Game.Assert(guid.IsValid);
        Game.AssertNotNull(recipe);

        this.ingredientsDescriptors = new List<SimulationDescriptor>(recipe.GetDescriptors());
        this.specialEffectsDescriptors = new List<SimulationDescriptor>(recipe.GetSpecialDescriptors());
        this.Level = recipe.Ingredients.Length;
    }

    protected RecipeImprovement()
    { }

    /// <summary>
    /// Gets the default class.
    /// </summary>
    /// <value>
    /// The default class.
    /// </value>
    public override StaticString DefaultClass
    {
        get
        {
            return ReadOnlyDefaultClass;
        }
    }

    public StaticString RecipeName
    {
        get
        {
            return "Recipe" + this.Level;
        }
    }

    public int Level { get; private set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        var referencesForIngredient = (XmlNamedReference[])null;
        var referencesForSpecial = (XmlNamedReference[])null;

        // The reference arrays are filled from descriptor names only in write mode; in read mode
        // they go in as null and come back from the serializer.
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            referencesForIngredient = new XmlNamedReference[this.ingredientsDescriptors.Count];
            referencesForSpecial = new XmlNamedReference[this.specialEffectsDescriptors.Count];
            for (int i = 0; i < this.ingredientsDescriptors.Count; i++)
            {
                referencesForIngredient[i] = new XmlNamedReference(this.ingredientsDescriptors[i].Name);
            }

            for (int i = 0; i < this.specialEffectsDescriptors.Count; i++)
            {
                referencesForSpecial[i] = new XmlNamedReference(this.specialEffectsDescriptors[i].Name);
            }
        }

        referencesForIngredient = serializer.SerializeElement("IngredientDescriptorReferences", referencesForIngredient);
        referencesForSpecial = serializer.SerializeElement("SpecialEffectDescriptorReferences", referencesForSpecial);

        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            // The resolved arrays start empty, are filled through ref by the lookup helper, and
            // are then copied into fresh lists.
            var ingredients = new SimulationDescriptor[0];
            var specials = new SimulationDescriptor[0];

            XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(referencesForIngredient, ref ingredients);
            XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(referencesForSpecial, ref specials);

            this.ingredientsDescriptors = new List<SimulationDescriptor>(ingredients);
            this.specialEffectsDescriptors = new List<SimulationDescriptor>(specials);
        }

        // Saves older than version 1 have no Level element, so Level is derived from the
        // ingredient count: a save with two ingredient references loads with Level 2.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            this.Level = serializer.SerializeElement<int>("Level", this.Level);
        }
        else
        {
            this.Level = this.ingredientsDescriptors.Count;
        }
    }

    /// <summary>
    /// Gets the list of descriptors spawned on this constructible element.
    /// </summary>
    /// <returns>A list of <see cref="SimulationDescriptor"/> instances.</returns>
    public override IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        if (this.descriptors == null)
        {
            var database = Databases.GetDatabase<SimulationDescriptor>();

            this.descriptors = new List<SimulationDescriptor>();

            // The order is the class descriptor first, then ingredients, then special effects; the
            // class descriptor must exist in the descriptor database.
            var descriptor = database.GetValue(ReadOnlyClassName);
            Game.AssertNotNull(descriptor);
            this.descriptors.Add(descriptor);
            this.descriptors.AddRange(this.ingredientsDescriptors);
            this.descriptors.AddRange(this.specialEffectsDescriptors);
        }

        return this.descriptors;
    }
}
