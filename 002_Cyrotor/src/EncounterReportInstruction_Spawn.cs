/*
 * Report instruction for an entity spawning into an encounter. It holds the arrival duration, the
 * deployment delays and durations, and whether the entity was already visible. Besides serializing
 * itself, it produces timed realization events for a director: Arrival, hull Deployment and
 * ModulesDeployment. Each event is added only when the director reports interest in that event
 * name. Event times are absolute: the instruction's start time plus the arrival duration, plus the
 * relevant delay for the deployment events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class EncounterReportInstruction_Spawn : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_Spawn()
    {
    }
    /// <summary>
    /// Durations here are relative. Arrival counts from startTime, and the hull and module delays
    /// count from the arrival moment, because GetRealizationEvents adds them to StartTime plus
    /// ArrivalDuration.
    /// </summary>
    public EncounterReportInstruction_Spawn(double startTime, IEncounterEntity entity, double arrivalDuration, double delayBeforeHullDeployment, double delayBeforeModuleDeployment, 
                                            double moduleDeploymentDuration, double delayBeforeSquadronDeployment, double squadronDeploymentDuration, bool alreadyVisible)
        : base(startTime, 0)
    {
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.ArrivalDuration = arrivalDuration;
        this.DelayBeforeHullDeployment = delayBeforeHullDeployment;
        this.DelayBeforeModuleDeployment = delayBeforeModuleDeployment;
        this.ModuleDeploymentDuration = moduleDeploymentDuration;
        this.DelayBeforeSquadronDeployment = delayBeforeSquadronDeployment;
        this.SquadronDeploymentDuration = squadronDeploymentDuration;
        this.AlreadyVisible = alreadyVisible;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_Spawn.defaultName; } }
    public double ArrivalDuration { get; private set; }
    public double DelayBeforeHullDeployment { get; private set; }
    public double DelayBeforeModuleDeployment { get; private set; }
    public double ModuleDeploymentDuration { get; private set; }
    public double DelayBeforeSquadronDeployment { get; private set; }
    public double SquadronDeploymentDuration { get; private set; }
    public bool AlreadyVisible { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "Spawn";
    /// <summary>
    /// These names are passed to the director's interest check and set as the names of the events
    /// created.
    /// </summary>
    private static Cyrotor.StaticString arrivalRealizationEventName = "Arrival";
    private static Cyrotor.StaticString hullDeploymentRealizationEventName = "Deployment";
    private static Cyrotor.StaticString modulesDeploymentRealizationEventName = "ModulesDeployment";

    // METHODS
    public override void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
    {
        // The base events go into the list first, and this instruction's events are appended to
        // the same list after them.
        base.GetRealizationEvents(director, entityRepository, ref eventsListToFill);
        IGalaxyEncounterEntity globalGalaxyEntity = null;
        // Every event carries the entity found for the GUID; the lookup's boolean result is not
        // used.
        entityRepository.TryGetValue(this.EntityEncounterGUID, out globalGalaxyEntity);
        // Example: StartTime 10 and ArrivalDuration 2.5 give an arrival at 12.5. With
        // DelayBeforeHullDeployment 1 the hull event falls at 13.5, and with
        // DelayBeforeModuleDeployment 3 the module event falls at 15.5.
        double absoluteArrivalTime = this.StartTime + this.ArrivalDuration;
        if (director.IsEventInterestingForDirector(EncounterReportInstruction_Spawn.arrivalRealizationEventName))
        { 
            // An entity that is already visible gets its arrival event at time 0 instead of the
            // computed arrival time.
            if (this.AlreadyVisible)
            {
                eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_Spawn.arrivalRealizationEventName, globalGalaxyEntity, 0, 0U));
            }
            else
            {
                eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_Spawn.arrivalRealizationEventName, globalGalaxyEntity, absoluteArrivalTime, 0U));
            }
        }
        if (director.IsEventInterestingForDirector(EncounterReportInstruction_Spawn.hullDeploymentRealizationEventName))
        {
            // The hull deployment time does not depend on AlreadyVisible; it is the computed
            // arrival time plus the hull delay in both cases.
            eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_Spawn.hullDeploymentRealizationEventName, globalGalaxyEntity, absoluteArrivalTime + this.DelayBeforeHullDeployment, 0U));
        }
        if (director.IsEventInterestingForDirector(EncounterReportInstruction_Spawn.modulesDeploymentRealizationEventName))
        {
            eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_Spawn.modulesDeploymentRealizationEventName, globalGalaxyEntity, absoluteArrivalTime + this.DelayBeforeModuleDeployment, 0U));
        }
    }
    
    public override void Pack(BinaryWriter writer)
    {
        // Seven values follow the base data in a fixed order, and Unpack reads them back with the
        // same types in the same order.
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        writer.Write(this.ArrivalDuration);
        writer.Write(this.DelayBeforeHullDeployment);
        writer.Write(this.DelayBeforeModuleDeployment);
        writer.Write(this.ModuleDeploymentDuration);
        writer.Write(this.DelayBeforeSquadronDeployment);
        writer.Write(this.SquadronDeploymentDuration);
        writer.Write(this.AlreadyVisible);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ArrivalDuration = reader.ReadDouble();
        this.DelayBeforeHullDeployment = reader.ReadDouble();
        this.DelayBeforeModuleDeployment = reader.ReadDouble();
        this.ModuleDeploymentDuration = reader.ReadDouble();
        this.DelayBeforeSquadronDeployment = reader.ReadDouble();
        this.SquadronDeploymentDuration = reader.ReadDouble();
        this.AlreadyVisible = reader.ReadBoolean();
    }

    protected override string DisplayInformation(string offset)
    {
        // The value labelled at is ArrivalDuration, a relative duration, not the absolute arrival
        // time.
        return string.Format("{0}: target={1} at={2:000.00} alreadyVisible={3}", new object[] { base.DisplayInformation(offset), this.EntityEncounterGUID, this.ArrivalDuration, this.AlreadyVisible });
    }
}
