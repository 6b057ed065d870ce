/*
 * Holds a curiosity and the colonized star system that an expedition to it is built from, and
 * presents the system as the construction context. The empire, simulation object and stock
 * location all come from the system, while GUID is always Zero and ConstructibleCategories is
 * null. The private setters keep a GUID field next to each entity; SerializeAttributes saves these
 * fields and OnLoadGame resolves them back. Pack and Unpack carry the same two GUIDs in binary,
 * curiosity first.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Defines a <see cref="IConstructibleContext"/>.
/// </summary>
public class PlanetCuriosityExpeditionContext : ISerializableConstructibleContext
{
    #region Fields

    private Curiosity privateCuriosity;
    private ColonizedStarSystem privateColonizedStarSystem;
    /// <summary>
    /// Through the private setters these mirror the entities' GUIDs, or Zero for null; saving falls
    /// back to them when an entity is not set.
    /// </summary>
    private GameEntityGUID curiosityGuid;
    private GameEntityGUID colonizedStarSystemGuid;

    #endregion

    public PlanetCuriosityExpeditionContext()
    { }

    public PlanetCuriosityExpeditionContext(Curiosity curiosity, ColonizedStarSystem colonizedStarSystem)
    {
        this.Curiosity = curiosity;
        this.ColonizedStarSystem = colonizedStarSystem;
    }

    #region IConstructibleContext implementation

    public StaticString[] ConstructibleCategories
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// These getters dereference the system directly, so a constructor, Unpack or OnLoadGame must
    /// have set it first.
    /// </summary>
    public Empire Empire
    {
        get
        {
            return this.ColonizedStarSystem.Empire;
        }
    }

    public GameEntityGUID GUID
    {
        get { return GameEntityGUID.Zero; }
    }

    public SimulationObject SimulationObject
    {
        get { return this.ColonizedStarSystem.SimulationObject; }
    }

    public IGameEntity StockLocation
    {
        get { return this.ColonizedStarSystem; }
    }

    #endregion

    public Curiosity Curiosity
    {
        get
        {
            return this.privateCuriosity;
        }

        private set
        {
            this.privateCuriosity = value;
            this.curiosityGuid = value != null ? value.GUID : GameEntityGUID.Zero;
        }
    }

    public ColonizedStarSystem ColonizedStarSystem
    {
        get
        {
            return this.privateColonizedStarSystem;
        }

        private set
        {
            this.privateColonizedStarSystem = value;
            this.colonizedStarSystemGuid = value != null ? value.GUID : GameEntityGUID.Zero;
        }
    }

    public SimulationObject StockLocationSimulationObject
    {
        get { return this.ColonizedStarSystem.SimulationObject; }
    }

    #region ISerializable implementation

    public void OnLoadGame(Game game)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        // The lookups write straight into the backing fields, so the GUID fields keep their saved
        // values instead of being recomputed by the setters.
        bool retrievedEntity = gameEntityRepositoryService.TryGetValue(this.curiosityGuid, out this.privateCuriosity);
        Game.Assert(retrievedEntity, "Could not retrieve entity #{0}", this.curiosityGuid);

        retrievedEntity = gameEntityRepositoryService.TryGetValue(this.colonizedStarSystemGuid, out this.privateColonizedStarSystem);
        Game.Assert(retrievedEntity, "Could not retrieve entity #{0}", this.colonizedStarSystemGuid);

        Game.AssertNotNull(this.Curiosity);
        Game.AssertNotNull(this.ColonizedStarSystem);
    }

    /// <summary>
    /// The write order, curiosity then system, must match the read order in Unpack.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write((ulong)this.Curiosity.GUID);
        writer.Write((ulong)this.ColonizedStarSystem.GUID);
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // The curiosity GUID and the system GUID both prefer the live entity, falling back to
        // the field.
        this.curiosityGuid = serializer.SerializeAttribute<GameEntityGUID>("CuriosityGUID", this.Curiosity != null ? this.Curiosity.GUID : this.curiosityGuid);
        this.colonizedStarSystemGuid = serializer.SerializeAttribute<GameEntityGUID>("SystemGUID", this.ColonizedStarSystem != null ? this.ColonizedStarSystem.GUID : this.colonizedStarSystemGuid);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // nothing to do...
    }

    public void Unpack(BinaryReader reader)
    {
        // Both values are read first, so the stream always moves past the two GUIDs even if a
        // lookup fails.
        GameEntityGUID curiosityGuid = (GameEntityGUID)reader.ReadUInt64();
        GameEntityGUID colonizedStarSystemGuid = (GameEntityGUID)reader.ReadUInt64();

        Game.Assert(curiosityGuid.IsValid);
        Game.Assert(colonizedStarSystemGuid.IsValid);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // A failed curiosity lookup returns before the system is looked up. As in OnLoadGame, the
        // GUID fields are not changed here.
        if (!gameEntityRepositoryService.TryGetValue(curiosityGuid, out this.privateCuriosity))
        {
            return;
        }

        if (!gameEntityRepositoryService.TryGetValue(colonizedStarSystemGuid, out this.privateColonizedStarSystem))
        {
            return;
        }
    }

    #endregion
}
