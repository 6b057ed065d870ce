using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Represents an improvement <see cref="IndustryConstructibleDefinition"/> built on a <see cref="ColonizedStarSystem"/> by an <see cref="Empire"/>.
/// </summary>
public class StarSystemImprovement : Improvement
{
    /// <summary>
    /// The base uses "StarSystemImprovement" as the name prefix; the GUID assignment below repeats
    /// the one the base constructor made.
    /// </summary>
    public StarSystemImprovement(GameEntityGUID guid, StarSystemImprovementDefinition starSystemImprovementDefinition)
        : base(guid, "StarSystemImprovement")
    {
        this.GUID = guid;
        this.StarSystemImprovementDefinition = starSystemImprovementDefinition;
    }

    protected StarSystemImprovement()
    { }

    /// <summary>
    /// Gets the <see cref="StarSystemImprovementDefinition"/> that this <see c="StarSystemImprovement" /> is wrapping.
    /// </summary>
    public StarSystemImprovementDefinition StarSystemImprovementDefinition { get; private set; }

    /// <summary>
    /// Gets the upkeep in money cost.
    /// </summary>
    public float MoneyUpkeep
    {
        get
        {
            // Read from this improvement's own simulation object, not from the star system's.
            return this.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep);
        }
    }

    /// <summary>
    /// Gets the default class for each <see cref="StarSystemImprovement"/>.
    /// </summary>
    /// <value>
    /// The default class.
    /// </value>
    public override StaticString DefaultClass
    {
        get
        {
            return this.StarSystemImprovementDefinition.DefaultClass;
        }
    }

    /// <summary>
    /// Tells if the improvement has the eternal tag.
    /// </summary>
    public bool IsEternal
    {
        get
        {
            // global:: is needed because this class has a property named
            // StarSystemImprovementDefinition that would otherwise hide the type name.
            return this.StarSystemImprovementDefinition.Tags.Contains(global::StarSystemImprovementDefinition.Eternal);
        }
    }

    /// <summary>
    /// Tells if the improvement can switch between colonized star system.
    /// </summary>
    public bool IsTransferable
    {
        get
        {
            // Transferable by default; only the NonTransferable tag makes this false.
            return !this.StarSystemImprovementDefinition.Tags.Contains(global::StarSystemImprovementDefinition.NonTransferable);
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        var database = Databases.GetDatabase<IndustryConstructibleElement>();
        var pid = new DatabaseElementSerializer<IndustryConstructibleElement>(this.StarSystemImprovementDefinition, database);
        // Saved as a database reference; on read the element is cast back to
        // StarSystemImprovementDefinition.
        var element = serializer.SerializeElement<DatabaseElementSerializer<IndustryConstructibleElement>>("ImprovementDefinition", pid);
        this.StarSystemImprovementDefinition = (StarSystemImprovementDefinition)element;
        // A missing definition is only logged, so loading continues with a null definition, and
        // members that dereference it, such as DefaultClass, throw while it stays null.
        if (this.StarSystemImprovementDefinition == null)
        {
            Diagnostics.LogError("{0} StarSystemImprovementDefinition is null", this.Name);
        }
    }

    /// <summary>
    /// Indicate if this improvement can be destroyed.
    /// </summary>
    /// <returns>true if this improvement can be destroyed.</returns>
    public bool IsDestructible()
    {
        // improvements tagged as indestructable cannot be scrapped

        if (this.GetTags().Contains(ColonizedStarSystem.FastForwardedImprovementDescriptor))
        {
            return false;
        }

        // Checked after the fast-forwarded tag; either one alone blocks scrapping.
        if (this.StarSystemImprovementDefinition.Tags.Contains(global::StarSystemImprovementDefinition.Indestructible))
        {
            return false;
        }

        // improvements built on frozen star systems cannot be scrapped

        var context = this.Context as ISimulationObjectProvider;

        // A null or non-provider context skips the frozen check; any IsFrozen value above zero
        // counts as frozen.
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
        return this.StarSystemImprovementDefinition.Descriptors;
    }

    /// <summary>
    /// Gets the list of sub-entities.
    /// </summary>
    public override IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Unlike the base, which yields nothing, these return the definition's own encounter
        // entities and global effects.
        return this.StarSystemImprovementDefinition.EncounterEntities;
    }

    /// <summary>
    /// Gets the list of effects while in a strategic directive (planet's or star system's derivative).
    /// </summary>
    public override IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        return this.StarSystemImprovementDefinition.EncounterGlobalEffectDescriptors;
    }
}
