/*
 * Represents a resource deposit on a planet as a simulation object. The constructor names it from
 * its index, attaches the "ClassResourceDeposit" descriptor and refreshes it. Serialization saves
 * Index as an attribute and Definition as an element resolved through the
 * ResourceDepositDefinition database. Planet is not serialized: Load reattaches it and Release
 * clears it. DepositValue is read from the simulation property of that name.
 */
using System;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ResourceDeposit : SimulationObjectWrapper, ISerializable
{
    /// <summary>
    /// The name comes from the index, so index 3 gives "ResourceDeposit#3". A null planet or
    /// definition throws before any state is set.
    /// </summary>
    public ResourceDeposit(Planet planet, ResourceDepositDefinition depositDefinition, int index)
      : base((StaticString)("ResourceDeposit#" + index))
    {
        if (planet == null)
            throw new ArgumentNullException("planet");
        if (depositDefinition == null)
            throw new ArgumentNullException("depositDefinition");
        this.Planet = planet;
        this.Index = index;
        this.Definition = depositDefinition;
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull((object)database);

        SimulationDescriptor simulationDescriptor;
        // Without this descriptor the object would lack the deposit's simulation properties, so
        // construction fails instead.
        if (!database.TryGetValue((StaticString)"ClassResourceDeposit", out simulationDescriptor))
            throw new Cyrotor.Diagnostics.Exception("Can't retrieve the descriptor ClassResourceDeposit from simulation descriptor database.");
        this.SimulationObject.AddDescriptor(simulationDescriptor);
        // The refresh runs after the descriptor is added, so the new descriptor is included in it.
        this.Refresh(false);
    }

    /// <summary>
    /// Leaves Planet and Definition null until serialization and Load fill them in.
    /// </summary>
    protected ResourceDeposit()
    { }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The returned value is assigned back, so the same call both writes and reads Index.
        this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        DatabaseElementSerializer<ResourceDepositDefinition> deserializable = new DatabaseElementSerializer<ResourceDepositDefinition>(this.Definition, Databases.GetDatabase<ResourceDepositDefinition>(false));
        this.Definition = (ResourceDepositDefinition)serializer.SerializeElement<DatabaseElementSerializer<ResourceDepositDefinition>>("Definition", deserializable);
    }

    public int Index { get; set; }

    /// <summary>
    /// Falls back to false when no definition is set, for example on an instance made by the
    /// protected constructor.
    /// </summary>
    public bool Indestructible
    {
        get
        {
            if (this.Definition != null)
                return this.Definition.Indestructible;
            else
                return false;
        }
    }

    public Planet Planet { get; private set; }

    public ResourceDepositDefinition Definition { get; private set; }

    public float DepositValue
    {
        get
        {
            return base.GetPropertyValue((StaticString)"DepositValue");
        }
    }

    /// <summary>
    /// Planet is not part of the saved data, so it must be set here after loading.
    /// </summary>
    public void Load(Planet planet)
    {
        this.Planet = planet;
    }

    public void Release()
    {
        this.Planet = null;
    }
}
