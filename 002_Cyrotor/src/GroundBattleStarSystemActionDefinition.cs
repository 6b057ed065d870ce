/*
 * Defines the over-time ground battle action, in which a colonized star system is the initiator
 * and the attacking fleet's GUID is the context. BuildEntityActionContext accepts a Fleet, a
 * GameEntityGUID or a raw ulong. GetFirstSuitableSystem walks the systems at the fleet's orbit
 * node and runs CheckInitiator and CheckContext on each one. CheckContext resolves the fleet from
 * the repository and then checks guarding, the fleet prerequisites read from XML, ownership,
 * privateering, diplomacy, docked military power, manpower, and the one-invasion-per-turn rule.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("GroundBattleStarSystemAction"), XmlType("GroundBattleStarSystemAction")]
public class GroundBattleStarSystemActionDefinition : StarSystemActionDefinition
{
    public GroundBattleStarSystemActionDefinition()
        : base()
    { }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Returns false; contexts come from BuildEntityActionContext or GetFirstSuitableSystem
    /// instead.
    /// </summary>
    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Read-only view of the fleet prerequisites deserialized into
    /// XmlSerializablePrerequisitesOnFleet; it is null when the XML lists none.
    /// </summary>
    public Cyrotor.Unity.Framework.Prerequisite[] PrerequisitesOnFleet
    {
        get
        {
            return this.XmlSerializablePrerequisitesOnFleet;
        }
    }

    /// <summary>
    /// Each XML element name maps to one prerequisite subtype, so the array can mix path,
    /// interpreter and technology prerequisites in document order.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisiteOnInitiatorFleet")]
    public Cyrotor.Unity.Framework.Prerequisite[] XmlSerializablePrerequisitesOnFleet { get; set; }

    /// <summary>
    /// The initiator must be a ColonizedStarSystem. A context that is not a GUID context returns
    /// null without a warning.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is ColonizedStarSystem))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a ColonizedStarSystem.");
            return null;
        }
        EntityActionContext_GUID contextGUID = context as EntityActionContext_GUID;
        if (contextGUID == null)
        {
            return null;
        }
        EntityAction action = new GroundBattleStarSystemAction(entityActionID, this, (ColonizedStarSystem)initiator, contextGUID);

        return action;
    }

    /// <summary>
    /// An automated fleet fails first with a Discard flag, before any prerequisite is evaluated.
    /// With no prerequisites configured, any non-automated fleet passes. Otherwise the
    /// prerequisites are evaluated in order, and the first failing one is recorded and ends the
    /// loop.
    /// </summary>
    public bool CheckPrerequisitesOnFleet(Fleet fleet, List<FailureInfo> failureInfos = null)
    {
        if (fleet.IsAutomated)
        {
            FailureInfo.Add((StaticString)"Discard", failureInfos);
            return false;
        }
        if (this.PrerequisitesOnFleet == null)
        {
            return true;
        }
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(fleet.SimulationObject);
        // Registering the fleet's simulation object under the interpreter context name lets
        // interpreter prerequisites refer to the fleet.
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, fleet.SimulationObject);
        for (int i = 0; i < this.PrerequisitesOnFleet.Length; i++)
        {
            Cyrotor.Unity.Framework.Prerequisite p = this.PrerequisitesOnFleet[i];
            if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, p))
            {
                FailureInfo.Add(p, failureInfos);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The first parameter decides the context: a Fleet contributes its GUID, a GameEntityGUID is
    /// used directly, and a ulong is converted to one. Other types or an empty array log an error
    /// and return null; any parameters after the first are ignored.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0 && parameters[0] is Fleet)
        {
            return new EntityActionContext_GUID((parameters[0] as Fleet).GUID);
        }
        if (parameters.Length > 0 && parameters[0] is GameEntityGUID)
        {
            return new EntityActionContext_GUID((GameEntityGUID)parameters[0]);
        }
        if (parameters.Length > 0 && parameters[0] is ulong)
        {
            GameEntityGUID entityGUID = (GameEntityGUID)(ulong)parameters[0];
            return new EntityActionContext_GUID(entityGUID);
        }
        Game.LogError("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Returns the first system at the fleet's orbit node that is neither destroyed nor lost and
    /// that passes both CheckInitiator and CheckContext with the fleet as context. On success,
    /// failures gathered from earlier candidates are cleared. If no system qualifies,
    /// NoSuitableSystemFound is added and the list is sorted in descending order.
    /// </summary>
    public ColonizedStarSystem GetFirstSuitableSystem(Fleet initiatorFleet, List<FailureInfo> failureInfos = null)
    {
        GameNode gameNode = initiatorFleet.Position.GetOrbit();
        // A fleet that is not in orbit has no node to search, so null is returned without a
        // failure flag.
        if (gameNode == null)
        {
            return null;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(gameNode.NodePosition);
        if (colonizedStarSystems == null)
        {
            return null;
        }
        foreach (ColonizedStarSystem system in colonizedStarSystems)
        {
            if (!system.Destroyed && system.State != StarSystemState.Lost)
            {
                if (CheckInitiator(system, failureInfos))
                {
                    if (CheckContext(system, new EntityActionContext_GUID(initiatorFleet.GUID), failureInfos))
                    {
                        FailureInfo.Clear(failureInfos);
                        return system;
                    }
                }
            }
        }
        FailureInfo.Add(-2, FailureFlags.NoSuitableSystemFound, failureInfos);
        FailureInfo.SortDescending(failureInfos);
        return null;
    }

    /// <summary>
    /// Rejects systems that are not in Colony state, and exploited systems whose mothership
    /// garrison is in an encounter.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
        {
            return false;
        }
        ColonizedStarSystem initiatorStarSystem = initiator as ColonizedStarSystem;
        if (initiatorStarSystem == null)
        {
            return false;
        }
        if (initiatorStarSystem.State != StarSystemState.Colony)
        {
            FailureInfo.Add(-1, FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }
        ExploitedStarSystem exploitedStarSystem = initiatorStarSystem as ExploitedStarSystem;
        if ((exploitedStarSystem != null) && exploitedStarSystem.Mothership.Garrison.IsInEncounter)
        {
            FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// A wrong initiator or context type, an invalid GUID, or a GUID missing from the repository
    /// throws an exception instead of adding a failure flag.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        ColonizedStarSystem initiatorStarSystem = initiator as ColonizedStarSystem;
        if (initiatorStarSystem == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a ColonizedStarSystem (type = {0})", new object[] { context.GetType() });
        }
        EntityActionContext_GUID contextGUID = context as EntityActionContext_GUID;
        if (contextGUID == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not a EntityActionContext_GUID (type = {0})", new object[] { context.GetType() });
        }
        if (!contextGUID.GUID.IsValid)
        {
            throw new Cyrotor.Diagnostics.Exception("The context GUID is invalid.", new object[] { context.GetType() });
        }

        IGameEntity gameEntity;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        if (!gameEntityRepositoryService.TryGetValue(contextGUID.GUID, out gameEntity))
        {
            throw new Cyrotor.Diagnostics.Exception("The guid is not in the repository");
        }


        Fleet initiatorFleet = gameEntity as Fleet;
        if (initiatorFleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context guid is not a fleet !(type = {0})", new object[] { gameEntity.GetType() });
        }
        // A node guarded by any empire other than the fleet's own blocks the attack; -1 leaves the
        // node open, and the fleet's own guard does not block.
        if ((initiatorStarSystem.GetGameNode().GuardingEmpireIndex != -1) && (initiatorStarSystem.GetGameNode().GuardingEmpireIndex != initiatorFleet.Empire.Index))
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }
        if (!this.CheckPrerequisitesOnFleet(initiatorFleet, failureInfos))
        {
            return false;
        }
        if (initiatorFleet.Empire == initiatorStarSystem.Empire)
        {
            FailureInfo.Add(FailureFlags.CannotAttackOwnSystem, failureInfos);
            return false;
        }
        // Privateering fleets may not attack systems owned by a MinorEmpire.
        if (initiatorFleet.IsPrivateering && (initiatorStarSystem.Empire is MinorEmpire))
        {
            FailureInfo.Add(FailureFlags.PrivateersCannotAttackMinorSystem, failureInfos);
            return false;
        }
        // The foreign-affairs check uses the fleet's displayed empire, while the ownership checks
        // above use its Empire.
        Empire displayedEmpire = initiatorFleet.DisplayedEmpire;
        DepartmentOfForeignAffairs displayedForeignAffairs = displayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if ((displayedForeignAffairs != null) && !displayedForeignAffairs.CanAttack(initiatorStarSystem, initiatorFleet, failureInfos))
        {
            FailureInfo.Add(-1, FailureFlags.NoAttackableSystem, failureInfos);
            return false;
        }
        // Sums the manpower stock of docked fleets owned by the attacker, and the offensive plus
        // defensive power of the defender's docked ships, skipping attached motherships. Fleets of
        // third empires count for neither side. Example: one defender ship with 3 offensive and 2
        // defensive power gives 5, which blocks the attack.
        float initiatorManpower = 0f;
        float targetMilitaryPower = 0f;
        for (int i = 0; i < initiatorStarSystem.Node.DockedEntities.Count; i++)
        {
            Fleet dockedFleet = initiatorStarSystem.Node.DockedEntities[i];
            if (dockedFleet.Empire == initiatorFleet.Empire)
            {
                initiatorManpower += dockedFleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            }
            else if (dockedFleet.Empire == initiatorStarSystem.Empire)
            {
                foreach (Ship ship in dockedFleet.ShipsIncludingHero)
                {
                    Mothership mothership = ship as Mothership;
                    if (mothership != null && mothership.IsAttached)
                        continue;
                    targetMilitaryPower += ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
                    targetMilitaryPower += ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
                }
            }
        }
        if (targetMilitaryPower > float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.OpponentMilitaryPower, failureInfos);
            return false;
        }
        // A total manpower of zero, as when none of the attacker's fleets is docked at the node,
        // fails this check.
        if (Math.Abs(initiatorManpower) < float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.NotEnoughManpower, failureInfos);
            return false;
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        // An empire may invade a given system at most once per turn: a recorded invasion turn
        // equal to or later than the current turn rejects the attack.
        if (initiatorStarSystem.GetEmpireLastInvasionTurn(initiatorFleet.Empire.Index) >= game.Turn)
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyAttackedThisTurn, failureInfos);
            return false;
        }
        return true;
    }
}
