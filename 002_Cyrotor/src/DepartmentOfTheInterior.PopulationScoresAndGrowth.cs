/*
 * Handles an empire's populations: population descriptors, rebellion orders, planet reserve
 * stocks, formula-driven growth and planet scores, and picking which population to act on. A
 * rebellion runs as a preprocessor and a processor on the same order. The preprocessor draws rebel
 * units, posts orders to remove them and posts orders to create a pirate fleet with a mission
 * against this empire. The processor then only resets the system's rebellion value. At turn end,
 * reserve stocks grow and are clamped, and the descriptors tied to each reserve level are rebuilt.
 * Growth and planet score evaluate registry formulas through static interpreter contexts that all
 * callers share, so evaluation is serialized with a lock.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Raised when a population count has changed.
	/// </summary>
	public event Action<StaticString> OnPopulationCountChanged;

	/// <summary>
	/// Loaded lazily from the simulation descriptor database and cached in a static field. If the
	/// lookup fails, an error is logged and the lookup runs again on a later access while the field
	/// is still null.
	/// </summary>
	public static SimulationDescriptor MajorPopulationDescriptor
	{
		get
		{
			if (majorPopulationDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (!database.TryGetValue(Population.MajorPopulationDescriptor, out majorPopulationDescriptor))
				{
					global::Game.LogError("Could not retrieve major population descriptor '{0}'.", Population.MajorPopulationDescriptor);
				}
			}
			return majorPopulationDescriptor;
		}
	}

	/// <summary>
	/// Same lazy lookup and caching as MajorPopulationDescriptor, but for the non-major population
	/// descriptor.
	/// </summary>
	public static SimulationDescriptor NonMajorPopulationDescriptor
	{
		get
		{
			if (nonMajorPopulationDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (!database.TryGetValue(Population.NonMajorPopulationDescriptor, out nonMajorPopulationDescriptor))
				{
					global::Game.LogError("Could not retrieve minor population descriptor '{0}'.", Population.NonMajorPopulationDescriptor);
				}
			}
			return nonMajorPopulationDescriptor;
		}
	}

	/// <summary>
	/// Gets the populations indexed by affinity.
	/// </summary>
	/// <value>
	/// The populations by affinity.
	/// </value>
	public Dictionary<StaticString, Population> PopulationsByAffinity
	{
		get
		{
			return populationsByAffinity;
		}
	}

	/// <summary>
	/// Gets the population count.
	/// </summary>
	public int PopulationCount
	{
		get
		{
			// Rounds the empire's float Population property to the nearest int. Mathf.RoundToInt
			// sends halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.Population));
		}
	}

	/// <summary>
	/// Returns false to reject the order when the system GUID is invalid, unknown, not a
	/// ColonizedStarSystem or not owned by this empire. Otherwise it chooses rebel units, posts one
	/// transfer order per affected affinity, and may post the fleet and mission orders. It still
	/// returns true when no suitable ship design exists at all; in that case only the population is
	/// removed.
	/// </summary>
	private bool TriggerStarSystemRebellionPreprocessor(OrderTriggerStarSystemRebellion order)
	{
		global::Game.AssertNotNull(order);
		if (!order.StarSystemGUID.IsValid)
		{
			global::Game.LogError("Preprocessor failed because the star system GUID is not valid.");
			return false;
		}
		IGameEntity value;
		if (!gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out value))
		{
			global::Game.LogError("Preprocessor failed because the star system could not be found in the repository.");
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = value as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			global::Game.LogError("Preprocessor failed because the star system entity is not of type ColonizedStarSystem.");
			return false;
		}
		if (colonizedStarSystem.Empire != base.Empire)
		{
			global::Game.LogError("Preprocessor failed because the star system is not owned by this empire.");
			return false;
		}
		// A quarter of the system population, rounded, with a minimum of 1. Population 10 gives
		// 2.5, which rounds to 2. Population 3 gives 0.75, which rounds to 1. Population 0 gives
		// 0, raised to 1.
		int rebelCount = Mathf.Max(Mathf.RoundToInt(colonizedStarSystem.PopulationCount * 0.25f), 1);
		if (rebelCount > 0)
		{
			// Adds one pool entry per unit of each non-invincible population. An affinity with
			// Count 3 appears three times, so each uniform draw weights an affinity by its size.
			List<StaticString> list = new List<StaticString>();
			foreach (KeyValuePair<StaticString, Population> item in colonizedStarSystem.PopulationsByAffinity)
			{
				for (int i = 0; i < item.Value.Count; i++)
				{
					if (!item.Value.PopulationDefinition.IsInvincible)
					{
						list.Add(item.Key);
					}
				}
			}
			// Rejects the order when every unit in the system is invincible or the system is
			// empty.
			if (list.Count == 0)
			{
				return false;
			}
			Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
			// Draws without replacement, stopping after rebelCount picks or when the pool runs out. The
			// dictionary tallies the picks per affinity.
			for (int j = 0; j < rebelCount && list.Count > 0; j++)
			{
				// The integer overload of Random.Range excludes the upper bound, so the index
				// always falls inside the pool.
				int index = UnityEngine.Random.Range(0, list.Count);
				StaticString key = list[index];
				if (dictionary.ContainsKey(key))
				{
					dictionary[key]++;
				}
				else
				{
					dictionary.Add(key, 1);
				}
				list.RemoveAt(index);
			}
			int removedCount = 0;
			foreach (KeyValuePair<StaticString, int> tally in dictionary)
			{
				// A negative count asks the transfer order to remove that many units of the
				// affinity. removedCount ends up equal to the number of draws, which is at most
				// rebelCount and at most the pool size. With a pool of 2 and rebelCount 3,
				// removedCount is 2.
				OrderTransferPopulationOnSystem transferOrder = new OrderTransferPopulationOnSystem(order.EmpireIndex, order.StarSystemGUID, tally.Key, -tally.Value);
				empire.PlayerControllers.Server.PostOrder(transferOrder);
				removedCount += tally.Value;
			}
			IGameService currentGameService = Services.GetService<IGameService>();
			// The first pirate empire owns the rebel fleet and supplies the second set of
			// candidate designs.
			PirateEmpire pirateEmpire = (currentGameService.Game as Game).EnumerablePirateEmpires.FirstOrDefault();
			List<ShipDesign> ownDesigns = new List<ShipDesign>();
			List<ShipDesign> pirateDesigns = new List<ShipDesign>();
			// The first pass collects this empire's designs and the second pass collects the
			// pirate empire's. Each design must carry the needed rebellion tag, lack the forbidden
			// tag and have a small or medium hull.
			for (int k = 0; k < 2; k++)
			{
				Empire empire = ((k == 0) ? this.empire : pirateEmpire);
				DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
				foreach (ShipDesign availableShipDesign in departmentOfDefense.AvailableShipDesigns)
				{
					// The check that this empire can edit the design applies only when the looped
					// empire is this agency's Empire, so pirate designs skip it.
					if ((base.Empire != empire || availableShipDesign.CanBeEditedBy(this.empire)) && availableShipDesign.Ship.GetTags().Contains(RebellionShipNeededTagName) && !availableShipDesign.Ship.GetTags().Contains(RebellionShipForbiddenTagName))
					{
						StaticString nameFromType = availableShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType);
						if (nameFromType == GuiShipDesign.ShipSizeSmall || nameFromType == GuiShipDesign.ShipSizeMedium)
						{
							if (k == 0)
							{
								ownDesigns.Add(availableShipDesign);
							}
							else
							{
								pirateDesigns.Add(availableShipDesign);
							}
						}
					}
				}
			}
			// When neither empire has a qualifying design, no fleet is built and the method still
			// returns true.
			if (ownDesigns.Count + pirateDesigns.Count > 0)
			{
				// Shuffling randomizes which designs are taken first when the budget is spent.
				ListExtension.Shuffle(ownDesigns);
				ListExtension.Shuffle(pirateDesigns);
				DepartmentOfDomesticAffairs domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
				// The fleet's power budget is the number of removed units times the senate's power
				// per population. For example, 2 units at 15 each give a budget of 30.
				float powerBudget = removedCount * domesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionArmyMilitaryPowerPerPopulation);
				List<ShipDesign> fleetDesigns = new List<ShipDesign>();
				// Own designs are spent first. Pirate designs only fill whatever budget is left.
				for (int l = 0; l < 2; l++)
				{
					List<ShipDesign> candidateDesigns = ((l == 0) ? ownDesigns : pirateDesigns);
					// Each sweep walks the list from the end. A design that fits is added and its
					// power is subtracted; a design that does not fit is dropped from the list.
					// Sweeps repeat, so one design can appear several times. Example: budget 30
					// with A(20) and B(8). The first sweep takes B, leaving 22, then A, leaving 2.
					// The next sweep drops both, and the fleet is B and A.
					while (powerBudget > 0f && candidateDesigns.Count > 0)
					{
						for (int designIndex = candidateDesigns.Count - 1; designIndex >= 0; designIndex--)
						{
							ShipDesign shipDesign = candidateDesigns[designIndex];
							float militaryPower = shipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
							if (militaryPower <= powerBudget)
							{
								fleetDesigns.Add(shipDesign);
								powerBudget -= militaryPower;
							}
							else
							{
								candidateDesigns.RemoveAt(designIndex);
							}
						}
					}
				}
				// The budget was positive but no design's power fit within it, so the order is
				// rejected with an error.
				if (fleetDesigns.Count == 0)
				{
					global::Game.LogError("Failed to find ship design to create rebellious pirate fleet on " + colonizedStarSystem.LocalizedName);
					return false;
				}
				// Generating the fleet GUID here lets the mission order refer to the fleet before
				// the create order has run. The create order is posted first, and the system's
				// callback fires when that order completes.
				GameEntityGUID gameEntityGUID = gameEntityRepository.Target.GenerateGUID();
				OrderCreateFleet createFleetOrder = new OrderCreateFleet(pirateEmpire.Index, colonizedStarSystem.NodePosition, gameEntityGUID, fleetDesigns.ToArray());
				empire.PlayerControllers.Server.PostOrder(createFleetOrder, out Ticket _, colonizedStarSystem.OnRebelliousFleetCreated);
				// The mission targets this empire's GUID and the rebelling system's GUID.
				OrderCreateFleetMission missionOrder = new OrderCreateFleetMission(RebellionFleetMissionName, gameEntityGUID, new GameEntityGUID[1]
				{
					empire.GUID
				}, new GameEntityGUID[1]
				{
					colonizedStarSystem.GUID
				});
				empire.PlayerControllers.Server.PostOrder(missionOrder);
			}
		}
		return true;
	}

	/// <summary>
	/// Repeats the preprocessor's checks and ends the coroutine early with an error if any of them
	/// fails. Its only effect is setting the system's RebellionValue to 0. The population removal
	/// and the fleet come from the orders the preprocessor posted.
	/// </summary>
	private IEnumerator TriggerStarSystemRebellionProcessor(OrderTriggerStarSystemRebellion order)
	{
		global::Game.AssertNotNull(order);
		order.Log();
		if (!order.StarSystemGUID.IsValid)
		{
			global::Game.LogError("Processor failed because the star system GUID is not valid.");
			yield break;
		}
		if (!gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out IGameEntity entity))
		{
			global::Game.LogError("Processor failed because the star system could not be found in the repository.");
			yield break;
		}
		if (!(entity is ColonizedStarSystem colonizedStarSystem))
		{
			global::Game.LogError("Processor failed because the star system entity is not of type ColonizedStarSystem.");
			yield break;
		}
		if (colonizedStarSystem.Empire != base.Empire)
		{
			global::Game.LogError("Processor failed because the star system is not owned by this empire.");
			yield break;
		}
		colonizedStarSystem.RebellionValue = 0f;
	}

	/// <summary>
	/// Computes the colonized planet reserves levels.
	/// </summary>
	/// <param name="colonizedPlanet">The colonized planet.</param>
	public static void ComputeColonizedPlanetReserveLevels(ColonizedPlanet colonizedPlanet)
	{
		// Refreshes first, so each CanEnableDescriptor test reads current property values.
		colonizedPlanet.Refresh(false);
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		// For each reserve definition that has levels, every descriptor of every level is removed
		// from both the planet and the colonized planet. The descriptors of levels that can be
		// enabled are collected. Because all removals finish before any descriptor is added back,
		// a descriptor listed under both an enabled level and a disabled level ends up present.
		foreach (PlanetReserveDefinition item in planetReserveDatabase)
		{
			if (item.ReserveLevels == null)
			{
				continue;
			}
			for (int i = 0; i < item.ReserveLevels.Length; i++)
			{
				PlanetReserveDefinition.ReserveLevelDefinition reserveLevelDefinition = item.ReserveLevels[i];
				bool canEnable = reserveLevelDefinition.CanEnableDescriptor(colonizedPlanet);
				for (int j = 0; j < reserveLevelDefinition.Descriptors.Length; j++)
				{
					SimulationDescriptorReference simulationDescriptorReference = reserveLevelDefinition.Descriptors[j];
					SimulationDescriptor value = null;
					if (descriptorDatabase.TryGetValue(simulationDescriptorReference, out value))
					{
						colonizedPlanet.Planet.RemoveDescriptor(value);
						colonizedPlanet.RemoveDescriptor(value);
						if (canEnable)
						{
							list.Add(value);
						}
					}
					else
					{
						// A reference missing from the descriptor database is logged and skipped.
						// The remaining descriptors are still processed.
						global::Game.LogError("The descriptor '{0}' could be found in the database", simulationDescriptorReference);
					}
				}
			}
		}
		// Re-adds the collected descriptors to both objects, then refreshes both so the changed
		// descriptors take effect.
		for (int k = 0; k < list.Count; k++)
		{
			colonizedPlanet.Planet.AddDescriptor(list[k], false);
			colonizedPlanet.AddDescriptor(list[k], false);
		}
		colonizedPlanet.Refresh(false);
		colonizedPlanet.Planet.Refresh(false);
	}

	/// <summary>
	/// Updates the planetary reserves.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdatePlanetReserves(string context, string name)
	{
		// Handles turn end for every colonized planet of every system. For each reserve definition
		// whose stock property exists, it adds the per-turn amount, clamps to the minimum and then
		// the maximum, and stores the result as the stock's base value. The reserve levels are
		// then recomputed. The coroutine finishes in a single step.
		for (int i = 0; i < ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			for (int j = 0; j < colonizedStarSystem.PlanetsColonized.Count; j++)
			{
				ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[j];
				foreach (PlanetReserveDefinition reserveDefinition in planetReserveDatabase)
				{
					if (colonizedPlanet.HasProperty(reserveDefinition.StockPropertyName))
					{
						float reserveStock = colonizedPlanet.GetPropertyValue(reserveDefinition.StockPropertyName);
						if (colonizedPlanet.HasProperty(reserveDefinition.PerTurnPropertyName))
						{
							reserveStock += colonizedPlanet.GetPropertyValue(reserveDefinition.PerTurnPropertyName);
						}
						if (colonizedPlanet.HasProperty(reserveDefinition.MinimumPropertyName))
						{
							// The minimum is applied before the maximum, so if the minimum exceeds
							// the maximum the maximum wins. Example: stock 10, per-turn 5 and
							// maximum 12 give 12.
							reserveStock = Math.Max(colonizedPlanet.GetPropertyValue(reserveDefinition.MinimumPropertyName), reserveStock);
						}
						if (colonizedPlanet.HasProperty(reserveDefinition.MaximumPropertyName))
						{
							reserveStock = Math.Min(colonizedPlanet.GetPropertyValue(reserveDefinition.MaximumPropertyName), reserveStock);
						}
						colonizedPlanet.SetPropertyBaseValue(reserveDefinition.StockPropertyName, reserveStock);
					}
				}
				colonizedPlanet.Refresh(false);
				ComputeColonizedPlanetReserveLevels(colonizedPlanet);
			}
		}
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Computes the growth limit.
	/// </summary>
	/// <returns></returns>
	public static float ComputeGrowthLimit(SimulationObject contextSimulationObject, float population, string customFormula = null)
	{
		// The lock covers the lazy setup and the shared context. Registering Empire and Population
		// and then executing must not interleave with another caller's registrations.
		lock (growthLock)
		{
			if (growthInterpreterContext == null)
			{
				growthInterpreterContext = new InterpreterContext();
				// The registry formula is tokenized once. The context already exists when parsing
				// happens, so a parse failure is logged but not retried on later calls.
				string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/GrowthFormula");
				try
				{
					growthFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
				}
				catch (Exception ex)
				{
					global::Game.LogError("GrowthFormula parsing raised an exception: {0}", ex);
				}
			}
			// A custom formula is tokenized on every call and is not cached. If it fails to parse,
			// the tokens stay an empty array.
			object[] tokens = new object[0];
			if (customFormula != null)
			{
				try
				{
					tokens = Interpreter.TokenizeToReversePolishNotation(customFormula);
				}
				catch (Exception customFormulaException)
				{
					global::Game.LogError("GrowthFormula parsing raised an exception: {0}", customFormulaException);
				}
			}
			else
			{
				tokens = growthFormulaTokens;
			}
			// Empire is resolved by following the static simulation path from the context object.
			// Population is the value passed in by the caller.
			growthInterpreterContext.Register("Empire", empireSimulationPath.GetFirstValidatedObject(contextSimulationObject));
			growthInterpreterContext.Register("Population", population);
			try
			{
				// An exception from evaluation, or from casting the result to float, is logged and
				// the method returns 0.
				return (float)Interpreter.Execute(tokens, growthInterpreterContext);
			}
			catch (Exception executionException)
			{
				global::Game.LogError("GrowthFormula execution raised an exception: {0}", executionException);
			}
			return 0f;
		}
	}

	/// <summary>
	/// Evaluates the registry planet score formula with Planet bound to the given object. The
	/// formula is tokenized on the first call only, and a parse failure is logged as a warning
	/// without being retried. Any execution failure returns 0.
	/// </summary>
	public static float ComputePlanetScore(SimulationObject contextSimulationObject)
	{
		if (planetScoreInterpreterContext == null)
		{
			planetScoreInterpreterContext = new InterpreterContext();
			string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/PlanetScoreFormula");
			try
			{
				planetScoreFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
			catch (Exception ex)
			{
				Diagnostics.LogWarning("An exception has been raised while parsing the PlanetScoreFormula : {0}", ex.ToString());
			}
		}
		// Locking the context serializes the Planet registration and the execution that reads it.
		lock (planetScoreInterpreterContext)
		{
			planetScoreInterpreterContext.Register("Planet", contextSimulationObject);
			try
			{
				return (float)Interpreter.Execute(planetScoreFormulaTokens, planetScoreInterpreterContext);
			}
			catch (Exception executionException)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the PlanetScoreFormula : {0}", executionException.ToString());
			}
			return 0f;
		}
	}

	/// <summary>
	/// Gets the population with the change to grow and/or with the lowest population count.
	/// </summary>
	/// <returns>The optimal population to add.</returns>
	public static T GetPopulationWithHighestScoreOrLowestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		// Picks the population with the highest PopulationScoreStock. Because the comparison is
		// strict, the first one met wins a tie. The lowest-count fallback runs only when no score
		// compares greater than float.MinValue, for example when every score is NaN. The first
		// entry is the last resort. Returns null when nothing is left after filtering.
		T result = null;
		Dictionary<StaticString, T> dictionary = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			// Ignored populations are removed by affinity from a copy, so the owner's dictionary
			// is never modified.
			dictionary = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int i = 0; i < ignoredPopulation.Count; i++)
			{
				dictionary.Remove(ignoredPopulation[i].Affinity);
			}
		}
		if (dictionary.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to add on '{0}' as it has no population", populationOwner);
			return result;
		}
		float highestScore = float.MinValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			float populationScore = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			if (populationScore > highestScore && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				highestScore = populationScore;
				result = value;
			}
		}
		if (result == null)
		{
			float lowestCount = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> countEntry in dictionary)
			{
				T candidate = countEntry.Value;
				float candidateCount = candidate.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (candidateCount < lowestCount)
				{
					lowestCount = candidateCount;
					result = candidate;
				}
			}
		}
		if (result == null)
		{
			result = dictionary.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Gets the population with the lowest numer of pop or with the lowest score.
	/// </summary>
	/// <returns>The optimal population to do low pop score actions on.</returns>
	public static T GetPopulationWithLowestCountOrLowestScore<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		// Picks the population with the lowest PopulationCount. When several share that lowest
		// count, the lowest PopulationScoreStock among them decides. Example: A has count 2 and
		// score 5, B has count 2 and score 3, C has count 4. The tie count is 2, so B is chosen.
		T result = null;
		Dictionary<StaticString, T> dictionary = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			dictionary = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int i = 0; i < ignoredPopulation.Count; i++)
			{
				dictionary.Remove(ignoredPopulation[i].Affinity);
			}
		}
		if (dictionary.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to add on '{0}' as it has no population", populationOwner);
			return result;
		}
		float lowestCount = float.MaxValue;
		// tiedCount counts entries tied at the lowest count so far and resets to 1 whenever a lower
		// count appears. Example: counts 3, 2, 2 end with tiedCount = 2.
		int tiedCount = 0;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			float populationCount = value.GetPropertyValue(SimulationProperties.Population.PopulationCount);
			if (populationCount < lowestCount && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				tiedCount = 1;
				lowestCount = populationCount;
				result = value;
			}
			else if (populationCount == lowestCount)
			{
				tiedCount++;
			}
		}
		if (tiedCount > 1)
		{
			float lowestScore = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> scoreEntry in dictionary)
			{
				T candidate = scoreEntry.Value;
				float candidateCount = candidate.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				// Only entries whose count is not above the lowest count take part in the score
				// tie-break.
				if (!(candidateCount > lowestCount))
				{
					float candidateScore = candidate.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
					if (candidateScore < lowestScore)
					{
						lowestScore = candidateScore;
						result = candidate;
					}
				}
			}
		}
		if (result == null)
		{
			result = dictionary.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Gets the population with the lowest score or with the most pop.
	/// </summary>
	/// <returns>The optimal population to do low pop score actions on.</returns>
	public static T GetPopulationWithLowestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		// Picks the lowest PopulationScoreStock among populations whose Count is not zero. If
		// every population is empty, it picks the one with the highest PopulationCount property
		// instead, and the first entry is the last resort.
		T result = null;
		Dictionary<StaticString, T> dictionary = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			dictionary = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int i = 0; i < ignoredPopulation.Count; i++)
			{
				dictionary.Remove(ignoredPopulation[i].Affinity);
			}
		}
		if (dictionary.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to remove on '{0}' as it has no population", populationOwner);
			return result;
		}
		float lowestScore = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			if (value.Count != 0 && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				float populationScore = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (populationScore < lowestScore)
				{
					lowestScore = populationScore;
					result = value;
				}
			}
		}
		if (result == null)
		{
			float highestCount = float.MinValue;
			foreach (KeyValuePair<StaticString, T> countEntry in dictionary)
			{
				T candidate = countEntry.Value;
				float candidateCount = candidate.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (candidateCount > highestCount)
				{
					highestCount = candidateCount;
					result = candidate;
				}
			}
		}
		if (result == null)
		{
			result = dictionary.First().Value;
		}
		return result;
	}

	/// <summary>
	/// Considers only populations tagged PopulationParasited. It first takes the lowest score among
	/// those that are non-empty and not invincible. Next it takes the highest count among all
	/// tagged populations, then the first tagged one. It returns null when no population carries
	/// the tag.
	/// </summary>
	public static T GetParasitedPopulationWithLowestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner) where T : Population
	{
		T result = null;
		if (populationOwner.PopulationsByAffinity.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to remove on '{0}' as it has no population", populationOwner);
			return result;
		}
		float lowestScore = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> item in populationOwner.PopulationsByAffinity)
		{
			T value = item.Value;
			if (value.SimulationObject.Tags.Contains("PopulationParasited") && value.Count != 0 && !value.PopulationDefinition.IsInvincible)
			{
				float populationScore = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (populationScore < lowestScore)
				{
					lowestScore = populationScore;
					result = value;
				}
			}
		}
		if (result == null)
		{
			float highestCount = float.MinValue;
			foreach (KeyValuePair<StaticString, T> countEntry in populationOwner.PopulationsByAffinity)
			{
				T candidate = countEntry.Value;
				if (candidate.SimulationObject.Tags.Contains("PopulationParasited"))
				{
					float candidateCount = candidate.GetPropertyValue(SimulationProperties.Population.PopulationCount);
					if (candidateCount > highestCount)
					{
						highestCount = candidateCount;
						result = candidate;
					}
				}
			}
		}
		if (result == null)
		{
			foreach (KeyValuePair<StaticString, T> parasitedEntry in populationOwner.PopulationsByAffinity)
			{
				if (parasitedEntry.Value.SimulationObject.Tags.Contains("PopulationParasited"))
				{
					result = parasitedEntry.Value;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Gets the population with the highest population score or with the most pop.
	/// </summary>
	/// <returns>The optimal population to do low pop score actions on.</returns>
	public static T GetPopulationWithHighestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner, List<T> ignoredPopulation = null) where T : Population
	{
		// Returns null and logs an error when nothing remains after filtering or the owner's
		// population count is 0. Otherwise it skips empty populations and those whose
		// CannotMigrate is above 0. It takes the highest score and breaks ties with the larger
		// Count. Example: A has score 4 and Count 2, B has score 4 and Count 5, so B is chosen.
		// There is no fallback, so the result can be null.
		T result = null;
		Dictionary<StaticString, T> dictionary = populationOwner.PopulationsByAffinity;
		if (ignoredPopulation != null)
		{
			dictionary = new Dictionary<StaticString, T>(populationOwner.PopulationsByAffinity);
			for (int i = 0; i < ignoredPopulation.Count; i++)
			{
				dictionary.Remove(ignoredPopulation[i].Affinity);
			}
		}
		if (dictionary.Count == 0 || populationOwner.PopulationCount == 0)
		{
			global::Game.LogError("Cannot retrieve population to remove for migration on '{0}' as it has no population", populationOwner);
			return result;
		}
		float highestScore = float.MinValue;
		int highestCount = int.MinValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			int count = value.Count;
			if (count != 0 && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				bool cannotMigrate = value.GetPropertyValue(SimulationProperties.Population.CannotMigrate) > 0f;
				if (!cannotMigrate)
				{
					float populationScore = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
					if (populationScore > highestScore || (populationScore == highestScore && count > highestCount))
					{
						result = value;
						highestScore = populationScore;
						highestCount = count;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Gets the population by affinity.
	/// </summary>
	/// <param name="affinity">The affinity.</param>
	/// <returns>The population with the specified affinity.</returns>
	public Population GetPopulationByAffinity(StaticString affinity)
	{
		// Returns null when no population has that affinity.
		Population value = null;
		populationsByAffinity.TryGetValue(affinity, out value);
		return value;
	}

	/// <summary>
	/// Computes the next growth limits.
	/// </summary>
	/// <param name="population">The population.</param>
	/// <param name="minGrowth">The min growth.</param>
	/// <param name="maxGrowth">Max growth.</param>
	public void GetGrowthLimits(float population, out float minGrowth, out float maxGrowth, string customFormula = null)
	{
		// The minimum is the growth limit at the current population and the maximum is the limit
		// one unit higher. For population 3, the limit is evaluated at 3 and at 4.
		minGrowth = GetGrowthLimit(population, customFormula);
		maxGrowth = GetGrowthLimit(population + 1f, customFormula);
	}
}
