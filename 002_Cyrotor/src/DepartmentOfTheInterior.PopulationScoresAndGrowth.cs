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
	/// Looked up lazily and cached. If the lookup fails, an error is logged and null is returned,
	/// and the next access tries again because the field stays null.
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
	/// Same lazy caching as the major descriptor: a failed lookup returns null and is retried on
	/// the next access.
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
			// The empire's population property is rounded to the nearest integer.
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.Population));
		}
	}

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
		// A quarter of the system's population rebels, never less than one. Mathf.RoundToInt
		// rounds halves to even: 10 pops gives round(2.5) = 2, 6 gives round(1.5) = 2, and 2 gives
		// round(0.5) = 0, which is raised to 1.
		int num = Mathf.Max(Mathf.RoundToInt((float)colonizedStarSystem.PopulationCount * 0.25f), 1);
		if (num > 0)
		{
			// One entry per individual pop, so a random index favours affinities in proportion to
			// their count. Invincible populations never contribute entries.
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
			// When every pop is invincible, the order is rejected and nothing is posted.
			if (list.Count == 0)
			{
				return false;
			}
			Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
			// Draws without replacement, stopping after num picks or when the pool runs out. The
			// dictionary tallies the picks per affinity.
			for (int j = 0; j < num && list.Count > 0; j++)
			{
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
			int num2 = 0;
			foreach (KeyValuePair<StaticString, int> item2 in dictionary)
			{
				// A negative amount removes that many pops, with one order per affinity. These
				// orders are posted before any ship design is checked, so they stay posted even if
				// the fleet step below fails.
				OrderTransferPopulationOnSystem order2 = new OrderTransferPopulationOnSystem(order.EmpireIndex, order.StarSystemGUID, item2.Key, -item2.Value);
				empire.PlayerControllers.Server.PostOrder(order2);
				num2 += item2.Value;
			}
			IGameService service = Services.GetService<IGameService>();
			PirateEmpire pirateEmpire = (service.Game as Game).EnumerablePirateEmpires.FirstOrDefault();
			List<ShipDesign> list2 = new List<ShipDesign>();
			List<ShipDesign> list3 = new List<ShipDesign>();
			// Pass 0 collects this empire's designs, which must also be editable by it. Pass 1
			// collects the pirate empire's designs without that check. Both passes require the
			// rebellion-needed tag, reject the forbidden tag, and accept only small or medium
			// hulls.
			for (int k = 0; k < 2; k++)
			{
				Empire empire = ((k == 0) ? this.empire : pirateEmpire);
				DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
				foreach (ShipDesign availableShipDesign in agency.AvailableShipDesigns)
				{
					if ((base.Empire != empire || availableShipDesign.CanBeEditedBy(this.empire)) && availableShipDesign.Ship.GetTags().Contains(RebellionShipNeededTagName) && !availableShipDesign.Ship.GetTags().Contains(RebellionShipForbiddenTagName))
					{
						StaticString nameFromType = availableShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType);
						if (nameFromType == GuiShipDesign.ShipSizeSmall || nameFromType == GuiShipDesign.ShipSizeMedium)
						{
							if (k == 0)
							{
								list2.Add(availableShipDesign);
							}
							else
							{
								list3.Add(availableShipDesign);
							}
						}
					}
				}
			}
			// With no eligible design, no fleet is created, yet the order is still accepted.
			if (list2.Count + list3.Count > 0)
			{
				ListExtension.Shuffle(list2);
				ListExtension.Shuffle(list3);
				DepartmentOfDomesticAffairs agency2 = empire.GetAgency<DepartmentOfDomesticAffairs>();
				// The budget scales with the pops actually removed. Example: 3 pops at 50 power
				// per population gives 150.
				float num3 = (float)num2 * agency2.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionArmyMilitaryPowerPerPopulation);
				List<ShipDesign> list4 = new List<ShipDesign>();
				for (int l = 0; l < 2; l++)
				{
					List<ShipDesign> list5 = ((l == 0) ? list2 : list3);
					// Greedy fill of the military power budget: the player's own designs are spent
					// first, and pirate designs only get what is left. The inner loop walks
					// backwards so that RemoveAt does not skip entries. A design that fits stays
					// in the list and can be picked again on the next pass. A design that no
					// longer fits is dropped. The loop ends when the budget is spent or nothing
					// fits. Example: budget 150 with designs [40, 100] takes 100, then 40, leaving
					// 10. On the next pass neither fits, so both are dropped and 10 goes unused.
					while (num3 > 0f && list5.Count > 0)
					{
						for (int num4 = list5.Count - 1; num4 >= 0; num4--)
						{
							ShipDesign shipDesign = list5[num4];
							float propertyValue = shipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
							if (propertyValue <= num3)
							{
								list4.Add(shipDesign);
								num3 -= propertyValue;
							}
							else
							{
								list5.RemoveAt(num4);
							}
						}
					}
				}
				if (list4.Count == 0)
				{
					global::Game.LogError("Failed to find ship design to create rebellious pirate fleet on " + colonizedStarSystem.LocalizedName);
					return false;
				}
				// The GUID is generated here so the mission order can name the fleet before the
				// fleet exists. That is why the fleet order is posted first and the mission
				// second.
				GameEntityGUID gameEntityGUID = gameEntityRepository.Target.GenerateGUID();
				OrderCreateFleet order3 = new OrderCreateFleet(pirateEmpire.Index, colonizedStarSystem.NodePosition, gameEntityGUID, list4.ToArray());
				empire.PlayerControllers.Server.PostOrder(order3, out Ticket _, colonizedStarSystem.OnRebelliousFleetCreated);
				// The mission refers to this empire and the rebelling star system.
				OrderCreateFleetMission order4 = new OrderCreateFleetMission(RebellionFleetMissionName, gameEntityGUID, new GameEntityGUID[1]
				{
					empire.GUID
				}, new GameEntityGUID[1]
				{
					colonizedStarSystem.GUID
				});
				empire.PlayerControllers.Server.PostOrder(order4);
			}
		}
		return true;
	}

	/// <summary>
	/// Runs the same validity checks as the preprocessor, then only resets the rebellion value. Pop
	/// removal and the fleet come from the orders posted by the preprocessor.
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
		// Refreshing first lets CanEnableDescriptor read current property values, such as stocks
		// just written by the turn update.
		colonizedPlanet.Refresh(false);
		List<SimulationDescriptor> list = new List<SimulationDescriptor>();
		foreach (PlanetReserveDefinition item in planetReserveDatabase)
		{
			if (item.ReserveLevels == null)
			{
				continue;
			}
			for (int i = 0; i < item.ReserveLevels.Length; i++)
			{
				PlanetReserveDefinition.ReserveLevelDefinition reserveLevelDefinition = item.ReserveLevels[i];
				bool flag = reserveLevelDefinition.CanEnableDescriptor(colonizedPlanet);
				for (int j = 0; j < reserveLevelDefinition.Descriptors.Length; j++)
				{
					SimulationDescriptorReference simulationDescriptorReference = reserveLevelDefinition.Descriptors[j];
					SimulationDescriptor value = null;
					if (descriptorDatabase.TryGetValue(simulationDescriptorReference, out value))
					{
						// Every level descriptor is stripped from both the planet and the
						// colonized planet. Only those whose level is enabled are collected.
						// Re-adding happens after all definitions are processed, so a descriptor
						// shared by two levels is not removed after it has been added.
						colonizedPlanet.Planet.RemoveDescriptor(value);
						colonizedPlanet.RemoveDescriptor(value);
						if (flag)
						{
							list.Add(value);
						}
					}
					else
					{
						global::Game.LogError("The descriptor '{0}' could be found in the database", simulationDescriptorReference);
					}
				}
			}
		}
		for (int k = 0; k < list.Count; k++)
		{
			colonizedPlanet.Planet.AddDescriptor(list[k], false);
			colonizedPlanet.AddDescriptor(list[k], false);
		}
		// Both objects are refreshed because descriptors were changed on each.
		colonizedPlanet.Refresh(false);
		colonizedPlanet.Planet.Refresh(false);
	}

	/// <summary>
	/// Updates the planetary reserves.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdatePlanetReserves(string context, string name)
	{
		// Per turn, each reserve stock gains its per-turn amount and is clamped to the minimum and
		// maximum when those properties exist. The maximum is applied last, so it wins if it is
		// lower than the minimum. Example: stock 8, per turn 3, maximum 10 gives 10. A planet
		// without the stock property is skipped for that reserve.
		for (int i = 0; i < ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			for (int j = 0; j < colonizedStarSystem.PlanetsColonized.Count; j++)
			{
				ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[j];
				foreach (PlanetReserveDefinition item2 in planetReserveDatabase)
				{
					if (colonizedPlanet.HasProperty(item2.StockPropertyName))
					{
						float propertyValue = colonizedPlanet.GetPropertyValue(item2.StockPropertyName);
						if (colonizedPlanet.HasProperty(item2.PerTurnPropertyName))
						{
							propertyValue += colonizedPlanet.GetPropertyValue(item2.PerTurnPropertyName);
						}
						if (colonizedPlanet.HasProperty(item2.MinimumPropertyName))
						{
							propertyValue = Math.Max(colonizedPlanet.GetPropertyValue(item2.MinimumPropertyName), propertyValue);
						}
						if (colonizedPlanet.HasProperty(item2.MaximumPropertyName))
						{
							propertyValue = Math.Min(colonizedPlanet.GetPropertyValue(item2.MaximumPropertyName), propertyValue);
						}
						colonizedPlanet.SetPropertyBaseValue(item2.StockPropertyName, propertyValue);
					}
				}
				// Refreshes so that level computation sees the new stock values.
				colonizedPlanet.Refresh(false);
				ComputeColonizedPlanetReserveLevels(colonizedPlanet);
			}
		}
		// The empire is refreshed once, after every planet is updated.
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Computes the growth limit.
	/// </summary>
	/// <returns></returns>
	public static float ComputeGrowthLimit(SimulationObject contextSimulationObject, float population, string customFormula = null)
	{
		// The lock guards the shared static context and cached tokens. The registry formula is
		// parsed only once, when the context is first created. A failed parse is logged and not
		// retried on later calls.
		lock (growthLock)
		{
			if (growthInterpreterContext == null)
			{
				growthInterpreterContext = new InterpreterContext();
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
			object[] tokens = new object[0];
			// A custom formula is parsed on every call and never cached. If parsing fails, an
			// empty token array is executed.
			if (customFormula != null)
			{
				try
				{
					tokens = Interpreter.TokenizeToReversePolishNotation(customFormula);
				}
				catch (Exception ex2)
				{
					global::Game.LogError("GrowthFormula parsing raised an exception: {0}", ex2);
				}
			}
			else
			{
				tokens = growthFormulaTokens;
			}
			// Binds the empire reached from the context object, plus the population value the
			// formula evaluates at.
			growthInterpreterContext.Register("Empire", empireSimulationPath.GetFirstValidatedObject(contextSimulationObject));
			growthInterpreterContext.Register("Population", population);
			try
			{
				return (float)Interpreter.Execute(tokens, growthInterpreterContext);
			}
			catch (Exception ex3)
			{
				global::Game.LogError("GrowthFormula execution raised an exception: {0}", ex3);
			}
			// Any execution failure yields a limit of 0.
			return 0f;
		}
	}

	public static float ComputePlanetScore(SimulationObject contextSimulationObject)
	{
		// The context and tokens are created once, outside the lock. Evaluation is serialized by
		// locking on the context itself. A failure yields a score of 0.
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
		lock (planetScoreInterpreterContext)
		{
			planetScoreInterpreterContext.Register("Planet", contextSimulationObject);
			try
			{
				return (float)Interpreter.Execute(planetScoreFormulaTokens, planetScoreInterpreterContext);
			}
			catch (Exception ex2)
			{
				Diagnostics.LogWarning("An exception has been raised while executing the PlanetScoreFormula : {0}", ex2.ToString());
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
		T result = null;
		// Ignored affinities are removed from a copy, so the owner's dictionary is never changed.
		// Returns null, with a warning, when nothing remains.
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
		float num = float.MinValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			float propertyValue = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
			// The highest score stock wins, and a tie keeps the earlier entry in enumeration
			// order.
			if (propertyValue > num && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				num = propertyValue;
				result = value;
			}
		}
		// Reached only when no score compares above float.MinValue, as with NaN scores. The lowest
		// count is then chosen instead.
		if (result == null)
		{
			float num2 = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> item2 in dictionary)
			{
				T value2 = item2.Value;
				float propertyValue2 = value2.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (propertyValue2 < num2)
				{
					num2 = propertyValue2;
					result = value2;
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
		float num = float.MaxValue;
		// num2 counts entries tied at the lowest count so far and resets to 1 whenever a lower
		// count appears. Example: counts 3, 2, 2 end with num2 = 2.
		int num2 = 0;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			float propertyValue = value.GetPropertyValue(SimulationProperties.Population.PopulationCount);
			if (propertyValue < num && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				num2 = 1;
				num = propertyValue;
				result = value;
			}
			else if (propertyValue == num)
			{
				num2++;
			}
		}
		// Among populations at the lowest count, the one with the lowest score stock is chosen.
		if (num2 > 1)
		{
			float num3 = float.MaxValue;
			foreach (KeyValuePair<StaticString, T> item2 in dictionary)
			{
				T value2 = item2.Value;
				float propertyValue2 = value2.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (!(propertyValue2 > num))
				{
					float propertyValue3 = value2.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
					if (propertyValue3 < num3)
					{
						num3 = propertyValue3;
						result = value2;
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
		float num = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			// Empty populations are skipped, and the lowest score stock wins.
			if (value.Count != 0 && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				float propertyValue = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (propertyValue < num)
				{
					num = propertyValue;
					result = value;
				}
			}
		}
		// When every population is empty, the highest count is chosen. With all counts zero, that
		// is the first entry.
		if (result == null)
		{
			float num2 = float.MinValue;
			foreach (KeyValuePair<StaticString, T> item2 in dictionary)
			{
				T value2 = item2.Value;
				float propertyValue2 = value2.GetPropertyValue(SimulationProperties.Population.PopulationCount);
				if (propertyValue2 > num2)
				{
					num2 = propertyValue2;
					result = value2;
				}
			}
		}
		if (result == null)
		{
			result = dictionary.First().Value;
		}
		return result;
	}

	public static T GetParasitedPopulationWithLowestScoreOrHighestCount<T>(IPopulationOwner<T> populationOwner) where T : Population
	{
		T result = null;
		if (populationOwner.PopulationsByAffinity.Count == 0)
		{
			global::Game.LogWarning("Cannot retrieve population to remove on '{0}' as it has no population", populationOwner);
			return result;
		}
		float num = float.MaxValue;
		foreach (KeyValuePair<StaticString, T> item in populationOwner.PopulationsByAffinity)
		{
			T value = item.Value;
			// Candidates must be tagged as parasited, non-empty and not invincible.
			if (value.SimulationObject.Tags.Contains("PopulationParasited") && value.Count != 0 && !value.PopulationDefinition.IsInvincible)
			{
				float propertyValue = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (propertyValue < num)
				{
					num = propertyValue;
					result = value;
				}
			}
		}
		// Falls back to the parasited population with the highest count, even an empty or
		// invincible one. Returns null when no population is parasited.
		if (result == null)
		{
			float num2 = float.MinValue;
			foreach (KeyValuePair<StaticString, T> item2 in populationOwner.PopulationsByAffinity)
			{
				T value2 = item2.Value;
				if (value2.SimulationObject.Tags.Contains("PopulationParasited"))
				{
					float propertyValue2 = value2.GetPropertyValue(SimulationProperties.Population.PopulationCount);
					if (propertyValue2 > num2)
					{
						num2 = propertyValue2;
						result = value2;
					}
				}
			}
		}
		if (result == null)
		{
			foreach (KeyValuePair<StaticString, T> item3 in populationOwner.PopulationsByAffinity)
			{
				if (item3.Value.SimulationObject.Tags.Contains("PopulationParasited"))
				{
					result = item3.Value;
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
		// Also refuses when the owner's total count is zero, and logs an error rather than a
		// warning.
		if (dictionary.Count == 0 || populationOwner.PopulationCount == 0)
		{
			global::Game.LogError("Cannot retrieve population to remove for migration on '{0}' as it has no population", populationOwner);
			return result;
		}
		float num = float.MinValue;
		int num2 = int.MinValue;
		foreach (KeyValuePair<StaticString, T> item in dictionary)
		{
			T value = item.Value;
			int count = value.Count;
			if (count != 0 && (ignoredPopulation == null || !ignoredPopulation.Contains(value)))
			{
				// Populations flagged as unable to migrate are never chosen. There is no fallback,
				// so null is returned when every candidate is empty or cannot migrate.
				bool flag = value.GetPropertyValue(SimulationProperties.Population.CannotMigrate) > 0f;
				if (!flag)
				{
					float propertyValue = value.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
					// A score tie goes to the larger count.
					if (propertyValue > num || (propertyValue == num && count > num2))
					{
						result = value;
						num = propertyValue;
						num2 = count;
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
		// Returns null when no population has this affinity.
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
		// Evaluates the limit at the current population and at one more. Example: population 4
		// uses 4 and 5.
		minGrowth = GetGrowthLimit(population, customFormula);
		maxGrowth = GetGrowthLimit(population + 1f, customFormula);
	}
}
