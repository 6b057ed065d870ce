/*
 * Quest tree action that posts an OrderAssignHero for an empire, a hero GUID and a location GUID.
 * Initialize binds the three arguments to quest variables. ApplyAction reads them in the order
 * empire, hero, location, logging the first one that fails and returning Failure. Only when all
 * three can be read does it post the order through the empire's own server player controller and
 * return Success.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class QuestExecutionTreeAction_AssignHero : QuestExecutionTreeAction
{
    #region Properties

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_HeroGUID")]
    public QuestInputArgument HeroGUID { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_LocationGUID")]
    public QuestInputArgument LocationGUID { get; set; }

    #endregion

    #region IXmlSerializable Members

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Empire = serializer.SerializeElement("Empire", this.Empire);
        this.HeroGUID = serializer.SerializeElement("HeroGUID", this.HeroGUID);
        this.LocationGUID = serializer.SerializeElement("LocationGUID", this.LocationGUID);
    }

    #endregion

    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // All three arguments are rebound, but only HeroGUID and LocationGUID decide the result.
        // An invalid Empire is caught in ApplyAction instead.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.HeroGUID = new QuestInputArgument(this.HeroGUID.VarName, context.RetrieveQuestVariableByName(this.HeroGUID.VarName));
        this.LocationGUID = new QuestInputArgument(this.LocationGUID.VarName, context.RetrieveQuestVariableByName(this.LocationGUID.VarName));

        return this.HeroGUID.IsValid && this.LocationGUID.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire;
        // The nested checks stop at the first unreadable argument, and every failure branch falls
        // through to the Failure return at the end.
        if (this.Empire.TryGetValue<Empire>(out empire) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", context.QuestDefinition.Name, this.GetType().ToString());
        }
        else
        {
            ulong heroGUID;
            if (this.HeroGUID.TryGetValue<ulong>(out heroGUID) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid HeroGUID !", context.QuestDefinition.Name, this.GetType().ToString());
            }
            else
            {
                ulong locationGUID;
                if (this.LocationGUID.TryGetValue<ulong>(out locationGUID) == false)
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid LocationGUID !", context.QuestDefinition.Name, this.GetType().ToString());
                }
                else
                {
                    // The empire is passed by its Index and both GUIDs as raw ulong values.
                    var orderAssignHero = new OrderAssignHero(empire.Index, heroGUID, locationGUID, true);
                    // Unlike the repository lookup by id "server" used elsewhere, this posts
                    // through the empire's PlayerControllers.Server.
                    empire.PlayerControllers.Server.PostOrder(orderAssignHero);
                    return QuestExecutionState.Success;
                }
            }
        }
        // Reached only after a failed read.
        return QuestExecutionState.Failure;
    }

    #endregion
}
