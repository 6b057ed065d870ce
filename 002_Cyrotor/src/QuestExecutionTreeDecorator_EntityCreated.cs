/*
 * Acts as a quest tree node that succeeds on a quest entity-created event, optionally only for a
 * given GUID. It can also publish the created entity into an output variable, looked up through
 * the game entity repository service. Initialize must bind both arguments before Execute reads the
 * GUID or writes the output.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
public class QuestExecutionTreeDecorator_EntityCreated : QuestExecutionTreeDecorator<QuestEventEntityCreated>
{
    public QuestExecutionTreeDecorator_EntityCreated()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.GUID = serializer.SerializeElement<QuestInputArgument>("GUID", this.GUID);
        // This serializer key is also used when loading, so it must stay as written.
        this.OuputEntity = serializer.SerializeElement<QuestOutputArgument>("OuputEntity", this.OuputEntity);
    }
    /// <summary>
    /// Optional ulong filter. A value of 0 accepts any entity.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GUID")]
    [DefaultValue(null)]
    public QuestInputArgument GUID
    {
        get;
        set;
    }
    /// <summary>
    /// Receives the created IGameEntity when the repository lookup succeeds.
    /// </summary>
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Entity")]
    [DefaultValue(null)]
    public QuestOutputArgument OuputEntity
    {
        get;
        set;
    }
    /// <summary>
    /// Rebinds each present argument to the quest variable named by its VarName. Any invalid
    /// binding fails initialization.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.GUID != null)
        {
            this.GUID = new QuestInputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));
            if (!this.GUID.IsValid)
            {
                return false;
            }
        }
        if (this.OuputEntity != null)
        {
            this.OuputEntity = new QuestOutputArgument(this.OuputEntity.VarName, context.RetrieveQuestVariableByName(this.OuputEntity.VarName));
            if (!this.OuputEntity.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, QuestEventEntityCreated e)
    {
        if (this.GUID != null)
        {
            ulong guid = 0UL;
            if (!this.GUID.TryGetValue<ulong>(out guid))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid guid !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                return QuestExecutionState.Running;
            }
            // Example: a configured GUID of 0 always passes. A GUID of 42 passes only for an event
            // whose GUID is 42.
            if (guid > 0UL && e.GUID != guid)
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.OuputEntity != null && this.OuputEntity.IsValid)
        {
            // The event carries only a raw GUID, so the entity is fetched from the repository
            // service, using the GUID converted to GameEntityGUID.
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity val;

            if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)e.GUID, out val))
            {
                this.OuputEntity.OutputVariable.Object = val;
            }
            else
            {
                // A failed lookup is logged but does not block completion. The output variable
                // keeps its previous value.
                Quest.LogError("[Quests] in quest {0}, a {1} could not retrieve entity #{2}", new object[]
                {
                            context.QuestDefinition.Name,
                            base.GetType().ToString(),
                            e.GUID
                });
            }
        }
        // Succeeds once the optional GUID filter has passed, whether or not the entity output was
        // written.
        return QuestExecutionState.Success;
    }
}
