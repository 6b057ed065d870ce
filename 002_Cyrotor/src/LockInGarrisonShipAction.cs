/*
 * Keeps a ship locked in a garrison for a number of turns. The constructor sets the count from the
 * definition's requested turns, scaled by game speed. Each client end of turn decrements the count
 * and copies it to the ship. On the server, an order terminating the action is posted once the
 * action is in its main state with no turns left and every ending prerequisite passes against the
 * ship. Client initialization and termination raise lock and recovery events for the garrison
 * context.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using System.IO;
using UnityEngine;

public class LockInGarrisonShipAction : ShipAction
{
    public static readonly StaticString LockInGarrisonAfterDestructionActionName = "LockInGarrisonAfterDestructionShipAction";

    public static readonly StaticString LockInGarrisonAfterColonizationActionName = "LockInGarrisonAfterColonizationShipAction";

    /// <summary>
    /// Stays -1 unless the constructor or deserialization sets it; both the binary writer and the
    /// attribute serializer save it.
    /// </summary>
    private int remainingTurns = -1;

    private LockInGarrisonShipActionDefinition lockInGarrisonActionDefinition;

    public LockInGarrisonShipAction(ulong entityActionID, LockInGarrisonShipActionDefinition definition, Ship ship, EntityActionContext_Garrison context)
        : base(entityActionID, definition, ship, context)
    {
        // Without an empire the multiplier stays 1, so 3 requested turns give 3; with a multiplier
        // of 1.5 they give ceil(4.5) = 5.
        float gameSpeedMultiplier = 1f;
        if (ship.Empire != null)
        {
            gameSpeedMultiplier = ship.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        }
        this.remainingTurns = Mathf.CeilToInt(definition.RequestedTurnsCount * gameSpeedMultiplier);
    }

    protected LockInGarrisonShipAction()
    {
    }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        // The typed definition is cached on load for ServerUpdate; while it is null, the ending
        // prerequisite checks are skipped.
        this.lockInGarrisonActionDefinition = (this.Definition as LockInGarrisonShipActionDefinition);

        return true;
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        writer.Write(this.remainingTurns);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        this.remainingTurns = reader.ReadInt32();
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();

        this.remainingTurns--;
        this.Ship.LockedInGarrisonRemainingTurns = this.remainingTurns;
    }

    public override void ServerUpdate(PlayerController playerController)
    {
        base.ServerUpdate(playerController);

        if (this.State != EntityActionState.Main)
        {
            return;
        }
        // Termination waits until the counter reaches zero or below, and any failing prerequisite
        // delays it to a later update.
        if (this.remainingTurns > 0)
        {
            return;
        }

        if (this.lockInGarrisonActionDefinition != null && this.lockInGarrisonActionDefinition.EndingPrerequisites != null)
        {
            for (int prerequisiteIndex = 0; prerequisiteIndex < this.lockInGarrisonActionDefinition.EndingPrerequisites.Length; prerequisiteIndex++)
            {
                if (!this.lockInGarrisonActionDefinition.EndingPrerequisites[prerequisiteIndex].Check(this.Ship.PrerequisiteContext))
                {
                    return;
                }
            }
        }

        OrderTerminateEntityAction orderTerminateEntityAction = new OrderTerminateEntityAction(this.Initiator.EmpireIndex, this.Id);
        playerController.PostOrder(orderTerminateEntityAction);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.remainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.remainingTurns);
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        // The ship's remaining-turn count is set here and kept in step at each end of turn.
        this.Ship.LockedInGarrisonRemainingTurns = this.remainingTurns;

        EntityActionContext_Garrison contextGarrison = this.Context as EntityActionContext_Garrison;
        if (contextGarrison != null)
        {
            Garrison garrison = contextGarrison.Garrison;

            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLockedInGarrison(this.Ship.Empire, this.Ship, garrison, this.remainingTurns));
        }
    }

    protected override void ClientTerminate()
    {
        // The recovery event is raised before base termination runs.
        EntityActionContext_Garrison contextGarrison = this.Context as EntityActionContext_Garrison;
        if (contextGarrison != null)
        {
            Garrison garrison = contextGarrison.Garrison;

            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLockedInGarrisonRecovered(this.Ship.Empire, this.Ship, garrison));
        }

        base.ClientTerminate();
    }
}
