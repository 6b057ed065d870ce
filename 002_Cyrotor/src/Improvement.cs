using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

/// <summary>
/// Represents an improvement of something, a star system or a planet, on which players can construct various improvements.
/// </summary>
public abstract class Improvement : SimulationObjectWrapper, IGameEntity, IDescriptorEffectProvider, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
    /// <summary>
    /// Initializes a new instance the of <see cref="Improvement"/> class.
    /// </summary>
    /// <param name="guid">The identifier of this entity.</param>
    /// <param name="name">The name of this design</param>
    protected Improvement(GameEntityGUID guid, string name)
        : base(string.Format("{0}#{1}", name, guid))
    {
        // GUID is assigned after the base name was built from it, so the name reads as the given
        // name, '#', then the GUID's string form.
        this.GUID = guid;
    }

    /// <summary>
    /// Parameterless constructor for deserialization; GUID stays unset until SerializeAttributes
    /// reads it.
    /// </summary>
    protected Improvement()
    { }

    /// <summary>
    /// Implement <see cref="ISerializable"/>.
    /// </summary>
    /// <param name="serializer">The serializer to use.</param>
    /// <param name="versionProvider">The version provider.</param>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The same call serves both directions: on write it stores the current GUID and returns
        // it, and on read it returns the saved one.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
    }

    /// <summary>
    /// Gets the identifier of this entity.
    /// </summary>
    public GameEntityGUID GUID { get; protected set; }

    /// <summary>
    /// Gets the default class for each <see cref="Improvement"/>.
    /// </summary>
    public abstract StaticString DefaultClass { get; }

    /// <summary>
    /// Gets the associated <see cref="IGameEntity"/> where this improvement is built.
    /// </summary>
    public IGameEntity Context { get; set; }

    /// <summary>
    /// Gets the list of sub-entities.
    /// </summary>
    public virtual IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Yields an empty sequence rather than null, so callers can enumerate without a null
        // check.
        yield break;
    }

    /// <summary>
    /// Gets the list of effects while in a strategic directive (planet's or star system's derivative).
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        yield break;
    }

    /// <summary>
    /// Gets the list of descriptors spawned on this constructible element.
    /// </summary>
    /// <returns>A list of <see cref="SimulationDescriptor"/> instances.</returns>
    public abstract IEnumerable<SimulationDescriptor> GetDescriptors();

    /// <summary>
    /// <see cref="Dispose(bool)"/>
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Context is dropped before base disposal so a disposed improvement no longer refers to
        // the entity it was built on.
        this.Context = null;
        base.Dispose(disposing);
    }
}
