/*
 * Condition node, evaluated on a battle-ended event, that succeeds as soon as one garrison whose
 * GUID is in a quest-supplied list has no surviving ship. Initialize rebinds the GUID list to its
 * quest variable by name. Execute reads the list as ulong values and walks the encounter's
 * garrisons: simple encounters through the initial setups, checking ship survival in the game
 * entity repository, and other encounters through the active contenders, reading each ship's
 * encounter status. When no garrison qualifies, the node reports Running and keeps waiting for
 * later events.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeCondition_BattleEnded_FleetDestroyed : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
    public QuestInputArgument FleetGUIDs { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.FleetGUIDs = serializer.SerializeElement<QuestInputArgument>("FleetGUID", this.FleetGUIDs);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Initialization fails when the list variable cannot be resolved under its VarName.
        this.FleetGUIDs = new QuestInputArgument(this.FleetGUIDs.VarName, context.RetrieveQuestVariableByName(this.FleetGUIDs.VarName));
        return this.FleetGUIDs.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        // Any event other than EventBattleEnded, including none, is logged and returns Failure.
        EventBattleEnded eventBattleEnded = e as EventBattleEnded;
        if (eventBattleEnded == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node is not linked to a Decorator_BattleEnded. It should be.", 
                new object[]{
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()});
            return QuestExecutionState.Failure;
        }
        IEnumerable<ulong> garrisonGUIDs;
        // If the argument cannot be read as a sequence of ulong, the error is logged and execution
        // falls through to Running.
        if (!this.FleetGUIDs.TryGetEnumerableValue<ulong>(out garrisonGUIDs))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUIDs.", 
                new object[]{
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()});
        }
        else
        {
            if (eventBattleEnded.Encounter.IsSimpleEncounter)
            {
                // Without the repository service, no garrison is examined in the simple path,
                // which then also ends in Running.
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService != null)
                {
                    for (int i = 0; i < eventBattleEnded.Encounter.Groups.Length; i++)
                    {
                        EncounterGroup group = eventBattleEnded.Encounter.Groups[i];
                        for (int j = 0; j < group.InitialSetup.ContenderSetups.Count; j++)
                        {
                            EncounterContenderSetup contenderSetup = group.InitialSetup.ContenderSetups[j];
                            if (contenderSetup.GarrisonSetups != null)
                            {
                                for (int k = 0; k < contenderSetup.GarrisonSetups.Count; k++)
                                {
                                    EncounterGarrisonSetup garrisonSetup = contenderSetup.GarrisonSetups[k];
                                    bool isRelevant = false;
                                    // A garrison is relevant when its GUID equals any listed value
                                    // after conversion to GameEntityGUID; the list is rescanned
                                    // for each garrison.
                                    foreach (ulong garrisonGUID in garrisonGUIDs)
                                    {
                                        if ((GameEntityGUID)garrisonGUID == garrisonSetup.GarrisonGUID)
                                        {
                                            isRelevant = true;
                                            break;
                                        }
                                    }
                                    if (isRelevant)
                                    {
                                        bool shipsAreAllDead = true;
                                        foreach (IEncounterShipRequestedData shipData in garrisonSetup.ShipsData)
                                        {
                                            Ship ship = null;
                                            // A ship counts as alive only if the repository
                                            // returns it and it is not disposed, so a ship the
                                            // repository cannot find is treated as dead. A
                                            // garrison with no ship data therefore also counts as
                                            // destroyed.
                                            if (gameEntityRepositoryService.TryGetValue<Ship>(shipData.ShipGUID, out ship))
                                            {
                                                if (!ship.Disposed)
                                                {
                                                    shipsAreAllDead = false;
                                                }
                                            }
                                        }
                                        if (shipsAreAllDead)
                                        {
                                            // The first fully destroyed relevant garrison ends the
                                            // search with Success, and the remaining garrisons are
                                            // not examined.
                                            return QuestExecutionState.Success;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Only the garrisons of active contenders are scanned here.
                IEnumerable<EncounterContender> activeContenders = eventBattleEnded.Encounter.GetActiveContenders();
                foreach (EncounterContender contender in activeContenders)
                {
                    for (int l = 0; l < contender.Garrisons.Length; l++)
                    {
                        EncounterGarrison encounterGarrison = contender.Garrisons[l];
                        bool isRelevant = false;
                        foreach (ulong garrisonGUID in garrisonGUIDs)
                        {
                            if ((GameEntityGUID)garrisonGUID == encounterGarrison.GarrisonGUID)
                            {
                                isRelevant = true;
                                break;
                            }
                        }
                        if (isRelevant)
                        {
                            bool shipsAreAllDead = true;
                            foreach (IEncounterShipRequestedData shipData in encounterGarrison.ShipsData)
                            {
                                // Any ship whose status is Alive keeps the garrison alive; every
                                // other status counts as dead, and an empty garrison counts as
                                // destroyed.
                                if (shipData.Status == EncounterEntityStatus.Alive)
                                {
                                    shipsAreAllDead = false;
                                    break;
                                }
                            }
                            if (shipsAreAllDead)
                            {
                                return QuestExecutionState.Success;
                            }
                        }
                    }
                }
            }
        }
        // For example, with GUIDs 5 and 7 listed and garrison 7 still holding one live ship, no
        // garrison qualifies and the node stays Running.
        return QuestExecutionState.Running;
    }
}
