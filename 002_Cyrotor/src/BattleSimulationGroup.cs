/*
 * Builds a battle-simulation group from an encounter group and drives its flotillas through each
 * battle phase. Ignite is a coroutine that creates one child flotilla for each active reference
 * flotilla. Until Ignite finishes, PhaseStart, PhaseUpdate and PhaseEnd return at once. Phase
 * descriptors are added at phase start and removed at phase end. Play-status modifiers are
 * switched on and off per phase for this group, for other groups and for the flotillas, and are
 * tracked in a list so each group applies a given modifier once. Flotilla status events roll up
 * into the group's own status and destruction.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleSimulationGroup : BattleSimulationEntity
{
  /// <summary>
  /// Set as the last step of Ignite and cleared in PhaseUpdate once the group is fully destroyed;
  /// while it is false, every phase method does nothing.
  /// </summary>
  private bool ignited;
  /// <summary>
  /// Holds the modifiers applied to this group, including ones pushed here by other groups; the
  /// Contains and Remove checks below rely on it to keep activation and deactivation from
  /// repeating.
  /// </summary>
  private List<EncounterPlayStatusModifierDefinition> activePlayStatusModifiers = new List<EncounterPlayStatusModifierDefinition>();

  public BattleSimulationGroup()
  {
    // Stays null until Ignite builds the array, so the methods that loop over Flotillas need
    // Ignite to have run; Dispose checks for null.
    Flotillas = null;
  }

  public BattleSimulationFlotilla[] Flotillas
  {
    get;
    private set;
  }

  public EncounterGroupRole Role
  {
    get;
    private set;
  }

  public EncounterPlayDefinition PlayDefinition
  {
    get;
    private set;
  }

  public EncounterPlayStatusTags PlayStatus
  {
    get;
    private set;
  }

  /// <summary>
  /// Hands out the Flotillas array itself, which is null before Ignite.
  /// </summary>
  public override IEnumerable<IEncounterEntity> SubEntities
  {
    get { return Flotillas; }
  }

  /// <summary>
  /// Set in PhaseStart of phase 0 from the fighter squadron count; the setter is public.
  /// </summary>
  public int FightersWithOffensiveStanceRemainingCount
  {
    get;
    set;
  }

  public int FightersWithDefensiveStanceRemainingCount
  {
    get;
    set;
  }
  
  /// <summary>
  /// The flotillas are built in two passes, first counting the active ones and then filling the
  /// array. For example, 4 reference flotillas with 1 inactive give an array of 3, with
  /// flotillaIndex tracking the slot apart from index.
  /// </summary>
  public IEnumerator Ignite(BattleSimulation simulation, EncounterGroup referenceGroup)
  {
    if (referenceGroup == null)
    {
      throw new ArgumentNullException("referenceGroup");
    }

    this.Initialize(simulation, referenceGroup);

    this.Role = referenceGroup.Role;
    this.PlayDefinition = referenceGroup.PlayDefinition;
    this.PlayStatus = referenceGroup.PlayStatus;

    this.BattleActions = new List<BattleActionDefinition>();
    List<BattleActionDefinition> battleActions = new List<BattleActionDefinition>(referenceGroup.GetBattleActions());
    foreach (BattleActionDefinition battleAction in battleActions)
    {
      this.AddBattleAction(battleAction);
    }

    int flotillasCount = 0;
    for (int index = 0; index < referenceGroup.Flotillas.Length; index++)
    {
      if (referenceGroup.Flotillas[index].IsActiveInEncounter == false)
      {
        continue;
      }

      flotillasCount++;
    }

    this.Flotillas = new BattleSimulationFlotilla[flotillasCount];
    int flotillaIndex = 0;
    for (int index = 0; index < referenceGroup.Flotillas.Length; index++)
    {
      if (referenceGroup.Flotillas[index].IsActiveInEncounter == false)
      {
        continue;
      }

      this.Flotillas[flotillaIndex] = new BattleSimulationFlotilla();
      // Yields the flotilla's own Ignite enumerator so it runs before the group goes on. The
      // handlers are attached only afterwards, so status changes raised during that Ignite do not
      // reach this group.
      yield return this.Flotillas[flotillaIndex].Ignite(simulation, referenceGroup.Flotillas[index], this);
      this.Flotillas[flotillaIndex].StatusChanged += BattleSimulationFlotilla_StatusChanged;
      this.Flotillas[flotillaIndex].DestructionComplete += BattleSimulationFlotilla_DestructionComplete;

      simulation.Register(this.Flotillas[flotillaIndex]);
      this.AddChild(this.Flotillas[flotillaIndex]);
      flotillaIndex++;
      // Yields once per flotilla so the setup is spread over several steps.
      yield return null;
    }

    // Refresh and PostInitialize run after all children are registered and added, and only then
    // does ignited open the phase methods.
    this.Refresh(false);

    this.PostInitialize();

    this.ignited = true;
    yield break;
  }

  /// <summary>
  /// Lazily yields every ship of every flotilla in array order, without checking ship or flotilla
  /// status.
  /// </summary>
  public IEnumerable<BattleSimulationShip> GetActiveShips()
  {
    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      BattleSimulationFlotilla flotilla = this.Flotillas[index];
      for (int shipIndex = 0; shipIndex < flotilla.Ships.Length; shipIndex++)
      {
        yield return flotilla.Ships[shipIndex];
      }
    }
  }

  public override void PhaseStart(BattleSimulation simulation)
  {
    if (ignited == false)
    {
      return;
    }

    // The same phase definition's descriptors are removed in PhaseEnd, so CurrentPhaseDefinition
    // has to be the same phase at both calls.
    List<SimulationDescriptor> simulationDescriptors = new List<SimulationDescriptor>(simulation.CurrentPhaseDefinition.GetDescriptors());
    for (int index = 0; index < simulationDescriptors.Count; index++)
    {
            this.AddDescriptor(simulationDescriptors[index], false);
    }

    // The fighter split is made only at the first phase. For example, 5 fighter squadrons with a
    // ratio of 0.5 give Mathf.RoundToInt(2.5) = 2 offensive, because halves round to even, which
    // leaves 3 defensive.
    if (simulation.CurrentPhaseIndex == 0)
    {
      int squadronsCount = this.GetSquadronsCountFromType(SquadronModuleDefinition.SquadronType.Fighter);
      this.FightersWithOffensiveStanceRemainingCount = Mathf.RoundToInt(squadronsCount * this.GetPropertyValue(SimulationProperties.EncounterGroup.FightersWithOffensiveStanceRatio));
      this.FightersWithDefensiveStanceRemainingCount = squadronsCount - this.FightersWithOffensiveStanceRemainingCount;
    }

    // The group is refreshed after the phase descriptors are added and before the flotillas start
    // the phase.
    this.Refresh(false);

    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      this.Flotillas[index].PhaseStart(simulation);
    }
  }

  public override void PhaseUpdate(BattleSimulation simulation)
  {
    if (ignited == false)
    {
      return;
    }

    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      this.Flotillas[index].PhaseUpdate(simulation);
    }

    // Runs after the children update. Once the group is fully destroyed, later phase calls return
    // at once, including this phase's PhaseEnd, so its descriptor removal is skipped.
    if (this.HasBeenFullyDestroyed)
    {
      this.ignited = false;
    }
  }

  public override void PhaseEnd(BattleSimulation simulation)
  {
    if (ignited == false)
    {
      return;
    }

    // Flotillas end the phase before the group drops its phase descriptors, which is the reverse
    // of the order in PhaseStart.
    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      this.Flotillas[index].PhaseEnd(simulation);
    }

    List<SimulationDescriptor> simulationDescriptors = new List<SimulationDescriptor>(simulation.CurrentPhaseDefinition.GetDescriptors());
    for (int i = 0; i < simulationDescriptors.Count; i++)
    {
      this.RemoveDescriptor(simulationDescriptors[i]);
    }

    this.Refresh(false);
  }

  /// <summary>
  /// Returns the longest time among the flotillas due to spawn in the next phase: order of
  /// appearance times delayBetweenFlotillas, plus the flotilla's own spawn time. For example, with
  /// a delay of 1.5, order 0 taking 3 and order 2 taking 2 give max(3, 3+2) = 5. If no flotilla
  /// qualifies, the result is 0.
  /// </summary>
  public double GetSpawningDuration(BattleSimulation simulation, double delayBetweenFlotillas, BattleSimulation.ShipSpawnParameters shipSpawnParameters)
  {
    double spawningDuration = 0f;

    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      if (this.Flotillas[index].Status == EncounterEntityStatus.Inactive)
      {
        continue;
      }

      // Only flotillas whose SpawnPhaseIndex is the phase after the current one are counted.
      if (this.Flotillas[index].SpawnPhaseIndex != simulation.CurrentPhaseIndex + 1)
      {
        continue;
      }

      double arrivalDelay = this.Flotillas[index].OrderOfAppearance * delayBetweenFlotillas;
      double duration = this.Flotillas[index].GetSpawningDuration(shipSpawnParameters);

      duration += arrivalDelay;
      if (duration > spawningDuration)
      {
        spawningDuration = duration;
      }
    }

    return spawningDuration;
  }

  public void SpawnFlotillas(BattleSimulation simulation, double arrivalDelay, double delayBetweenFlotillas, BattleSimulation.ShipSpawnParameters shipSpawnParameters, double spawnEndTime)
  {
    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      if (this.Flotillas[index].Status == EncounterEntityStatus.Inactive)
      {
        continue;
      }

      if (this.Flotillas[index].SpawnPhaseIndex != simulation.CurrentPhaseIndex + 1)
      {
        continue;
      }

      // Uses the same stagger as GetSpawningDuration, offset by the group-wide arrivalDelay. For
      // example, order 1, a delay of 2 and arrivalDelay 0.5 give 2.5.
      double flotillaArrivalDelay = this.Flotillas[index].OrderOfAppearance * delayBetweenFlotillas + arrivalDelay;
      // Defender ships are spawned hidden, and their spawn instruction keeps a destruction start
      // time of 0. Other roles get the flotilla delay plus ShipArrivalDuration, so 2.5 + 1 = 3.5
      // in the example above.
      bool hideShips = (this.Role == EncounterGroupRole.Defender);

      double destructionStartTime = 0f;
      if (hideShips == false)
      {
        destructionStartTime = flotillaArrivalDelay + shipSpawnParameters.ShipArrivalDuration;
      }

      // The spawn instruction is recorded at the current time, before the flotilla spawns its
      // ships.
      EncounterReportInstruction_FlotillaSpawn flotillaSpawnInstruction = new EncounterReportInstruction_FlotillaSpawn(simulation.CurrentTime, this.Flotillas[index], destructionStartTime);
      simulation.AddInstruction(flotillaSpawnInstruction);
      this.Flotillas[index].SpawnShips(simulation, flotillaArrivalDelay, shipSpawnParameters, spawnEndTime, hideShips);
    }
  }

  /// <summary>
  /// Does nothing without a PlayDefinition. It takes the modifiers for the current PlayStatus that
  /// start at phaseIndex. SameGroup applies a modifier here and OtherGroups applies it to every
  /// other group; a modifier carrying both flags does both. The flotillas are handled afterwards,
  /// then this group is refreshed.
  /// </summary>
  public void ActivatePlayStatusModifierForPhase(BattleSimulation simulation, int phaseIndex)
  {
    if (this.PlayDefinition != null)
    {
      List<EncounterPlayStatusModifierDefinition> playModifiers = new List<EncounterPlayStatusModifierDefinition>(this.PlayDefinition.GetModifiersByStatus(this.PlayStatus));
      for (int index = 0; index < playModifiers.Count; index++)
      {
        if (playModifiers[index].MustBeStartedAtPhase(phaseIndex) == false)
        {
          continue;
        }

        if ((playModifiers[index].ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup)
        {
          this.ActivatePlayStatusModifier(simulation, playModifiers[index]);
        }

        if ((playModifiers[index].ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
        {
          for (int i = 0; i < simulation.Groups.Length; ++i)
          {
            if (simulation.Groups[i] == this)
            {
              continue;
            }

            simulation.Groups[i].ActivatePlayStatusModifier(simulation, playModifiers[index]);
          }
        }
      }

      for (int index = 0; index < this.Flotillas.Length; index++)
      {
        this.Flotillas[index].ActivatePlayStatusModifierForPhase(simulation, phaseIndex, this.PlayStatus);
      }

      this.Refresh(false);
    }
  }

  public void DeactivatePlayStatusModifierAfterPhase(BattleSimulation simulation, int phaseIndex)
  {
    // Walks the list backwards because DeactivatePlayStatusModifier removes the current entry from
    // it; a forward walk would skip the entry that slides into the freed slot.
    for (int index = this.activePlayStatusModifiers.Count - 1; index >= 0; --index)
    {
      EncounterPlayStatusModifierDefinition playModifier = this.activePlayStatusModifiers[index];
      if (playModifier.MustBeEndedAfterPhase(phaseIndex) == true)
      {
        // Every modifier in the list is applied to this group, whichever group pushed it here.
        this.DeactivatePlayStatusModifier(simulation, playModifier);

        // Other groups skip the removal when the modifier is not in their list, so no second
        // Remove instruction is recorded for them.
        if ((playModifier.ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
        {
          for (int i = 0; i < simulation.Groups.Length; ++i)
          {
            if (simulation.Groups[i] == this)
            {
              continue;
            }

            simulation.Groups[i].DeactivatePlayStatusModifier(simulation, playModifier);
          }
        }
      }
    }

    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      Flotillas[index].DeactivatePlayStatusModifierAfterPhase(simulation, phaseIndex);
    }

    this.Refresh(false);
  }

  /// <summary>
  /// Records the destruction at the container's last instruction start time and stores that time as
  /// the destruction start before setting the Destroyed status.
  /// </summary>
  protected override void Destroy(IEncounterReportInstructionsContainer instructionsContainer)
  {
    EncounterReportInstruction destroyInstruction = new EncounterReportInstruction_Destruction(instructionsContainer.LastInstructionStartTime, this, this.DestructionDuration);
    instructionsContainer.AddInstruction(destroyInstruction);

    this.destructionStartTime = instructionsContainer.LastInstructionStartTime;
    this.SetStatus(EncounterEntityStatus.Destroyed, destroyInstruction, true);
  }

  /// <summary>
  /// Left empty for the group; group destruction is completed through the flotillas'
  /// DestructionComplete events.
  /// </summary>
  protected override void UpdateDestruction(BattleSimulation simulation)
  {
  }

  /// <summary>
  /// Handlers are detached before each flotilla is disposed, and the slots are cleared. The
  /// disposed flag is set only on the disposing path.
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
      this.PlayDefinition = null;

      this.activePlayStatusModifiers.Clear();

      if (this.Flotillas != null)
      {
        for (int index = 0; index < this.Flotillas.Length; index++)
        {
          this.Flotillas[index].StatusChanged -= BattleSimulationFlotilla_StatusChanged;
          this.Flotillas[index].DestructionComplete -= BattleSimulationFlotilla_DestructionComplete;

          this.Flotillas[index].Dispose();
          this.Flotillas[index] = null;
        }

        this.Flotillas = null;
      }

      this.disposed = true;
    }
  }

  /// <summary>
  /// The Contains guard keeps a modifier pushed by several groups from being applied twice. The
  /// descriptors are added against the Add instruction, and the battle actions are registered
  /// through the simulation, not added to this entity.
  /// </summary>
  private void ActivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
  {
    if (this.activePlayStatusModifiers.Contains(playModifier))
    {
      return;
    }

    this.activePlayStatusModifiers.Add(playModifier);

    EncounterReportInstruction_PlayStatusModifier playInstruction = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Add);
    simulation.AddInstruction(playInstruction);

    List<SimulationDescriptor> playModifierDescriptors = new List<SimulationDescriptor>(playModifier.GetDescriptors());
    for (int descriptorIndex = 0; descriptorIndex < playModifierDescriptors.Count; descriptorIndex++)
    {
      this.AddDescriptor(playModifierDescriptors[descriptorIndex], playInstruction);
    }

    List<BattleActionDefinition> playModifierBattleActions = new List<BattleActionDefinition>(playModifier.GetBattleActions());
    for (int index = 0; index < playModifierBattleActions.Count; index++)
    {
      simulation.RegisterBattleActionForEntity(this, playModifierBattleActions[index]);
    }
  }

  private void DeactivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
  {
    // Remove returns false for a modifier that is not active, and then nothing is recorded or
    // undone.
    if (this.activePlayStatusModifiers.Remove(playModifier) == false)
    {
      return;
    }

    EncounterReportInstruction_PlayStatusModifier playInstruction = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Remove);
    simulation.AddInstruction(playInstruction);

    List<SimulationDescriptor> playModifierDescriptors = new List<SimulationDescriptor>(playModifier.GetDescriptors());
    for (int descriptorIndex = 0; descriptorIndex < playModifierDescriptors.Count; descriptorIndex++)
    {
      this.RemoveDescriptor(playModifierDescriptors[descriptorIndex], playInstruction);
    }

    List<BattleActionDefinition> playModifierBattleActions = new List<BattleActionDefinition>(playModifier.GetBattleActions());
    for (int index = 0; index < playModifierBattleActions.Count; index++)
    {
      simulation.UnregisterBattleActionForEntity(this, playModifierBattleActions[index]);
    }
  }

  /// <summary>
  /// Counts squadron modules of the given type in every section of every ship in all flotillas; the
  /// as cast skips modules that are not squadrons.
  /// </summary>
  private int GetSquadronsCountFromType(SquadronModuleDefinition.SquadronType type)
  {
    int squadronsCount = 0;
    for (int flotillaIndex = 0; flotillaIndex < this.Flotillas.Length; flotillaIndex++)
    {
      BattleSimulationFlotilla flotilla = this.Flotillas[flotillaIndex];
      for (int shipIndex = 0; shipIndex < flotilla.Ships.Length; shipIndex++)
      {
        BattleSimulationShip ship = flotilla.Ships[shipIndex];
        for (int shipSectionIndex = 0; shipSectionIndex < ship.Sections.Length; shipSectionIndex++)
        {
          BattleSimulationShipSection shipSection = ship.Sections[shipSectionIndex];
          for (int moduleIndex = 0; moduleIndex < shipSection.Modules.Length; moduleIndex++)
          {
            BattleSimulationModule_Squadron module = shipSection.Modules[moduleIndex] as BattleSimulationModule_Squadron;
            if (module == null)
            {
              continue;
            }

            if (module.SquadronModuleDefinition.Type == type)
            {
              squadronsCount++;
            }
          }
        }
      }
    }

    return squadronsCount;
  }

  /// <summary>
  /// The group takes the lowest status by enum order, starting from Destroyed, over all flotillas
  /// including inactive ones. When every flotilla is Destroyed, or there are no flotillas, the
  /// group goes through Destroy; otherwise it copies that lowest status.
  /// </summary>
  private void BattleSimulationFlotilla_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    EncounterEntityStatus status = EncounterEntityStatus.Destroyed;
    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      if (this.Flotillas[index].Status < status)
      {
        status = this.Flotillas[index].Status;
      }
    }

    if (status == EncounterEntityStatus.Destroyed)
    {
      this.Destroy(args.InstructionsContainer);
    }
    else
    {
      this.SetStatus(status, args.InstructionsContainer, args.RaisedEvent);
    }
  }

  /// <summary>
  /// Destruction completes when every flotilla that is not Inactive has been fully destroyed; the
  /// loop stops at the first one still standing.
  /// </summary>
  private void BattleSimulationFlotilla_DestructionComplete(object sender, BattleSimulationEntityDestructionCompleteEventArgs args)
  {
    bool anyFlotillaNotDestroyed = false;

    for (int index = 0; index < this.Flotillas.Length; index++)
    {
      if (this.Flotillas[index].Status == EncounterEntityStatus.Inactive)
      {
        continue;
      }

      if (this.Flotillas[index].HasBeenFullyDestroyed == false)
      {
        anyFlotillaNotDestroyed = true;
        break;
      }
    }

    if (anyFlotillaNotDestroyed == false)
    {
      this.OnDestructionComplete(args.InstructionsContainer);
    }
  }
}
