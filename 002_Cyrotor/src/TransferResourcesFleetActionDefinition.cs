/*
 * Defines an over-time fleet action that collects resources from another empire's colonized star
 * system that the fleet orbits. A context names the target colony. BuildEntityActionContext makes
 * it from a ColonizedStarSystem or a ulong entity id, and GetAvailableContext searches the
 * colonies at the fleet's orbit node. CheckInitiator requires the fleet to be able to collect, and
 * CheckContext applies colony state, ownership, diplomacy, existing-leech and resource rules in a
 * fixed order. Four optional event names come from XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "TransferResourcesFleetAction"), XmlRootAttribute("TransferResourcesFleetAction")]
public class TransferResourcesFleetActionDefinition : FleetActionDefinition
{
    public TransferResourcesFleetActionDefinition()
        : base()
    { }

    /// <summary>
    /// The event names are optional elements; with DefaultValue(null), an unset name is left out
    /// when the definition is written back to XML.
    /// </summary>
    [DefaultValue(null)]
    [XmlElement(Type = typeof(string), ElementName = "StartEventName")]
    public string StartEventName { get; set; }

    [DefaultValue(null)]
    [XmlElement(Type = typeof(string), ElementName = "StockEmptyEventName")]
    public string StockEmptyEventName { get; set; }

    [DefaultValue(null)]
    [XmlElement(Type = typeof(string), ElementName = "FleetPopulationEventName")]
    public string FleetPopulationEventName { get; set; }

    [DefaultValue(null)]
    [XmlElement(Type = typeof(string), ElementName = "SystemPopulationEventName")]
    public string SystemPopulationEventName { get; set; }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return true;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    public override bool ConsiderForIdleFleets
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The context is validated before the initiator; a mismatch in either logs a warning and
    /// returns null.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_ColonizedStarSystem contextColonizedStarSystem = context as EntityActionContext_ColonizedStarSystem;
        if (contextColonizedStarSystem == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_ColonizedStarSystem");
            return null;
        }

        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new TransferResourcesFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_ColonizedStarSystem);
        return entityAction;
    }

    /// <summary>
    /// Only the first parameter is looked at. A ColonizedStarSystem is wrapped directly, and a
    /// ulong is treated as a game entity id and resolved through the repository service. An empty
    /// array, any other type, or an id that is not found logs a warning and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            if (parameters[0] is ColonizedStarSystem)
            {
                return new EntityActionContext_ColonizedStarSystem(parameters[0] as ColonizedStarSystem);
            }

            if (parameters[0] is ulong)
            {
                // The boxed value is unboxed as ulong before the conversion, because unboxing must
                // name the exact stored type.
                GameEntityGUID gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
                IGameEntity gameEntity;

                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
                {
                    return new EntityActionContext_ColonizedStarSystem(gameEntity as ColonizedStarSystem);
                }
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Throws for a non-Fleet initiator. A fleet not orbiting a star system node fails with
    /// FleetNotInOrbit; otherwise the first colony at that node whose CheckContext passes becomes
    /// the context.
    /// </summary>
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());

        StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
        if (starSystemNode == null)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> colonies = colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition);
        foreach (ColonizedStarSystem colony in colonies)
        {
            EntityActionContext_ColonizedStarSystem context = new EntityActionContext_ColonizedStarSystem(colony);
            if (this.CheckContext(initiator, context, failureInfos))
            {
                // Flags gathered while rejecting earlier colonies are cleared, so a found context
                // comes back with an empty failure list.
                FailureInfo.Clear(failureInfos);
                return context;
            }
        }

        // When no colony passes, or none exists, the flags from each rejected colony stay in the
        // list and NoSuitableSystemFound is appended after them.
        FailureInfo.Add(FailureFlags.NoSuitableSystemFound, failureInfos);
        return null;
    }

    /// <summary>
    /// After the base fleet checks, a fleet that cannot collect resources fails with
    /// FleetLogisticsModulesFull.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
            return false;

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        if (!fleet.CanCollectResources())
        {
            FailureInfo.Add(FailureFlags.FleetLogisticsModulesFull, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks stop at the first failure, each adding its own flag; a wrong context type or a
    /// non-Fleet initiator throws rather than failing.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
            return false;

        EntityActionContext_ColonizedStarSystem colonizedStarSystemContext = context as EntityActionContext_ColonizedStarSystem;
        if (colonizedStarSystemContext == null)
            throw new Diagnostics.Exception("The context is not an EntityActionContext_ColonizedStarSystem (type = {0})", context.GetType());

        ColonizedStarSystem colonizedStarSystem = colonizedStarSystemContext.ColonizedStarSystem;
        // Uninhabited and lost systems do not count as colonies here and fail with
        // StarSystemStateIsntColony.
        if (colonizedStarSystem.State == StarSystemState.Uninhabited ||
             colonizedStarSystem.State == StarSystemState.Lost)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }

        Fleet fleet = initiator as Fleet;
        if (fleet == null)
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());

        Empire colonyEmpire = colonizedStarSystemContext.ColonizedStarSystem.Empire;
        // A fleet cannot raid its own empire's colony. This test compares the real owner, while
        // the next one uses the displayed empire.
        if (fleet.Empire == colonyEmpire)
        {
            FailureInfo.Add(FailureFlags.CannotRaidSystem, failureInfos);
            return false;
        }

        Empire raidingEmpire = fleet.DisplayedEmpire;
        // The displayed empire must also differ from the colony owner and hold the RaidSystem
        // diplomatic ability toward it, or CannotRaidSystem is added.
        if (raidingEmpire == colonyEmpire || !DepartmentOfForeignAffairs.HasDiplomaticAbility(raidingEmpire, colonyEmpire, DiplomaticAbilityDefinition.Names.RaidSystem))
        {
            FailureInfo.Add(FailureFlags.CannotRaidSystem, failureInfos);
            return false;
        }

        DepartmentOfForeignAffairs doFA = raidingEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (doFA != null)
        {
            SimulationObjectWrapper simulationObjectWrapper = doFA.GetDiplomaticEmpireSimulationObject(colonyEmpire.Index);

            if (simulationObjectWrapper != null)
            {
                // The diplomatic simulation object kept for the colony's empire holds
                // TurnsBeforeLeechingIsAllowed. Any value above zero, such as 2, fails and passes
                // that number into the failure info. If the department or the object is missing,
                // this step is skipped.
                float turnsBeforeLeechingIsAllowed = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeLeechingIsAllowed);
                if (turnsBeforeLeechingIsAllowed > 0f)
                {
                    FailureInfo.Add(FailureFlags.CannotRaidSystemBecauseContextualDiplomacy, turnsBeforeLeechingIsAllowed, failureInfos);
                    return false;
                }
            }
        }

        // A system being leeched by another empire fails, and the failure carries that empire's
        // localized name, found by index in the game's empire list; leeching by the raiding empire
        // itself passes this test.
        if (colonizedStarSystem.IsBeingLeeched == true && colonizedStarSystem.LeechingEmpireIndex != raidingEmpire.Index)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);

            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);

            Empire alreadyLeechingEmpire = game.Empires[colonizedStarSystem.LeechingEmpireIndex];

            FailureInfo.Add(FailureFlags.SystemIsAlreadyBeingLeeched, alreadyLeechingEmpire.LocalizedName, failureInfos);
            return false;
        }

        // Succeeds on the first resource the fleet can collect that the system still holds a
        // positive leechable amount of. Example: with amounts 0 and 5 for two collectible
        // resources, the loop returns true on the second; with all amounts 0, or no collectible
        // resources, it fails with SystemResourcesEmpty.
        foreach (StaticString resource in fleet.GetCollectibleResources())
        {
            if (TransferResourcesFleetAction.GetLeechableResourceAmount(colonizedStarSystem, resource) > 0f)
            {
                return true;
            }
        }

        FailureInfo.Add(FailureFlags.SystemResourcesEmpty, failureInfos);
        return false;
    }
}
