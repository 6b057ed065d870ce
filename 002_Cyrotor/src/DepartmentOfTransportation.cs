/*
 * Drives movement for the empire's fleets and probes across the server and client turn phases.
 * OnInitialize caches the defense and labour agencies and registers four turn passes. At turn
 * begin, each probe that is not already moving gets one step. At turn finish, one pass keeps
 * resuming go-to actions until none can advance, and another waits for probe moves to end. At
 * client turn end, spent movement is reset. The hasMovedProbes flag links the probe passes so that
 * probes move once per turn, and it is saved with the agency. Most methods read the cached
 * agencies, so they need OnInitialize to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Session;
using UnityEngine;
using UnityEngine.Assertions;
using Cyrotor.Xna.Simulation;
/// <summary>
/// Declares this agency as the handler for OrderMoveIdleFleets under the name MoveIdleFleets, which
/// is the prefix of the preprocessor and processor methods below.
/// </summary>
[OrderProcessor(typeof(OrderMoveIdleFleets), "MoveIdleFleets")]
public class DepartmentOfTransportation : Agency
{
    /// <summary>
    /// Both cached agencies are set in OnInitialize and cleared in OnRelease; they are null outside
    /// that window.
    /// </summary>
    private DepartmentOfDefense departmentOfDefense;
    private DepartmentOfLabour departmentOfLabour;
    /// <summary>
    /// Duplicates are allowed. Remove drops one occurrence at a time, so a node added twice stays
    /// ignored until it is removed twice.
    /// </summary>
    private List<NodePosition> autoExploreIgnoreList = new List<NodePosition>();
    /// <summary>
    /// While this list holds any entry, the turn-finished go-to pass keeps yielding and does not
    /// check whether movement has finished.
    /// </summary>
    private List<GameEntityGUID> fleetGUIDsAwaitingAutoExploreOrder = new List<GameEntityGUID>();
    /// <summary>
    /// True from the moment probes are moved at turn begin until WaitForProveMovements sees that no
    /// probe move action is left.
    /// </summary>
    private bool hasMovedProbes;

    public List<GameEntityGUID> FleetGUIDsAwaitingAutoExploreOrder
    {
        get
        {
            return this.fleetGUIDsAwaitingAutoExploreOrder;
        }
    }

    public DepartmentOfTransportation(Empire owner) : base(owner)
    {
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Saving the flag means that after a load the turn-begin pass still knows whether this
        // turn's probe step has already been issued.
        this.hasMovedProbes = serializer.SerializeElement<bool>("HasMovedProbes", this.hasMovedProbes);
    }

    /// <summary>
    /// Only checks that the order is not null; it never rejects the order.
    /// </summary>
    private bool MoveIdleFleetsPreprocessor(OrderMoveIdleFleets order)
    {
        Game.AssertNotNull(order);
        return true;
    }

    /// <summary>
    /// Logs the order and resumes every pending go-to action in a single step, finishing without
    /// waiting a frame.
    /// </summary>
    private System.Collections.IEnumerator MoveIdleFleetsProcessor(OrderMoveIdleFleets order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        this.ContinueAllFleetsMovement();
        yield break;
    }

    /// <summary>
    /// Posts one move order that sends a probe a single speed-length step along its heading. It
    /// does nothing when no server controller exists.
    /// </summary>
    public void MoveProbe(Probe probe)
    {
        if (probe.Empire.PlayerControllers.Server == null)
        {
            return;
        }
        float speed = probe.GetPropertyValue(SimulationProperties.Probe.Speed);
        Vector3 direction = probe.Direction;
        // The direction is normalized, so only speed sets the step length. For example, direction
        // (3,4,0) with speed 2 gives an offset of (1.2,1.6,0).
        GalaxyPosition targetPosition = (GalaxyPosition)((Vector3)probe.GalaxyPosition + direction.normalized * speed);
        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(MoveToProbeAction.ActionDefinitionReference);
        Game.AssertNotNull<EntityActionDefinition>(entityActionDefinition);
        EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(probe, new object[]
        {
            targetPosition
        });
        // When no context can be built or the action cannot run, no order is posted and the probe
        // stays where it is.
        if (entityActionContext != null && entityActionDefinition.CanBeExecuted(probe, entityActionContext, null))
        {
            OrderEntityAction order = new OrderEntityAction(this.empire.Index, entityActionDefinition, probe, entityActionContext);
            this.empire.PlayerControllers.Server.PostOrder(order);
        }
    }

    /// <summary>
    /// Walking from the end keeps the loop valid if a Continue call removes the current action from
    /// the labour list.
    /// </summary>
    public void ContinueAllFleetsMovement()
    {
        for (int i = this.departmentOfLabour.EntityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.departmentOfLabour.EntityActions[i];
            GoToFleetAction goToFleetAction = entityAction as GoToFleetAction;
            if (goToFleetAction != null)
            {
                goToFleetAction.Continue();
            }
        }
    }

    /// <summary>
    /// Counts only go-to actions that have a definition, are able to move and are also locked. An
    /// action that can move but is not locked is not counted.
    /// </summary>
    public int GetNumberOfMovableFleets()
    {
        int movableFleetCount = 0;
        for (int i = 0; i < this.departmentOfLabour.EntityActions.Count; i++)
        {
            EntityAction entityAction = this.departmentOfLabour.EntityActions[i];
            GoToFleetAction goToFleetAction = entityAction as GoToFleetAction;
            if (goToFleetAction != null && goToFleetAction.Definition != null && goToFleetAction.IsAbleToMove)
            {
                if (goToFleetAction.IsLocked)
                {
                    movableFleetCount++;
                }
            }
        }
        return movableFleetCount;
    }

    public void AddNodeToAutoExplorationIgnoreList(NodePosition nodePosition)
    {
        this.autoExploreIgnoreList.Add(nodePosition);
    }

    public void RemoveNodeFromAutoExplorationIgnoreList(NodePosition nodePosition)
    {
        this.autoExploreIgnoreList.Remove(nodePosition);
    }

    public bool IsNodeIgnoredForAutoExploration(NodePosition nodePosition)
    {
        return this.autoExploreIgnoreList.Contains(nodePosition);
    }

    /// <summary>
    /// The base initialization is awaited before the sibling agencies are looked up. Two passes are
    /// registered on turn finish: one for fleet go-to actions and one for probe movement.
    /// </summary>
    protected override System.Collections.IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        this.departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
        this.departmentOfLabour = base.Empire.GetAgency<DepartmentOfLabour>();
        base.Empire.RegisterPass("GameServerState_Turn_Begin", "MoveProbes", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Begin_MoveProbes), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_End", "ResetMovementPoints", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ResetMovementPoints), new string[0]);
        base.Empire.RegisterPass("GameServerState_Turn_Finished", "ContinueGoToInstruction", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Finished_ContinueGoToInstruction), new string[0]);
        base.Empire.RegisterPass("GameServerState_Turn_Finished", "WaitForProveMovements", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Finished_WaitForProveMovements), new string[0]);
        yield break;
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        this.departmentOfDefense = null;
        this.departmentOfLabour = null;
    }

    /// <summary>
    /// Clears spent movement on every ship, hero included, in both the fleets and the hangars, so
    /// each starts the next turn with its full movement.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_ResetMovementPoints(string context, string name)
    {
        for (int i = 0; i < this.departmentOfDefense.Fleets.Count; i++)
        {
            Fleet fleet = this.departmentOfDefense.Fleets[i];
            foreach (Ship ship in fleet.ShipsIncludingHero)
            {
                ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
            }
        }
        foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.departmentOfDefense.HangarsByGameEntityGUID)
        {
            Hangar hangar = hangarEntry.Value;
            foreach (Ship hangarShip in hangar.ShipsIncludingHero)
            {
                hangarShip.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
            }
        }
        yield break;
    }

    /// <summary>
    /// Resumes all go-to actions, then polls once per frame. It ends only when the auto-explore
    /// list is empty, no MoveToFleetAction remains, and no go-to action reports IsReadyToMove after
    /// being continued again.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Finished_ContinueGoToInstruction(string context, string name)
    {
        this.ContinueAllFleetsMovement();
        bool movementsFinished = false;
        while (!movementsFinished)
        {
            // The yield comes before the checks, so the pass always waits at least one frame after
            // the first ContinueAllFleetsMovement.
            yield return null;
            if (this.FleetGUIDsAwaitingAutoExploreOrder.Count > 0)
            {
                continue;
            }
            movementsFinished = true;
            for (int i = this.departmentOfLabour.EntityActions.Count - 1; i >= 0; i--)
            {
                EntityAction entityAction = this.departmentOfLabour.EntityActions[i];
                // A fleet that is still moving makes the pass wait another frame without
                // continuing the remaining actions.
                if (entityAction is MoveToFleetAction)
                {
                    movementsFinished = false;
                    break;
                }
                if (entityAction is GoToFleetAction)
                {
                    GoToFleetAction goToInstruction = (GoToFleetAction)entityAction;
                    goToInstruction.Continue();
                    if (goToInstruction.IsReadyToMove)
                    {
                        movementsFinished = false;
                        break;
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs at most once per turn cycle. If the flag is already set, for example after a load,
    /// probes are not moved again until the finish pass clears it.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Begin_MoveProbes(string context, string name)
    {
        if (this.hasMovedProbes)
        {
            yield break;
        }
        for (int i = 0; i < this.departmentOfDefense.Probes.Count; i++)
        {
            Probe probe = this.departmentOfDefense.Probes[i];
            Game.AssertNotNull(probe);
            // Probes already in motion are skipped, so they do not get a second move order in the
            // same turn.
            if (!probe.IsMoving)
            {
                this.MoveProbe(probe);
            }
        }
        this.hasMovedProbes = true;
        yield break;
    }

    /// <summary>
    /// Polls each frame until the labour agency holds no MoveToProbeAction, then clears the flag so
    /// that the next turn-begin pass moves the probes again.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Finished_WaitForProveMovements(string context, string name)
    {
        bool movementsFinished = false;
        while (!movementsFinished)
        {
            yield return null;
            movementsFinished = true;
            for (int i = 0; i < this.departmentOfLabour.EntityActions.Count; i++)
            {
                EntityAction entityAction = this.departmentOfLabour.EntityActions[i];
                if (entityAction is MoveToProbeAction)
                {
                    movementsFinished = false;
                    break;
                }
            }
        }
        this.hasMovedProbes = false;
        yield break;
    }
}
