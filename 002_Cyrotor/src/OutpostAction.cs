/*
 * Runs a time-limited action on an outpost star system. ClientInitialize takes the start turn from
 * the end-turn service and adds the definition's duration for the owning empire to get the end
 * turn. ClientBeginTurn terminates the action once that end turn is reached. Load subscribes to
 * the system's state and migration-source events and puts the definition's flux descriptors on the
 * outpost migration flux, and Release undoes both. Leaving the Outpost state cancels the action.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OutpostAction : StarSystemAction
{
    public int StartTurn { get; private set; }

    public int EndTurn { get; private set; }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public OutpostActionDefinition OutpostActionDefinition
    {
        get
        {
            return this.Definition as OutpostActionDefinition;
        }
    }

    public OutpostAction(ulong entityActionID, OutpostActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected OutpostAction()
        : base()
    {
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The two turns are stored as attributes; the binary Serialize and Deserialize overrides
        // only delegate to the base. Each call's result is assigned back to its property.
        StartTurn = serializer.SerializeAttribute<int>("StartTurn", StartTurn);
        EndTurn = serializer.SerializeAttribute<int>("EndTurn", EndTurn);
    }

    public override bool Load()
    {
        // When the base load fails, nothing is subscribed and false is returned.
        if (!base.Load())
        {
            return false;
        }
        Game.AssertNotNull(this.ColonizedStarSystem);
        this.ColonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
        this.ColonizedStarSystem.OnMigrationSourceChanged += this.ColonizedStarSystem_OnMigrationSourceChanged;
        // Descriptors go on the flux only if one exists now; a flux that appears later is handled
        // by the migration-source handler.
        if (this.ColonizedStarSystem.OutpostMigrationFlux != null)
        {
            this.AddDescriptorsOnMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
        }
        return true;
    }

    public override void Release()
    {
        if (this.ColonizedStarSystem != null)
        {
            // Descriptors are removed and handlers detached before the base release runs.
            if (this.ColonizedStarSystem.OutpostMigrationFlux != null)
            {
                this.RemoveDescriptorsFromMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
            }
            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.ColonizedStarSystem.OnMigrationSourceChanged -= this.ColonizedStarSystem_OnMigrationSourceChanged;
        }
        base.Release();
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        // Uses >=, so a turn past the end also terminates the action. Example: a start at turn 10
        // with duration 3 gives EndTurn 13, and the action ends at the start of turn 13.
        if (endTurnService.Turn >= this.EndTurn)
        {
            this.TerminateAction();
        }
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        this.StartTurn = endTurnService.Turn;
        // The duration is looked up for the system's empire; a duration of 0 makes EndTurn equal
        // StartTurn, so the first ClientBeginTurn that sees the same or a later turn ends the
        // action.
        this.EndTurn = endTurnService.Turn + this.OutpostActionDefinition.GetDuration(this.ColonizedStarSystem.Empire);
        IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        if (eventService != null)
        {
            // The event reports the first colonized planet, so this expects at least one; it is
            // skipped when no event service is registered.
            eventService.Notify(new EventOutpostActionStarted(this.ColonizedStarSystem.Empire, this.ColonizedStarSystem, this.ColonizedStarSystem.PlanetsColonized[0], this.OutpostActionDefinition));
        }
    }

    private void AddDescriptorsOnMigrationFlux(OutpostMigrationFlux flux)
    {
        if (this.OutpostActionDefinition.MigrationFluxSimulationDescriptors != null)
        {
            for (int i = 0; i < this.OutpostActionDefinition.MigrationFluxSimulationDescriptors.Length; i++)
            {
                SimulationDescriptor simulationDescriptor = this.OutpostActionDefinition.MigrationFluxSimulationDescriptors[i];
                // Each flux descriptor must be non-serializable; they are added again on every
                // Load.
                Game.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable.", new object[]
                {
                    simulationDescriptor.Name
                });
                flux.AddDescriptor(simulationDescriptor, false);
            }
            flux.Refresh(false);
        }
    }

    private void RemoveDescriptorsFromMigrationFlux(OutpostMigrationFlux flux)
    {
        if (this.OutpostActionDefinition.MigrationFluxSimulationDescriptors != null)
        {
            for (int i = 0; i < this.OutpostActionDefinition.MigrationFluxSimulationDescriptors.Length; i++)
            {
                SimulationDescriptor simulationDescriptor = this.OutpostActionDefinition.MigrationFluxSimulationDescriptors[i];
                flux.RemoveDescriptor(simulationDescriptor);
            }
            flux.Refresh(false);
        }
    }

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // Any state other than Outpost cancels the action with CancelAction(false).
        if (this.ColonizedStarSystem.State != StarSystemState.Outpost)
        {
            this.CancelAction(false);
        }
    }

    private void ColonizedStarSystem_OnMigrationSourceChanged(object sender, OutpostMigrationSourceChangedEventArgs e)
    {
        // Re-applies the descriptors to whichever flux the system holds after the source change.
        if (this.ColonizedStarSystem.OutpostMigrationFlux != null)
        {
            this.AddDescriptorsOnMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
        }
    }
}
