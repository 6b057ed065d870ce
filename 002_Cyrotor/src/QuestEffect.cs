using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

/// <summary>
/// A quest effect is a temporary status applied to a game entity for a period of time.
/// </summary>
public class QuestEffect : ISerializable, IDurationProvider, IGameEntity
{
    /// <summary>
    /// Used when loading. The serialize methods fill every property afterwards.
    /// </summary>
    public QuestEffect()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="QuestEffect"/> class.
    /// </summary>
    /// <param name="guid">A unique identifier.</param>
    /// <param name="questInstanceID">Instance.</param>
    /// <param name="definition">The effect definition that will be applied.</param>
    /// <param name="context">The context that will receive the effect (or the galaxy or a constellation, or any instance that implements the descriptors property).</param>
    public QuestEffect(GameEntityGUID guid, ulong questInstanceID, QuestEffectDefinition definition, QuestEffectContext context)
    {
        Game.AssertNotNull(definition);
        Game.AssertNotNull(context);

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        this.GUID = guid;
        this.QuestInstanceID = questInstanceID;
        this.EffectDefinition = definition;
        this.Context = context;
        // Fixed at creation as an absolute turn. On turn 12 with a Duration of 3, TargetTurn is
        // 15.
        this.TargetTurn = endTurnService.Turn + this.EffectDefinition.Duration;
    }

    #region ISerializable Members
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Stores the absolute expiry turn rather than the remaining count, so a loaded game keeps
        // the same expiry.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        // The saved name differs from the property name. Renaming it would stop existing saves
        // from loading this value.
        this.QuestInstanceID = serializer.SerializeAttribute<ulong>("QuestInstanceGUID", this.QuestInstanceID);
        this.TargetTurn = serializer.SerializeAttribute<int>("TargetTurn", this.TargetTurn);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.Context = serializer.SerializeElement<QuestEffectContext>("Context", this.Context, SerializationOption.SerializeTypeName | SerializationOption.NotNullable);
        // The definition is saved as a reference into the QuestEffectDefinition database and
        // looked up again on load.
        this.EffectDefinition = (QuestEffectDefinition)serializer.SerializeElement("EffectDefinition", new DatabaseElementSerializer<QuestEffectDefinition>(this.EffectDefinition, Databases.GetDatabase<QuestEffectDefinition>(false)));
    }
    #endregion

    #region Properties
    /// <summary>
    /// The quest effect definition.
    /// </summary>
    public QuestEffectDefinition EffectDefinition
    {
        get;
        protected set;
    }

    /// <summary>
    /// The quest effect context, that handles where the definition should be applied (simulation object, galaxy or constellation).
    /// </summary>
    public QuestEffectContext Context
    {
        get;
        protected set;
    }

    public int DurationTurns
    {
        get
        {
            return this.EffectDefinition.Duration;
        }
    }

    public int TargetTurn
    {
        get;
        private set;
    }

    /// <summary>
    /// Recomputed from the current turn on every read. With TargetTurn 15 on turn 13 it is 2, and
    /// it goes negative once the target turn has passed.
    /// </summary>
    public int RemainingTurns
    {
        get
        {
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            Game.AssertNotNull(endTurnService);
            return this.TargetTurn - endTurnService.Turn;
        }
    }

    public StaticString DurationLocalizationKey
    {
        get
        {
            return PanelFeatureDuration.DurationLocalization;
        }
    }

    public StaticString RemainingTurnsLocalizationKey
    {
        get
        {
            return PanelFeatureDuration.RemainingTurnsLocalization;
        }
    }

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the unique instance guid of the Quest.
    /// </summary>
    public ulong QuestInstanceID
    {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// Delegates to the context. RemoveEffect must later run against the same context to undo it.
    /// </summary>
    public void ApplyEffect()
    {
        this.Context.ApplyEffect(this.EffectDefinition);
    }

    public void RemoveEffect()
    {
        this.Context.RemoveEffect(this.EffectDefinition);
    }
}
