/*
 * Simulates a circular area that raises events as entities cross its edge. Ignite copies the
 * radius, entity filter, position and battle actions from the reference area. On each update,
 * every group's sub-entities that pass the filter are checked. An EnterArea or ExitArea event is
 * raised when an entity's inside or outside state changes. insideEntities remembers who is
 * currently inside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleSimulationEffectArea : BattleSimulationEntity
{
    #region Fields
    protected bool ignited;
    /// <summary>
    /// The squared radius is cached so the containment test needs no square root.
    /// </summary>
    private float sqrRadius;
    /// <summary>
    /// Entities known to be inside the area. It decides whether an entity's position triggers
    /// EnterArea or ExitArea.
    /// </summary>
    private List<IBattleSimulationEntity> insideEntities = new List<IBattleSimulationEntity>();
    #endregion

    #region Constructors
    public BattleSimulationEffectArea()
        : base()
    {
    }
    #endregion

    #region Properties
    public float Radius { get; private set; }

    public EncounterEntityFilterDefinition EntityFilter { get; private set; }
    #endregion

    #region Methods
    /// <summary>
    /// Contains no yield before its end, so it completes on the first MoveNext.
    /// </summary>
    public virtual IEnumerator Ignite(BattleSimulation simulation, EncounterEffectArea referenceEffectArea)
    {
        if (referenceEffectArea == null)
        {
            throw new ArgumentNullException("referenceEffectArea");
        }

        this.Initialize(simulation, referenceEffectArea);
        this.Radius = referenceEffectArea.Radius;
        this.sqrRadius = this.Radius * this.Radius;
        this.EntityFilter = referenceEffectArea.EntityFilter;
        this.Position = referenceEffectArea.Position;
        this.BattleActions = new List<BattleActionDefinition>();
        foreach (BattleActionDefinition action in referenceEffectArea.BattleActionProvider.GetBattleActions())
        {
            this.AddBattleAction(action);
        }
        this.PostInitialize();

        this.ignited = true;
        yield break;
    }

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }
    }

    /// <summary>
    /// The destruction update runs even when the area is not ignited.
    /// </summary>
    public override void PhaseUpdate(BattleSimulation simulation)
    {
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            this.UpdateDestruction(simulation);
        }

        if (this.ignited == false)
        {
            return;
        }

        // This does sanitize the list of entities inside the area.
        for (int groupIndex = 0; groupIndex < simulation.Groups.Length; groupIndex++)
        {
            BattleSimulationGroup group = simulation.Groups[groupIndex];
            foreach (IBattleSimulationEntity entity in group.GetFilteredSubEntities(group.SubEntities, this.EntityFilter, this))
            {
                // An entity not yet tracked raises EnterArea only once it is inside. A tracked
                // entity raises ExitArea only once it is outside. Each crossing therefore raises
                // one event.
                if (!this.insideEntities.Contains(entity))
                {
                    if (this.IsPositionInArea(entity.Position))
                    {
                        simulation.RaiseBattleSimulationEvent(EncounterEventType.EnterArea, this, entity);
                        this.insideEntities.Add(entity);
                    }
                }
                else if (this.IsPositionInArea(entity.Position) == false)
                {
                    simulation.RaiseBattleSimulationEvent(EncounterEventType.ExitArea, this, entity);
                    this.insideEntities.Remove(entity);
                }
            }
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);

        if (disposing)
        {
            this.insideEntities.Clear();
            this.disposed = true;
        }
    }

    /// <summary>
    /// Uses horizontal distance only, with y dropped. With radius 5, an offset of (3, 10, 4) gives
    /// 9 + 16 = 25, which is no more than 25, so the position counts as inside; the boundary is
    /// inclusive.
    /// </summary>
    private bool IsPositionInArea(Vector3 position)
    {
        Vector3 diff = this.Position - position;
        diff = new Vector3(diff.x, 0, diff.z);
        var sqrMagnitude = diff.sqrMagnitude;
        return sqrMagnitude <= this.sqrRadius;
    }
    #endregion
}
