/*
 * Pairs a planet with the colonized star system that colonizes it and presents them as a
 * construction context. The GUID and simulation object come from the planet, while the empire and
 * stock location come from the system. The pair is persisted in two ways. Pack and Unpack write
 * and read the two GUIDs as 64-bit integers, planet first, and Unpack resolves them at once
 * through the entity repository. SerializeAttributes instead keeps the GUIDs in fields, and
 * OnLoadGame later turns them back into entities.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Defines a <see cref="IConstructibleContext"/>
/// </summary>
public class PlanetColonizationConstructibleContext : ISerializableConstructibleContext_PlanetColonization
{
    #region Fields

    private Planet planet;
    private ColonizedStarSystem colonizedStarSystem;
    /// <summary>
    /// These hold the GUIDs read by SerializeAttributes until OnLoadGame can resolve them; neither
    /// the constructor nor Unpack updates them.
    /// </summary>
    private GameEntityGUID planetGUID;
    private GameEntityGUID colonizedStarSystemGUID;

    #endregion

    #region Static Fields

    /// <summary>
    /// One shared array, so every context reports the single planet-colonization category and all
    /// callers get the same instance.
    /// </summary>
    private static readonly StaticString[] ReadOnlyConstructibleCategories = new StaticString[] { PlanetColonizationConstructibleElement.ReadOnlyCategory };

    #endregion

    public PlanetColonizationConstructibleContext()
    {
    }

    public PlanetColonizationConstructibleContext(Planet planet, ColonizedStarSystem colonizedStarSystem)
    {
        this.planet = planet;
        this.colonizedStarSystem = colonizedStarSystem;
    }

    #region IConstructibleContext implementation

    /// <summary>
    /// These getters dereference the planet and the system directly, so the constructor, Unpack or
    /// OnLoadGame must have set them first.
    /// </summary>
    public GameEntityGUID GUID
    {
        get { return this.planet.GUID; }
    }

    public Empire Empire
    {
        get { return this.colonizedStarSystem.Empire; }
    }

    public SimulationObject SimulationObject
    {
        get { return this.planet.SimulationObject; }
    }

    public IGameEntity StockLocation
    {
        get { return this.colonizedStarSystem; }
    }

    public SimulationObject StockLocationSimulationObject
    {
        get { return this.colonizedStarSystem.SimulationObject; }
    }

    public StaticString[] ConstructibleCategories
    {
        get { return ReadOnlyConstructibleCategories; }
    }

    #endregion

    #region IGameEntity_PlanetColonization implementation

    public IGameEntity Planet
    {
        get { return this.planet; }
    }

    public IGameEntity ColonizedStarSystem
    {
        get { return this.colonizedStarSystem; }
    }

    #endregion

    #region ISerializableConstructibleContext_PlanetColonization implementation

    void ISerializableConstructibleContext.Pack(BinaryWriter writer)
    {
        writer.Write((ulong)this.planet.GUID);
        writer.Write((ulong)this.colonizedStarSystem.GUID);
    }

    void ISerializableConstructibleContext.Unpack(BinaryReader reader)
    {
        // Both GUIDs are read before any lookup, so the reader always moves past sixteen bytes
        // even when a lookup fails.
        GameEntityGUID planetGUID = (GameEntityGUID)reader.ReadUInt64();
        GameEntityGUID guidColonizedStarSystem = (GameEntityGUID)reader.ReadUInt64();

        Game.Assert(planetGUID.IsValid);
        Game.Assert(guidColonizedStarSystem.IsValid);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        IGameEntity localPlanet, localColonizedStarSystem;

        // If either lookup fails, the method returns before assigning anything, so both fields
        // keep their earlier values. The as casts below yield null for an entity of another type.
        if (!gameEntityRepositoryService.TryGetValue(planetGUID, out localPlanet))
        {
            return;
        }

        if (!gameEntityRepositoryService.TryGetValue(guidColonizedStarSystem, out localColonizedStarSystem))
        {
            return;
        }

        this.planet = localPlanet as Planet;
        this.colonizedStarSystem = localColonizedStarSystem as ColonizedStarSystem;
    }

    #endregion

    #region ISerializable implementation

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Only serialize the ID of the owning colonized star system and planet of this system
        this.planetGUID = serializer.SerializeAttribute<GameEntityGUID>("PlanetGUID", this.Planet != null ? this.Planet.GUID : this.planetGUID);
        this.colonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedStarSystemGUID", this.ColonizedStarSystem != null ? this.ColonizedStarSystem.GUID : this.colonizedStarSystemGUID);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Nothing to serialize here
    }

    public void OnLoadGame(Game game)
    {
        // One local is reused for both lookups. The first asserts check that each lookup filled
        // it, and the final asserts check that the casts to Planet and ColonizedStarSystem
        // succeeded.
        IGameEntity localStarSystem = null;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        // Rebuilding planet
        gameEntityRepositoryService.TryGetValue(this.planetGUID, out localStarSystem);
        Game.AssertNotNull(localStarSystem);
        this.planet = localStarSystem as Planet;

        // Rebuilding star system
        gameEntityRepositoryService.TryGetValue(this.colonizedStarSystemGUID, out localStarSystem);
        Game.AssertNotNull(localStarSystem);
        this.colonizedStarSystem = localStarSystem as ColonizedStarSystem;

        // Verifying
        Game.AssertNotNull(this.Planet);
        Game.AssertNotNull(this.ColonizedStarSystem);
    }

    #endregion
}
