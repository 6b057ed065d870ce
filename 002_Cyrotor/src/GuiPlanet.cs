/*
 * Exposes one planet to the interface. It keeps the planet and a wrapper that is the
 * colonized-planet object when one exists at construction, so type, size and population values
 * come from the colony once the planet is settled. Anomalies, curiosities, deposits and status
 * come from the planet itself. Status and colonization checks use the player's empire from Gui, in
 * a fixed order: destruction is tested before hostility, and hostility before unavailability.
 * Descriptor queries join the planet's own descriptors with those of its deposits and anomalies,
 * either as one stream or split into three display sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiPlanet : GuiWrapper, IDescriptorEffectProvider, IDescriptorEffectSetProvider, ISimulationObjectProvider, IMaxPopulationProvider, IAnomaliesProvider, IPlanetPropertiesProvider, IPlanetStatusProvider, IVisibleCuriosityCountProvider
{
	/// <summary>
	/// The order of checks in PlanetStatus decides which value a planet gets when more than one
	/// could apply.
	/// </summary>
	public enum PlanetStatuses
	{
		Unknown,
		ColonizedByMe,
		ColonizedByEnemy,
		Outpost,
		OutpostBy,
		Colonizable,
		Hostile,
		Destroyed,
		Unavailable,
	}

	private static readonly StaticString ReadOnlyPlanetType = "PlanetType";

	private static readonly StaticString ReadOnlyPlanetSize = "PlanetSize";

	private readonly Planet planet;

	/// <summary>
	/// Either the colonized planet or, when there is none, the planet itself. It is fixed at
	/// construction, so a later colonization is not picked up by this instance.
	/// </summary>
	private readonly SimulationObjectWrapper planetWrapper;

	/// <summary>
	/// Reused buffer for GetRemainingCuriosities. Each call clears it, so a read-only view returned
	/// earlier changes with the next call.
	/// </summary>
	private List<Curiosity> remainingCuriosities = new List<Curiosity>();

	public GuiPlanet(Planet planet) : base(planet.Name)
	{
		if (planet == null)
		{
			throw new NullReferenceException("planet");
		}
		this.planet = planet;
		SimulationObjectWrapper colonizedPlanet = planet.ColonizedPlanet;
		if (colonizedPlanet == null)
		{
			colonizedPlanet = planet;
		}
		this.planetWrapper = colonizedPlanet;
	}

	public bool HasNoPlanetWrapper
	{
		get
		{
			return this.planetWrapper.SimulationObject == null;
		}
	}

	public bool IsColonized
	{
		get
		{
			return this.planet.IsColonized;
		}
	}

	public Planet Planet
	{
		get
		{
			return this.planet;
		}
	}

	public SimulationObject SimulationObject
	{
		get
		{
			return this.planet;
		}
	}

	public StaticString PlanetType
	{
		get
		{
			return this.planetWrapper.GetDescriptorNameFromType(GuiPlanet.ReadOnlyPlanetType);
		}
	}

	public StaticString PlanetSize
	{
		get
		{
			return this.planetWrapper.GetDescriptorNameFromType(GuiPlanet.ReadOnlyPlanetSize);
		}
	}

	public List<StaticString> PlanetGameplayTypes
	{
		get
		{
			var res = new List<StaticString>();
			// A new list is built on each read, so callers may keep or change it.
			this.planet.FillDescriptorNameListFromType("PlanetGameplayType", ref res);
			return res;
		}
	}

	public override string Title
	{
		get
		{
			return this.Planet.LocalizedName;
		}
	}

	public override string Description
	{
		get
		{
			// Unique planets are described by their unique name; all others by their planet type
			// key. GetImage picks textures the same way.
			if (this.Planet.IsUnique)
			{
				return Gui.GetDescription(this.Planet.UniquePlanetName);
			}
			return Gui.GetDescription(this.PlanetType);
		}
	}

	public int MaxPopulation
	{
		get { return GetMaxPopulation(); }
	}

	public int NaturalMaxPopulation
	{
		get { return GetMaxPopulation(natural: true); }
	}

	public GuiPlanet.PlanetStatuses PlanetStatus
	{
		get
		{
			// A colonized planet whose system is neither a colony nor an outpost falls through to
			// Unknown. For an uncolonized planet, Destroyed is tested before Hostile, and Hostile
			// before Unavailable.
			if (this.Planet.IsColonized)
			{
				if (this.Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
				{
					if (this.Planet.ColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
					{
						return GuiPlanet.PlanetStatuses.ColonizedByMe;
					}
					return GuiPlanet.PlanetStatuses.ColonizedByEnemy;
				}
				else if (this.Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
				{
					if (this.Planet.ColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
					{
						return GuiPlanet.PlanetStatuses.Outpost;
					}
					return GuiPlanet.PlanetStatuses.OutpostBy;
				}
			}
			else
			{
				if (this.Planet.IsDestroyed)
				{
					return GuiPlanet.PlanetStatuses.Destroyed;
				}
				if (!this.Planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, null))
				{
					return GuiPlanet.PlanetStatuses.Hostile;
				}
				if (!this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, null))
				{
					return GuiPlanet.PlanetStatuses.Unavailable;
				}
				return GuiPlanet.PlanetStatuses.Colonizable;
			}
			return GuiPlanet.PlanetStatuses.Unknown;
		}
	}

	public int SearchableCuriosityCount
	{
		get { return this.Planet.GetSearchableCuriosityCount(Gui.PlayerEmpire); }
	}

	public bool PlanetIsUnique
	{
		get { return planet.IsUnique; }
	}

	public bool PlanetIsInPirateLairSystem
	{
		get { return this.Planet.IsPlanetInPirateLairStarSystem(); }
	}

	public StaticString DefaultClass
	{
		get { return "ClassPlanet"; }
	}

	public int GetMaxPopulation(bool natural = false)
	{
		// natural reads the raw maximum; otherwise the effective maximum is read. Both are rounded
		// with Mathf.RoundToInt, which sends halves to the even integer, e.g. 6.5 gives 6 and 7.5
		// gives 8.
		if(natural)
		{
			return Mathf.RoundToInt(this.planetWrapper.GetPropertyValue(SimulationProperties.Planet.RawMaximumPopulation));
		}
		else
		{
			return Mathf.RoundToInt(this.planetWrapper.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
		}
	}



	public bool CanColonizeWithImprovement(List<FailureInfo> failureInfos = null)
	{
		if (this.Planet.ColonizedPlanet != null)
		{
			/// If there is already a colonized planet structure, then the battle begun.
			/// We no more need to check for colonization improvement.
			return false;
		}
		// The checks run in this order: the empire must be able to colonize, the player must own a
		// colony in this planet's system, the planet must not already be queued or tagged as being
		// colonized, and then the planet's own colonizability rules apply. The last check adds its
		// own failure entries through IsColonizable.
		var departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null || !departmentOfTheInterior.CanColonize)
		{
			return false;
		}
		var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		if (colonizedStarSystemRepositoryService == null)
		{
			Gui.LogError("Cannot find service 'IColonizedStarSystemRepositoryService'");
			return false;
		}
		var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition);
		if (colonizedStarSystem == null || colonizedStarSystem.State != StarSystemState.Colony)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
			return false;
		}
		else if (this.IsQueuedForColonization(colonizedStarSystem))
		{
			FailureInfo.Add(FailureFlags.PlanetColonizationQueued, failureInfos);
			return false;
		}
		else if (this.Planet.SimulationObject.Tags.Contains("PlanetStatusBeingColonized"))
		{
			FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
			return false;
		}
		else if(!this.Planet.IsColonizable(Gui.PlayerEmpire, failureInfos))
		{
			return false;
		}
		return true;
	}

	public ReadOnlyCollection<Curiosity> GetRemainingCuriosities(Empire watchingEmpire)
	{
		// Only curiosities visible to the empire are kept, with searchable ones moved to the
		// front. Trace: searchable A gives [A], unsearchable B is appended to give [A, B], and
		// searchable C is inserted at 0 to give [C, A, B].
		this.remainingCuriosities.Clear();
		for (int i = 0; i < this.planet.Curiosities.Count; i++)
		{
			Curiosity curiosity = this.planet.Curiosities[i];
			if (curiosity.CanBeSeen(watchingEmpire, null))
			{
				if (curiosity.CanBeSearched(watchingEmpire, null, null) && this.remainingCuriosities.Count > 0)
				{
					this.remainingCuriosities.Insert(0, curiosity);
				}
				else
				{
					this.remainingCuriosities.Add(curiosity);
				}
			}
		}
		return this.remainingCuriosities.AsReadOnly();
	}

	public IEnumerable<Anomaly> GetAnomalies()
	{
		// Runs lazily: the anomaly list is read during enumeration, not when the method is called.
		for (int i = 0; i < this.Planet.Anomalies.Count; i++)
		{
			yield return this.Planet.Anomalies[i];
		}
		yield break;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Planet descriptors come first, then each deposit's descriptors in deposit order. Nothing
		// is read until enumeration starts.
		SimulationDescriptor[] descriptors = this.Planet.GetSimulationDescriptors();
		{
			int i = 0;
			while (i < descriptors.Length)
			{
				yield return descriptors[i];
				i++;
			}
		}

		{
			int i = 0;
			while (i < this.Planet.ResourceDeposits.Count)
			{
				ResourceDeposit deposit = this.Planet.ResourceDeposits[i];
				descriptors = deposit.GetSimulationDescriptors();
				int x = 0;
				while (x < descriptors.Length)
				{
					yield return descriptors[x];
					x++;
				}
				i++;
			}
		}
		yield break;
	}

	public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		// Only the planet effect set is built here; any other requested set trips the assert.
		Gui.Assert(demandedSet == PanelFeatureEffectsSets.EffectSet.Planet);

		List<SimulationDescriptor> anomaliesDescriptors = new List<SimulationDescriptor>();
		for (int index = 0; index < this.planet.Anomalies.Count; index++)
		{
			anomaliesDescriptors.AddRange(this.planet.Anomalies[index].AnomalyDefinition.Descriptors);
		}
		List<SimulationDescriptor> depositsDescriptors = new List<SimulationDescriptor>();
		for (int index = 0; index < this.planet.ResourceDeposits.Count; index++)
		{
			depositsDescriptors.AddRange(this.planet.ResourceDeposits[index].Definition.Descriptors);
		}
		// The planet set is the planet's descriptors minus those that come from anomalies and
		// deposits. List.Remove drops only the first equal entry, so if a descriptor appears twice
		// and one anomaly supplies it, one copy stays in the planet set.
		List<SimulationDescriptor> planetDescriptors = new List<SimulationDescriptor>();
		planetDescriptors.AddRange(this.Planet.GetSimulationDescriptors());
		for (int index = 0; index < anomaliesDescriptors.Count; index++)
			planetDescriptors.Remove(anomaliesDescriptors[index]);
		for (int index = 0; index < depositsDescriptors.Count; index++)
			planetDescriptors.Remove(depositsDescriptors[index]);
		return new List<DescriptorEffectSet>
		{
			new DescriptorEffectSet("%PanelFeaturePlanetDescriptorSetTitle", "ClassPlanet", new Tags("ClassPlanet"), planetDescriptors),
			new DescriptorEffectSet("%PanelFeaturePlanetAnomaliesDescriptorSetTitle", "ClassPlanet", new Tags("ClassPlanet"), anomaliesDescriptors),
			new DescriptorEffectSet("%PanelFeaturePlanetDepositDescriptorSetTitle", "ClassPlanet", new Tags("ClassPlanet"), depositsDescriptors)
		};
	}

	public override Texture2D GetImage(StaticString size)
	{
		if (this.Planet.IsUnique)
		{
			return Gui.GetTexture(this.Planet.UniquePlanetName, size, null);
		}
		return Gui.GetTexture(PlanetType, size, null);
	}

	public string GetColonizationStatus(Empire empire)
	{
		// Returns empty for the empire's own colony and for planets with no obstacle. Otherwise it
		// returns a colored, localized reason, checked in the same order as PlanetStatus.
		if (this.Planet.IsColonized && Planet.ColonizedPlanet.Empire == empire)
			return string.Empty;
		var failureInfos = new List<FailureInfo>();
		if (this.Planet.IsDestroyed)
		{
			return "#E73C3C#" + Gui.Localize("%PlanetStatusHostileTitle") + ": " + Gui.Localize("%PlanetStatusDestroyedDescription") + "#REVERT#";
		}
		if (!this.Planet.IsEmpireAbleToColonize(empire, failureInfos))
		{
			return "#E73C3C#" + Gui.Localize("%PlanetStatusHostileTitle") + ": " + Gui.FormatFailureInfos(failureInfos);
		}
		if (!this.Planet.IsEmpireAllowedToColonize(empire, failureInfos))
		{
			return "#E73C3C#" + Gui.Localize("%PlanetStatusUnavailableTitle") + ": " + Gui.FormatFailureInfos(failureInfos);
		}
		return string.Empty;
	}

	private bool IsQueuedForColonization(ColonizedStarSystem colonizedStarSystem)
	{
		var colonizationConstructible = this.planet.GetColonizationConstructible(Gui.PlayerEmpire);
		if (colonizationConstructible == null)
		{
			return false;
		}
		var departmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry == null)
		{
			return false;
		}
		var constructionQueue = departmentOfIndustry.GetConstructionQueue(colonizedStarSystem);
		if (constructionQueue == null)
		{
			return false;
		}

		// A queue entry counts only if it builds this empire's colonization constructible and
		// targets this exact planet by GUID.
		if(!constructionQueue.Exists(construction => construction.ConstructibleElement.Name == colonizationConstructible.Name && construction.ConstructionContext.GUID == this.Planet.GUID))
		{
			return false;
		}
		return true;
	}
}
