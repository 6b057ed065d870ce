/*
 * Quest-tree action that renames a star system for an empire. The new name and the empire come
 * from required quest variables. The system comes from Input_System, from Input_GUID resolved
 * through the game entity repository, or from both, in which case the GUID lookup wins because it
 * overwrites the same local. The rename order is posted through the empire's own server player
 * controller, not through the repository lookup used by the sibling actions.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

public class QuestExecutionTreeAction_RenameSystem : QuestExecutionTreeAction
{
    #region Constructors
    public QuestExecutionTreeAction_RenameSystem()
    { }
    #endregion

    #region Serialization
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Empire = serializer.SerializeElement("Empire", this.Empire);
        this.System = serializer.SerializeElement("System", this.System);
        this.GUID = serializer.SerializeElement("GUID", this.GUID);
        this.Name = serializer.SerializeElement("Name", this.Name);
    }
    #endregion

    #region Properties
    /// <summary>
    /// DefaultValue(null) marks Empire, System and GUID as optional in XML, yet Initialize still
    /// binds Empire unconditionally.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire"), DefaultValue(null)]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System"), DefaultValue(null)]
    public QuestInputArgument System { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GUID"), DefaultValue(null)]
    public QuestInputArgument GUID { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Name")]
    public QuestInputArgument Name { get; set; }
    #endregion

    #region Methods
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
            return false;

        // System and GUID are bound only when present in the data; either one binding to an
        // invalid variable fails initialization.
        if (this.System != null)
        {
            this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
            if(!this.System.IsValid)
                return false;
        }
        if (this.GUID != null)
        {
            this.GUID = new QuestInputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));
            if (!this.GUID.IsValid)
                return false;
        }

        // Empire and Name are always rebound and both must be valid, so they act as required
        // inputs.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.Name = new QuestInputArgument(this.Name.VarName, context.RetrieveQuestVariableByName(this.Name.VarName));

        return this.Empire.IsValid && this.Name.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        Empire Empire = null;
        StarSystemNode System = null;
        string NewName = null;

        if (!this.Empire.TryGetValue<Empire>(out Empire))
        {
            Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_Empire variable {2}!", context.QuestDefinition.Name, base.GetType(), this.Empire.VarName);
            return QuestExecutionState.Failure;
        }

        if (!this.Name.TryGetValue(out NewName))
        {
            Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_Name variable {2}!", context.QuestDefinition.Name, base.GetType(), this.Name.VarName);
            return QuestExecutionState.Failure;
        }

        // Input_System is optional, but if it is given it must hold a StarSystemNode.
        if (this.System != null && !this.System.TryGetValue<StarSystemNode>(out System))
        {
            Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_System variable {2}!", context.QuestDefinition.Name, base.GetType(), this.System.VarName);
            return QuestExecutionState.Failure;
        }
        if (this.GUID != null)
        {
            ulong system_GUID = 0ul;
            if (!this.GUID.TryGetValue<ulong>(out system_GUID))
            {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_GUID variable {2}!", context.QuestDefinition.Name, base.GetType(), this.GUID.VarName);
                return QuestExecutionState.Failure;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            // The repository lookup writes into System and replaces any node taken from
            // Input_System. An unknown GUID fails with the same message as a bad conversion.
            if (!gameEntityRepositoryService.TryGetValue(system_GUID, out System))
            {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid Input_GUID variable {2}!", context.QuestDefinition.Name, base.GetType(), this.GUID.VarName);
                return QuestExecutionState.Failure;
            }
        }

        // Reached when neither input is given, or when Input_System holds null; the node fails
        // without logging.
        if (System == null)
            return QuestExecutionState.Failure;
        
        // The order carries the empire's Index rather than the Empire object, together with the
        // system node and the new name.
        OrderRenameStarSystem order = new OrderRenameStarSystem(Empire.Index, System, NewName);
        Empire.PlayerControllers.Server.PostOrder(order);
        return QuestExecutionState.Success;
    }

    #endregion
}
