/*
 * Wraps a ResourceDeposit as a simulation object tied to a ColonizedPlanet. The public constructor
 * copies the deposit's index, definition and simulation data, then adds the shared descriptor
 * named by ReadOnlyClassName and refreshes. The protected constructor builds an empty instance
 * whose index and definition come from serialization and whose planet is set later by Load.
 * Dispose drops the planet reference.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;

public class ColonizedResourceDeposit : SimulationObjectWrapper
{
    #region Constructors
    public ColonizedResourceDeposit(ColonizedPlanet colonizedPlanet, ResourceDeposit resourceDeposit)
        : base("ColonizedResourceDeposit#" + resourceDeposit.Index)
    {
        if (colonizedPlanet == null)
        {
            throw new NullReferenceException("colonizedPlanet");
        }

        if (resourceDeposit == null)
        {
            throw new NullReferenceException("resourceDeposit");
        }

        this.ColonizedPlanet = colonizedPlanet;
        this.Index = resourceDeposit.Index;
        this.Definition = resourceDeposit.Definition;

        this.BuildSimulationObject(resourceDeposit);
    }

    /// <summary>
    /// Leaves ColonizedPlanet unset until Load supplies it.
    /// </summary>
    protected ColonizedResourceDeposit()
    {
        this.Loaded = false;
    }

    #endregion

    #region Properties
    /// <summary>
    /// Only Load sets this to true, so an instance from the public constructor reports false.
    /// </summary>
    public bool Loaded { get; private set; }
    public int Index { get; set; }
    public ResourceDepositDefinition Definition { get; private set; }
    public ColonizedPlanet ColonizedPlanet { get; private set; }
    public float DepositValue
    {
        // Read from the simulation property of the same name.
        get { return this.GetPropertyValue("DepositValue"); }
    }

    #endregion

    #region Methods

    public void Load(ColonizedPlanet colonizedPlanet)
    {
        this.ColonizedPlanet = colonizedPlanet;
        this.Loaded = true;
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);

        // The planet reference is cleared and the disposed flag set only on this branch.
        if (disposing)
        {
            this.ColonizedPlanet = null;
            disposed = true;
        }
    }
    private void BuildSimulationObject(ResourceDeposit resourceDeposit)
    {
        // Simulation data from the source deposit is copied first, so the descriptor and refresh
        // that follow apply to that data.
        this.SimulationObject.Copy(resourceDeposit);
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor value = database.GetValue(ReadOnlyClassName);
        // Fails when the descriptor database has no entry for ReadOnlyClassName.
        Game.AssertNotNull(value);
        this.AddDescriptor(value, false);

        // Update simulation object.
        this.Refresh(false);
    }

    #endregion

    #region Serialization

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        var definitionSerializer =
            new DatabaseElementSerializer<ResourceDepositDefinition>(this.Definition,
                Databases.GetDatabase<ResourceDepositDefinition>(false));
        // The definition goes through the ResourceDepositDefinition database, and the result
        // replaces Definition.
        this.Definition = serializer.SerializeElement<DatabaseElementSerializer<ResourceDepositDefinition>>("Definition", definitionSerializer);
    }

    #endregion

    public static readonly StaticString ReadOnlyClassName = "ClassColonizedResourceDeposit";
}
