/*
 * Targets an explicit list of game entities, remembered by GUID rather than by reference, so the
 * context can be serialized and packed. Every operation first resolves the GUIDs through the game
 * entity repository. Entities that no longer exist are logged and skipped, so apply and remove act
 * only on those still present. BuildContextString turns the resolved list into a localized label,
 * such as a class title followed by comma-separated names.
 */
#define TRACE

using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

/// <summary>
/// A quest effect context that applies to a collection of game entities.
/// </summary>
public class QuestEffectContextEntities : QuestEffectContext
{
    #region Fields
    /// <summary>
    /// Order matters here: Equals compares position by position, and Pack writes the entries in
    /// this order.
    /// </summary>
    private GameEntityGUID[] entityGUIDs;
    #endregion

    #region Default Class
    public QuestEffectContextEntities()
    {
    }

    public QuestEffectContextEntities(IGameEntity[] entities)
    {
        Game.AssertNotNull(entities);
        // An empty list is rejected here, but Unpack can still produce one from a stored count of
        // zero.
        Game.Assert(entities.Length > 0);

        this.entityGUIDs = new GameEntityGUID[entities.Length];
        for (int i = 0; i < entities.Length; i++)
        {
            this.entityGUIDs[i] = entities[i].GUID;
        }
    }
    #endregion

    #region ISerializable Members
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.entityGUIDs = serializer.SerializeElement<GameEntityGUID>("EntityGUIDs", this.entityGUIDs);
    }
    #endregion

    public override void ApplyEffect(QuestEffectDefinition definition)
    {
        List<IGameEntity> gameEntities = this.RetrieveEntities();
        for (int i = 0; i < gameEntities.Count; i++)
        {
            definition.Apply(gameEntities[i]);
        }
    }

    public override void RemoveEffect(QuestEffectDefinition definition)
    {
        List<IGameEntity> gameEntities = this.RetrieveEntities();
        for (int i = 0; i < gameEntities.Count; i++)
        {
            definition.Remove(gameEntities[i]);
        }
    }

    public override string BuildContextString()
    {
        // When every GUID is stale, the label is empty.
        List<IGameEntity> gameEntities = this.RetrieveEntities();
        if (gameEntities.Count == 0)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        SimulationObject gameEntitySO = null;
        SimulationObjectWrapper simulationObjectWrapper = gameEntities[0] as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            gameEntitySO = simulationObjectWrapper.SimulationObject;
        }
        else
        {
            ISimulationObjectProvider simulationObjectProvider = gameEntities[0] as ISimulationObjectProvider;
            if (simulationObjectProvider != null)
            {
                gameEntitySO = simulationObjectProvider.SimulationObject;
            }
        }
        if (gameEntitySO != null)
        {
            // The first entity alone decides the class title. For example, if the descriptor name
            // returned for type Class were ClassX, the token would be %ClassXTitle.
            string classTitleToken = "%" + gameEntitySO.GetDescriptorNameFromType((StaticString)"Class") + "Title";
            string className = Gui.Localize(classTitleToken);
            sb.Append(className);
            // For an empire, the label stops at the class title and lists no names.
            if (gameEntities[0] is Empire)
            {
                return sb.ToString();
            }

            sb.Append(" ");
        }

        for (int i = 0; i < gameEntities.Count; i++)
        {
            IGameEntity gameEntity = gameEntities[i];
            ILocalizedNameProvider localizedNameProvider = gameEntity as ILocalizedNameProvider;
            // One entity without a localized name discards the whole label, including any class
            // title already appended.
            if (localizedNameProvider == null)
            {
                return string.Empty;
            }

            sb.Append(localizedNameProvider.LocalizedName);
            // Example: entities A and B, where the first entity's class title is T, give "T A, B".
            // If the first entity has no simulation object, the label is just "A, B".
            if (i < gameEntities.Count - 1)
            {
                sb.Append(", ");
            }
        }

        return sb.ToString();
    }

    public override bool Equals(QuestEffectContext other)
    {
        QuestEffectContextEntities otherEntities = other as QuestEffectContextEntities;
        if (otherEntities == null || otherEntities.entityGUIDs == null || otherEntities.entityGUIDs.Length != this.entityGUIDs.Length)
        {
            return false;
        }

        // The comparison is order-sensitive, so the same GUIDs in a different order are not equal.
        for (int i = 0; i < this.entityGUIDs.Length; i++)
        {
            if (otherEntities.entityGUIDs[i] != this.entityGUIDs[i])
            {
                return false;
            }
        }

        return true;
    }

    public override void Pack(BinaryWriter writer)
    {
        // The layout is an Int32 count followed by that many UInt64 GUIDs. Unpack reads the same
        // layout, and a negative count makes its array allocation throw.
        writer.Write(this.entityGUIDs.Length);
        for (int i = 0; i < this.entityGUIDs.Length; i++)
        {
            writer.Write((ulong)this.entityGUIDs[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        this.entityGUIDs = new GameEntityGUID[count];
        for (int i = 0; i < this.entityGUIDs.Length; i++)
        {
            this.entityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    private List<IGameEntity> RetrieveEntities()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        List<IGameEntity> gameEntities = new List<IGameEntity>();
        for (int i = 0; i < this.entityGUIDs.Length; i++)
        {
            IGameEntity gameEntity;
            if (gameEntityRepositoryService.TryGetValue(this.entityGUIDs[i], out gameEntity))
            {
                gameEntities.Add(gameEntity);
            }
            else
            {
                // A missing entity is only logged, not removed from entityGUIDs, so it is looked
                // up again on every later call.
                Quest.Log("[Quests] context is out of date : could not retrieve entity #{0} from repository", this.entityGUIDs[i]);
            }
        }
        return gameEntities;
    }
}
