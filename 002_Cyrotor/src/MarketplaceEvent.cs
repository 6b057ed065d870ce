/*
 * Represents a running marketplace event by its name, target and turns left, and applies its
 * definition's simulation descriptors to a marketplace object. Definition is not serialized, so
 * Load must look it up by Name before ApplyEffects or RemoveEffects are called, since both read
 * Definition.Descriptors. Release clears that reference. Each effect method refreshes the
 * marketplace once, after all descriptors have been changed.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class MarketplaceEvent : ISerializable
{
    public MarketplaceEvent(StaticString name, int turns, StaticString target)
    {
        this.Name = name;
        this.RemainingTurns = turns;
        this.Target = target;
    }

    protected MarketplaceEvent()
    {
    }

    public MarketplaceEventDefinition Definition { get; private set; }
    public StaticString Name { get; private set; }
    public StaticString Target { get; private set; }
    public int RemainingTurns { get; set; }

    /// <summary>
    /// Only Name and RemainingTurns are saved; Target is not written, so a loaded event keeps its
    /// default Target.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
        this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Returns false and leaves Definition unchanged when no definition with this Name exists in
    /// the database.
    /// </summary>
    public bool Load()
    {
        IDatabase<MarketplaceEventDefinition> database = Databases.GetDatabase<MarketplaceEventDefinition>();
        Game.AssertNotNull(database);
        MarketplaceEventDefinition definition;
        if (!database.TryGetValue(this.Name, out definition))
        {
            Data.LogWarning("Could not retrieve MarketplaceEventDefinition '{0}'", this.Name);
            return false;
        }

        this.Definition = definition;
        return true;
    }

    public void Release()
    {
        this.Definition = null;
    }

    public void ApplyEffects(SimulationObject marketplace)
    {
        for (int i = 0; i < this.Definition.Descriptors.Length; i++)
        {
            Game.Assert(this.Definition.Descriptors[i].IsSerializable == false, "MarketplaceEvent descriptor '{0}' should not be serializable.", this.Definition.Descriptors[i].Name);
            marketplace.AddDescriptor(this.Definition.Descriptors[i]);
        }

        marketplace.Refresh();
    }

    /// <summary>
    /// Removes the same descriptor set that ApplyEffects added, so Definition must still point to
    /// the definition used then.
    /// </summary>
    public void RemoveEffects(SimulationObject marketplace)
    {
        for (int i = 0; i < this.Definition.Descriptors.Length; i++)
        {
            marketplace.RemoveDescriptor(this.Definition.Descriptors[i]);
        }

        marketplace.Refresh();
    }
}
