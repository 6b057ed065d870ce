using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Represents an improvement of a <see cref="Planet"/>.
/// </summary>
public class PlanetImprovement : Improvement
{
    /// <summary>
    /// The base uses "PlanetImprovement" as the name prefix; the GUID assignment below repeats the
    /// one the base constructor made.
    /// </summary>
    public PlanetImprovement(GameEntityGUID guid, PlanetImprovementDefinition planetImprovementDefinition)
        : base(guid, "PlanetImprovement")
    {
        this.GUID = guid;
        this.PlanetImprovementDefinition = planetImprovementDefinition;
    }

    protected PlanetImprovement()
    { }

    /// <summary>
    /// Gets the <see cref="PlanetImprovementDefinition"/> that this class is wrapping.
    /// </summary>
    public PlanetImprovementDefinition PlanetImprovementDefinition { get; private set; }

    /// <summary>
    /// Gets the default class for each <see cref="Improvement"/>.
    /// </summary>
    /// <value>
    /// The default class.
    /// </value>
    public override StaticString DefaultClass
    {
        get
        {
            return this.PlanetImprovementDefinition.DefaultClass;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is saved as a reference into the IndustryConstructibleElement database,
        // not inline; on read the result is cast back, and an element of another type makes the
        // cast throw.
        var pib = new DatabaseElementSerializer<IndustryConstructibleElement>(this.PlanetImprovementDefinition, Databases.GetDatabase<IndustryConstructibleElement>());
        this.PlanetImprovementDefinition = (PlanetImprovementDefinition)serializer.SerializeElement<DatabaseElementSerializer<IndustryConstructibleElement>>("ImprovementDefinition", pib);
    }

    /// <summary>
    /// Indicate if this improvement can be destroyed.
    /// </summary>
    /// <returns>true if this improvement can be destroyed.</returns>
    public bool IsDestructible()
    {
        // improvements tagged as indestructable cannot be scrapped

        if (this.PlanetImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.Indestructible))
        {
            return false;
        }

        // improvements built on frozen planets cannot be scrapped

        var context = this.Context as ISimulationObjectProvider;

        // A null context, or one that is not an ISimulationObjectProvider, skips the frozen check
        // and leaves the improvement destructible; any IsFrozen value above zero counts as frozen.
        if (context != null && context.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.IsFrozen) > 0f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the list of descriptors spawned on this constructible element.
    /// </summary>
    /// <returns>A list of <see cref="SimulationDescriptor"/> instances.</returns>
    public override IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.PlanetImprovementDefinition.Descriptors;
    }
}
