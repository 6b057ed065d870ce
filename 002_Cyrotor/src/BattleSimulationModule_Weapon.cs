/*
 * Drives one ship weapon through a timed cycle of Ready, Preparation, Shooting and Recovering in
 * the battle simulation, picking a target, launching a salvo and tracking it until it dies. Ignite
 * stores the definitions and must run first; PhaseStart builds the flotilla target holders once
 * and recomputes their ranges each phase. PhaseUpdate advances live salvos, steps the status
 * machine and, when Ready, picks a target from the flotilla holders or, for flack weapons, from
 * every simulation target, scoring candidates into the shared validTargets list. The chosen attack
 * waits in currentTargetData until shooting starts, and each salvo stays in activeSalvos until it
 * stops being alive.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Cyrotor.Unity.Simulation;

public class BattleSimulationModule_Weapon : BattleSimulationModule
{
    #region Types

    /// <summary>
    /// Statuses advance in the order Ready, Preparation, Shooting, Recovering and back to Ready.
    /// CanAttack only passes in Ready. Preparation, Shooting and Recovering each end at
    /// CurrentStatusEndTime, while Ready uses -1.
    /// </summary>
    public enum WeaponStatus
    {
        Ready,
        Preparation,
        Shooting,
        Recovering,
    }

    /// <summary>
    /// Snapshot of the attack chosen in StartShootingPreparation, kept in currentTargetData until
    /// StartShooting consumes it. ActionId ties the preparation event, the report instructions and
    /// the launch events of one attack together.
    /// </summary>
    public struct ShootingData
    {
        public uint ActionId;
        public IBattleSimulationTarget Target;
        /// <summary>
        /// Entity returned by target.GetEntityToTargetAtTime for the hit time; StartShooting passes
        /// it to the salvo as its sub-target.
        /// </summary>
        public IBattleSimulationEntity EstimatedSubTarget;
        public Vector3 EstimatedPosition;
        public double HitTime;
        public EncounterTargetingRangeDefinition Range;

        /// <summary>
        /// Line of sight index from the slot definition; -1 means none, and PhaseUpdate never
        /// starts a preparation with -1.
        /// </summary>
        public int LineOfSightIndex;

        public ShootingData(uint actionId, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget, Vector3 targetEstimatedPosition, double targetHitTime, EncounterTargetingRangeDefinition range, int lineOfSightIndex)
        {
            this.Target = target;
            this.EstimatedSubTarget = estimatedSubTarget;
            this.EstimatedPosition = targetEstimatedPosition;
            this.HitTime = targetHitTime;
            this.Range = range;
            this.LineOfSightIndex = lineOfSightIndex;
            this.ActionId = actionId;
        }

        /// <summary>
        /// Checks only that the target exists and is alive; the group and weapon-definition checks
        /// of the module's IsTargetValid are not repeated here.
        /// </summary>
        public bool IsTargetValid
        {
            get 
            { 
                return Target != null && Target.Status == EncounterEntityStatus.Alive;
            }
        }
    }

    /// <summary>
    /// One scored candidate collected by GetBestTarget into validTargets; sorting puts the chosen
    /// one at index 0.
    /// </summary>
    public struct TargetData : IComparable<TargetData>
    {
        public IBattleSimulationTarget Target;
        /// <summary>
        /// Range penalty that has already been applied to Score as a factor of (1 - Penalty).
        /// </summary>
        public float Penalty;
        public Vector3 TargetPredictedPosition;
        public double HitEstimatedTime;
        public float Score;
        public EncounterTargetingRangeDefinition Range;

        public int WeaponLineOfSightIndex;

        public TargetData(IBattleSimulationTarget target, double hitEstimatedTime, Vector3 targetPredictedPosition, float penalty, float score, EncounterTargetingRangeDefinition range, int weaponLineOfSightIndex)
        {
            this.Target = target;
            this.HitEstimatedTime = hitEstimatedTime;
            this.Penalty = penalty;
            this.TargetPredictedPosition = targetPredictedPosition;
            this.Score = score;
            this.Range = range;
            this.WeaponLineOfSightIndex = weaponLineOfSightIndex;
        }

        /// <summary>
        /// Orders by descending Score, then by ascending target GUID so equal scores sort
        /// deterministically. Example: scores 8 and 12 put the 12 first; two scores of 8 put the
        /// lower GUID first.
        /// </summary>
        public int CompareTo(TargetData other)
        {
            int result = other.Score.CompareTo(this.Score);
            if (result == 0)
            {
                result = this.Target.EncounterEntityGUID.CompareTo(other.Target.EncounterEntityGUID);
            }

            return result;
        }
    }

    /// <summary>
    /// Candidate built from a target holder before scoring. Every target of one holder shares the
    /// holder's hit time, current range and line of sight index, so these targets get no per-target
    /// line of sight or obstacle check.
    /// </summary>
    public struct PreComputedTargetData
    {
        public IBattleSimulationTarget Target;
        public double HitEstimatedTime;
        public EncounterTargetingRangeDefinition Range;

        public int WeaponLineOfSightIndex;

        public PreComputedTargetData(IBattleSimulationTarget target, double hitEstimatedTime, EncounterTargetingRangeDefinition range, int weaponLineOfSightIndex)
        {
            this.Target = target;
            this.HitEstimatedTime = hitEstimatedTime;
            this.Range = range;
            this.WeaponLineOfSightIndex = weaponLineOfSightIndex;
        }
    }

    /// <summary>
    /// Wraps a flotilla target holder with the range this weapon uses against it in the current
    /// phase. A null CurrentTargetingRangeDefinition makes CanAttackTargetsHolderAtTime reject the
    /// holder.
    /// </summary>
    public class TargetHolderData : IDisposable
    {
        private bool disposed = false;

        #region Constructors

        public TargetHolderData(ILocalizedBattleSimulationTargetHolder targetHolder)
        {
            this.TargetHolder = targetHolder;
            this.CurrentTargetingRangeDefinition = null;
        }

        #endregion

        #region Properties

        public ILocalizedBattleSimulationTargetHolder TargetHolder
        {
            get;
            private set;
        }

        /// <summary>
        /// Null until a range is computed; PhaseStart recomputes it at the start of each phase.
        /// </summary>
        public EncounterTargetingRangeDefinition CurrentTargetingRangeDefinition
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Repeated calls are ignored once disposed is set; the flag is only set on the disposing
        /// path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                this.TargetHolder = null;
                this.CurrentTargetingRangeDefinition = null;
                disposed = true;
            }
        }

        #endregion
    }

    #endregion

    #region Readonly and Static Fields

    /// <summary>
    /// Name looked up in the SimulationDescriptor database by the CriticalHitDescriptor property.
    /// </summary>
    private static readonly Cyrotor.StaticString CriticalHitDescriptorName = new Cyrotor.StaticString("CriticalHit");
    /// <summary>
    /// Status applied by Ignite before the base module ignites.
    /// </summary>
    private static WeaponStatus defaultStatus = WeaponStatus.Ready;
    /// <summary>
    /// Shared by all weapon modules and filled lazily by the CriticalHitDescriptor property.
    /// </summary>
    private static SimulationDescriptor criticalHitDescriptor = null;
    #endregion

    #region Fields

    /// <summary>
    /// Created at the end of Ignite. CanAttack passes it to the definition's attack prerequisites,
    /// so CanAttack needs Ignite to have completed.
    /// </summary>
    private Cyrotor.Unity.Framework.PrerequisiteContext attackPrerequisiteContext;

    /// <summary>
    /// Written by StartShootingPreparation and read by UpdatePreparation and StartShooting. It only
    /// describes the current attack while the status is Preparation or at the shooting step.
    /// </summary>
    private ShootingData currentTargetData;
    /// <summary>
    /// Makes sure the flotilla's holders are wrapped only on the first PhaseStart that finds a
    /// flotilla; later phases only recompute their ranges.
    /// </summary>
    private bool targetsHaveBeenInitialized;

    /// <summary>
    /// Scratch list reused by both GetBestTarget overloads. Each call clears it first and sorts it,
    /// so index 0 holds the chosen target.
    /// </summary>
    private List<TargetData> validTargets = new List<TargetData>();
    /// <summary>
    /// Scratch list of holder candidates, rebuilt in PhaseUpdate for the preferred holder and again
    /// for the alternative holders.
    /// </summary>
    private List<PreComputedTargetData> availableTargets = new List<PreComputedTargetData>();

    /// <summary>
    /// Salvos launched by this weapon that are still tracked; UpdateActiveSalvos removes each one
    /// once it is no longer alive.
    /// </summary>
    private List<BattleSimulationSalvo> activeSalvos = new List<BattleSimulationSalvo>();

    /// <summary>
    /// True picks targets through the flotilla target holders. Ignite sets it false for flack
    /// weapons, which scan every simulation target instead.
    /// </summary>
    private bool discreteTargetingBehaviour = true;

    /// <summary>
    /// Criterion holders passed to ComputeTargetScore. Ignite adds the ship design role when it is
    /// available; otherwise the list stays empty.
    /// </summary>
    private List<IWeaponTargetSortingCriterionHolder> targetingSortingCriterionMultipliers = new List<IWeaponTargetSortingCriterionHolder>();

    #endregion

    #region Constructors

    public BattleSimulationModule_Weapon ()
    {
        // Starts non-null so phase code and Dispose can iterate it even when no flotilla provides
        // holders.
        this.AlternativeTargetHolders = new List<TargetHolderData>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Looks the descriptor up in the database on first access. If the lookup fails, the field
    /// stays null and the lookup runs again on the next access; StartShooting then applies no
    /// critical hit descriptor.
    /// </summary>
    public static SimulationDescriptor CriticalHitDescriptor
    {
        get
        {
            if (BattleSimulationModule_Weapon.criticalHitDescriptor == null)
            {
                #region Get target the simulation descriptor used to add information on a critical hit.

                Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
                database.TryGetValue(CriticalHitDescriptorName, out BattleSimulationModule_Weapon.criticalHitDescriptor);

                #endregion
            }

            return BattleSimulationModule_Weapon.criticalHitDescriptor;
        }
    }

    /// <summary>
    /// Set by Ignite. Targeting, range and salvo code read it without a null check, so Ignite must
    /// run first.
    /// </summary>
    public WeaponModuleDefinition WeaponModuleDefinition
    {
        get;
        private set;
    }

    public SlotDefinition SlotDefinition
    {
        get;
        private set;
    }

    public WeaponStatus CurrentStatus
    {
        get;
        private set;
    }

    /// <summary>
    /// Simulation time at which the current status ends; -1 while Ready, where it is not read.
    /// </summary>
    public double CurrentStatusEndTime
    {
        get;
        private set;
    }

    /// <summary>
    /// Null when the flotilla has no preferred target; set once by PhaseStart.
    /// </summary>
    public TargetHolderData PreferredTargetHolder
    {
        get; private set;
    }

    public List<TargetHolderData> AlternativeTargetHolders
    {
        get; private set;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Definitions, criterion holders and the initial status are set before yielding to the base
    /// Ignite. The prerequisite context is built afterwards from SimulationObject and registered
    /// under the name Weapon.
    /// </summary>
    public override IEnumerator Ignite(BattleSimulation simulation, EncounterModule referenceModule, BattleSimulationShipSection simulationSection)
    {
        #region Store the weapon module definition for later use.

        // A module driven by any other definition type stops ignition with an exception.
        if (referenceModule.Module.Definition is WeaponModuleDefinition)
        {
            this.WeaponModuleDefinition = referenceModule.Module.Definition as WeaponModuleDefinition;
        }
        else
        {
            throw new Cyrotor.Diagnostics.Exception("The weapon module {0} is not driven by a WeaponModuleDefinition", referenceModule.Module.Name);
        }

        this.SlotDefinition = referenceModule.Module.Slot.Definition;
        Game.AssertNotNull(this.SlotDefinition);

        #endregion

        #region Store the targeting multipliers related to the parent in specific lists.
        // - we do not use an encounter referencer in this scope so we can't use the parent of this module
        // - the war referencer is not initialized properly so we can't rely on SimInfo for accessing war objects
        // - since this simulation module doesn't live in EncounterModule but live in BattleSimulationShipSection, the regular craft is
        //   to get the parain, but it gets problemtic since ship section are destroyed when the ship is destroyed, so the parent does not exist anylonger
        // - I don't have any better solution than stocking individually those parent references in the module

        EncounterShip ship = referenceModule.Parent.Parent as EncounterShip;

        // Ship's role
        if ((ship != null) && (ship.Ship != null) && (ship.Ship.ShipDesign != null))
        {
            // The role becomes a criterion holder for ComputeTargetScore; without a ship design no
            // holder is added.
            this.targetingSortingCriterionMultipliers.Add(ship.Ship.ShipDesign.Role);
        }

        #endregion

        #region Set other non-initiliazed fields

        // Flack weapons switch to scanning every simulation target in PhaseUpdate instead of using
        // the flotilla holders.
        if (this.WeaponModuleDefinition.Type == WeaponType.Flack)
        {
            this.discreteTargetingBehaviour = false;
        }

        #endregion

        // -1 marks that Ready has no end time.
        this.SetCurrentStatus(defaultStatus, -1);

        yield return base.Ignite(simulation, referenceModule, simulationSection);

        attackPrerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(this.SimulationObject);
        attackPrerequisiteContext.Register("Weapon", this.SimulationObject);
    }

    /// <summary>
    /// Targeting data is only prepared for discrete targeting on a section whose ship belongs to a
    /// flotilla. Flack weapons skip this block entirely.
    /// </summary>
    public override void PhaseStart(BattleSimulation simulation)
    {
        base.PhaseStart(simulation);

        #region Ensure that discrete targeting datas are up to date

        if (discreteTargetingBehaviour == true && this.section != null && this.section.Ship != null && this.section.Ship.Flotilla != null)
        {
            if (this.targetsHaveBeenInitialized == false)
            {
                if (this.section.Ship.Flotilla.PreferredTarget != null)
                {
                    this.PreferredTargetHolder = new TargetHolderData(this.section.Ship.Flotilla.PreferredTarget);
                }

                // Replaces the empty list from the constructor, sized to the flotilla's
                // alternatives; the holder order follows the flotilla's list.
                this.AlternativeTargetHolders = new List<TargetHolderData>(this.section.Ship.Flotilla.AlternativeTargets.Count);
                for (int i = 0; i < this.section.Ship.Flotilla.AlternativeTargets.Count; i++)
                {
                    this.AlternativeTargetHolders.Add(new TargetHolderData(this.section.Ship.Flotilla.AlternativeTargets[i]));
                }
                
                this.targetsHaveBeenInitialized = true;
            }

            // The preferred holder gets its range from the flotilla's per-phase table, and the
            // alternatives get theirs from the predicted distance at the phase midpoint. Example:
            // a phase from 20 to 30 uses time 25.
            this.ComputePreferredTargetHolderCurrentTargetingRange(this.section.Ship.Flotilla.AvailablePreferredTargetingRanges, simulation.CurrentPhaseIndex);
            this.ComputeAlternativeTargetHoldersCurrentTargetingRange(simulation.CurrentPhaseIndex, simulation.CurrentPhaseStartTime + (simulation.CurrentPhaseEndTime - simulation.CurrentPhaseStartTime) * 0.5);
        }

        #endregion
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        // Salvos advance before the base update and before the ignition and battle-phase checks,
        // so launched salvos keep resolving even when this weapon cannot act.
        this.UpdateActiveSalvos(simulation);
        base.PhaseUpdate(simulation);

        if (this.ignited == false)
        {
            return;
        }

        #region Check if the simulation is in battle phase.
        if (simulation.IsBattlePhase == false)
        {
            return;
        }
        #endregion

        // The three steps run in this order, and each can complete within the same update. A
        // finished preparation calls StartShooting. A zero shooting duration lets UpdateShooting
        // move on to Recovering at once. A zero cooldown lets UpdateRecovering return to Ready,
        // after which CanAttack may start a new preparation.
        this.UpdatePreparation(simulation);
        this.UpdateShooting(simulation);
        this.UpdateRecovering(simulation);

        if (this.CanAttack())
        {
            Vector3 targetPredictedPosition = Vector3.zero;

            EncounterTargetingRangeDefinition targetingRange = null;
            // The base preparation duration is scaled by a random factor between the min and max
            // factor properties. Example: duration 2 with factors 0.8 to 1.2 gives between 1.6 and
            // 2.4 before clamping.
            float preparationDuration = this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.PreparationDuration);
            preparationDuration *= simulation.RandomRange(
                this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.PreparationDurationFactorMin),
                this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.PreparationDurationFactorMax));

            // Make sure that preparation duration doesn't exceed battle time step
            // Setting a duration greater than battle time step would lead to abnormal spikes in beam damage.
            preparationDuration = simulation.ClampDurationAccordingToDeltaTime(preparationDuration);

            // The targeting calls below overwrite hitEstimatedTime; it starts at the shooting
            // start as a fallback.
            double shootingStartTime = simulation.CurrentTime + preparationDuration;
            double hitEstimatedTime = shootingStartTime;
            int weaponLineOfSightIndex = -1;

            IBattleSimulationTarget targetCandidate = null;
            if (discreteTargetingBehaviour == true)
            {
                #region Try to find the best target with the preferred target holder

                int preferredTargetLineOfSightIndex = -1;
                // Check if we've got a valid preferred target and that we're able to hit it in time
                if (PreferredTargetHolder != null && CanAttackTargetsHolderAtTime( PreferredTargetHolder, shootingStartTime, simulation.Obstacles, out hitEstimatedTime, out preferredTargetLineOfSightIndex))
                {
                    // Every target in the preferred holder becomes a candidate with the holder's
                    // shared hit time, range and line of sight.
                    this.availableTargets.Clear();
                    for (int i = 0; i < PreferredTargetHolder.TargetHolder.Targets.Count; ++i)
                    {
                        availableTargets.Add(new PreComputedTargetData(PreferredTargetHolder.TargetHolder.Targets[i], hitEstimatedTime, PreferredTargetHolder.CurrentTargetingRangeDefinition, preferredTargetLineOfSightIndex));
                    }
                    targetCandidate = this.GetBestTarget(availableTargets, out targetingRange, out hitEstimatedTime, out targetPredictedPosition, out weaponLineOfSightIndex);
                }

                #endregion

                // If no suitable target from preferred target holder
                if (targetCandidate == null)
                {
                    #region Try to find the best target with the list of alternative target holders

                    // Falls back to the alternatives only when the preferred holder could not be
                    // attacked or none of its targets passed validation. Holders that fail the
                    // range, line of sight or obstacle checks contribute no candidates.
                    this.availableTargets.Clear();
                    for (int i = 0; i < AlternativeTargetHolders.Count; ++i)
                    {
                        int alternativeTargetLineOfSightIndex = -1;
                        // hitEstimatedTime is overwritten for each holder, but each holder's value
                        // is stored in its candidates before the next iteration.
                        if (CanAttackTargetsHolderAtTime(AlternativeTargetHolders[i], shootingStartTime, simulation.Obstacles, out hitEstimatedTime, out alternativeTargetLineOfSightIndex))
                        {
                            for (int j = 0; j < AlternativeTargetHolders[i].TargetHolder.Targets.Count; ++j)
                            {
                                availableTargets.Add(new PreComputedTargetData(AlternativeTargetHolders[i].TargetHolder.Targets[j], hitEstimatedTime, AlternativeTargetHolders[i].CurrentTargetingRangeDefinition, alternativeTargetLineOfSightIndex));
                            }
                        }
                    }

                    targetCandidate = this.GetBestTarget(availableTargets, out targetingRange, out hitEstimatedTime, out targetPredictedPosition, out weaponLineOfSightIndex);

                    #endregion
                }
            }
            else
            {
                // Flack path: every simulation target is checked individually for line of sight,
                // range and obstacles.
                targetCandidate = this.GetBestTarget(simulation.Targets, shootingStartTime, simulation.Obstacles, out targetingRange, out hitEstimatedTime, out targetPredictedPosition, out weaponLineOfSightIndex);
            }

            // Without a target or a line of sight index nothing is prepared; the weapon stays
            // Ready and tries again on the next update.
            if(targetCandidate == null || weaponLineOfSightIndex == -1)
            {
                return;
            }

            this.StartShootingPreparation(targetCandidate, preparationDuration, targetPredictedPosition, targetingRange, hitEstimatedTime, weaponLineOfSightIndex, simulation);
        }
    }

    /// <summary>
    /// Runs the base Dispose first, then drops the definitions and disposes every tracked salvo and
    /// holder. The disposed guard turns repeated calls into no-ops.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(this.disposed == true)
        {
            return;
        }

        base.Dispose(disposing);
        if (disposing == true)
        {
            this.WeaponModuleDefinition = null;
            this.SlotDefinition = null;

            this.validTargets.Clear();

            for (int i = 0; i < activeSalvos.Count; ++i)
            {
                // Salvos still in flight are disposed here rather than through UpdateActiveSalvos,
                // so no Attack_End event or RemoveTargeter call is made for them.
                activeSalvos[i].Dispose();
                activeSalvos[i] = null;
            }
            this.activeSalvos.Clear();

            if(PreferredTargetHolder != null)
            {
                PreferredTargetHolder.Dispose();
                PreferredTargetHolder = null;
            }

            if(this.AlternativeTargetHolders != null)
            {
                for(int i = 0; i < AlternativeTargetHolders.Count; ++i)
                {
                    AlternativeTargetHolders[i].Dispose();
                }

                AlternativeTargetHolders.Clear();
            }

            disposed = true;
        }
    }

    /// <summary>
    /// Finds the range name assigned to the given phase in the flotilla table, then the weapon
    /// range with that name; the first match wins at each step. When the phase has no entry, or the
    /// weapon has no range of that name, the preferred holder gets null and
    /// CanAttackTargetsHolderAtTime skips it for this phase.
    /// </summary>
    private void ComputePreferredTargetHolderCurrentTargetingRange(EncounterFlotillaMatchTargetingRangeDefinition[] availableRanges, int phaseIndex)
    {
        if(PreferredTargetHolder == null)
        {
            return;
        }

        EncounterTargetingRangeDefinition currentTargetingRange = null;
        Cyrotor.StaticString currentTargetingRangeName = null;
        if (availableRanges != null)
        {
            for (int i = 0; i < availableRanges.Length; ++i)
            {
                if (availableRanges[i].PhaseIndex == phaseIndex)
                {
                    currentTargetingRangeName = availableRanges[i].RangeName;
                    break;
                }
            }
        }

        if (currentTargetingRangeName != null)
        {
            for (int i = 0; i < this.WeaponModuleDefinition.AvailableRanges.Count; ++i)
            {
                if (this.WeaponModuleDefinition.AvailableRanges[i].RangeName == currentTargetingRangeName)
                {
                    currentTargetingRange = this.WeaponModuleDefinition.AvailableRanges[i].TargetingRangeDefinition;
                    break;
                }
            }
        }

        PreferredTargetHolder.CurrentTargetingRangeDefinition = currentTargetingRange;
    }

    /// <summary>
    /// Predicts this weapon's position and each holder's position at the phase midpoint. It then
    /// assigns the first weapon range, in AvailableRanges order, that contains the distance between
    /// them; unlike GetBestRangeFromTargetDistance, penalties play no part here.
    /// </summary>
    private void ComputeAlternativeTargetHoldersCurrentTargetingRange(int phaseIndex, double phaseMedianTime)
    {
        // Get a prediction of the ship position halfway through the upcoming battle round
        if(AlternativeTargetHolders.Count == 0)
        {
            return;
        }

        Vector3 referencePosition;
        Quaternion referenceRotation;
        this.GetPositionAndRotationAtTime(phaseMedianTime, out referencePosition, out referenceRotation);

        // The reset comes first so a holder beyond every range ends up with null and cannot be
        // attacked this phase.
        for (int i = 0; i < AlternativeTargetHolders.Count; ++i)
        {
            AlternativeTargetHolders[i].CurrentTargetingRangeDefinition = null;
        }

        for (int i = 0; i < AlternativeTargetHolders.Count; ++i)
        {
            // get target position halfway through the upcoming bettle round
            Vector3 targetPosition;
            Quaternion targetRotation;

            AlternativeTargetHolders[i].TargetHolder.GetPositionAndRotationAtTime(phaseMedianTime, out targetPosition, out targetRotation);

            // This is the full 3D distance between the predicted positions, while the flack path
            // measures the flattened direction.
            float sqrDistance = Vector3.Distance(targetPosition, referencePosition);
            for (int j = 0; j < this.WeaponModuleDefinition.AvailableRanges.Count; ++j)
            {
                if (this.WeaponModuleDefinition.AvailableRanges[j].TargetingRangeDefinition.IsInRange(sqrDistance, Encounter.BattleScale))
                {
                    AlternativeTargetHolders[i].CurrentTargetingRangeDefinition = this.WeaponModuleDefinition.AvailableRanges[j].TargetingRangeDefinition;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Drops candidates that fail IsTargetValid or whose holder has no range, scores the rest and
    /// returns the highest after sorting. All outputs come from that same entry. With no survivors
    /// it returns null, with lineOfSightIndex -1 and hitEstimatedTime 0.
    /// </summary>
    private IBattleSimulationTarget GetBestTarget(List<PreComputedTargetData> targets, out EncounterTargetingRangeDefinition targetingRange, out double hitEstimatedTime, out Vector3 targetPredictedPosition, out int lineOfSightIndex)
    {
        targetPredictedPosition = Vector3.zero;
        targetingRange = null;
        hitEstimatedTime = 0.0;
        lineOfSightIndex = -1;
        float preferredTargetScoreModifier = 0.0f;
        this.validTargets.Clear();
        for (int i = 0; i < targets.Count; ++i)
        {
            IBattleSimulationTarget target = targets[i].Target;
            if (!this.IsTargetValid(target))
            {
                continue;
            }

            if (targets[i].Range != null)
            {
                for (int j = 0; j < this.WeaponModuleDefinition.AvailableRanges.Count; ++j)
                {
                    if (this.WeaponModuleDefinition.AvailableRanges[j].TargetingRangeDefinition == targets[i].Range)
                    {
                        // The range's penalty property weights the score here, and StartShooting
                        // later uses the same property to lower accuracy.
                        preferredTargetScoreModifier = this.GetPropertyValue(this.WeaponModuleDefinition.AvailableRanges[j].PenaltyPropertyName);
                        break;
                    }
                }

                float score = this.WeaponModuleDefinition.ComputeTargetScore(target, this.targetingSortingCriterionMultipliers, null);
                Vector3 predictedPosition;
                Quaternion targetPredictedRotation;
                // The predicted position uses the holder's shared hit time, so each target in a
                // holder is aimed at its own position at that one time.
                target.GetPositionAndRotationAtTime(targets[i].HitEstimatedTime, out predictedPosition, out targetPredictedRotation);
                
                // Example: a base score of 10 with a penalty of 0.2 gives 8; a penalty of 1 drops
                // the score to 0.
                score *= (1.0f - preferredTargetScoreModifier);
                this.validTargets.Add(new TargetData(target, targets[i].HitEstimatedTime, predictedPosition, preferredTargetScoreModifier, score, targets[i].Range, targets[i].WeaponLineOfSightIndex));
            }
        }

        if (this.validTargets.Count == 0)
        {
            return null;
        }
        else if (this.validTargets.Count > 1)
        {
            // Sorting uses TargetData.CompareTo, so index 0 has the highest score.
            this.validTargets.Sort();
        }

        targetPredictedPosition = this.validTargets[0].TargetPredictedPosition;
        hitEstimatedTime = this.validTargets[0].HitEstimatedTime;
        targetingRange = this.validTargets[0].Range;
        lineOfSightIndex = this.validTargets[0].WeaponLineOfSightIndex;

        return this.validTargets[0].Target;
    }

    /// <summary>
    /// For each valid target, estimates the hit time from current distance and projectile speed,
    /// then predicts where the target will be at that time. The target is kept only when the slot
    /// has a line of sight to that position, a weapon range covers the flattened distance and no
    /// obstacle lies on the path. Unlike the holder path, the hit time, line of sight and range are
    /// computed per target.
    /// </summary>
    private IBattleSimulationTarget GetBestTarget(ReadOnlyCollection<IBattleSimulationTarget> targets, double shootingStartTime, List<EncounterObstacleDefinition> obstacles, out EncounterTargetingRangeDefinition targetingRange, out double hitEstimatedTime, out Vector3 targetPredictedPosition, out int lineOfSightIndex)
    {
        targetPredictedPosition = Vector3.zero;
        targetingRange = null;
        // These are the outputs when no target qualifies; the caller then gets null.
        hitEstimatedTime = shootingStartTime;
        lineOfSightIndex = -1;
        this.validTargets.Clear();

        float projectileSpeed = this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ProjectileSpeed);
        for (int i = 0; i < targets.Count; ++i)
        {
            IBattleSimulationTarget target = targets[i];
            if (!IsTargetValid(target))
            {
                continue;
            }

            double estimatedHitTime = shootingStartTime;

            // get a prediction of the hit time
            if (projectileSpeed > 0.0f)
            {
                // Example: a target 300 units away at speed 100 adds 3 to the shooting start time.
                // The distance uses current positions, not predicted ones.
                float estimatedTargetDistance = Vector3.Distance(target.Position, this.Position);
                float estimatedProjectileTravelDuration = estimatedTargetDistance / projectileSpeed;
                estimatedHitTime = estimatedHitTime + estimatedProjectileTravelDuration;
            }
            else
            {
                // replace infinite projectile speed by ship turnback duration
                estimatedHitTime += 0.01f;
            }
            // Get target predicted position at hit time
            Vector3 predictedPosition;
            Quaternion targetPredictedRotation;
            target.GetPositionAndRotationAtTime(estimatedHitTime, out predictedPosition, out targetPredictedRotation);

            // Check if Line of site is available
            Vector3 targetDirection = predictedPosition - this.Position;
            // Height is discarded, so the line of sight, range and obstacle checks all work in the
            // horizontal plane.
            targetDirection.Set(targetDirection.x, 0.0f, targetDirection.z);
            // A definition that overrides line of sight supplies its own cosine of half angle to
            // the slot's lookup.
            if (this.WeaponModuleDefinition.OverridesLineOfSight == true)
            {
                lineOfSightIndex = this.SlotDefinition.GetAppropriateLineOfSightIndex(this.Rotation, targetDirection, this.WeaponModuleDefinition.LineOfSightOverridenCosHalfAngle);
            }
            else
            {
                lineOfSightIndex = this.SlotDefinition.GetAppropriateLineOfSightIndex(this.Rotation, targetDirection);
            }

            // lineOfSightIndex is rewritten for each target; when a target is found, the value
            // returned is taken from validTargets[0].
            if (lineOfSightIndex == -1)
            {
                continue;
            }

            EncounterTargetingRangeDefinition bestRange = null;
            float preferredTargetScoreModifier = 0.0f;
            float targetSqrDistance = targetDirection.magnitude;
            // Picks the range with the smallest penalty that contains the distance; it is null
            // when none does.
            bestRange = this.GetBestRangeFromTargetDistance(targetSqrDistance, out preferredTargetScoreModifier);

            if (bestRange == null)
            {
                continue;
            }

            // check if obstacles block the path in direction of the target
            if (BattleSimulation.CheckObstacleCollisions(this.Position, Vector3.Normalize(targetDirection), targetDirection.magnitude, obstacles))
            {
                continue;
            }

            // Scoring comes last, so only targets that pass every geometric check are scored.
            float score = this.WeaponModuleDefinition.ComputeTargetScore(target, targetingSortingCriterionMultipliers, null);
            score *= (1.0f - preferredTargetScoreModifier);
            this.validTargets.Add(new TargetData(target, estimatedHitTime, predictedPosition, preferredTargetScoreModifier, score, bestRange, lineOfSightIndex));
        }

        if (this.validTargets.Count == 0)
        {
            return null;
        }
        else if (this.validTargets.Count > 1)
        {
            this.validTargets.Sort();
        }

        targetPredictedPosition = this.validTargets[0].TargetPredictedPosition;
        hitEstimatedTime = this.validTargets[0].HitEstimatedTime;
        targetingRange = this.validTargets[0].Range;
        lineOfSightIndex = this.validTargets[0].WeaponLineOfSightIndex;

        return this.validTargets[0].Target;
    }

    /// <summary>
    /// Rejects same-group targets, targets that are not alive and targets the weapon definition
    /// disallows, in that order.
    /// </summary>
    private bool IsTargetValid(IBattleSimulationTarget target)
    {
        if (target.GroupEncounterGUID == this.GroupEncounterGUID)
        {
            // we can't target an ally unit (the player's fighting against irregulars so we only
            // take into account the group encounter GUID).
            return false;
        }

        if (target.Status != EncounterEntityStatus.Alive)
        {
            // we can't target something not alive.
            return false;
        }

        if(!this.WeaponModuleDefinition.IsTargetValid(target))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires at least one weapon range, Ready status and passing attack prerequisites; the
    /// prerequisite check runs last.
    /// </summary>
    private bool CanAttack()
    {
        #region Check if there is at least a valid targeting range

        if (this.WeaponModuleDefinition.AvailableRanges == null || this.WeaponModuleDefinition.AvailableRanges.Count == 0)
        {
            return false;
        }

        #endregion

        #region Check if the module is ready

        if (this.CurrentStatus != WeaponStatus.Ready)
        {
            return false;
        }

        #endregion

        // Prerequisite check onto WeaponModuleDefinition
        if (!this.WeaponModuleDefinition.CheckAttackPrerequisites(attackPrerequisiteContext))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tests whether a holder as a whole can be fired upon: it needs a current range, a line of
    /// sight from the slot to the holder's predicted position and an obstacle-free path. The hit
    /// time uses the holder's position, and when projectile speed is not positive it stays equal to
    /// shootingStartTime. Distance is not checked against the range here; the range set in
    /// PhaseStart stands for the whole phase.
    /// </summary>
    private bool CanAttackTargetsHolderAtTime(TargetHolderData targetHolderData, double shootingStartTime, List<EncounterObstacleDefinition> obstacles, out double hitEstimatedTime, out int lineOfSightIndex)
    {
        hitEstimatedTime = shootingStartTime;
        lineOfSightIndex = -1;
        // check whether we've got a valid targetHolder with a targetable targetHolder
        if (targetHolderData == null)
        {
            return false;
        }

        if (targetHolderData.CurrentTargetingRangeDefinition == null)
        {
            return false;
        }

        // get a prediction of the hit time
        float projectileSpeed = this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ProjectileSpeed);
        if (projectileSpeed > 0.0f)
        {
            float estimatedTargetDistance = Vector3.Distance(targetHolderData.TargetHolder.Position, this.Position);
            float estimatedProjectileTravelDuration = estimatedTargetDistance / projectileSpeed;
            hitEstimatedTime = hitEstimatedTime + estimatedProjectileTravelDuration;
        }

        // Get target predicted position at hit time
        Vector3 targetPredictedPosition;
        Quaternion targetPredictedRotation;
        targetHolderData.TargetHolder.GetPositionAndRotationAtTime(hitEstimatedTime, out targetPredictedPosition, out targetPredictedRotation);

        // Check if Line of site is available
        Vector3 targetDirection = targetPredictedPosition - this.Position;
        targetDirection.Set(targetDirection.x, 0.0f, targetDirection.z);
        if (this.WeaponModuleDefinition.OverridesLineOfSight == true)
        {
            lineOfSightIndex = this.SlotDefinition.GetAppropriateLineOfSightIndex(this.Rotation, targetDirection, this.WeaponModuleDefinition.LineOfSightOverridenCosHalfAngle);
        }
        else
        {
            lineOfSightIndex = this.SlotDefinition.GetAppropriateLineOfSightIndex(this.Rotation, targetDirection);
        }

        if (lineOfSightIndex == -1)
        {
            return false;
        }

        // check if obstacles block the path in direction of the target
        if (BattleSimulation.CheckObstacleCollisions(this.Position, Vector3.Normalize(targetDirection), targetDirection.magnitude, obstacles))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the range with the smallest penalty among those containing the distance; the
    /// comparison is strict, so the earliest of equal penalties wins. Because leastPenalty starts
    /// at 1, a range whose penalty is 1 or more is never chosen. Example: penalties 0.3 and 0.1
    /// that both cover the distance pick the 0.1 range; no range in reach returns null with penalty
    /// 1.
    /// </summary>
    private EncounterTargetingRangeDefinition GetBestRangeFromTargetDistance( float distance, out float penalty)
    {
        float leastPenalty = 1.0f;
        EncounterTargetingRangeDefinition bestRange = null;
        // find the range best suited (the one with the least penalty)
        for (int i = 0; i < this.WeaponModuleDefinition.AvailableRanges.Count; ++i)
        {
            WeaponModuleDefinition.AvailableRange range = this.WeaponModuleDefinition.AvailableRanges[i];
            EncounterTargetingRangeDefinition targetingRange = range.TargetingRangeDefinition;
            if (targetingRange == null)
            {
                continue;
            }
            float rangePenalty = this.GetPropertyValue(range.PenaltyPropertyName);

            if (targetingRange.IsInRange(distance, Encounter.BattleScale) && rangePenalty < leastPenalty)
            {
                leastPenalty = rangePenalty;
                bestRange = targetingRange;
            }
        }

        penalty = leastPenalty;
        return bestRange;
    }

    /// <summary>
    /// Status and end time always change together; every status transition goes through here.
    /// </summary>
    private void SetCurrentStatus(WeaponStatus status, double statusEndTime)
    {
        this.CurrentStatus = status;
        this.CurrentStatusEndTime = statusEndTime;
    }

    /// <summary>
    /// Registers this weapon as a targeter of the target, freezes the attack into
    /// currentTargetData, enters Preparation and reports it. The targeter count is released when
    /// StartShooting aborts or when the salvo dies in UpdateActiveSalvos.
    /// </summary>
    private void StartShootingPreparation(IBattleSimulationTarget target, double preparationDuration, Vector3 targetPredictedPosition, EncounterTargetingRangeDefinition targetingRange, double targetHitTime, int lineOfSightIndex, BattleSimulation simulation)
    {
        if (target == null)
        {
            return;
        }

        target.AddTargeter();
        this.currentTargetData = new ShootingData(
            simulation.GenerateActionId(),
            target,
            target.GetEntityToTargetAtTime(this, simulation.CurrentTime, targetHitTime, null),
            targetPredictedPosition,
            targetHitTime, targetingRange, lineOfSightIndex);

        double preparationEndTime = simulation.CurrentTime + preparationDuration;
        // Example: current time 10, preparation 0.5 and hit time 10.3 end the preparation at 10.3.
        if (preparationEndTime > targetHitTime)
        {
            // Preparation of preshot salvos cannot last longer that ShipSection battle time step.
            // Preventing this insures that all weapon salvos are processed at the right time no matter their desynchronized timings.
            preparationEndTime = targetHitTime;
        }
        // The event and the report instruction share the action id generated above.
        this.SetCurrentStatus(WeaponStatus.Preparation, preparationEndTime);
        simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_Preparation, this, target, null, false, this.currentTargetData.ActionId);
        simulation.AddInstruction(new EncounterReportInstruction_PrepareAttack(simulation.CurrentTime, this, preparationDuration, this.currentTargetData.Target, this.currentTargetData.EstimatedSubTarget, this.currentTargetData.HitTime, this.currentTargetData.LineOfSightIndex, this.currentTargetData.ActionId));  
        
    }

    /// <summary>
    /// Aborts to Ready if the target is gone. Otherwise it builds the salvo, applies the range and
    /// critical descriptors, refreshes it, rolls accuracy and launches it toward the position
    /// estimated at preparation.
    /// </summary>
    private void StartShooting(ShootingData targetData, BattleSimulation simulation)
    {
        if (!targetData.IsTargetValid)
        {
            // The target is not valid anymore. Abort and try next time.
            if (targetData.Target != null)
            {
                targetData.Target.RemoveTargeter();
            }

            this.SetCurrentStatus(WeaponStatus.Ready, -1);
            return;
        }

        float accuracyDeviationForRange = 0f;
        EncounterTargetingRangeDefinition targetingRange = targetData.Range;
        BattleSimulationSalvo salvo = this.CreateSalvo(simulation.GenerateEncounterEntityGUID());
        // The salvo is ignited with the target and sub-target chosen at preparation, then made a
        // child of this module.
        salvo.Ignite(simulation, this, targetData.Target, targetData.EstimatedSubTarget);
        this.AddChild(salvo);

        #region Configure salvo according to targeting range
        if (targetingRange != null)
        {
            foreach (SimulationDescriptor rangeDescriptor in targetingRange.GetDescriptors())
            {
                salvo.AddDescriptor(rangeDescriptor, false);
            }

            // The accuracy penalty here comes from the same penalty property that weighted the
            // score during targeting.
            for (int i = 0; i < this.WeaponModuleDefinition.AvailableRanges.Count; ++i)
            {
                if (this.WeaponModuleDefinition.AvailableRanges[i].TargetingRangeDefinition == targetingRange)
                {
                    accuracyDeviationForRange = this.GetPropertyValue(this.WeaponModuleDefinition.AvailableRanges[i].PenaltyPropertyName);
                    break;
                }
            }
        }
        #endregion

        #region Does weapon make a critical hit?
        // Example: a critical chance of 0.25 makes rolls up to 0.25 critical. Without the
        // descriptor in the database, no critical is applied.
        float roll = simulation.RandomRange(0f, 1f);
        if (roll <= this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.CriticalHitChance) && CriticalHitDescriptor != null )
        {
            salvo.AddDescriptor(BattleSimulationModule_Weapon.CriticalHitDescriptor, false);
        }
        #endregion

        // Refresh runs after all descriptors are added and before the salvo's Accuracy is read
        // below.
        salvo.Refresh(false);

        simulation.Register(salvo);
        simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_PrepareSalvoLaunched, salvo, targetData.Target, null, false, 0);

        #region Evaluates if the hit will be accurate or wide.

        float targetEvasion = targetData.Target.SimulationObject.GetPropertyValue(SimulationProperties.Ship.Evasion);
        float accuracy = salvo.GetPropertyValue(SimulationProperties.ShipModule_Weapon.Accuracy);
        // Example: accuracy 0.9, evasion 0.2 and range penalty 0.1 give 0.6; a roll of 0.55 is
        // accurate and 0.7 is wide.
        float clampedFinalAccuracy = Mathf.Clamp01(accuracy - targetEvasion - accuracyDeviationForRange);
        float hitAccuracy = simulation.RandomRange(0f, 1f);
        bool wideHit = true;
        if (hitAccuracy <= clampedFinalAccuracy)
        {
            wideHit = false;
        }
        #endregion

        double startTime = simulation.CurrentTime;
        // The hit time is at least 0.01 after launch, even when the estimated hit time has already
        // passed.
        double hitTime = Math.Max(startTime + 0.01, targetData.HitTime);
        salvo.Launch(wideHit, targetData.EstimatedPosition, startTime, hitTime);
        this.activeSalvos.Add(salvo);

        // Shooting lasts ShootingDuration from now; UpdateShooting then computes the cooldown.
        this.SetCurrentStatus(WeaponStatus.Shooting, simulation.CurrentTime + this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ShootingDuration));
        this.Refresh(false);

        // Raise events
        simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_Start, this, targetData.Target, null, true, this.currentTargetData.ActionId);
        simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_SalvoLaunched, salvo, targetData.Target, null, false, this.currentTargetData.ActionId);
        simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_PostSalvoLaunched, salvo, targetData.Target, null, false, this.currentTargetData.ActionId);
        simulation.AddInstruction(new EncounterReportInstruction_CreateSalvo(startTime, salvo, targetData.LineOfSightIndex, this.currentTargetData.ActionId));
    }

    private void UpdatePreparation(BattleSimulation simulation) 
    {
        if (this.CurrentStatus != WeaponStatus.Preparation)
        {
            return;
        }

        #region Abort shooting if the target is gone.
        if (currentTargetData.IsTargetValid == false)
        {
            this.SetCurrentStatus(WeaponStatus.Ready, -1);
            return;
        }
        #endregion

        #region Check if preparation time has elapsed.
        if (simulation.CurrentTime >= this.CurrentStatusEndTime)
        {
            this.StartShooting(this.currentTargetData, simulation);
        }
        #endregion
    }

    private void UpdateShooting(BattleSimulation simulation)
    {
        if (this.CurrentStatus != WeaponStatus.Shooting)
        {
            return;
        }
       

        if (simulation.CurrentTime >= this.CurrentStatusEndTime)
        {
            // Cooldown counts from the start of preparation, so the shooting duration and the
            // unscaled PreparationDuration property are subtracted; the remainder is spent
            // Recovering. Example: cooldown 5, shooting 1 and preparation 2 leave 2, and a
            // negative result is clamped to 0.
            float cooldownDuration = this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.Cooldown);
            cooldownDuration = cooldownDuration - this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ShootingDuration);
            cooldownDuration = cooldownDuration - this.GetPropertyValue(SimulationProperties.ShipModule_Weapon.PreparationDuration);

            if (cooldownDuration < 0.0f)
            {
                cooldownDuration = 0.0f;
            }

            this.SetCurrentStatus(WeaponStatus.Recovering, simulation.CurrentTime + cooldownDuration);
        }
    }

    private void UpdateRecovering(BattleSimulation simulation)
    {
        if (this.CurrentStatus != WeaponStatus.Recovering)
        {
            return;
        }

        if (simulation.CurrentTime >= this.CurrentStatusEndTime)
        {
            this.SetCurrentStatus(WeaponStatus.Ready, -1);
        }
    }

    /// <summary>
    /// Advances each salvo that is alive, then removes any that is not, including one that died
    /// during its own update in this pass. Removal raises Attack_End, releases the targeter taken
    /// at preparation, unregisters the salvo, detaches it and hands it to the simulation's
    /// destroyed list.
    /// </summary>
    private void UpdateActiveSalvos(BattleSimulation simulation)
    {
        bool refresh = false;
        for (int i = 0; i < this.activeSalvos.Count; i++)
        {
            if(this.activeSalvos[i].Status == EncounterEntityStatus.Alive)
            {
                this.activeSalvos[i].PhaseUpdate(simulation);
            }

            if (this.activeSalvos[i].Status != EncounterEntityStatus.Alive)
            {
                // Salvo is not alive anymore, trigger an attack end event.
                simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_End, this, this.activeSalvos[i].Target, null, false, 0);
                this.activeSalvos[i].Target.RemoveTargeter();
                simulation.Unregister(this.activeSalvos[i]);
                this.RemoveChild(this.activeSalvos[i]);
                simulation.AddDestroyedSalvo(this.activeSalvos[i]);
                // Removing shifts the next salvo into index i, so the counter is stepped back to
                // visit it.
                this.activeSalvos.RemoveAt(i);

                // Update loop counter
                --i;

                // Will trigger a refresh after the loop.
                refresh = true;
            }
        }

        // A single refresh covers all removals made in the pass.
        if (refresh == true)
        {
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Throws when the weapon has no salvo definition. A salvo whose definition is available as a
    /// target is created as BattleSimulationSalvo_Target; otherwise it is a plain
    /// BattleSimulationSalvo.
    /// </summary>
    private BattleSimulationSalvo CreateSalvo(GameEntityGUID salvoEncounterGUID)
    {
        SalvoDefinition salvoDefinition = this.WeaponModuleDefinition.GetSalvoDefinition();
        if (salvoDefinition == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The weapon does not have any salvo definition.");
        }

        BattleSimulationSalvo salvo = null;
        if (salvoDefinition.AvailableAsTarget == true)
        {
            salvo = new BattleSimulationSalvo_Target(salvoEncounterGUID);
        }
        else
        {
            salvo = new BattleSimulationSalvo(salvoEncounterGUID);
        }

        return salvo;
    }

    #endregion
}
