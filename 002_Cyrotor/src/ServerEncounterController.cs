/*
 * Resolves a battle between encounter groups on the server, either in one step or phase by phase.
 * The one-step path sums ship properties per group into effective damage percentages, spreads the
 * resulting damage randomly over each group's ships, and posts it as a single order. The phased
 * path needs CreateEncounterSimulation first, because StartEncounterNextPhase and
 * RunEncounterCurrentPhase both read the BattleSimulation it builds. Callers then alternate those
 * two calls, and each run posts one phase report. JumpToPhase arms a check that can move the
 * target past a phase once its remaining action is near the phase end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

public class ServerEncounterController : IDisposable
{
	/// <summary>
	/// currentPhaseIndex starts at -1, so the first StartEncounterNextPhase call moves to phase 0.
	/// </summary>
	public ServerEncounterController(ServerEncounter serverEncounter, EncounterSequenceDefinition encounterSequenceDefinition)
	{
		this.EncounterSequenceDefinition = encounterSequenceDefinition;
		this.ServerEncounter = serverEncounter;
		this.currentPhaseIndex = -1;
		this.CurrentPhaseReport = new EncounterPhaseReport();
	}

	/// <summary>
	/// Uses only the first attacker group and the first defender group, and First throws if either
	/// role has none. Each side's damage is the other side's effective percentage applied to its
	/// own total health, so the defender repartition uses the attacker's percentage. The damage
	/// shuffle draws on Simulation, which must already exist.
	/// </summary>
	public void RunSimplifiedEncounter(Encounter encounter)
	{
		EncounterGroup attackerGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
		EncounterGroup defenderGroup = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
		float attackerEffectiveDamagePercentage;
		float defenderEffectiveDamagePercentage;
		this.ComputeSimplifiedEffectiveDamagePercentage(attackerGroup, defenderGroup, out attackerEffectiveDamagePercentage, out defenderEffectiveDamagePercentage);
		Dictionary<GameEntityGUID, float> defenderDamageRepartition = this.ComputeSimplifiedDamageRepartition(defenderGroup, attackerEffectiveDamagePercentage);
		Dictionary<GameEntityGUID, float> attackerDamageRepartition = this.ComputeSimplifiedDamageRepartition(attackerGroup, defenderEffectiveDamagePercentage);
		OrderApplySimplifiedEncounter order = new OrderApplySimplifiedEncounter(encounter.GUID, attackerDamageRepartition, defenderDamageRepartition);
		this.ServerEncounter.PostOrder(order, true);
	}

	private void ComputeSimplifiedEffectiveDamagePercentage(EncounterGroup attackerGroup, EncounterGroup defenderGroup, out float attackerEffectiveDamagePercentage, out float defenderEffectiveDamagePercentage)
	{
		// Each ratio below is OffensivePower × (0.75 + 0.25 × (1 − matchup)) / opposing
		// DefensivePower, because dividing by 1 / (1 − 0.75) multiplies by 0.25. The matchup
		// weighs the attacker's physical and energy shares against the defender's armor and shield
		// shares, so the multiplier stays between 0.75 and 1.
		float fixedOffenseBonus = 0.75f;
		// Power sums are scaled by each ship's health ratio, while damage and absorption sums are
		// not, so only the offense and defense totals shrink as ships are hurt.
		float attackerOffensivePower = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.OffensiveMilitaryPower, true);
		float attackerDefensivePower = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.DefensiveMilitaryPower, true);
		float attackerPhysicalDamage = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.DamagePerSecondKinetic, false);
		float attackerEnergyDamage = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.DamagePerSecondBeam, false);
		float attackerTotalDamage = attackerPhysicalDamage + attackerEnergyDamage;
		// A share falls back to 0 when its total is zero, which makes the matchup 0 and the
		// multiplier its maximum of 1.
		float attackerPhysicalDamagePercentage = (attackerTotalDamage <= 0f) ? 0f : (attackerPhysicalDamage / attackerTotalDamage);
		float attackerEnergyDamagePercentage = (attackerTotalDamage <= 0f) ? 0f : (attackerEnergyDamage / attackerTotalDamage);
		float attackerArmorAbsorption = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.HullPlatingAbsorption, false);
		float attackerShieldAbsorption = this.SumSimulationProperty(attackerGroup, SimulationProperties.Ship.ShieldAbsorption, false);
		float attackerTotalAbsorption = attackerArmorAbsorption + attackerShieldAbsorption;
		float attackerArmorAbsorptionPercentage = (attackerTotalAbsorption <= 0f) ? 0f : (attackerArmorAbsorption / attackerTotalAbsorption);
		float attackerShieldAbsorptionPercentage = (attackerTotalAbsorption <= 0f) ? 0f : (attackerShieldAbsorption / attackerTotalAbsorption);
		float defenderOffensivePower = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.OffensiveMilitaryPower, true);
		float defenderDefensivePower = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.DefensiveMilitaryPower, true);
		float defenderPhysicalDamage = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.DamagePerSecondKinetic, false);
		float defenderEnergyDamage = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.DamagePerSecondBeam, false);
		float defenderTotalDamage = defenderPhysicalDamage + defenderEnergyDamage;
		float defenderPhysicalDamagePercentage = (defenderTotalDamage <= 0f) ? 0f : (defenderPhysicalDamage / defenderTotalDamage);
		float defenderEnergyDamagePercentage = (defenderTotalDamage <= 0f) ? 0f : (defenderEnergyDamage / defenderTotalDamage);
		float defenderArmorAbsorption = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.HullPlatingAbsorption, false);
		float defenderShieldAbsorption = this.SumSimulationProperty(defenderGroup, SimulationProperties.Ship.ShieldAbsorption, false);
		float defenderTotalAbsorption = defenderArmorAbsorption + defenderShieldAbsorption;
		float defenderArmorAbsorptionPercentage = (defenderTotalAbsorption <= 0f) ? 0f : (defenderArmorAbsorption / defenderTotalAbsorption);
		float defenderShieldAbsorptionPercentage = (defenderTotalAbsorption <= 0f) ? 0f : (defenderShieldAbsorption / defenderTotalAbsorption);
		// Example: an all-physical attacker (physical share 1) facing a defender whose absorption
		// is 60% armor gives a matchup of 0.6 and a multiplier of 0.75 + 0.25 × 0.4 = 0.85. With
		// offense 100 and opposing defense 85, the ratio is then 1.
		float attackerRatio = attackerOffensivePower * (fixedOffenseBonus + (1f - (attackerPhysicalDamagePercentage * defenderArmorAbsorptionPercentage + attackerEnergyDamagePercentage * defenderShieldAbsorptionPercentage)) / (1f / (1f - fixedOffenseBonus))) / defenderDefensivePower;
		float defenderRatio = defenderOffensivePower * (fixedOffenseBonus + (1f - (defenderPhysicalDamagePercentage * attackerArmorAbsorptionPercentage + defenderEnergyDamagePercentage * attackerShieldAbsorptionPercentage)) / (1f / (1f - fixedOffenseBonus))) / attackerDefensivePower;
		// A side's percentage is its own ratio, reduced by the inverse of the opponent's ratio
		// when that ratio exceeds 1, then capped at 1. Example: attackerRatio 0.5 and
		// defenderRatio 2 give min(1, 0.5) × 0.5 = 0.25 for the attacker, and min(1, 2) × 2 capped
		// to 1 for the defender.
		attackerEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / defenderRatio) * attackerRatio);
		defenderEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / attackerRatio) * defenderRatio);
	}

	/// <summary>
	/// Splits damagePercentage × group health over the group's ships in shuffled order, and never
	/// gives a ship more than its current health. Example: ships of 60 and 40 health at 0.5 share
	/// 50. A first pass might give 20 and then 10, leaving 20, and the second pass adds that 20 to
	/// the first ship, ending at 40 and 10.
	/// </summary>
	private Dictionary<GameEntityGUID, float> ComputeSimplifiedDamageRepartition(EncounterGroup group, float damagePercentage)
	{
		float groupHealth = this.SumSimulationProperty(group, SimulationProperties.Ship.Health, false);
		float damageToAtribute = damagePercentage * groupHealth;
		List<EncounterShip> ships = new List<EncounterShip>(group.GetEncounterShips());
		// The shuffle decides which ships draw first in both passes, and it uses the simulation's
		// random source.
		ships.Shuffle(this.Simulation.Random);
		Dictionary<GameEntityGUID, float> computedDamageRepartition = new Dictionary<GameEntityGUID, float>(ships.Count);
		for (int i = 0; i < ships.Count; i++)
		{
			EncounterShip encounterShip = ships[i];
			float damagesForShip = 0f;
			// Each ship draws a random share capped by its own health and by what is still
			// unassigned, so the assigned total never exceeds the amount to attribute. Ships
			// reached after nothing remains get 0, but every ship still gets an entry.
			if (damageToAtribute > 0f)
			{
				float max = Mathf.Min(encounterShip.Ship.Health, damageToAtribute);
				damagesForShip = this.Simulation.RandomRange(0f, max);
				damageToAtribute -= damagesForShip;
			}
			// Add throws if two ships share an EncounterEntityGUID.
			computedDamageRepartition.Add(encounterShip.EncounterEntityGUID, damagesForShip);
		}
		// The random pass can leave damage unassigned. This pass tops up ships in the same
		// shuffled order, up to their health, until nothing is left or every ship is full; any
		// remainder after that is dropped.
		for (int j = 0; j < ships.Count; j++)
		{
			if (damageToAtribute <= 0f)
			{
				break;
			}
			EncounterShip remainingShip = ships[j];
			float attributedDamage = computedDamageRepartition[remainingShip.EncounterEntityGUID];
			float additionalDamage = Mathf.Min(remainingShip.Ship.Health - attributedDamage, damageToAtribute);
			computedDamageRepartition[remainingShip.EncounterEntityGUID] += additionalDamage;
			damageToAtribute -= additionalDamage;
		}
		return computedDamageRepartition;
	}

	/// <summary>
	/// Sums a property over every ship of every flotilla. With multiplyByHealthRatio, a ship at 30
	/// of 60 health adds half its value.
	/// </summary>
	private float SumSimulationProperty(EncounterGroup group, StaticString propertyName, bool multiplyByHealthRatio = false)
	{
		float sum = 0f;
		for (int i = 0; i < group.Flotillas.Length; i++)
		{
			EncounterFlotilla flotilla = group.Flotillas[i];
			for (int j = 0; j < flotilla.Ships.Length; j++)
			{
				EncounterShip es = flotilla.Ships[j];
				Ship ship = es.Ship;
				float shipValue = ship.GetPropertyValue(propertyName);
				if (multiplyByHealthRatio)
				{
					float healthRatio = ship.Health / ship.MaximumHealth;
					shipValue *= healthRatio;
				}
				sum += shipValue;
			}
		}
		return sum;
	}

	public EncounterSequenceDefinition EncounterSequenceDefinition { get; private set; }

	public bool IsEncounterFinished { get; private set; }

	public ServerEncounter ServerEncounter { get; private set; }

	public BattleSimulation Simulation { get; private set; }

	public EncounterPhaseReport CurrentPhaseReport { get; private set; }

	public int CurrentPhaseIndex
	{
		get
		{
			return this.currentPhaseIndex;
		}
	}

	/// <summary>
	/// Only records the target; RunEncounterCurrentPhase acts on it after running the phase with
	/// that index.
	/// </summary>
	public void JumpToPhase(int phaseIndex)
	{
		this.targetPhaseIndex = phaseIndex;
	}

	/// <summary>
	/// Returns whether a phase is ready to run. Normally the index advances by one and the result
	/// says whether it is still within Phases. When the simulation asks for interruption, the index
	/// jumps once to the last phase and returns true, and later calls return false.
	/// </summary>
	public bool StartEncounterNextPhase()
	{
		if (this.Simulation.BattleHasToBeInterrupted)
		{
			if (this.currentPhaseIndex < this.EncounterSequenceDefinition.Phases.Length - 1)
			{
				this.currentPhaseIndex = this.EncounterSequenceDefinition.Phases.Length - 1;
				return true;
			}
			return false;
		}
		else
		{
			this.currentPhaseIndex++;
			EncounterPhaseDefinition[] encounterPhases = this.EncounterSequenceDefinition.Phases;
			return 0 <= this.currentPhaseIndex && this.currentPhaseIndex < encounterPhases.Length;
		}
	}

	/// <summary>
	/// Builds the BattleSimulation that every later phase call uses, and yields until Ignite
	/// finishes. A missing encounter only raises an error on the server encounter, and the
	/// simulation is still created.
	/// </summary>
	public IEnumerator CreateEncounterSimulation()
	{
		if (this.ServerEncounter == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The server encounter is null. The creation of encounter simulation cannot be performed.");
		}
		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
		}
		double phaseDurationPerFrame = ServerEncounterController.phaseDurationPerFrameAuto;
		this.Simulation = new BattleSimulation(phaseDurationPerFrame);
		yield return Simulation.Ignite(this.ServerEncounter);

		GC.Collect();
		yield break;
	}

	/// <summary>
	/// Runs the phase at currentPhaseIndex through the simulation, adding BattleStart before phase
	/// 0 and LastPhaseStart and BattleEnd around the last phase. It then fills and posts that
	/// phase's report. An index outside Phases does nothing.
	/// </summary>
	public IEnumerator RunEncounterCurrentPhase()
	{
		if (this.Simulation == null)
		{
			this.ServerEncounter.RaiseError();
		}
		else
		{
			if (this.currentPhaseIndex == 0)
			{
				// Phase end times accumulate from the moment phase 0 starts, adding each phase's
				// simulated duration.
				this.currentPhaseEndTime = Game.Time;
			}
			Encounter encounter = this.ServerEncounter.GetEncounter();
			if (encounter == null)
			{
				this.ServerEncounter.RaiseError();
			}
			EncounterPhaseDefinition[] encounterPhases = this.EncounterSequenceDefinition.Phases;
			if (0 <= this.currentPhaseIndex && this.currentPhaseIndex < encounterPhases.Length)
			{
				this.Simulation.PhaseDurationPerFrame = ServerEncounterController.phaseDurationPerFrameAuto;
				this.accumulatedPhasesDuration += encounterPhases[this.currentPhaseIndex].Duration;
				this.CurrentPhaseReport = new EncounterPhaseReport(this.currentPhaseIndex);
				bool lastPhase = this.currentPhaseIndex == encounterPhases.Length - 1;
				if (this.currentPhaseIndex == 0)
				{
					yield return this.Simulation.BattleStart();
				}
				yield return this.Simulation.PhaseStart(encounterPhases[this.currentPhaseIndex], lastPhase);
				if (lastPhase)
				{
					this.Simulation.LastPhaseStart();
				}
				yield return this.Simulation.PhaseUpdate(encounterPhases[this.currentPhaseIndex]);
				yield return this.Simulation.PhaseEnd(encounterPhases[this.currentPhaseIndex]);
				if (this.currentPhaseIndex == encounterPhases.Length - 1)
				{
					yield return this.Simulation.BattleEnd();
				}
				this.currentPhaseEndTime += this.Simulation.CurrentPhaseDuration;
				this.Simulation.FillEncounterReport(this.CurrentPhaseReport);
				this.CurrentPhaseReport.IsLastPhase = lastPhase;
				OrderSendEncounterPhaseReport orderSendReport = new OrderSendEncounterPhaseReport(this.ServerEncounter.EncounterGUID, this.CurrentPhaseReport);
				this.ServerEncounter.PostOrder(orderSendReport, true);
				double realDurationBeforeJumpingToNextPhase = this.Simulation.CurrentPhaseDuration;
				// When JumpToPhase targeted this phase, the target moves to the next phase if the
				// report has no active instruction, or if the first one starts within the skipping
				// delay of the phase end. Example: duration 20, delay 5 and speed factor 1 give a
				// threshold of 15, so an instruction at 16 advances the target and one at 10 does
				// not.
				if (this.targetPhaseIndex == this.currentPhaseIndex)
				{
					EncounterReportInstruction firstInstruction = this.CurrentPhaseReport.GetFirstActiveInstruction();
					if (firstInstruction == null)
					{
						this.targetPhaseIndex++;
					}
					else
					{
						double delay = 0.0;
						// The last phase has no next phase, so its delay stays 0 and only
						// instructions starting at or after the phase end advance the target.
						if (this.currentPhaseIndex < encounterPhases.Length - 1)
						{
							delay = ServerEncounterController.phaseSkippingDelay;
						}
						if (firstInstruction.StartTime >= this.Simulation.CurrentPhaseDuration - delay * (double)this.ServerEncounter.SpeedScaleFactor)
						{
							this.targetPhaseIndex++;
						}
						else
						{
							realDurationBeforeJumpingToNextPhase -= firstInstruction.StartTime - this.Simulation.CurrentPhaseStartTime;
						}
					}
				}
				if (this.Simulation.BattleHasToBeInterrupted || this.currentPhaseIndex == encounterPhases.Length - 2)
				{
					yield break;
				}
			}
		}
		yield break;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Later calls return at once. It disposes the simulation this controller created and drops the
	/// server encounter reference.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.ServerEncounter = null;
			if (this.Simulation != null)
			{
				this.Simulation.Dispose();
				this.Simulation = null;
			}
			this.disposed = true;
		}
	}

	private bool disposed;

	private int currentPhaseIndex;

	private double accumulatedPhasesDuration;

	private double currentPhaseEndTime;

	/// <summary>
	/// Subtracted from the phase duration, scaled by SpeedScaleFactor, to form the skip threshold.
	/// </summary>
	private static double phaseSkippingDelay = 5.0;

	/// <summary>
	/// Passed as PhaseDurationPerFrame when the simulation is created, and reset to it before each
	/// phase.
	/// </summary>
	private static double phaseDurationPerFrameAuto = 2.0;

	/// <summary>
	/// At -1 it matches no running phase index, so the skip check stays off until JumpToPhase is
	/// called.
	/// </summary>
	private int targetPhaseIndex = -1;
}
