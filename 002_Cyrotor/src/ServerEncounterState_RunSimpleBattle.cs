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


	/// <summary>
	/// Settles a simple encounter in one step: an automatic retreat if one applies, otherwise
	/// computed damage spread over both sides' ships, then one order with the result.
	/// </summary>
	public class ServerEncounterState_RunSimpleBattle : ServerEncounterState
	{
		public ServerEncounterState_RunSimpleBattle(ServerEncounter serverEncounter)
			: base(serverEncounter)
		{ }



		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);

			Encounter encounter = this.ServerEncounter.GetEncounter();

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
			// The generator must be seeded before this call, because the damage spread shuffles
			// ships and draws from it.
			RunSimplifiedEncounter(encounter);

			// always jump to report validation state
			this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_ReportValidated));
		}

		/// <summary>
		/// Attacker and defender are the first group of each role, and First throws if a role has
		/// none. Each returned map has every ship of its side as a key.
		/// </summary>
		public void RunSimplifiedEncounter(Encounter encounter)
		{
			EncounterGroup encounterGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
			EncounterGroup encounterGroup2 = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
			List<Ship> initialSetupShips = encounterGroup.GetInitialSetupShips();
			List<Ship> initialSetupShips2 = encounterGroup2.GetInitialSetupShips();
			// dictionary holds damage to defender ships and dictionary2 holds damage to attacker
			// ships.
			Dictionary<GameEntityGUID, float> dictionary = null;
			Dictionary<GameEntityGUID, float> dictionary2 = null;
			EncounterGroup encounterGroup3 = this.CheckForRetreatingGroup(encounter, encounterGroup, encounterGroup2, initialSetupShips, initialSetupShips2);

			// check if one of the leader has to retreat
			if (encounterGroup3 == encounterGroup)
			{
				// A retreating side takes the fixed retreat damage and the other side takes none.
				dictionary2 = this.GetRetreatDamages(initialSetupShips);
				dictionary = new Dictionary<GameEntityGUID, float>();
				for (int i = 0; i < initialSetupShips2.Count; i++)
				{
					Ship ship = initialSetupShips2[i];
					dictionary[ship.GUID] = 0f;
				}
			}
			else if (encounterGroup3 == encounterGroup2)
			{
				dictionary = this.GetRetreatDamages(initialSetupShips2);
				dictionary2 = new Dictionary<GameEntityGUID, float>();
				for (int i = 0; i < initialSetupShips.Count; i++)
				{
					Ship ship = initialSetupShips[i];
					dictionary2[ship.GUID] = 0f;
				}
			}
			else
			{
				float num;
				float num2;
				this.ComputeSimplifiedEffectiveDamagePercentage(encounterGroup, initialSetupShips, encounterGroup2, initialSetupShips2, out num, out num2);
				// The attacker's percentage is applied to defender ships and the defender's
				// percentage to attacker ships.
				dictionary = this.ComputeSimplifiedDamageRepartition(initialSetupShips2, num);
				dictionary2 = this.ComputeSimplifiedDamageRepartition(initialSetupShips, num2);
			}

			// The order takes attacker damages before defender damages.
			OrderApplySimplifiedEncounter order = new OrderApplySimplifiedEncounter(encounter.GUID, dictionary2, dictionary);
			this.ServerEncounter.PostOrder(order, true);
		}



		/// <summary>
		/// The defender is checked first, so if both sides qualify only the defender retreats. A
		/// side is checked only when it has no player or a headless player, or when
		/// ForceSimpleEncounter is set. Returns null if nobody retreats.
		/// </summary>
		private EncounterGroup CheckForRetreatingGroup(Encounter encounter, EncounterGroup attacker, EncounterGroup defender, List<Ship> attackerShips, List<Ship> defenderShips)
		{
			IPlayerRepositoryService service = Services.GetService<IPlayerRepositoryService>();

			if (service == null)
			{
				this.ServerEncounter.RaiseError();
				return null;
			}

			// check if defender(s) should automatically retreat
			float num = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.RelativeMilitaryPower, false);
			float num2 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.RelativeMilitaryPower, false);
			// Each side's fleet comes from its first ship, so both lists need at least one ship.
			Fleet fleet = attackerShips[0].Garrison as Fleet;
			Fleet fleet2 = defenderShips[0].Garrison as Fleet;
			Player player = service.GetPlayerByEmpireIndex(defender.Leader.Empire.Index);

			if (player == null || player.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
			{
				if (this.ShouldRetreat(fleet2, num2, num))
				{
					OrderSetEncounterContendersMode order = new OrderSetEncounterContendersMode(encounter.GUID, defender.Index, defender.Leader.Empire.Index, EncounterMode.Retreat);
					this.ServerEncounter.PostOrder(order, true);
					return defender;
				}
			}

			// then check if attackers should automatically retreat
			Player player2 = service.GetPlayerByEmpireIndex(attacker.Leader.Empire.Index);

			if (player2 == null || player2.Type == PlayerType.Headless || Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
			{
				if (this.ShouldRetreat(fleet, num, num2))
				{
					OrderSetEncounterContendersMode order2 = new OrderSetEncounterContendersMode(encounter.GUID, attacker.Index, attacker.Leader.Empire.Index, EncounterMode.Retreat);
					this.ServerEncounter.PostOrder(order2, true);
					return attacker;
				}
			}

			return null;
		}

		/// <summary>
		/// Retreat needs all of these: a major empire, a fleet health ratio above 0.60, an
		/// own-to-opposite power ratio at or below the registry coefficient, and an escape node.
		/// </summary>
		private bool ShouldRetreat(Fleet fleet, float contenderMilitaryPower, float oppositeMilitaryPower)
		{
			if (!(fleet.Empire is MajorEmpire))
			{
				return false;
			}

			// -1 marks the coefficient as not yet loaded. It is read from the registry once and
			// shared by all instances.
			if (MilitaryPowerCoefficient == -1f)
			{
				MilitaryPowerCoefficient = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(MilitaryPowerCoefficientKey);
			}

			// Should not retreat when the fleet is in bad shape
			float float_ = this.SumSimulationProperty<Ship>(fleet.Ships, SimulationProperties.Ship.Health, false) / this.SumSimulationProperty<Ship>(fleet.Ships, SimulationProperties.Ship.MaximumHealth, false);
			// For example, 700 of 1000 health gives 0.70, so the fleet may retreat; 600 of 1000
			// gives 0.60, so it stays.
			if (float_ <= 0.60f)
			{
				return false;
			}

			// For example, with a coefficient of 0.5, powers of 40 against 100 give 0.4, which
			// retreats if an escape node exists.
			bool flag = contenderMilitaryPower / oppositeMilitaryPower <= MilitaryPowerCoefficient;
			return flag && fleet.GetEscapeNode(null) != null;
		}

		/// <summary>
		/// Offensive and defensive powers are scaled by each ship's health ratio. Damage and
		/// absorption kinds count only as shares of their totals.
		/// </summary>
		private void ComputeSimplifiedEffectiveDamagePercentage(EncounterGroup attacker, List<Ship> attackerShips, EncounterGroup defender, List<Ship> defenderShips, out float attackerEffectiveDamagePercentage, out float defenderEffectiveDamagePercentage)
		{
			float num = 0.75f;
			float num2 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.OffensiveMilitaryPower, true);
			float num3 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);
			float num4 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondKinetic, false);
			float num5 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.DamagePerSecondBeam, false);
			float num6 = num4 + num5;
			// Shares are 0 when a side has no damage or absorption of that kind, which avoids 0/0.
			float num7 = (num6 <= 0f) ? 0f : (num4 / num6);
			float num8 = (num6 <= 0f) ? 0f : (num5 / num6);
			float num9 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.HullPlatingAbsorption, false);
			float num10 = this.SumSimulationProperty<Ship>(attackerShips, SimulationProperties.Ship.ShieldAbsorption, false);
			float num11 = num9 + num10;
			float num12 = (num11 <= 0f) ? 0f : (num9 / num11);
			float num13 = (num11 <= 0f) ? 0f : (num10 / num11);
			float num14 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.OffensiveMilitaryPower, true);
			float num15 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DefensiveMilitaryPower, true);
			float num16 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondMissile, false) + this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondKinetic, false);
			float num17 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondLaser, false) + this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.DamagePerSecondBeam, false);
			float num18 = num16 + num17;
			float num19 = (num18 <= 0f) ? 0f : (num16 / num18);
			float num20 = (num18 <= 0f) ? 0f : (num17 / num18);
			float num21 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.HullPlatingAbsorption, false);
			float num22 = this.SumSimulationProperty<Ship>(defenderShips, SimulationProperties.Ship.ShieldAbsorption, false);
			float num23 = num21 + num22;
			float num24 = (num23 <= 0f) ? 0f : (num21 / num23);
			float num25 = (num23 <= 0f) ? 0f : (num22 / num23);
			// The factor is 0.75 + 0.25 × (1 − match), where match pairs missile/kinetic with hull
			// plating and laser/beam with shields. For example, 100 offense, match 0.6 and 50
			// enemy defense give 100 × 0.85 / 50 = 1.7.
			float num26 = num2 * (num + (1f - (num7 * num24 + num8 * num25)) / (1f / (1f - num))) / num15;
			float num27 = num14 * (num + (1f - (num19 * num12 + num20 * num13)) / (1f / (1f - num))) / num3;

			Cyrotor.Unity.Simulation.SimulationProperty empireSimplifiedBattleMultiplier = attacker.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
			float attackerEmpireSimplifiedBattleModifier = 1.0f;
			if (empireSimplifiedBattleMultiplier != null)
				attackerEmpireSimplifiedBattleModifier = empireSimplifiedBattleMultiplier.Value;

			Cyrotor.Unity.Simulation.SimulationProperty empireSimplifiedBattleMultiplier2 = defender.Leader.Empire.SimulationObject.GetProperty(SimulationProperties.Empire.SimplifiedBattleDamageMultiplier);
			float defenderEmpireSimplifiedBattleModifier = 1.0f;
			if (empireSimplifiedBattleMultiplier2 != null)
				defenderEmpireSimplifiedBattleModifier = empireSimplifiedBattleMultiplier2.Value;

			// The result is capped at 1 before the empire multiplier, so a multiplier above 1 can
			// push it past 1. For example, 1.7 against 0.5 gives 1 to the attacker and min(1,
			// 1/1.7) × 0.5 ≈ 0.29 to the defender.
			attackerEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / num27) * num26) * attackerEmpireSimplifiedBattleModifier;
			defenderEffectiveDamagePercentage = Mathf.Min(1f, Mathf.Min(1f, 1f / num26) * num27) * defenderEmpireSimplifiedBattleModifier;
		}

		/// <summary>
		/// Spreads damagePercentage × total current health over the ships. For example, 0.5 of 300
		/// health gives 150. The shuffle reorders the caller's list. Any amount beyond the ships'
		/// total health stays unassigned. A duplicate ship GUID throws on Add.
		/// </summary>
		private Dictionary<GameEntityGUID, float> ComputeSimplifiedDamageRepartition(List<Ship> ships, float damagePercentage)
		{
			float num = this.SumSimulationProperty<Ship>(ships, SimulationProperties.Ship.Health, false);
			float num2 = damagePercentage * num;

			// A given seed always yields the same order and draws, so the same ships are hit for
			// the same encounter.
			ships.Shuffle(this.random);

			Dictionary<GameEntityGUID, float> dictionary = new Dictionary<GameEntityGUID, float>(ships.Count);
			for (int i = 0; i < ships.Count; i++)
			{
				Ship ship = ships[i];
				float num3 = 0f;

				// The first pass gives each ship a random part of the smaller of its health and
				// what remains.
				if (num2 > 0f)
				{
					float num4 = Mathf.Min((float)ship.Health, num2);
					num3 = (float)random.NextDouble() * num4;
					num2 -= num3;
				}

				dictionary.Add(ship.GUID, num3);
			}

			// The second pass tops ships up to their health, in the same order, until the total is
			// used.
			for (int i = 0; i < ships.Count && num2 > 0f; i++)
			{
				Ship ship = ships[i];
				float num3 = dictionary[ship.GUID];
				float num4 = Mathf.Min((float)ship.Health - num3, num2);
				dictionary[ship.GUID] += num4;
				num2 -= num4;
			}

			return dictionary;
		}

		/// <summary>
		/// Every ship of a retreating side takes 60% of its maximum health, whatever its current
		/// health. For example, 400 maximum health gives 240.
		/// </summary>
		private Dictionary<GameEntityGUID, float> GetRetreatDamages(List<Ship> ships)
		{
			Dictionary<GameEntityGUID, float> dictionary = new Dictionary<GameEntityGUID, float>();

			for (int i = 0; i < ships.Count; i++)
			{
				Ship ship = ships[i];
				dictionary.Add(ship.GUID, (float)ship.MaximumHealth * 0.60f);
			}

			return dictionary;
		}

		/// <summary>
		/// An empty list gives 0. With multiplyByHealthRatio, 200 power at 50 of 100 health adds
		/// 100.
		/// </summary>
		private float SumSimulationProperty<T>(List<T> simulationObjects, StaticString propertyName, bool multiplyByHealthRatio = false) where T : SimulationObjectWrapper
		{
			float num = 0f;
			for (int i = 0; i < simulationObjects.Count; i++)
			{
				SimulationObjectWrapper simulationObjectWrapper = simulationObjects[i];
				float num2 = simulationObjectWrapper.GetPropertyValue(propertyName);
				if (multiplyByHealthRatio)
				{
					float num3 = simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.Health) / simulationObjectWrapper.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
					num2 *= num3;
				}
				num += num2;
			}

			return num;
		}



		private static readonly StaticString MilitaryPowerCoefficientKey = "Gameplay/Encounter/SimpleEncounterMaximumMPCoefForRetreat";
		private static float MilitaryPowerCoefficient = -1f;

		private Cyrotor.Utilities.Random random;
	}
