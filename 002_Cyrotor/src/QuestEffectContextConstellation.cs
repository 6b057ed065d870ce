/*
 * Targets every star system node of one constellation. Only the constellation's GUID is persisted,
 * through attribute serialization or Pack/Unpack. The Constellation object itself is cached when
 * passed to the constructor; otherwise it is looked up from the game entity repository on first
 * access. Apply and Remove hand each node to the definition as its context, and stop with a logged
 * error when the constellation cannot be found.
 */
#region

using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;

#endregion

/// <summary>
/// Context that designates a constellation.
/// </summary>
public class QuestEffectContextConstellation : QuestEffectContext
{
    #region Fields
    /// <summary>
    /// Null after deserialization or after Unpack on a fresh instance. The Constellation property
    /// fills it lazily.
    /// </summary>
    private Constellation cachedConstellation;

    private GameEntityGUID constellationGUID;
    #endregion

    #region Default Class
    public QuestEffectContextConstellation()
    {
    }

    public QuestEffectContextConstellation(Constellation constellation)
    {
        this.constellationGUID = constellation.GUID;
        this.cachedConstellation = constellation;
    }
    #endregion

    #region ISerializable Members 
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.constellationGUID = serializer.SerializeAttribute<GameEntityGUID>("ConstellationGUID", this.constellationGUID);
    }
    #endregion

    #region Properties
    public Constellation Constellation
    {
        get
        {
            // A failed lookup, or an entity that is not a Constellation, leaves the cache null.
            // The repository is then queried again on the next access.
            if (cachedConstellation == null)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(gameEntityRepositoryService);

                IGameEntity entity;
                if (gameEntityRepositoryService.TryGetValue(this.constellationGUID, out entity))
                {
                    this.cachedConstellation = entity as Constellation;
                }
            }
            return this.cachedConstellation;
        }
    }
    #endregion

    public override void ApplyEffect(QuestEffectDefinition definition)
    {
        if (this.Constellation == null)
        {
            Quest.LogError("[Quests] cannot apply quest effect {0} on constellation : constellation is null!", definition.Name);
            return;
        }

        // Each node is passed as a plain object, so the definition decides whether it can act on
        // it. For the add-descriptors definition, a node must be a wrapper or a simulation object
        // provider, or an error is logged.
        foreach (StarSystemNode systemNode in this.Constellation.StarSystemNodes)
        {
            definition.Apply(systemNode);
        }
    }

    public override void RemoveEffect(QuestEffectDefinition definition)
    {
        if (this.Constellation == null)
        {
            Quest.LogError("[Quests] cannot remove quest effect {0} on constellation : constellation is null!", definition.Name);
            return;
        }

        foreach (StarSystemNode systemNode in this.Constellation.StarSystemNodes)
        {
            definition.Remove(systemNode);
        }
    }

    public override string BuildContextString()
    {
        return Gui.Localize("%QuestActionDescriptionConstellationContextTitle", this.Constellation.Name);
    }

    public override bool Equals(QuestEffectContext other)
    {
        QuestEffectContextConstellation otherConstellation = other as QuestEffectContextConstellation;
        // Equality rests on the GUID alone, so a context rebuilt by Unpack equals the one that was
        // packed.
        return otherConstellation != null && otherConstellation.constellationGUID == this.constellationGUID;
    }

    public override void Pack(BinaryWriter writer)
    {
        // Packs the GUID as a single 64-bit value, which Unpack reads back with ReadUInt64.
        writer.Write((ulong)this.constellationGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        this.constellationGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
