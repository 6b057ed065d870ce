/*
 * Builds and drives the simulation side of an encounter arena. Ignite is a coroutine with a fixed
 * order. It copies the obstacles, initializes from the reference arena and builds one effect-area
 * entity for each effect area in the arena's additional entities. It then loads the battle
 * actions, post-initializes and sets ignited. The phase callbacks forward to the effect areas only
 * while ignited. PhaseEnd clears ignited once the arena's status leaves Unset. Dispose also
 * disposes the areas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Simulation;

public class BattleSimulationArena : BattleSimulationEntity
{
    #region Fields
    /// <summary>
    /// Gates the forwarding of phase callbacks. It is set at the end of Ignite and cleared in
    /// PhaseEnd.
    /// </summary>
    protected bool ignited;
    /// <summary>
    /// Effect areas created by this arena, disposed and cleared together with it.
    /// </summary>
    private List<BattleSimulationEntity> additionalEntities = new List<BattleSimulationEntity>();
    #endregion

    #region Constructors
    public BattleSimulationArena() : base()
    {
    }
    #endregion

    #region Properties
    public List<EncounterObstacleDefinition> Obstacles { get; private set; }
    #endregion

    #region Methods
    public IEnumerator Ignite(BattleSimulation simulation, EncounterArena referenceArena)
    {
        if (referenceArena == null)
        {
            throw new ArgumentNullException("referenceArena");
        }

        this.Obstacles = referenceArena.ArenaDefinition.Obstacles;

        this.Initialize(simulation, referenceArena);
        // The nested enumerator is handed to whatever drives this coroutine. Battle actions are
        // only loaded after this step.
        yield return this.BuildAdditionalSimulationEntities(simulation, referenceArena.AdditionalEntities);
        this.BattleActions = new List<BattleActionDefinition>();
        foreach (BattleActionDefinition action in referenceArena.GetBattleActions())
        {
            this.AddBattleAction(action);
        }
        this.PostInitialize();

        this.ignited = true;
    }

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < this.additionalEntities.Count; i++)
        {
            this.additionalEntities[i].PhaseStart(simulation);
        }
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        // The destruction update runs even when the arena is not ignited.
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            this.UpdateDestruction(simulation);
        }

        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < this.additionalEntities.Count; i++)
        {
            this.additionalEntities[i].PhaseUpdate(simulation);
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < this.additionalEntities.Count; i++)
        {
            this.additionalEntities[i].PhaseEnd(simulation);
        }

        // Once the arena has any status other than Unset, ignited is cleared and later phases no
        // longer reach the effect areas.
        if (this.Status != EncounterEntityStatus.Unset)
        {
            this.ignited = false;
        }
    }

    /// <summary>
    /// Base disposal runs before the effect areas are disposed. The disposed flag is only set on
    /// the disposing path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);

        if (disposing)
        {
            for (int i = 0; i < this.additionalEntities.Count; i++)
            {
                this.additionalEntities[i].Dispose();
            }

            this.additionalEntities.Clear();

            this.disposed = true;
        }
    }

    /// <summary>
    /// Only entries that are EncounterEffectArea produce simulation entities; all others are
    /// skipped.
    /// </summary>
    private IEnumerator BuildAdditionalSimulationEntities(BattleSimulation simulation, ReadOnlyCollection<EncounterEntity> entities)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            EncounterEffectArea additionalEffectArea = entities[i] as EncounterEffectArea;
            if (additionalEffectArea != null)
            {
                BattleSimulationEffectArea simulationArea = new BattleSimulationEffectArea();
                yield return simulationArea.Ignite(simulation, additionalEffectArea);
                this.additionalEntities.Add(simulationArea);
                this.AddChild(simulationArea);
                // Each area becomes a child of the arena and is also registered with the
                // simulation.
                simulation.Register(simulationArea);
            }
        }
        // The refresh runs once, after every area has been added.
        this.Refresh(false);
    }
    #endregion
}
