/*
 * Keeps guardian diplomacy state in sync across major empires. When a game loads, it caches four
 * diplomacy descriptors: peace and war, each for star-system and planet populations. It also
 * subscribes to every non-eliminated major empire's diplomatic state changes. When a relation
 * involving a guardian-trait faction changes, both sides recompute whether they are at war with
 * any guardian faction, and the matching descriptor is swapped onto each guardian-affinity
 * population in their colonies. Separately, it adjusts GlobalGuardiansCount on guardian-trait
 * empires as guardian populations are registered or unregistered. LoadGame must run before any
 * descriptor update, because updates read the cache it fills.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuardiansManager : GameAncillary, IGuardiansService, IService
{
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IGuardiansService>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IGuardiansService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		this.populationDescriptors = new Dictionary<StaticString, SimulationDescriptor>();
		// Each key is a prefix followed by the population type's full name. This is the same form
		// UpdateGuardiansDiplomacyDescriptor builds from population.GetType(), so only populations
		// whose runtime type is exactly PopulationStarSystem or PopulationPlanet can be looked up
		// later.
		StaticString descriptorName = GuardiansManager.GuardianDiplomacyDescriptorNamePrefixPeace + typeof(PopulationStarSystem).ToString();
		this.populationDescriptors.Add(descriptorName, descriptors.GetValue(descriptorName));
		descriptorName = GuardiansManager.GuardianDiplomacyDescriptorNamePrefixWar + typeof(PopulationStarSystem).ToString();
		this.populationDescriptors.Add(descriptorName, descriptors.GetValue(descriptorName));
		descriptorName = GuardiansManager.GuardianDiplomacyDescriptorNamePrefixPeace + typeof(PopulationPlanet).ToString();
		this.populationDescriptors.Add(descriptorName, descriptors.GetValue(descriptorName));
		descriptorName = GuardiansManager.GuardianDiplomacyDescriptorNamePrefixWar + typeof(PopulationPlanet).ToString();
		this.populationDescriptors.Add(descriptorName, descriptors.GetValue(descriptorName));
		// Only empires not eliminated at load time are subscribed; Releasing walks the same
		// enumeration to unsubscribe.
		foreach (MajorEmpire majorEmpire in game.EnumerableNonEliminatedMajorEmpires)
		{
			DepartmentOfForeignAffairs agency = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			agency.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}
		yield break;
	}

	/// <summary>
	/// For every guardian-trait empire, reads the current GlobalGuardiansCount, writes the sum as
	/// the base value, then refreshes so dependent values recompute. Example: a value of 3 with
	/// count 2 becomes a base of 5.
	/// </summary>
	public void RegisterNewGuardianPopulation(int count)
	{
		foreach (MajorEmpire majorEmpire in base.Game.EnumerableNonEliminatedMajorEmpires)
		{
			if (majorEmpire.Faction.HasTrait(GuardiansManager.GuardianTrait))
			{
				float propertyValue = majorEmpire.GetPropertyValue(SimulationProperties.Empire.GlobalGuardiansCount);
				majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.GlobalGuardiansCount, propertyValue + count);
				majorEmpire.Refresh(false);
			}
		}
	}

	/// <summary>
	/// Subtracts exactly one per call, whatever count was passed when registering.
	/// </summary>
	public void UnregisterGuardianPopulation()
	{
		foreach (MajorEmpire majorEmpire in base.Game.EnumerableNonEliminatedMajorEmpires)
		{
			if (majorEmpire.Faction.HasTrait(GuardiansManager.GuardianTrait))
			{
				float propertyValue = majorEmpire.GetPropertyValue(SimulationProperties.Empire.GlobalGuardiansCount);
				majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.GlobalGuardiansCount, propertyValue - 1f);
				majorEmpire.Refresh(false);
			}
		}
	}

	/// <summary>
	/// A guardian-trait empire is never at war with guardians. Any other empire counts as at war as
	/// soon as one other guardian-trait empire's relation is in a war state; a missing relation
	/// counts as peace.
	/// </summary>
	public bool IsAtWarWithGuardians(MajorEmpire empire)
	{
		if (empire.Faction.HasTrait(GuardiansManager.GuardianTrait))
		{
			return false;
		}
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		foreach (MajorEmpire majorEmpire in base.Game.EnumerableNonEliminatedMajorEmpires)
		{
			if (majorEmpire != empire && majorEmpire.Faction.HasTrait(GuardiansManager.GuardianTrait))
			{
				DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(majorEmpire);
				if (diplomaticRelation != null && diplomaticRelation.State.IsWarState)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire, bool isAtWar)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		// Planets are inspected only inside systems whose star-system population has the guardian
		// affinity; other systems skip all their planets.
		for (int i = 0; i < agency.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = agency.ColonizedStarSystems[i];
			Population populationByAffinity = colonizedStarSystem.GetPopulationByAffinity(GuardiansManager.GuardianAffinityName);
			if (populationByAffinity != null)
			{
				this.UpdateGuardiansDiplomacyDescriptor(populationByAffinity, isAtWar);
				foreach (ColonizedPlanet colonizedPlanet in colonizedStarSystem.PlanetsColonized)
				{
					Population planetGuardianPopulation = colonizedPlanet.GetPopulationByAffinity(GuardiansManager.GuardianAffinityName);
					if (planetGuardianPopulation != null)
					{
						this.UpdateGuardiansDiplomacyDescriptor(planetGuardianPopulation, isAtWar);
					}
				}
			}
		}
	}

	public void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire)
	{
		bool isAtWar = this.IsAtWarWithGuardians(empire);
		this.UpdateGuardiansDiplomacyDescriptors(empire, isAtWar);
	}

	/// <summary>
	/// If the population already carries a GuardianDiplomacy-type descriptor with the chosen name,
	/// nothing changes and no refresh runs. Otherwise the old descriptor is removed and the cached
	/// one is added. Example: a PopulationPlanet switching to war loses its peace descriptor and
	/// gains the war one for PopulationPlanet.
	/// </summary>
	public void UpdateGuardiansDiplomacyDescriptor(Population population, bool isAtWar)
	{
		StaticString other = (!isAtWar) ? GuardiansManager.GuardianDiplomacyDescriptorNamePrefixPeace : GuardiansManager.GuardianDiplomacyDescriptorNamePrefixWar;
		other += population.GetType().ToString();
		SimulationDescriptor descriptorFromType = population.GetDescriptorFromType(GuardiansManager.GuardianDiplomacyDescriptorType);
		if (descriptorFromType != null)
		{
			if (descriptorFromType.Name == other)
			{
				return;
			}
			population.RemoveDescriptor(descriptorFromType);
		}
		// The indexer throws on a missing key, so LoadGame must already have filled the cache for
		// this population type.
		descriptorFromType = this.populationDescriptors[other];
		population.AddDescriptor(descriptorFromType, false);
		population.Refresh(false);
	}

	public void UpdateGuardiansDiplomacyDescriptor(Population population, MajorEmpire majorEmpire)
	{
		bool isAtWar = this.IsAtWarWithGuardians(majorEmpire);
		this.UpdateGuardiansDiplomacyDescriptor(population, isAtWar);
	}

	protected override void Releasing()
	{
		if (base.Game != null && base.Game.Empires != null)
		{
			foreach (MajorEmpire majorEmpire in base.Game.EnumerableNonEliminatedMajorEmpires)
			{
				if (majorEmpire != null)
				{
					DepartmentOfForeignAffairs agency = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
					if (agency != null)
					{
						agency.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
					}
				}
			}
		}
		base.Releasing();
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		MajorEmpire majorEmpire = e.Empire as MajorEmpire;
		MajorEmpire otherMajorEmpire = e.EmpireWithWhichTheStatusChange as MajorEmpire;
		if (majorEmpire == null || otherMajorEmpire == null)
		{
			return;
		}
		// Only relations involving a guardian faction matter; both sides are recomputed since
		// either side's war status may have changed.
		if (majorEmpire.Faction.HasTrait(GuardiansManager.GuardianTrait) || otherMajorEmpire.Faction.HasTrait(GuardiansManager.GuardianTrait))
		{
			this.UpdateGuardiansDiplomacyDescriptors(majorEmpire);
			this.UpdateGuardiansDiplomacyDescriptors(otherMajorEmpire);
		}
	}

	public static readonly StaticString GuardianAffinityName = "AffinityGuardians";

	public static readonly StaticString GuardianCuriosityType = "CuriosityTypeGuardian";

	public static readonly StaticString GuardianCuriosityDescriptorName = "PlanetAnomalyGuardian";

	private static readonly StaticString GuardianTrait = "FactionTraitGuardians";

	private static readonly StaticString GuardianDiplomacyDescriptorType = "GuardianDiplomacy";

	private static readonly StaticString GuardianDiplomacyDescriptorNamePrefixPeace = "GuardianDiplomacyPeace";

	private static readonly StaticString GuardianDiplomacyDescriptorNamePrefixWar = "GuardianDiplomacyWar";

	/// <summary>
	/// Cache of the four peace and war descriptors, keyed by prefix plus population type name; null
	/// until LoadGame runs.
	/// </summary>
	private Dictionary<StaticString, SimulationDescriptor> populationDescriptors;
}
