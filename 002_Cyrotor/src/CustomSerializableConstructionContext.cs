/*
 * Pairs a target entity with a cost-resolution stock location for a construction. Empire,
 * SimulationObject and StockLocationSimulationObject are forwarded to the stock location, and GUID
 * to the target. Only the two GUIDs are persisted, either as binary through Pack and Unpack or as
 * attributes through SerializeAttributes. The live references are recovered from
 * IGameEntityRepositoryService. After attribute loading, OnLoadGame must run before the forwarding
 * properties are used, since both references are still null until then.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.IO;

public class CustomSerializableConstructionContext : ISerializableConstructibleContext, IConstructibleContext, ICostResolutionContext, IGameEntity, ISerializable
{
    private IGameEntity target;

    private ICostResolutionContext stockLocation;

    /// <summary>
    /// The Target setter keeps this in step with target, so it is ready for serialization without
    /// reading the entity.
    /// </summary>
    private GameEntityGUID targetGuid;

    /// <summary>
    /// Unlike targetGuid, this is not updated when the stock location is assigned;
    /// SerializeAttributes and Unpack fill it.
    /// </summary>
    private GameEntityGUID stockLocationGuid;

    public Empire Empire
    {
        get
        {
            return this.stockLocation.Empire;
        }
    }

    public GameEntityGUID GUID
    {
        get
        {
            return this.Target.GUID;
        }
    }

    public SimulationObject SimulationObject
    {
        get
        {
            return this.stockLocation.SimulationObject;
        }
    }

    public StaticString[] ConstructibleCategories
    {
        get
        {
            // No categories are exposed; callers receive null rather than an empty array.
            return null;
        }
    }

    public IGameEntity StockLocation
    {
        get
        {
            return this.stockLocation;
        }
    }

    public IGameEntity Target
    {
        get
        {
            return this.target;
        }
        private set
        {
            this.target = value;
            // Clearing the target stores GameEntityGUID.Zero.
            this.targetGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
        }
    }

    public SimulationObject StockLocationSimulationObject
    {
        get
        {
            return this.stockLocation.StockLocationSimulationObject;
        }
    }

    public CustomSerializableConstructionContext()
    {
    }

    public CustomSerializableConstructionContext(IGameEntity target, ICostResolutionContext stockLocation)
    {
        this.Target = target;
        this.stockLocation = stockLocation;
    }

    public void OnLoadGame(Game game)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        // Resolves both references from the GUIDs set by SerializeAttributes or Unpack; an entity
        // missing from the repository trips the assertion.
        gameEntityRepositoryService.TryGetValue(this.targetGuid, out this.target);
        Game.AssertNotNull(this.target);
        gameEntityRepositoryService.TryGetValue<ICostResolutionContext>(this.stockLocationGuid, out this.stockLocation);
        Game.AssertNotNull(this.stockLocation);
    }

    public void Pack(BinaryWriter writer)
    {
        // Writes the target GUID, then the stock-location GUID, as ulongs; Unpack reads them in
        // the same order, so both must change together. A null reference here throws.
        writer.Write((ulong)this.Target.GUID);
        writer.Write((ulong)this.stockLocation.GUID);
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.targetGuid = serializer.SerializeAttribute<GameEntityGUID>("TargetGUID", this.targetGuid);
        // Prefers the live stock location's GUID when there is one and otherwise keeps the stored
        // one, so an instance holding only GUIDs still writes them back.
        this.stockLocationGuid = serializer.SerializeAttribute<GameEntityGUID>("StockLocationGUID", (this.stockLocation != null) ? this.stockLocation.GUID : this.stockLocationGuid);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void Unpack(BinaryReader reader)
    {
        GameEntityGUID targetEntityGuid = (GameEntityGUID)reader.ReadUInt64();
        GameEntityGUID stockLocationEntityGuid = (GameEntityGUID)reader.ReadUInt64();
        Game.Assert(targetEntityGuid.IsValid);
        Game.Assert(stockLocationEntityGuid.IsValid);
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        // The GUIDs are stored before the lookups, so they survive a failed lookup and OnLoadGame
        // can still resolve them.
        this.targetGuid = targetEntityGuid;
        this.stockLocationGuid = stockLocationEntityGuid;
        if (!gameEntityRepositoryService.TryGetValue(targetEntityGuid, out this.target))
        {
            // If the target is not found, the stock-location lookup is skipped and stockLocation
            // keeps its prior value.
            return;
        }
        if (!gameEntityRepositoryService.TryGetValue<ICostResolutionContext>(stockLocationEntityGuid, out this.stockLocation))
        {
            return;
        }
    }
}
