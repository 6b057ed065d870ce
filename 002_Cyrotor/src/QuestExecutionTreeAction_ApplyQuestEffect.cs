/*
 * Quest tree action that applies a named quest effect to a target by posting an
 * OrderApplyQuestEffect to the "server" player controller. ApplyAction reads the effect name and
 * builds a QuestEffectContext from Target. It then generates a GUID, writes it to the optional
 * Output_GUID variable, and keeps it in effectGUID. That field is serialized as an attribute, and
 * GenerateActionDescription passes it into the description. The description therefore carries the
 * GUID from the latest ApplyAction, or the restored value, which is Zero by default. Initialize
 * must run first to bind the arguments to quest variables.
 */
#region

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

#endregion

public class QuestExecutionTreeAction_ApplyQuestEffect : QuestExecutionTreeAction
{
    /// <summary>
    /// The last generated effect GUID. It starts at Zero, is restored from the effectGUID
    /// attribute, and is overwritten on each ApplyAction.
    /// </summary>
    private GameEntityGUID effectGUID = GameEntityGUID.Zero;

    #region Properties

    /// <summary>
    /// Required, because Initialize rebinds it without a null check.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_EffectName")]
    public QuestInputArgument EffectName { get; set; }

    /// <summary>
    /// Required, because Initialize rebinds it without a null check; QuestEffectContextFactory
    /// turns it into the effect context.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Target")]
    public QuestInputArgument Target { get; set; }

    /// <summary>
    /// Optional; receives the generated GUID as a ulong.
    /// </summary>
    [XmlElement(typeof(QuestOutputArgument), ElementName = "Output_GUID")]
    [DefaultValue(null)]
    public QuestOutputArgument GUID { get; set; }

    #endregion

    #region IXmlSerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Serializing the field lets GenerateActionDescription report the same GUID after the data
        // is written and read back.
        this.effectGUID = serializer.SerializeAttribute("effectGUID", this.effectGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Target = serializer.SerializeElement("Target", this.Target);
        this.EffectName = serializer.SerializeElement("EffectName", this.EffectName);
        this.GUID = serializer.SerializeElement("GUID", this.GUID);
    }

    #endregion

    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // EffectName
        this.EffectName = new QuestInputArgument(this.EffectName.VarName, context.RetrieveQuestVariableByName(this.EffectName.VarName));

        // Target
        this.Target = new QuestInputArgument(this.Target.VarName, context.RetrieveQuestVariableByName(this.Target.VarName));

        // GUID OutputVariable
        if (this.GUID != null)
        {
            this.GUID = new QuestOutputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));
            if (this.GUID.IsValid == false)
            {
                return false;
            }
        }

        // GUID validity has already been checked above, so the result depends on the two required
        // inputs.
        return this.EffectName.IsValid && this.Target.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        //Retrieve the effect name
        string effectName = null;
        // Null or empty names fail here, before any GUID is generated.
        if (this.EffectName.TryGetValue(out effectName) == false || String.IsNullOrEmpty(effectName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid effect name !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // Retrieve the target
        QuestEffectContext effectContext = QuestEffectContextFactory.CreateContext(this.Target);
        // A null context means the Target value could not be turned into an effect context.
        if (effectContext == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // Ask for a GUID
        var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // A new GUID is drawn on every call, so each application gets its own GUID and effectGUID
        // keeps only the latest one.
        this.effectGUID = gameEntityRepositoryService.GenerateGUID();
        Game.Assert(this.effectGUID.IsValid, "the generated GUID is invalid");

        // Store it in the output variable
        if (this.GUID != null)
        {
            // The output variable is written before the order is posted.
            this.GUID.OutputVariable.Object = (ulong)this.effectGUID;
        }

        // Send the order
        Cyrotor.Unity.Game.Orders.Order order = new OrderApplyQuestEffect(this.effectGUID, context.QuestInstanceID, effectName, effectContext);
        var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        var playerControllerRepository = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(playerControllerRepository);
        var server = playerControllerRepository.GetPlayerControllerById("server");
        Game.AssertNotNull(server);
        server.PostOrder(order);

        return QuestExecutionState.Success;
    }

    public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
    {
        // Returns null only when the effect name cannot be read. Unlike ApplyAction, this does not
        // reject an empty name or a null effect context, and it does not call the base method.
        QuestActionDescription questActionDescription = null;
        string effectName = null;
        if (this.EffectName.TryGetValue<string>(out effectName) == true)
        {
            QuestEffectContext effectContext = QuestEffectContextFactory.CreateContext(this.Target);
            questActionDescription = new QuestActionDescription_ApplyQuestEffect(isPreview, this.LocalizationKey, this.ContextLocalizationKey, effectName, effectContext, context.QuestInstanceID, this.effectGUID);
        }
        return questActionDescription;
    }

    #endregion
}
