/*
 * Resolves an encounter without a real-time battle by computing each ship's damage directly on the
 * server. Begin seeds a random generator from the encounter id, runs the resolution and always
 * moves to ServerEncounterState_ReportValidated. The resolution first asks whether the defender,
 * then the attacker, should retreat on its own; a retreating side takes a fixed share of each
 * ship's maximum health and its opponent takes none. Otherwise each side's health-weighted offense
 * and defense and its damage and absorption types are combined into the percentage it inflicts,
 * which is spread over the enemy ships in shuffled order. The result is posted as one
 * OrderApplySimplifiedEncounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;


	public class ServerEncounterState_RunSimpleBattle : ServerEncounterState
	{
		public ServerEncounterState_RunSimpleBattle(ServerEncounter serverEncounter)
			: base(serverEncounter)
		{ }



		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);

			Encounter encounter = this.ServerEncounter.GetEncounter();

			// A missing encounter or one that is not simple raises an error and stops before any
			// order or state change is posted.
			if (encounter == null)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			if (!encounter.IsSimpleEncounter)
			{
				this.ServerEncounter.RaiseError("ServerEncounterState_RunSimpleBattle is for simple encounters only");
				return;
			}

			// initialize PRNG to seed on encounter id so that all clients would share the same results.
			this.random = new Cyrotor.Utilities.Random(this.ServerEncounter.GetEncounterId());
			RunSimplifiedEncounter(encounter);

			// always jump to report validation state
			this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_ReportValidated));
		}

		/// <summary>
		/// Takes the first group of each role and its initial setup ships. CheckForRetreatingGroup
		/// reads element 0 of both ship lists, so each side needs at least one ship. The damage
		/// split uses random, which only Begin assigns.
		/// </summary>
		public void RunSimplifiedEncounter(Encounter encounter)
		{
			EncounterGroup attackerGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
			EncounterGroup defenderGroup = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
			List<Ship> attackerShips = attackerGroup.GetInitialSetupShips();
			List<Ship> defenderShips = defenderGroup.GetInitialSetupShips();
			// defenderDamages holds damage to defender ships and attackerDamages holds damage to attacker
			// ships.
			Dictionary<GameEntityGUID, float> defenderDamages = null;
			Dictionary<GameEntityGUID, float> attackerDamages = null;
			// A null result covers both "no retreat" and a missing player repository service; in
			// either case the full simplified battle is computed.
			EncounterGroup retreatingGroup = this.CheckForRetreatingGroup(encounter, attackerGroup, defenderGroup, attackerShips, defenderShips);

			// check if one of the leader has to retreat
			if (retreatingGroup == attackerGroup)
			{
				attackerDamages = this.GetRetreatDamages(attackerShips);
				// The side that does not retreat still gets a zero entry for every ship, so both
				// maps cover all initial ships.
				defenderDamages = new Dictionary<GameEntityGUID, float>();
				for (int i = 0; i < defenderShips.Count; i++)
				{
					Ship ship = defenderShips[i];
					defenderDamages[ship.GUID] = 0f;
				}
			}
			else if (retreatingGroup == defenderGroup)
			{
				defenderDamages = this.GetRetreatDamages(defenderShips);
				attackerDamages = new Dictionary<GameEntityGUID, float>();
				for (int i = 0; i < attackerShips.Count; i++)
				{
					Ship ship = attackerShips[i];
					attackerDamages[ship.GUID] = 0f;
				}
			}
			else
			{
				float attackerDamagePercentage;
				float defenderDamagePercentage;
				// Each percentage is what that side inflicts: attackerDamagePercentage is applied
				// to the defender ships and defenderDamagePercentage to the attacker ships.
				this.ComputeSimplifiedEffectiveDamagePercentage(attackerGroup, attackerShips, defenderGroup, defenderShips, out attackerDamagePercentage, out defenderDamagePercentage);
				defenderDamages = this.ComputeSimplifiedDamageRepartition(defenderShips, attackerDamagePercentage);
				attackerDamages = this.ComputeSimplifiedDamageRepartition(attackerShips, defenderDamagePercentage);
			}

			OrderApplySimplifiedEncounter order = new OrderApplySimplifiedEncounter(encounter.GUID, attackerDamages, defenderDamages);
			this.ServerEncounter.PostOrder(order, true);
		}



		/// <summary>
		/// Returns the group that retreats, after posting its retreat order, or null. Automatic
		/// retreat is considered only for a leader whose empire has no player or a headless player,
		/// or when the ForceSimpleEncounter preference is on. The defender is tested first, so when
		/// both qualify only the defender retreats.
		/// </summary>
		private EncounterGroup CheckForRetreatingGroup(Encounter encounter, EncounterGroup attacker, EncounterGroup defender, List<Ship> attackerShips, List<Ship> defenderShips)
		{
			IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();

			if (playerRepositoryService == null)
			{
				this.ServerEncounter.RaiseError();
				return null;
			}

			// check if defender(s) should automatically retreat
			float attackerMilitaryPower = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.RelativeMilitaryPower, false);
			float defenderMilitaryPower = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.RelativeMilitaryPower, false);
			Fleet attackerFleet = attackerShips[0].Garrison as Fleet;
			Fleet defenderFleet = defenderShips[0].Garrison as Fleet;
			Player defenderPlayer = playerRepositoryService.GetPlayerByEmpireIndex(defender.Leader.Empire.Index);

			if (defenderPlayer == null || defenderPlayer.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
			{
				if (this.ShouldRetreat(defenderFleet, defenderMilitaryPower, attackerMilitaryPower))
				{
					OrderSetEncounterContendersMode defenderRetreatOrder = new OrderSetEncounterContendersMode(encounter.GUID, defender.Index, defender.Leader.Empire.Index, EncounterMode.Retreat);
					this.ServerEncounter.PostOrder(defenderRetreatOrder, true);
					return defender;
				}
			}

			// then check if attackers should automatically retreat
			Player attackerPlayer = playerRepositoryService.GetPlayerByEmpireIndex(attacker.Leader.Empire.Index);

			if (attackerPlayer == null || attackerPlayer.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
			{
				if (this.ShouldRetreat(attackerFleet, attackerMilitaryPower, defenderMilitaryPower))
				{
					OrderSetEncounterContendersMode attackerRetreatOrder = new OrderSetEncounterContendersMode(encounter.GUID, attacker.Index, attacker.Leader.Empire.Index, EncounterMode.Retreat);
					this.ServerEncounter.PostOrder(attackerRetreatOrder, true);
					return attacker;
				}
			}

			return null;
		}

		/// <summary>
		/// Only major empires retreat on their own. Example with a registry coefficient of 0.5:
		/// power 30 against 100 gives 0.3, which is at most 0.5, so the fleet retreats if it has an
		/// escape node and holds more than 60 percent of its summed maximum health.
		/// </summary>
		private bool ShouldRetreat(Fleet fleet, float contenderMilitaryPower, float oppositeMilitaryPower)
		{
			if (!(fleet.Empire is MajorEmpire))
			{
				return false;
			}

			// The coefficient is read from the registry on first use and cached in a static field
			// shared by all instances; -1 marks it as not yet loaded.
			if (MilitaryPowerCoefficient == -1f)
			{
				MilitaryPowerCoefficient = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(MilitaryPowerCoefficientKey);
			}

			// Should not retreat when the fleet is in bad shape
			float healthRatio = this.SumSimulationProperty<Ship>(fleet.Ships, SimulationProperties.Ship.Health, false) / this.SumSimulationProperty<Ship>(fleet.Ships, SimulationProperties.Ship.MaximumHealth, false);
			if (healthRatio <= 0.60f)
			{
				return false;
			}

			// Because of the short-circuit, GetEscapeNode is called only when the power ratio
			// passes.
			return contenderMilitaryPower / oppositeMilitaryPower <= MilitaryPowerCoefficient && fleet.GetEscapeNode(null) != null;
		}

		/// <summary>
		/// Each side's score is its health-weighted offense times a type multiplier, divided by the
		/// opponent's health-weighted defense. Dividing by 1/(1 - 0.75) is the same as multiplying
		/// by 0.25, so the multiplier is 0.75 + 0.25 × (1 - match) and lies between 0.75 and 1. The
		/// match is the side's missile/kinetic share times the enemy's hull-plating share, plus its
		/// laser/beam share times the enemy's shield share.
		/// </summary>
		private void ComputeSimplifiedEffectiveDamagePercentage(EncounterGroup attacker, List<Ship> attackerShips, EncounterGroup defender, List<Ship> defenderShips, out float attackerEffectiveDamagePercentage, out float defenderEffectiveDamagePercentage)
		{
			float baseFactor = 0.75f;
			float attackerOffense = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.OffensiveMilitaryPower, true);
			float attackerDefense = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);
			float attackerMissileKineticDamage = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondKinetic, false);
			float attackerLaserBeamDamage = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondBeam, false);
			float attackerTotalDamage = attackerMissileKineticDamage + attackerLaserBeamDamage;
			float attackerMissileKineticShare = (attackerTotalDamage <= 0f) ? 0f : (attackerMissileKineticDamage / attackerTotalDamage);
			float attackerLaserBeamShare = (attackerTotalDamage <= 0f) ? 0f : (attackerLaserBeamDamage / attackerTotalDamage);
			float attackerHullPlating = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.HullPlatingAbsorption, false);
			float attackerShield = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.ShieldAbsorption, false);
			float attackerTotalAbsorption = attackerHullPlating + attackerShield;
			float attackerHullPlatingShare = (attackerTotalAbsorption <= 0f) ? 0f : (attackerHullPlating / attackerTotalAbsorption);
			float attackerShieldShare = (attackerTotalAbsorption <= 0f) ? 0f : (attackerShield / attackerTotalAbsorption);
			float defenderOffense = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.OffensiveMilitaryPower, true);
			float defenderDefense = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);
			float defenderMissileKineticDamage = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondKinetic, false);
			float defenderLaserBeamDamage = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondBeam, false);
			float defenderTotalDamage = defenderMissileKineticDamage + defenderLaserBeamDamage;
			float defenderMissileKineticShare = (defenderTotalDamage <= 0f) ? 0f : (defenderMissileKineticDamage / defenderTotalDamage);
			float defenderLaserBeamShare = (defenderTotalDamage <= 0f) ? 0f : (defenderLaserBeamDamage / defenderTotalDamage);
			float defenderHullPlating = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.HullPlatingAbsorption, false);
			float defenderShield = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.ShieldAbsorption, false);
			float defenderTotalAbsorption = defenderHullPlating + defenderShield;
			float defenderHullPlatingShare = (defenderTotalAbsorption <= 0f) ? 0f : (defenderHullPlating / defenderTotalAbsorption);
			float defenderShieldShare = (defenderTotalAbsorption <= 0f) ? 0f : (defenderShield / defenderTotalAbsorption);
			// Example: an attacker dealing only missile/kinetic damage against a defender whose
			// absorption is 80 percent hull plating gets match 0.8 and multiplier 0.75 + 0.2 ×
			// 0.25 = 0.8. When a side deals no damage or the enemy absorbs nothing, the shares are
			// 0 and the multiplier is 1.
			float attackerScore = attackerOffense * (baseFactor + (1f - (attackerMissileKineticShare * defenderHullPlatingShare + attackerLaserBeamShare * defenderShieldShare)) / (1f / (1f - baseFactor))) / defenderDefense;
			float defenderScore = defenderOffense * (baseFactor + (1f - (defenderMissileKineticShare * attackerHullPlatingShare + defenderLaserBeamShare * attackerShieldShare)) / (1f / (1f - baseFactor))) / attackerDefense;

			// An empire without the SimplifiedBattleDamageMultiplier property uses a modifier of
			// 1.
			Cyrotor.Unity.Simulation.SimulationProperty attackerEmpireSimplifiedBattleMultiplier = attacker.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
			float attackerEmpireSimplifiedBattleModifier = 1.0f;
			if (attackerEmpireSimplifiedBattleMultiplier != null)
				attackerEmpireSimplifiedBattleModifier = attackerEmpireSimplifiedBattleMultiplier.Value;

			Cyrotor.Unity.Simulation.SimulationProperty defenderEmpireSimplifiedBattleMultiplier = defender.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
			float defenderEmpireSimplifiedBattleModifier = 1.0f;
			if (defenderEmpireSimplifiedBattleMultiplier != null)
				defenderEmpireSimplifiedBattleModifier = defenderEmpireSimplifiedBattleMultiplier.Value;

			// Each percentage is capped at 1 before the empire modifier is applied, so the
			// modifier can push it above 1. Example: attackerScore 2 and defenderScore 0.5 give
			// attacker min(1, min(1, 2) × 2) = 1 and defender min(1, min(1, 0.5) × 0.5) = 0.25.
			attackerEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / defenderScore) * attackerScore) * attackerEmpireSimplifiedBattleModifier;
			defenderEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / attackerScore) * defenderScore) * defenderEmpireSimplifiedBattleModifier;
		}

		/// <summary>
		/// Turns a percentage into a damage budget of percentage × summed Health and splits it so
		/// that no ship takes more than its Health.
		/// </summary>
		private Dictionary<GameEntityGUID, float> ComputeSimplifiedDamageRepartition(List<Ship> ships, float damagePercentage)
		{
			float totalHealth = this.SumSimulationProperty<Ship>(ships, SimulationProperties.Ship.Health, false);
			float remainingDamage = damagePercentage * totalHealth;

			// Shuffles the caller's list in place with the encounter-seeded generator, so the
			// order and the random draws repeat for the same encounter id and inputs.
			ships.Shuffle(this.random);

			Dictionary<GameEntityGUID, float> damagesByShip = new Dictionary<GameEntityGUID, float>(ships.Count);
			// First pass: each ship takes a random fraction of the smaller of its health and the
			// remaining budget, so ships late in the order may get little or nothing.
			for (int i = 0; i < ships.Count; i++)
			{
				Ship ship = ships[i];
				float damage = 0f;

				if (remainingDamage > 0f)
				{
					float maximumDamage = Mathf.Min((float)ship.Health, remainingDamage);
					damage = (float)random.NextDouble() * maximumDamage;
					remainingDamage -= damage;
				}

				damagesByShip.Add(ship.GUID, damage);
			}

			// Second pass tops ships up to their health, in the same order, until the budget is
			// used up; a budget above total health leaves a remainder that is dropped. Example:
			// healths 100 and 50 at 0.5 give a budget of 75; draws of 0.4 and 0.5 assign 30 and
			// 22.5, leaving 22.5, which the top-up gives to the first ship, for totals of 52.5 and
			// 22.5.
			for (int i = 0; i < ships.Count && remainingDamage > 0f; i++)
			{
				Ship ship = ships[i];
				float assignedDamage = damagesByShip[ship.GUID];
				float topUp = Mathf.Min((float)ship.Health - assignedDamage, remainingDamage);
				damagesByShip[ship.GUID] += topUp;
				remainingDamage -= topUp;
			}

			return damagesByShip;
		}

		/// <summary>
		/// Each retreating ship takes 60 percent of its maximum health, whatever its current
		/// health.
		/// </summary>
		private Dictionary<GameEntityGUID, float> GetRetreatDamages(List<Ship> ships)
		{
			Dictionary<GameEntityGUID, float> damagesByShip = new Dictionary<GameEntityGUID, float>();

			for (int i = 0; i < ships.Count; i++)
			{
				Ship ship = ships[i];
				damagesByShip.Add(ship.GUID, (float)ship.MaximumHealth * 0.60f);
			}

			return damagesByShip;
		}

		/// <summary>
		/// With multiplyByHealthRatio, each value is scaled by that object's Health /
		/// MaximumHealth, read under the ship property names whatever T is; example: offense 40 at
		/// 50 of 100 health counts as 20.
		/// </summary>
		private float SumSimulationProperty<T>(List<T> simulationObjects, StaticString propertyName, bool multiplyByHealthRatio = false) where T : SimulationObjectWrapper
		{
			float sum = 0f;
			for (int i = 0; i < simulationObjects.Count; i++)
			{
				SimulationObjectWrapper simulationObjectWrapper = simulationObjects[i];
				float value = simulationObjectWrapper.GetPropertyValue(propertyName);
				if (multiplyByHealthRatio)
				{
					float healthRatio = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.Health) / simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
					value *= healthRatio;
				}
				sum += value;
			}

			return sum;
		}



		private static readonly StaticString MilitaryPowerCoefficientKey = "Gameplay/Encounter/SimpleEncounterMaximumMPCoefForRetreat";
		private static float MilitaryPowerCoefficient = -1f;

		/// <summary>
		/// Assigned in Begin; both the shuffle and the damage draws use it, so a rerun with the
		/// same encounter id and inputs draws the same numbers.
		/// </summary>
		private Cyrotor.Utilities.Random random;
	}
