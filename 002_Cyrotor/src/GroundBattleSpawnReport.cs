/*
 * Builds, for a ground battle at a colonized star system, a snapshot of what each side can field
 * when the battle spawns, with the attacker at index 0 and the defender at index 1. The snapshot
 * holds the manpower each side commits and its per-turn cap, how that manpower splits into troop
 * counts by per-type weights and costs, which strategies pass their prerequisites, and how much
 * extra manpower and how many extra troops each strategy would add. Instantiate fills the report
 * in order: weights first, then strategies, then manpower, then base counts. Last, it
 * trial-applies each strategy's effect descriptors to the defender system to measure the gain,
 * then puts back the system's own strategy descriptors. The report and its three helper types
 * persist two ways: Pack/Unpack use a fixed binary layout whose field order must match on both
 * sides, and SerializeElements uses named elements with a version gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// SerializeElements reads OpponentAdditionalInitManpower, OpponentManPowerLimits and
/// OpponentTotalManPowers only at version 1 or above; older data gets defaults for them.
/// </summary>
[SerializationVersion(1)]
public class GroundBattleSpawnReport : ISerializable {
	/// <summary>
	/// Manpower each side commits at spawn, indexed by opponent: its total manpower clamped to its
	/// per-turn limit.
	/// </summary>
	public float[] OpponentInitManPowers;

	/// <summary>
	/// Each side's manpower before the per-turn cap: fleet stock, plus system stock for the
	/// defender, plus anything the caller passed in.
	/// </summary>
	public float[] OpponentTotalManPowers;

	/// <summary>
	/// Per-turn cap for each side: the empire's maximum per ground battle turn plus the system's
	/// bonus for that opponent.
	/// </summary>
	public float[] OpponentManPowerLimits;

	/// <summary>
	/// Troop counts per opponent, then per troop type in GroundBattleTroopType name order; the
	/// accessors below read type 0 as infantry, 1 as tank and 2 as plane.
	/// </summary>
	public int[][] OpponentTroopTypeInitCounts;

	/// <summary>
	/// For each opponent, maps a strategy name to per-troop-type differences between counts
	/// computed with that strategy's extra manpower and the base counts.
	/// </summary>
	public GroundBattleSpawnReportAdditionalUnitCount[] OpponentAdditionalInitCounts;

	/// <summary>
	/// For each opponent, maps a strategy name to the extra manpower it yields; only strategies
	/// with a nonzero result appear.
	/// </summary>
	public GroundBattleSpawnReportAdditionalManPower[] OpponentAdditionalInitManpower;

	/// <summary>
	/// Per opponent, the manpower weight of each troop type, read from that side's empire by
	/// ComputeTroopTypeWeights.
	/// </summary>
	public float[][] OpponentTroopTypeWeights;

	/// <summary>
	/// Sum of each opponent's troop type weights; it is the divisor that turns a weight into a
	/// share of manpower.
	/// </summary>
	public float[] OpponentTroopTypeTotalWeight;

	/// <summary>
	/// Per opponent, every strategy whose prerequisites did not raise the Discard flag, together
	/// with any other failure flags it raised.
	/// </summary>
	public GroundBattleSpawnReportAvailableStrategy[][] AvailableStrategies;

	/// <summary>
	/// The accessors from here down index opponent 0 as attacker and 1 as defender, and they need
	/// the arrays to be filled first, either by Instantiate or by deserialization.
	/// </summary>
	public int AttackerInfantryInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[0];
		}
	}

	public float AttackerInitManPower
	{
		get
		{
			return this.OpponentInitManPowers[0];
		}
	}

	public int AttackerPlaneInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[2];
		}
	}

	public int AttackerTankInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[1];
		}
	}

	public int[] AttackerTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[0];
		}
	}

	public int DefenderInfantryInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[0];
		}
	}

	public float DefenderInitManPower
	{
		get
		{
			return this.OpponentInitManPowers[1];
		}
	}

	public int DefenderPlaneInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[2];
		}
	}

	public int DefenderTankInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[1];
		}
	}

	public int[] DefenderTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[1];
		}
	}

	/// <summary>
	/// totalManpower, when given, is changed in place and seeds each side's manpower.
	/// additionalFleetManpower, when given, receives the fleet manpower added for each side.
	/// previousTurnManpowers is subtracted before spawning troops, and previousTurntroopTypeCounts
	/// is added to the resulting counts.
	/// </summary>
	public static GroundBattleSpawnReport Instantiate(Empire attackerEmpire, Empire attackerDisplayedEmpire, ColonizedStarSystem defender, float[] totalManpower = null, float[] additionalFleetManpower = null, float[] additionalPopulationManpower = null, float[] previousTurnManpowers = null, int[][] previousTurntroopTypeCounts = null)
	{
		GroundBattleSpawnReport groundBattleSpawnReport = new GroundBattleSpawnReport();
		Game.AssertNotNull(defender);
		// With no caller totals, both sides start from zero and build up only from system and
		// fleet stocks below.
		if (totalManpower == null)
		{
			totalManpower = new float[GroundBattle.OpponentCount];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				totalManpower[i] = 0f;
			}
		}
		// Weights must exist before the troop counts further down, which divide by them.
		groundBattleSpawnReport.ComputeTroopTypeWeights(attackerEmpire, defender);
		Empire empire = defender.Empire;
		int attackerIndex = 0;
		int defenderIndex = 1;
		// The attacker's prerequisite and interpreter object comes from the displayed empire.
		// Manpower limits and costs later come from attackerEmpire itself.
		SimulationObject[] simulationObjects = new SimulationObject[GroundBattle.OpponentCount];
		simulationObjects[attackerIndex] = attackerDisplayedEmpire.SimulationObject;
		simulationObjects[defenderIndex] = defender.Empire.SimulationObject;
		groundBattleSpawnReport.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[GroundBattle.OpponentCount][];
		IDatabase<GroundBattleStrategyDefinition> strategyDatabase = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(strategyDatabase);
		List<GroundBattleSpawnReportAvailableStrategy>[] strategyLists = new List<GroundBattleSpawnReportAvailableStrategy>[GroundBattle.OpponentCount];
		for (int i = 0; i < strategyLists.Length; i++)
		{
			strategyLists[i] = new List<GroundBattleSpawnReportAvailableStrategy>();
		}
		GroundBattleStrategyDefinition[] strategyDefinitions = strategyDatabase.GetValues();
		// One flag list is reused for every strategy and is cleared after each one, so flags never
		// carry over between definitions.
		List<StaticString> failureFlags = new List<StaticString>();
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
		InterpreterContext interpreterContext = new InterpreterContext();
		prerequisiteContext.InterpreterContext = interpreterContext;
		// Registered names that strategy prerequisites can refer to while they are evaluated.
		interpreterContext.Register(new StaticString("AttackerEmpire"), simulationObjects[attackerIndex]);
		interpreterContext.Register(new StaticString("DefenderEmpire"), simulationObjects[defenderIndex]);
		interpreterContext.Register(new StaticString("DefenderSystem"), defender.SimulationObject);
		IColonizedStarSystemRepositoryService starSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(starSystemRepository);
		// Registers, as AttackerLostSystem, the first attacker-owned system at this node that is
		// in Lost state; if none exists, the name stays unregistered.
		foreach (ColonizedStarSystem colonizedStarSystem in starSystemRepository.GetValues(defender.NodePosition))
		{
			if (colonizedStarSystem.Empire == attackerEmpire && colonizedStarSystem.State == StarSystemState.Lost)
			{
				interpreterContext.Register(new StaticString("AttackerLostSystem"), colonizedStarSystem.SimulationObject);
				break;
			}
		}
		for (int i = 0; i < strategyDefinitions.Length; i++)
		{
			GroundBattleStrategyDefinition groundBattleStrategyDefinition = strategyDefinitions[i];
			// The definition's Opponent value picks both the side whose simulation object the
			// prerequisites are checked against and the list that receives the strategy.
			int opponent = (int)groundBattleStrategyDefinition.Opponent;
			prerequisiteContext.SimulationObject = simulationObjects[opponent];
			Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, groundBattleStrategyDefinition, ref failureFlags);
			// Discard drops the strategy entirely. Any other flag keeps it listed, but its
			// IsEnabled is then false.
			if (!failureFlags.Contains(new StaticString("Discard")))
			{
				// ToArray copies the flags, so the Clear below does not empty the stored array.
				GroundBattleSpawnReportAvailableStrategy item = new GroundBattleSpawnReportAvailableStrategy
				{
					Name = groundBattleStrategyDefinition.Name,
					FailureFlags = failureFlags.ToArray()
				};
				strategyLists[opponent].Add(item);
			}
			failureFlags.Clear();
		}
		for (int i = 0; i < strategyLists.Length; i++)
		{
			groundBattleSpawnReport.AvailableStrategies[i] = strategyLists[i].ToArray();
		}
		float systemManpowerStock = defender.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		// The system stock is added only while the defender total is zero or less, so a positive
		// defender total from the caller is used as it stands.
		if (totalManpower[defenderIndex] <= 0f)
		{
			totalManpower[defenderIndex] += systemManpowerStock;
		}
		// A docked fleet counts only when both its Empire and its DisplayedEmpire match one side;
		// fleets matching neither side add nothing.
		for (int i = 0; i < defender.Node.DockedEntities.Count; i++)
		{
			Fleet fleet = defender.Node.DockedEntities[i];
			if (fleet.Empire == attackerEmpire && fleet.DisplayedEmpire == attackerDisplayedEmpire)
			{
				float attackerFleetManpower = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
				totalManpower[attackerIndex] += attackerFleetManpower;
				if (additionalFleetManpower != null)
				{
					additionalFleetManpower[attackerIndex] += attackerFleetManpower;
				}
			}
			else if (fleet.Empire == empire && fleet.DisplayedEmpire == empire)
			{
				float defenderFleetManpower = fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
				totalManpower[defenderIndex] += defenderFleetManpower;
				if (additionalFleetManpower != null)
				{
					additionalFleetManpower[defenderIndex] += defenderFleetManpower;
				}
			}
		}
		string[] opponentNames = Enum.GetNames(typeof(GroundBattleOpponent));
		string[] troopTypeNames = Enum.GetNames(typeof(GroundBattleTroopType));
		// Limits, weights and troop costs use the attacker's actual empire, not the displayed one.
		Empire[] empires = new Empire[]
		{
			attackerEmpire,
			empire
		};
		groundBattleSpawnReport.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
		groundBattleSpawnReport.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
		// Example: an empire maximum of 100 plus a system bonus of 20 gives a limit of 120; with a
		// total of 150, the side commits 120 and its total stays 150.
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			groundBattleSpawnReport.OpponentManPowerLimits[i] = empires[i].GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
			// The bonus property name is formatted with the opponent's enum name, so each side
			// reads its own bonus.
			groundBattleSpawnReport.OpponentManPowerLimits[i] += defender.GetPropertyValue((StaticString)string.Format((string)SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, opponentNames[i]));
			groundBattleSpawnReport.OpponentInitManPowers[i] = Math.Min(totalManpower[i], groundBattleSpawnReport.OpponentManPowerLimits[i]);
			groundBattleSpawnReport.OpponentTotalManPowers[i] = totalManpower[i];
		}
		groundBattleSpawnReport.OpponentTroopTypeInitCounts = new int[GroundBattle.OpponentCount][];
		for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
		{
			Empire opponentEmpire = empires[opponentIndex];
			float initManpower = groundBattleSpawnReport.OpponentInitManPowers[opponentIndex];
			float spawnManpower = initManpower;
			// Manpower already spent on earlier turns is taken off here; the counts carried over
			// from those turns are added back per type below.
			if (previousTurnManpowers != null)
			{
				spawnManpower -= previousTurnManpowers[opponentIndex];
			}
			groundBattleSpawnReport.OpponentTroopTypeInitCounts[opponentIndex] = new int[troopTypeNames.Length];
			for (int i = 0; i < troopTypeNames.Length; i++)
			{
				string propertyName = troopTypeNames[i];
				// Example: weights 2, 1, 1 give a total of 4; with 80 spawn manpower, infantry
				// gets 0.5 × 80 = 40, and at a cost of 10 that is 4 troops.
				float weightRatio = groundBattleSpawnReport.OpponentTroopTypeWeights[opponentIndex][i] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[opponentIndex];
				float troopManpower = spawnManpower * weightRatio;
				float troopCost = opponentEmpire.GetPropertyValue((StaticString)string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, propertyName));
				// Flooring drops any manpower left over below one troop's cost.
				groundBattleSpawnReport.OpponentTroopTypeInitCounts[opponentIndex][i] = Mathf.FloorToInt(troopManpower / troopCost);
				if (previousTurntroopTypeCounts != null)
				{
					groundBattleSpawnReport.OpponentTroopTypeInitCounts[opponentIndex][i] += previousTurntroopTypeCounts[opponentIndex][i];
				}
			}
		}
		groundBattleSpawnReport.OpponentAdditionalInitCounts = new GroundBattleSpawnReportAdditionalUnitCount[opponentNames.Length];
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		for (int i = 0; i < opponentNames.Length; i++)
		{
			groundBattleSpawnReport.OpponentAdditionalInitCounts[i] = new GroundBattleSpawnReportAdditionalUnitCount();
		}
		List<SimulationDescriptor> attackerStrategyDescriptors = new List<SimulationDescriptor>();
		// Each side's current strategy descriptors are saved and stripped, so each trial below
		// measures one strategy's effects alone; they are re-added after the loop.
		defender.FillDescriptorListFromType(GroundBattle.AttackerStrategyDescriptorType, ref attackerStrategyDescriptors);
		defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
		List<SimulationDescriptor> defenderStrategyDescriptors = new List<SimulationDescriptor>();
		defender.FillDescriptorListFromType(GroundBattle.DefenderStrategyDescriptorType, ref defenderStrategyDescriptors);
		defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
		IDatabase<GroundBattleStrategyDefinition> strategyDefinitionDatabase = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(strategyDefinitionDatabase);
		groundBattleSpawnReport.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
		for (int i = 0; i < opponentNames.Length; i++)
		{
			groundBattleSpawnReport.OpponentAdditionalInitManpower[i] = new GroundBattleSpawnReportAdditionalManPower();
			// Every listed strategy is trialled, including those kept with failure flags.
			for (int k = 0; k < groundBattleSpawnReport.AvailableStrategies[i].Length; k++)
			{
				StaticString name = groundBattleSpawnReport.AvailableStrategies[i][k].Name;
				GroundBattleStrategyDefinition groundBattleStrategyDefinition;
				if (strategyDefinitionDatabase.TryGetValue(name, out groundBattleStrategyDefinition))
				{
					for (int l = 0; l < groundBattleStrategyDefinition.EffectDescriptors.Length; l++)
					{
						// The effect descriptors are added, and the refresh makes the system's
						// properties reflect them before they are read.
						defender.AddDescriptor(groundBattleStrategyDefinition.EffectDescriptors[l], false);
					}
					defender.Refresh(false);
					int[] initCounts = groundBattleSpawnReport.OpponentTroopTypeInitCounts[i];
					float strategyInitManpower = groundBattleSpawnReport.OpponentInitManPowers[i];
					float additionalManpower = 0f;
					// The limit is recomputed after the trial effects apply, so a strategy that
					// raises the cap shows up here.
					float manpowerLimit = empires[i].GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
					manpowerLimit += defender.GetPropertyValue((StaticString)string.Format((string)SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, opponentNames[i]));
					// Example: a new limit of 150, a total of 150 and 120 committed give 30 extra
					// manpower. If the reachable amount is not above the committed amount, no
					// extra is added.
					float reachableManpower = Math.Min(manpowerLimit, groundBattleSpawnReport.OpponentTotalManPowers[i]);
					if (reachableManpower > strategyInitManpower)
					{
						additionalManpower += reachableManpower - strategyInitManpower;
					}
					// For the defender only, population converts to manpower: the permanent
					// conversion first, capped at population, then the temporary one from what
					// remains. Example: population 10, with permanent count 4 at rate 2, gives 8;
					// 6 people remain; a temporary count of 8 is capped to 6, and at rate 1 that
					// gives 6, for 14 in all.
					if (i == defenderIndex)
					{
						int population = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.Population);
						float permanentConversionRate = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerPermanentConversionRate);
						int permanentConversionCount = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationPermanentConversionCount);
						permanentConversionCount = Math.Min(permanentConversionCount, population);
						additionalManpower += permanentConversionCount * permanentConversionRate;
						population -= permanentConversionCount;
						float temporaryConversionRate = defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerTemporaryConversionRate);
						int temporaryConversionCount = (int)defender.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationTemporaryConversionCount);
						temporaryConversionCount = Math.Min(temporaryConversionCount, population);
						additionalManpower += temporaryConversionCount * temporaryConversionRate;
					}
					if (additionalManpower != 0f)
					{
						groundBattleSpawnReport.OpponentAdditionalInitManpower[i].AdditionalManpowerByStrategies.Add(name, additionalManpower);
						int[] additionalUnits = new int[GroundBattle.TroopTypeCount];
						// These counts use the committed manpower plus the extra. They do not
						// subtract previousTurnManpowers or add previous-turn counts, and the
						// value stored is this count minus the base count for the type.
						float strategyTotalManpower = strategyInitManpower + additionalManpower;
						for (int m = 0; m < troopTypeNames.Length; m++)
						{
							string troopTypeName = troopTypeNames[m];
							float weightRatio = groundBattleSpawnReport.OpponentTroopTypeWeights[i][m] / groundBattleSpawnReport.OpponentTroopTypeTotalWeight[i];
							float troopManpower = strategyTotalManpower * weightRatio;
							float troopCost = empires[i].GetPropertyValue((StaticString)string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, troopTypeName));
							int troopCount = Mathf.FloorToInt(troopManpower / troopCost);
							additionalUnits[m] = troopCount - initCounts[m];
						}
						groundBattleSpawnReport.OpponentAdditionalInitCounts[i].AdditionalUnitsByStrategies.Add(name, additionalUnits);
					}
					// The trial effects are cleared by descriptor type, which removes them only if
					// they carry one of the two strategy descriptor types.
					defender.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
					defender.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
				}
			}
		}
		// The descriptors saved before the trials are put back, and the final refresh makes the
		// system's properties reflect them again.
		if (attackerStrategyDescriptors.Count > 0)
		{
			for (int i = 0; i < attackerStrategyDescriptors.Count; i++)
			{
				defender.AddDescriptor(attackerStrategyDescriptors[i], false);
			}
		}
		if (defenderStrategyDescriptors.Count > 0)
		{
			for (int i = 0; i < defenderStrategyDescriptors.Count; i++)
			{
				defender.AddDescriptor(defenderStrategyDescriptors[i], false);
			}
		}
		defender.Refresh(false);
		return groundBattleSpawnReport;
	}

	/// <summary>
	/// Writes the binary layout that Unpack reads back in the same order. Floats are widened to
	/// doubles, the fixed arrays must hold OpponentCount by TroopTypeCount entries, and each
	/// strategy array is prefixed by its length.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			writer.Write((double)this.OpponentInitManPowers[i]);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			writer.Write((double)this.OpponentTotalManPowers[i]);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			writer.Write((double)this.OpponentManPowerLimits[i]);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				writer.Write(this.OpponentTroopTypeInitCounts[i][j]);
			}
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentAdditionalInitCounts[i].Pack(writer);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentAdditionalInitManpower[i].Pack(writer);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				writer.Write((double)this.OpponentTroopTypeWeights[i][j]);
			}
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			writer.Write((double)this.OpponentTroopTypeTotalWeight[i]);
		}
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			GroundBattleSpawnReportAvailableStrategy[] strategies = this.AvailableStrategies[i];
			writer.Write(strategies.Length);
			for (int j = 0; j < strategies.Length; j++)
			{
				strategies[j].Pack(writer);
			}
		}
	}

	/// <summary>
	/// Rebuilds every array at its fixed size and reads fields in Pack's order. Doubles are
	/// narrowed back to floats, and the strategy counts go through ReadElementCount.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentInitManPowers[i] = (float)reader.ReadDouble();
		}
		this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentTotalManPowers[i] = (float)reader.ReadDouble();
		}
		this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentManPowerLimits[i] = (float)reader.ReadDouble();
		}
		this.OpponentTroopTypeInitCounts = new int[GroundBattle.OpponentCount][];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentTroopTypeInitCounts[i] = new int[GroundBattle.TroopTypeCount];
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				this.OpponentTroopTypeInitCounts[i][j] = reader.ReadInt32();
			}
		}
		this.OpponentAdditionalInitCounts = new GroundBattleSpawnReportAdditionalUnitCount[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentAdditionalInitCounts[i] = new GroundBattleSpawnReportAdditionalUnitCount();
			this.OpponentAdditionalInitCounts[i].Unpack(reader);
		}
		this.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentAdditionalInitManpower[i] = new GroundBattleSpawnReportAdditionalManPower();
			this.OpponentAdditionalInitManpower[i].Unpack(reader);
		}
		this.OpponentTroopTypeWeights = new float[GroundBattle.OpponentCount][];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentTroopTypeWeights[i] = new float[GroundBattle.TroopTypeCount];
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				this.OpponentTroopTypeWeights[i][j] = (float)reader.ReadDouble();
			}
		}
		this.OpponentTroopTypeTotalWeight = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.OpponentTroopTypeTotalWeight[i] = (float)reader.ReadDouble();
		}
		this.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[GroundBattle.OpponentCount][];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			int count = GroundBattleSpawnReport.ReadElementCount(reader);
			this.AvailableStrategies[i] = new GroundBattleSpawnReportAvailableStrategy[count];
			for (int j = 0; j < count; j++)
			{
				this.AvailableStrategies[i][j] = new GroundBattleSpawnReportAvailableStrategy();
				this.AvailableStrategies[i][j].Unpack(reader);
			}
		}
	}

	/// <summary>
	/// Rejects a negative count and, on a seekable stream, a count larger than the bytes still
	/// unread, since each element needs at least one byte. Example: with 10 bytes left, a count of
	/// 50 throws InvalidDataException.
	/// </summary>
	private static int ReadElementCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}

	/// <summary>
	/// Reads each side's per-troop-type manpower weight from its empire and sums them. Example:
	/// weights 3, 2 and 1 give a total of 6, so the first type later receives half the manpower.
	/// The attacker uses attackerEmpire and the defender uses the system's owner.
	/// </summary>
	public void ComputeTroopTypeWeights(Empire attackerEmpire, ColonizedStarSystem defender)
	{
		string[] troopTypeNames = Enum.GetNames(typeof(GroundBattleTroopType));
		Empire[] empires = new Empire[]
		{
			attackerEmpire,
			defender.Empire
		};
		this.OpponentTroopTypeWeights = new float[GroundBattle.OpponentCount][];
		this.OpponentTroopTypeTotalWeight = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			Empire empire = empires[i];
			this.OpponentTroopTypeWeights[i] = new float[troopTypeNames.Length];
			this.OpponentTroopTypeTotalWeight[i] = 0f;
			for (int j = 0; j < troopTypeNames.Length; j++)
			{
				string troopTypeName = troopTypeNames[j];
				this.OpponentTroopTypeWeights[i][j] = empire.GetPropertyValue((StaticString)string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, troopTypeName));
				this.OpponentTroopTypeTotalWeight[i] += this.OpponentTroopTypeWeights[i][j];
			}
		}
	}

	/// <summary>
	/// Returns the largest extra count that any strategy gives the troop type, never below 0. With
	/// no counts or no strategies it returns 0. Example: strategies giving 2 and 5 return 5, while
	/// all-negative values return 0.
	/// </summary>
	public int GetBestManpowerAdditionalCount(int opponentIndex, int troopIndex)
	{
		int bestCount = 0;
		if (this.OpponentAdditionalInitCounts != null)
		{
			foreach (KeyValuePair<StaticString, int[]> strategyUnits in this.OpponentAdditionalInitCounts[opponentIndex].AdditionalUnitsByStrategies)
			{
				int count = strategyUnits.Value[troopIndex];
				if (count > bestCount)
				{
					bestCount = count;
				}
			}
		}
		return bestCount;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// The same calls read or write depending on the serializer. At version 1 or above, the
	/// manpower, limit and total fields are stored by name; older data skips the additional
	/// manpower element and fills defaults.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		this.OpponentInitManPowers = serializer.SerializeElement<float>("OpponentInitManPowers", this.OpponentInitManPowers);
		this.OpponentTroopTypeInitCounts = serializer.SerializeElement<int[]>("OpponentTroopTypeInitCounts", this.OpponentTroopTypeInitCounts);
		this.OpponentAdditionalInitCounts = serializer.SerializeElement<GroundBattleSpawnReportAdditionalUnitCount>("OpponentAdditionalInitCounts", this.OpponentAdditionalInitCounts);
		this.OpponentTroopTypeWeights = serializer.SerializeElement<float[]>("OpponentTroopTypeWeights", this.OpponentTroopTypeWeights);
		this.OpponentTroopTypeTotalWeight = serializer.SerializeElement<float>("OpponentTroopTypeTotalWeight", this.OpponentTroopTypeTotalWeight);
		if (versionNumber >= 1u)
		{
			this.OpponentAdditionalInitManpower = serializer.SerializeElement<GroundBattleSpawnReportAdditionalManPower>("OpponentAdditionalInitManpower", this.OpponentAdditionalInitManpower);
		}
		else
		{
			// The stored element is skipped, and each opponent gets an empty strategy-to-manpower
			// map.
			serializer.Skip("OpponentAdditionalInitManpower");
			this.OpponentAdditionalInitManpower = new GroundBattleSpawnReportAdditionalManPower[GroundBattle.OpponentCount];
			for (int i = 0; i < this.OpponentAdditionalInitManpower.Length; i++)
			{
				this.OpponentAdditionalInitManpower[i] = new GroundBattleSpawnReportAdditionalManPower();
			}
		}
		this.AvailableStrategies = serializer.SerializeElement<GroundBattleSpawnReportAvailableStrategy[]>("AvailableStrategies", this.AvailableStrategies);
		if (versionNumber >= 1u)
		{
			this.OpponentManPowerLimits = serializer.SerializeElement<float>("OpponentManPowerLimits", this.OpponentManPowerLimits);
			this.OpponentTotalManPowers = serializer.SerializeElement<float>("OpponentTotalManPowers", this.OpponentTotalManPowers);
		}
		else
		{
			// Older data has no limits or totals, so both are set to the committed manpower, which
			// leaves no headroom above it.
			this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
			this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
			for (int i = 0; i < this.OpponentManPowerLimits.Length; i++)
			{
				this.OpponentManPowerLimits[i] = this.OpponentInitManPowers[i];
				this.OpponentTotalManPowers[i] = this.OpponentInitManPowers[i];
			}
		}
	}
}

/// <summary>
/// Holds one side's extra manpower per strategy name; the binary form is a count followed by
/// name/value pairs.
/// </summary>
public class GroundBattleSpawnReportAdditionalManPower : ISerializable {
	public Dictionary<StaticString, float> AdditionalManpowerByStrategies = new Dictionary<StaticString, float>();

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AdditionalManpowerByStrategies = serializer.SerializeElement<StaticString, float>("AdditionalManpowerByStrategies", this.AdditionalManpowerByStrategies);
	}

	/// <summary>
	/// The values are written as 4-byte singles, not as doubles like the report's own floats, and
	/// Unpack reads them back with ReadSingle.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.AdditionalManpowerByStrategies.Count);
		foreach (KeyValuePair<StaticString, float> strategyManpower in this.AdditionalManpowerByStrategies)
		{
			writer.Write((string)strategyManpower.Key);
			writer.Write(strategyManpower.Value);
		}
	}

	/// <summary>
	/// Adds to the existing map without clearing it. A repeated name makes Dictionary.Add throw.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			StaticString key = (StaticString)reader.ReadString();
			float value = reader.ReadSingle();
			this.AdditionalManpowerByStrategies.Add(key, value);
		}
	}
}

/// <summary>
/// Holds one side's extra troops per strategy name, each as an array of TroopTypeCount integers.
/// </summary>
public class GroundBattleSpawnReportAdditionalUnitCount : ISerializable {
	public Dictionary<StaticString, int[]> AdditionalUnitsByStrategies = new Dictionary<StaticString, int[]>();

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AdditionalUnitsByStrategies = serializer.SerializeElement<StaticString, int[]>("AdditionalUnitsByStrategies", this.AdditionalUnitsByStrategies);
	}

	/// <summary>
	/// Writes exactly TroopTypeCount integers per entry, so each stored array must be at least that
	/// long.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.AdditionalUnitsByStrategies.Count);
		foreach (KeyValuePair<StaticString, int[]> strategyUnits in this.AdditionalUnitsByStrategies)
		{
			writer.Write((string)strategyUnits.Key);
			for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
			{
				writer.Write(strategyUnits.Value[i]);
			}
		}
	}

	/// <summary>
	/// Adds to the existing map, and a repeated strategy name makes Dictionary.Add throw.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			StaticString key = (StaticString)reader.ReadString();
			int[] unitCounts = new int[GroundBattle.TroopTypeCount];
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				unitCounts[j] = reader.ReadInt32();
			}
			this.AdditionalUnitsByStrategies.Add(key, unitCounts);
		}
	}
}

/// <summary>
/// One strategy offered to a side: its name and the prerequisite flags that block it, where an
/// empty or null list means it is usable.
/// </summary>
public class GroundBattleSpawnReportAvailableStrategy : ISerializable {
	public StaticString Name;

	public StaticString[] FailureFlags;

	public bool IsEnabled
	{
		get
		{
			return this.FailureFlags == null || this.FailureFlags.Length == 0;
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeElement<StaticString>("Name", this.Name);
		this.FailureFlags = serializer.SerializeElement<StaticString>("FailureFlags", this.FailureFlags);
	}

	/// <summary>
	/// FailureFlags must not be null here; Instantiate always sets it from a list copy.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write((string)this.Name);
		writer.Write(this.FailureFlags.Length);
		for (int i = 0; i < this.FailureFlags.Length; i++)
		{
			writer.Write((string)this.FailureFlags[i]);
		}
	}

	public void Unpack(BinaryReader reader)
	{
		this.Name = (StaticString)reader.ReadString();
		int count = GroundBattleSpawnReportAvailableStrategy.ReadElementCount(reader);
		this.FailureFlags = new StaticString[count];
		for (int i = 0; i < count; i++)
		{
			this.FailureFlags[i] = (StaticString)reader.ReadString();
		}
	}

	/// <summary>
	/// Applies the same count checks as the report's reader to the failure flag count read in
	/// Unpack.
	/// </summary>
	private static int ReadElementCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}
}
