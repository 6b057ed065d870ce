/*
 * Manages an empire's populations and its empire-wide rebellion meter. Empire-level populations
 * sit in populationsByAffinity, keyed by affinity. They are created lazily when pops arrive on a
 * star system and destroyed on a faction switch. Every add, remove or transfer of pops adjusts the
 * system's growth stock, refreshes the empire and re-derives aspirations. Two kinds of work are
 * done for the empire each turn: desire picking, which is sent out as an order, and the coroutines
 * that compute growth, parasites, outpost progress, outpost loss and rebellion state across
 * ColonizedStarSystems.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Empire-wide rebellion meter. The setter clamps every assignment to 0..100, so adding 30 to
	/// 90 stores 100.
	/// </summary>
	public float RebellionValue
	{
		get
		{
			return rebellionValue;
		}
		set
		{
			rebellionValue = Mathf.Clamp(value, 0f, 100f);
		}
	}

	public RebellionSuppressionAction[] RebellionSuppressionActions { get; private set; }

    /// <summary>
    /// Computes the desire of each population.
    /// </summary>
	public void ComputePopulationsDesires()
	{
		OrderApplyPopulationDesires orderApplyPopulationDesires = new OrderApplyPopulationDesires(base.Empire.Index);
		foreach (PopulationEmpire populationEmpire in this.populationsByAffinity.Values)
		{
			// Existing Desire aspirations are cancelled before new ones are picked, so a
			// population does not pile up desires from one call to the next.
			populationEmpire.CancelActiveAspirationsByType(PopulationAspirationDefinition.AspirationType.Desire);
			IEnumerable<PopulationAspirationDefinition> populationDesiresForClass = populationEmpire.PopulationDefinition.GetPopulationDesiresForClass(populationEmpire.DefaultSimulationClass);
			if (populationDesiresForClass == null)
			{
				continue;
			}

			// Maps each desire to the star-system populations that chose it. A desire chosen by
			// several systems gets one entry with several providers.
			Dictionary<PopulationAspirationDefinition, OutputDesireData> populationDesiresWithOutputProviders = new Dictionary<PopulationAspirationDefinition, OutputDesireData>();
			for (int starSystemIndex = 0; starSystemIndex < starSystems.Count; starSystemIndex++)
			{
				Population populationByAffinity = starSystems[starSystemIndex].GetPopulationByAffinity(populationEmpire.Affinity);
				if (populationByAffinity != null)
				{
					PopulationAspirationDefinition populationDesire = populationByAffinity.PickAvailableAspirationFromEnumerable(populationDesiresForClass);
					if (populationDesire != null)
					{
						if (!populationDesiresWithOutputProviders.ContainsKey(populationDesire))
						{
							populationDesiresWithOutputProviders.Add(populationDesire, new OutputDesireData());
						}
						populationDesiresWithOutputProviders[populationDesire].AddProvider(populationByAffinity as PopulationStarSystem);
					}
				}
			}
			// Up to two distinct desires are drawn uniformly at random from those proposed. For
			// example, if systems propose A, B, A and C, two of A, B and C are picked. If only one
			// desire was proposed, one is applied and the refill below finds nothing, which ends
			// the loop.
			int desiresToPickCount = 2;
			List<PopulationAspirationDefinition> candidateDesires = new List<PopulationAspirationDefinition>();
			while (desiresToPickCount > 0)
			{
				if (candidateDesires.Count == 0)
				{
					int maxAppearancesCount = 0;
					foreach (OutputDesireData outputDesireData in populationDesiresWithOutputProviders.Values)
					{
						if (outputDesireData.AppearancesCount > maxAppearancesCount)
						{
							maxAppearancesCount = outputDesireData.AppearancesCount;
						}
					}
					foreach (KeyValuePair<PopulationAspirationDefinition, OutputDesireData> desireOutput in populationDesiresWithOutputProviders)
					{
						candidateDesires.Add(desireOutput.Key);
					}
				}
				if (candidateDesires.Count == 0)
				{
					break;
				}
				while (desiresToPickCount > 0 && candidateDesires.Count > 0)
				{
					// Each pick is removed from both the candidate list and the dictionary, so the
					// same desire cannot be applied twice to one population.
					int index = UnityEngine.Random.Range(0, candidateDesires.Count);
					PopulationAspirationDefinition populationAspirationDefinition = candidateDesires[index];
					orderApplyPopulationDesires.AddDesireToApply(populationEmpire.Affinity, populationAspirationDefinition.Name);
					desiresToPickCount--;
					candidateDesires.RemoveAt(index);
					populationDesiresWithOutputProviders.Remove(populationAspirationDefinition);
				}
			}
			// Providers of desires that were not picked are released before the dictionary is
			// cleared for the next population.
			foreach (OutputDesireData desireData in populationDesiresWithOutputProviders.Values)
			{
				desireData.ClearProviders();
			}
			populationDesiresWithOutputProviders.Clear();
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerController.PostOrder(orderApplyPopulationDesires);
	}

    /// <summary>
    /// Refreshes all populations aspirations.
    /// </summary>
	public void RefreshPopulationsAspirations()
	{
		// Star systems are refreshed before the empire populations, so that empire aspirations see
		// the system state from this call.
		for (int i = 0; i < this.starSystems.Count; i++)
		{
			this.starSystems[i].RefreshPopulationsAspirations();
		}
		foreach (PopulationEmpire populationEmpire in this.populationsByAffinity.Values)
		{
			populationEmpire.RefreshActiveAspirations();
		}
	}

	/// <summary>
	/// Switches the major population from one affinity to another. The new population is created
	/// before the systems switch, and the old one is destroyed after. Collection bonuses are then
	/// re-evaluated for both affinities with no count modifier.
	/// </summary>
	public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
	{
		this.CreatePopulation(newMajorPopulationAffinity);
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			colonizedStarSystem.SwitchFaction(oldMajorPopulationAffinity, newMajorPopulationAffinity);
		}
		Population populationByAffinity = this.GetPopulationByAffinity(oldMajorPopulationAffinity);
		if (populationByAffinity != null)
		{
			this.DestroyPopulation(populationByAffinity);
		}
		this.UpdatePopulationCollectionBonuses(oldMajorPopulationAffinity, 0, false);
		this.UpdatePopulationCollectionBonuses(newMajorPopulationAffinity, 0, false);
	}

    /// <summary>
    /// Transfers a population on a star system.
    /// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, TransitingPopulation populationToTransfer, ColonizedPlanet planet = null, bool dispatchTransferOnOtherPlanet = false, bool silent = false)
	{
		// Returns false without doing anything when either the system or the transiting population
		// is null.
		return !(starSystem == null) && !(populationToTransfer == null) && this.TransferPopulationOnStarSystem(starSystem, populationToTransfer.Affinity, populationToTransfer.Count, dispatchTransferOnOtherPlanet, planet, silent);
	}

    /// <summary>
    /// Adds the population of the given affinity to the star system when the count is positive,
    /// otherwise removes it from the star system.
    /// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToTransferCount, bool dispatchTransferOnManyPlanets, ColonizedPlanet planet = null, bool silent = false)
	{
		// A count of zero takes the add path, which adds nothing and returns false because nothing
		// changed. A negative count is negated and removed, so -3 removes three pops.
		if (populationToTransferCount >= 0)
		{
			this.CreatePopulation(affinity);
			return this.AddPopulationOnStarSystem(starSystem, affinity, populationToTransferCount, planet, dispatchTransferOnManyPlanets, silent);
		}
		return populationToTransferCount >= 0 || this.RemovePopulationFromStarSystem(starSystem, affinity, -populationToTransferCount, planet, dispatchTransferOnManyPlanets, false, silent);
	}

	/// <summary>
	/// Same as the overload above, with two differences. Surplus is always spread to other planets
	/// when adding. On removal, ignoreUnmovable is passed as the remove call's ignoreInvincible
	/// argument.
	/// </summary>
	public bool TransferPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToTransferCount, ColonizedPlanet planet = null, bool ignoreUnmovable = false)
	{
		if (populationToTransferCount >= 0)
		{
			this.CreatePopulation(affinity);
			return this.AddPopulationOnStarSystem(starSystem, affinity, populationToTransferCount, planet, true, false);
		}
		return populationToTransferCount >= 0 || this.RemovePopulationFromStarSystem(starSystem, affinity, -populationToTransferCount, planet, false, ignoreUnmovable, false);
	}

    /// <summary>
    /// Creates the empire population of the given affinity if it does not exist yet, and returns it.
    /// </summary>
	public PopulationEmpire CreatePopulation(StaticString affinity)
	{
		// Returns null when no PopulationDefinition exists for the affinity. In that case a
		// warning is logged and nothing is registered.
		PopulationEmpire populationEmpire = null;
		if (!this.populationsByAffinity.ContainsKey(affinity))
		{
			IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
			PopulationDefinition populationDefinition = null;
			if (database.TryGetValue(affinity, out populationDefinition))
			{
				populationEmpire = new global::PopulationEmpire(this.empire, populationDefinition);
				this.populationsByAffinity.Add(affinity, populationEmpire);
				// The population is flagged as major only if the faction has a major population
				// affinity and it matches this one.
				populationEmpire.SetAsMajorPopulation((this.empire.Faction.MajorPopulationAffinity != null && this.empire.Faction.MajorPopulationAffinity.Affinity == populationEmpire.Affinity), this.empire.Faction);
				populationEmpire.RefreshAssimilation(this.empire);
				populationEmpire.CheckForCustomAffinity();
				// Boostable populations make a major empire refresh its luxury state, using the
				// luxury that the populations management service links to this affinity.
				if(populationEmpire.CanBeBoosted)
                {
					MajorEmpire me = Empire as MajorEmpire;
					IPopulationsManagementService populationManagementService = Services.GetService<IPopulationsManagementService>();
					if(populationManagementService != null && me != null)
						me.RefreshLuxuryState(populationManagementService.GetPopulationLuxury(affinity));
				}

				// The new-population event fires only for affinities outside the faction's
				// starting set, so populations created at game start send no notification.
				if (!this.empire.Faction.IsOneOfStartingPopulation(affinity))
				{
					IEventService eventService = Services.GetService<IEventService>();
					Game.AssertNotNull(eventService);
					eventService.Notify(new EventNewPopulationInEmpire(this.empire, affinity));
				}
			}
			else
			{
				Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", new object[]
				{
					affinity
				});
			}
		}
		else
		{
			populationEmpire = (this.populationsByAffinity[affinity] as PopulationEmpire);
		}
		return populationEmpire;
	}

    /// <summary>
    /// Enumerates all population instances corresponding to the specified affinity.
    /// The population empire is enumerated first, then the populations on each star system
    /// followed by the populations of each colonized planets.
    /// </summary>
	public IEnumerable<Population> FindPopulationsByAffinity(StaticString affinity)
	{
		// The empire-level population is yielded without a null check, so callers may receive null
		// as the first element. Planets are visited only in systems that hold a population of this
		// affinity.
		Population empirePopulation = this.GetPopulationByAffinity(affinity);
		yield return empirePopulation;
		int starSystemIndex = 0;
		while (starSystemIndex < this.starSystems.Count)
		{
			ColonizedStarSystem starSystem = this.starSystems[starSystemIndex];
			Population starSystemPopulation = starSystem.GetPopulationByAffinity(affinity);
			if (starSystemPopulation != null)
			{
				yield return starSystemPopulation;
				int planetIndex = 0;
				while (planetIndex < starSystem.PlanetsColonized.Count)
				{
					ColonizedPlanet planet = starSystem.PlanetsColonized[planetIndex];
					Population planetPopulation = planet.GetPopulationByAffinity(affinity);
					if (planetPopulation != null)
					{
						yield return planetPopulation;
					}
					planetIndex++;
				}
			}
			starSystemIndex++;
		}

        yield break;
    }

	/// <summary>
	/// The population is disposed even when its affinity was not registered in
	/// populationsByAffinity.
	/// </summary>
	public void DestroyPopulation(Population populationEmpire)
	{
		if (this.populationsByAffinity.ContainsKey(populationEmpire.Affinity))
		{
			this.populationsByAffinity.Remove(populationEmpire.Affinity);
		}
		populationEmpire.Dispose();
	}

	/// <summary>
	/// Re-evaluates collection bonuses for every registered affinity, using each population's
	/// current count.
	/// </summary>
	public void UpdatePopulationCollectionBonuses(bool silent = false)
	{
		foreach (KeyValuePair<StaticString, Population> affinityPopulation in this.populationsByAffinity)
		{
			this.UpdatePopulationCollectionBonuses(affinityPopulation.Key, 0, silent);
		}
	}

    /// <summary>
    /// Check popultaion collection bonuses and toggle them if population doesn't apply anymore for a bonus
    /// </summary>
	public void UpdatePopulationCollectionBonuses(StaticString affinity, int populationCountModifier, bool silent = false)
	{
		// Count, threshold and descriptor checks all run on the population returned by
		// GetPopulationByAffinity for this affinity. Nothing happens if it has no definition.
		Population populationByAffinity = this.GetPopulationByAffinity(affinity);
		if (populationByAffinity == null || populationByAffinity.PopulationDefinition == null)
		{
			return;
		}
		PopulationEmpire populationEmpire = populationByAffinity as PopulationEmpire;
		// The modifier lets callers test a count that has not been applied yet. With a count of 8,
		// a modifier of -3 and a threshold of 6, the test uses 5, so that bonus's descriptors are
		// removed.
		int populationCount = populationByAffinity.Count + populationCountModifier;
		for (int i = 0; i < populationByAffinity.PopulationDefinition.CollectionBonuses.Length; i++)
		{
			PopulationCollectionBonusTrait.Item item = populationByAffinity.PopulationDefinition.CollectionBonuses[i];
			for (int j = 0; j < item.Descriptors.Length; j++)
			{
				// At or above the threshold, a descriptor is added only if it is missing. Below
				// it, each of the item's descriptors is removed on every call.
				if (populationCount >= item.Threshold)
				{
					if (!populationEmpire.GetSimulationDescriptors().Contains(item.Descriptors[j]))
					{
                        // Add a bonus
						populationEmpire.AddDescriptor(item.Descriptors[j], false);
						if (!silent)
						{
							IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
							Game.AssertNotNull(playerControllerRepositoryService);
							// Only the empire of the active player controller is notified.
							if (base.Empire.Index == playerControllerRepositoryService.ActivePlayerController.Empire.Index)
							{
								if (!this.populationCollectionBonusThresholdsNotified.ContainsKey(affinity))
								{
									this.populationCollectionBonusThresholdsNotified.Add(affinity, new List<int>());
								}
								List<int> notifiedThresholds;
								// populationCollectionBonusThresholdsNotified remembers which
								// thresholds were announced for each affinity. Each affinity and
								// threshold pair raises the event at most once, even if the bonus
								// is later lost and regained.
								if (this.populationCollectionBonusThresholdsNotified.TryGetValue(affinity, out notifiedThresholds) && !notifiedThresholds.Contains(item.Threshold))
								{
									notifiedThresholds.Add(item.Threshold);
									this.populationCollectionBonusThresholdsNotified[affinity] = notifiedThresholds;
									IEventService notificationService = Services.GetService<IEventService>();
									Game.AssertNotNull(notificationService);
									notificationService.Notify(new EventPopulationCollectionThresholdReached(base.Empire, affinity));
								}
							}
						}
					}
				}
                else
                {
					populationEmpire.RemoveDescriptor(item.Descriptors[j]);
				}
			}
		}
	}
	
    /// <summary>
    /// Moves the populations of the source system to the destination system
    /// and registers them in the destination system's empire.
    /// </summary>
	private static void MoveStarSystemPopulations(ColonizedStarSystem sourceSystem, ColonizedStarSystem destinationSystem)
	{
		DepartmentOfTheInterior sourceDepartment = sourceSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(sourceDepartment);
		DepartmentOfTheInterior destinationDepartment = destinationSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(destinationDepartment);
		// The destination's own populations are cleared and disposed before the source's
		// population objects are rebound onto it.
		destinationDepartment.ClearStarSystemPopulations(destinationSystem, true);
		foreach (Population population in sourceSystem.PopulationsByAffinity.Values)
		{
			population.Unbind();
			population.Bind(destinationSystem, true);
			destinationSystem.PopulationsByAffinity.Add(population.Affinity, population);
			// The destination empire gets an empire-level population for every affinity it
			// receives.
			destinationDepartment.CreatePopulation(population.Affinity);
		}
		// The source is cleared without disposing, because its population objects are now bound to
		// the destination system.
		sourceDepartment.ClearStarSystemPopulations(sourceSystem, false);
		// Both empires are refreshed, and both departments re-derive aspirations, because each
		// one's population totals have changed.
		sourceSystem.Empire.Refresh(false);
		destinationSystem.Empire.Refresh(false);
		sourceDepartment.RefreshPopulationsAspirations();
		destinationDepartment.RefreshPopulationsAspirations();
	}

    /// <summary>
    /// Adds the specified number of pops to the star system. Returns true when the operation is a success.
    /// </summary>
	private bool AddPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToAddCount, ColonizedPlanet planet = null, bool addPopulationSurplusOnOtherPlanets = true, bool silent = false)
	{
		int previousPopulationCount = starSystem.PopulationCount;
		// AddPopulation returns how many pops could not be placed. If that equals the requested
		// count, nothing changed and the method returns false.
		int notAddedCount = starSystem.AddPopulation(affinity, populationToAddCount, planet, addPopulationSurplusOnOtherPlanets, silent);
		if (notAddedCount != populationToAddCount)
		{
			int addedCount = populationToAddCount - notAddedCount;
			this.CreatePopulation(affinity);
			if (!(starSystem is ExploitedStarSystem))
			{
				// The growth stock grows by the difference between the growth limits at the new
				// and old counts. For example, with 4 pops before and 2 added, the stock gains
				// ComputeGrowthLimit(6) minus ComputeGrowthLimit(4). Exploited systems skip this
				// step.
				float growthStockDelta = DepartmentOfTheInterior.ComputeGrowthLimit(starSystem.SimulationObject, previousPopulationCount + addedCount, null) - DepartmentOfTheInterior.ComputeGrowthLimit(starSystem.SimulationObject, previousPopulationCount, null);
				starSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, starSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock) + growthStockDelta);
			}
			starSystem.RefreshPoliticalOpposition(false);
			base.Empire.Refresh(false);
			this.RefreshPopulationsAspirations();
			if (this.OnPopulationCountChanged != null)
			{
				this.OnPopulationCountChanged(affinity);
			}
			return true;
		}
		return false;
	}

    /// <summary>
    /// Revokes the specified number of pops. Returns true when the operation is a success.
    /// </summary>
	private bool RemovePopulationFromStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToRemoveCount, ColonizedPlanet planet = null, bool removePopulationSurplusFromOtherPlanets = false, bool ignoreInvincible = false, bool silent = false)
	{
		// The growth stock's relative position between the minimum and maximum growth limits is
		// recorded before the removal. With limits 0..100 and a stock of 30, the ratio is 0.3.
		starSystem.GetGrowthLimits(out var minimumGrowth, out var maximumGrowth);
		float growthStock = starSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		float growthRatio = (growthStock - minimumGrowth) / (maximumGrowth - minimumGrowth);
		// With no planet given, the star system chooses which planet to take the pops from.
		if (planet == null)
		{
			planet = starSystem.GetBestPlanetToRemovePopulation(affinity);
		}
		// RemovePopulation's return is compared with the requested count: any other value means
		// pops were removed, and only then is the bookkeeping done.
		if (starSystem.RemovePopulation(affinity, populationToRemoveCount, planet, removePopulationSurplusFromOtherPlanets, ignoreInvincible, silent) != populationToRemoveCount)
		{
			if (!(starSystem is ExploitedStarSystem))
			{
				starSystem.GetGrowthLimits(out var newMinimumGrowth, out var newMaximumGrowth);
				// The stored ratio is re-applied to the new limits. With new limits 0..80 and a
				// ratio of 0.3, the stock becomes 24, so the progress fraction toward the next pop
				// is kept.
				float newGrowthStock = newMinimumGrowth + (newMaximumGrowth - newMinimumGrowth) * growthRatio;
				starSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, newGrowthStock);
			}
			base.Empire.Refresh(false);
			//refresh guardian curiosity descriptor
			if (affinity == GuardiansManager.GuardianAffinityName)
			{
				planet.RemoveDescriptorByName(GuardiansManager.GuardianCuriosityDescriptorName);
				planet.Planet.RemoveDescriptorByName(GuardiansManager.GuardianCuriosityDescriptorName);
				IGuardiansService guardiansService = Services.GetService<IGuardiansService>();
				guardiansService.UnregisterGuardianPopulation();
			}
			starSystem.RefreshPoliticalOpposition(false);
			this.RefreshPopulationsAspirations();
			if (this.OnPopulationCountChanged != null)
			{
				this.OnPopulationCountChanged(affinity);
			}
			return true;
		}
		return false;
	}


    /// <summary>
    /// Transfers a certain number of pop from one colonised planet to another 
    /// </summary>
    /// <param name="source">The planet where the population will be removed</param>
    /// <param name="target">The planet where the population will be added</param>
    /// <param name="populationToTransfer">The population to transfer</param>
    /// <param name="populationToRemoveFirst">Used to pick the pops swapped out of the target planet</param> 
	private void TransferPopulationFromPlanetToPlanet(ColonizedPlanet source, ColonizedPlanet target, TransitingPopulation populationToTransfer, StaticString populationToRemoveFirst)
	{

		// An empty transfer is a no-op. It does not refresh the empire or the aspirations.
		if (populationToTransfer.Count == 0)
		{
			return;
		}

		// Within one system, pops move planet to planet directly. Across systems, they go through
		// the star-system remove and add paths, which also adjust the growth stock.
		if (source.ColonizedStarSystem == target.ColonizedStarSystem)
		{
			// AddPopulation returns the overflow the target could not hold. The full count is then
			// removed from the source whatever the overflow was.
			int overflowCount = target.AddPopulation(populationToTransfer.Affinity, populationToTransfer.Count);
			source.RemovePopulation(populationToTransfer.Affinity, populationToTransfer.Count, false);
			if (overflowCount > 0)
			{
				// Target pops that can be swapped out, preferring populationToRemoveFirst, are
				// moved to the source to make room for the overflow.
				List<TransitingPopulation> swappablePopulationList = target.GetSwappablePopulationList(populationToTransfer.Affinity, overflowCount, populationToRemoveFirst);
				int swappedCount = 0;
				for (int i = 0; i < swappablePopulationList.Count; i++)
				{
					target.RemovePopulation(swappablePopulationList[i].Affinity, swappablePopulationList[i].Count, false);
					source.AddPopulation(swappablePopulationList[i].Affinity, swappablePopulationList[i].Count);
					swappedCount += swappablePopulationList[i].Count;
				}
				// If fewer pops were swapped out than overflowed, the shortfall of the transferred
				// affinity goes back to the source. With 5 sent, an overflow of 2 and 1 swapped,
				// the source gets 1 back. The full overflow of 2 is then re-added to the target.
				if (swappedCount < overflowCount)
				{
					source.AddPopulation(populationToTransfer.Affinity, overflowCount - swappedCount);
				}
				target.AddPopulation(populationToTransfer.Affinity, overflowCount);
			}
			base.Empire.Refresh(false);
			this.RefreshPopulationsAspirations();
		}
		else
		{
			// Across systems, the removal from the source runs before the addition to the target,
			// both pinned to the given planets.
			this.TransferPopulationOnStarSystem(source.ColonizedStarSystem, populationToTransfer.Affinity, -populationToTransfer.Count, source, false);
			this.TransferPopulationOnStarSystem(target.ColonizedStarSystem, populationToTransfer.Affinity, populationToTransfer.Count, target, false);
		}
	}

	/// <summary>
	/// Clearing populations changes empire totals, so the empire is refreshed and aspirations
	/// re-derived immediately.
	/// </summary>
	private void ClearStarSystemPopulations(ColonizedStarSystem colonizedStarSystem, bool dispose)
	{
		colonizedStarSystem.ClearPopulations(dispose);
		base.Empire.Refresh(false);
		RefreshPopulationsAspirations();
	}

	/// <summary>
	/// Evaluates the growth limit against the empire's simulation object, not a star system's.
	/// customFormula is passed through unchanged.
	/// </summary>
	private float GetGrowthLimit(float population, string customFormula = null)
	{
		return ComputeGrowthLimit(base.Empire.SimulationObject, population, customFormula);
	}
    /// <summary>
    /// Creates the empire populations matching a star system's populations
    /// </summary>
	private void BindStarSystemPopulation(ColonizedStarSystem colonizedStarSystem)
	{
		// Ensures an empire-level population exists for each affinity present on the system.
		// Affinities already registered are left as they are.
		foreach (Population population in colonizedStarSystem.PopulationsByAffinity.Values)
		{
			this.CreatePopulation(population.Affinity);
		}
		this.RefreshPopulationsAspirations();
	}

	/// <summary>
	/// Each system is refreshed first, so that the maximum growth stock is computed from current
	/// property values. Systems in the Lost state trip the assertion.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateMaximumSystemGrowthStock(string context, string name)
	{
		for (int i = 0; i < ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			Game.Assert(colonizedStarSystem.State != StarSystemState.Lost, "[Growth] Trying to compute growth on {0}'s system on {1}, but it is in lost state.", new object[]
			{
				colonizedStarSystem.Empire,
				colonizedStarSystem.LocalizedName
			});
			colonizedStarSystem.Refresh(false);
			colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_CancelEmptyOutposts(string context, string name)
	{
		// The loop runs from the end of the list. If the removal shrinks ColonizedStarSystems, the
		// systems not yet visited keep their indices.
		for (int i = ColonizedStarSystems.Count - 1; i >= 0; i--)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			if (colonizedStarSystem.State != StarSystemState.Outpost)
			{
				continue;
			}
			// An outpost survives if it has at least one population type that should grow and its
			// growth stock plus net growth is above zero. If it has no such type, the test uses
			// production stock plus net production instead. Otherwise an outpost-lost event is
			// raised and the system is removed.
			if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				float growthStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
				float netGrowth = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth);
				if (growthStock + netGrowth > 0f)
				{
					continue;
				}
			}
			else
			{
				float productionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
				float netProduction = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
				if (productionStock + netProduction > 0f)
				{
					continue;
				}
			}
			Game.Assert(this.eventService != null && this.eventService.IsAlive);
			this.eventService.Target.Notify(new EventOutpostLost(this.empire, this.empire, colonizedStarSystem));
			this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeParasite(string context, string name)
	{
		// Parasite effects are computed per system. Systems in the Lost state trip the assertion.
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			Game.Assert(colonizedStarSystem.State != StarSystemState.Lost, "[Growth] Trying to compute parasiting on {0}'s system on {1}, but it is in lost state.", new object[]
			{
				colonizedStarSystem.Empire,
				colonizedStarSystem.LocalizedName
			});
			colonizedStarSystem.ComputeParasite();
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeGrowth(string context, string name)
	{
		// Growth is computed per system first, and the empire is refreshed once after the whole
		// loop.
		for (int sIndex = 0; sIndex < ColonizedStarSystems.Count; sIndex++)
		{
			ColonizedStarSystem sSystem = this.ColonizedStarSystems[sIndex];

			Game.Assert(sSystem.State != StarSystemState.Lost, "[Growth] Trying to compute growth on {0}'s system on {1}, but it is in lost state.",
				new object[] { sSystem.Empire, sSystem.LocalizedName });

			sSystem.ComputeGrowth();
		}

		this.Empire.Refresh(false);
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeIndustryBasedOutpostsProgress(string context, string name)
	{
		for (int i = 0; i < ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			// Handles only outposts with no growing population types, the same outposts whose
			// survival depends on production stock in the cancel-empty-outposts step.
			if (colonizedStarSystem.State != StarSystemState.Outpost || colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
				continue;

			colonizedStarSystem.ComputeIndustryBasedOutpostProgress();
		}
		yield break;
	}

	/// <summary>
	/// Returns the turns needed for the meter to reach the trigger, rounded up, or 0 when there is
	/// no progress or it moves away from the trigger. With a trigger of 100, a value of 40 and
	/// progress of 7 per turn, 60 / 7 = 8.57 becomes 9. With progress of -5 per turn, the signs
	/// differ and 0 is returned.
	/// </summary>
	public static int GetTurnBeforeRebellionTriggerIsReached(IRebellionProvider rebellionProvider)
	{
		float rebellionProgressPerTurn = rebellionProvider.GetRebellionProgressPerTurn();
		if (rebellionProgressPerTurn == 0f)
		{
			return 0;
		}
		float rebellionTriggerValue = rebellionProvider.GetRebellionTriggerValue();
		float turnsLeft = (rebellionTriggerValue - rebellionProvider.RebellionValue) / rebellionProgressPerTurn;
		if (Mathf.Sign(rebellionProgressPerTurn) == Mathf.Sign(rebellionTriggerValue - rebellionProvider.RebellionValue))
		{
			return Mathf.CeilToInt(turnsLeft);
		}
		return 0;
	}

	public float GetRebellionProgressPerTurn()
	{
		// Without a senate there is no rebellion progress.
		if(this.departmentOfDomesticAffairs.Senate == null)
        {
			return 0f;
        }
		// A system counts as rebellious when its rebellion value is positive and its own progress
		// is not negative. The empire rate is that count times the senate's per-turn increase. For
		// example, 3 systems and an increase of 2 give 6. With no rebellious system, the rate is
		// the senate's decrease, negated.
		int rebelliousSystemCount = 0;
		for (int i = 0; i < ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
			if (colonizedStarSystem.RebellionValue > 0f && colonizedStarSystem.GetRebellionProgressPerTurn() >= 0f)
			{
				rebelliousSystemCount++;
			}
		}
        if (rebelliousSystemCount > 0)
			return rebelliousSystemCount * departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireIncreasePerTurn);
        else
			return -departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireDecreasePerTurn);
	}

	public float GetRebellionTriggerValue()
	{
		// Without a senate, the trigger is positive infinity, which the meter can never reach.
		if (this.departmentOfDomesticAffairs.Senate == null)
		{
			return float.PositiveInfinity;
		}
		return this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireTriggerValue);
	}

	public float GetRebellionTriggerProbability(ColonizedStarSystem starSystem)
	{
		// The formula from the registry is tokenized once and cached in a static field that all
		// instances share.
		if (DepartmentOfTheInterior.rebellionTriggerProbabilityFormulaTokens == null)
		{
			string value = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.RebellionTriggerProbabilityRegistryKey);
			DepartmentOfTheInterior.rebellionTriggerProbabilityFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
		// The shared interpreter context is cleared and refilled for each call, so the lock keeps
		// concurrent callers from mixing each other's variables.
		lock (this.interpreterContext)
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register(InterpreterContext.ContextName, starSystem.SimulationObject);
			this.interpreterContext.Register("RebellionValue", starSystem.RebellionValue);
			try
			{
				// Any exception thrown while evaluating the formula is logged, and the method then
				// returns 0.
				return (float)Interpreter.Execute(DepartmentOfTheInterior.rebellionTriggerProbabilityFormulaTokens, this.interpreterContext);
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
			}
		}
		return 0f;
	}

	private IEnumerator GameClientState_Turn_End_UpdateRebellionStatuses(string context, string name)
	{
		DepartmentOfDomesticAffairs doda = empire.GetAgency<DepartmentOfDomesticAffairs>();
				
		// Rebellion state is updated only when the empire has a domestic affairs agency with a
		// senate.
		if(doda != null && doda.Senate != null)
		{
			float rebellionProgressPerTurn = this.GetRebellionProgressPerTurn();
			float rebellionTriggerValue = this.GetRebellionTriggerValue();
			// The empire meter moves by the per-turn progress. When it reaches the trigger,
			// shouldTriggeRebellion is set and the meter resets to 0. Otherwise the flag is
			// cleared.
			RebellionValue += rebellionProgressPerTurn;
			if(RebellionValue >= rebellionTriggerValue)
            {
				this.shouldTriggeRebellion = true;
				RebellionValue = 0f;
			}
            else
            {
				this.shouldTriggeRebellion = false;
			}
			int rebelliousSystemCount = 0;
			for (int i = 0; i < ColonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
				// Every system's trigger flag is reset each turn. Systems whose node is locked are
				// then skipped and keep their suppression actions and rebellion status unchanged.
				colonizedStarSystem.ShouldTriggerRebellion = false;
				if (!colonizedStarSystem.Node.IsLocked)
				{
					colonizedStarSystem.UpdateRebellionSuppressionActions();
					colonizedStarSystem.UpdateRebellionStatus();
					if (colonizedStarSystem.RebellionValue > 0f)
					{
						rebelliousSystemCount++;
					}
				}
			}
		}
		
		yield break;
	}
}
