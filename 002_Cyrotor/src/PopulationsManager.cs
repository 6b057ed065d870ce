using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.Linq;
using System.Collections;
using Cyrotor.Unity.Game;

/// <summary>
/// Manages a collection of dynamically created populations
/// </summary>
[global::Cyrotor.Serialization.SerializationVersion(1u)]
public class PopulationsManager : GameAncillary, IPopulationsManagementService, IDumpable
{
	/// <summary>
	/// A list containing all the created populations.
	/// </summary>
	private List<PopulationDefinition> savedPopulations = new List<PopulationDefinition>();

	public static readonly StaticString PopulationBoostDurationRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/PopulationBoostDuration";
	private bool hasLoadedPopulation;
	private Dictionary<StaticString, PopulationDefinition> originalPopulations = new Dictionary<StaticString, PopulationDefinition>();
	private bool[] uniqueIdsPool;
	private IDatabase<PopulationDefinition> populationsDatabase;
	private List<XmlNamedReference> newTraits = new List<XmlNamedReference>();
	private Cyrotor.WeakReference<IEndTurnService> endTurnService;
	private bool applicationQuit;

	/// <summary>
	/// Master list that map a population name to a Luxury resource.
	/// This map is computed on first game load and is then shared between multiplayer clients/server sessions.
	/// </summary>
	/// <remarks>
	/// By-design, even if such Luxury resources are located within the Galaxy, they are not registered or assigned to any Planets.
	/// </remarks>
	private Dictionary<StaticString, StaticString> luxuryResourceByPopulationName = new Dictionary<StaticString, StaticString>();

	/// <summary>
	/// A list of active PopulationBoosts
	/// </summary>
	private List<PopulationBoost> populationBoosts = new List<PopulationBoost>();

	/// <summary>
	/// Constructor
	/// </summary>
	public PopulationsManager()
	{
	}

    /// <summary>
    /// Add a new population to the manger list
    /// </summary>
    /// <param name="population">Designates the new population</param>
    public void UniquifyPopulation(PopulationDefinition population)
	{
		int lastUniqueId = population.UniquePopulationId;
		// A standard population whose id is -1 or lower keeps its database definition and is not
		// saved. Any other population is cloned into savedPopulations under a pooled icon slot.
		if (population.IsStandard && lastUniqueId <= -1)
			return;

		newTraits.Clear();

		// Names are unique in savedPopulations. A second population with a name already saved is
		// ignored and takes no slot from the pool.
		if (savedPopulations.Find(obj => obj.Name == population.Name) == null)
		{
			var cloned = population.Clone();

			// The clone gets the first free slot at or after its current id, wrapping around. E.g.
			// with 12 slots, id 3 and slots 3 and 4 taken, it gets 5. The id must be below the
			// pool size.
			int newUniqueId = ProvideUniqueId(lastUniqueId);
			if (lastUniqueId != newUniqueId)
				cloned.UniquePopulationId = newUniqueId;

			newTraits.Clear();

			// The count trait is rebuilt from the new id and placed first. The clone's own
			// count-subcategory traits are dropped, so it never keeps the count trait of its
			// former id.
			newTraits.Add(new XmlNamedReference(string.Format(PopulationModifiersTrait.CountPopulationModifiersTraitName, cloned.UniquePopulationId)));
			for (int i = 0; i < cloned.Traits.Length; i++)
			{
				if (cloned.Traits[i].SubCategory != PopulationModifiersTrait.SubCategoryCount)
					newTraits.Add(new XmlNamedReference(cloned.Traits[i].Name));
			}
			// ToArray copies the list, so reusing the newTraits buffer on the next call does not
			// alter this clone.
			cloned.XmlSerializableTraits = newTraits.ToArray();

			this.savedPopulations.Add(cloned);
		}
	}

	public void LoadPopulations()
	{
		if (hasLoadedPopulation == false)
		{
			DoLoadPopulations();
		}
	}

	private void InitializeUniqueIdPool()
	{
		if (uniqueIdsPool == null)
		{
			Cyrotor.Unity.Gui.GuiElement guiElement = null;
			int count = 0;
			do
			{
				// Icon slots are counted from PopulationIconsOverride0 upward until the first name
				// with no element, so the pool size is the length of the unbroken run.
				guiElement = Gui.GetGuiElement((StaticString)("PopulationIconsOverride" + count.ToString()));
				if (guiElement != null)
					count++;
			}
			while (guiElement != null);

			Gui.Assert(count >= 12);

			uniqueIdsPool = new bool[count];
		}

		// This runs on every call, not only on creation, so after an unload every slot is free
		// again.
		Array.Clear(uniqueIdsPool, 0, uniqueIdsPool.Length);
	}

	/// <summary>
	/// Finds an unique id in the pool, starting search at input.
	///
	/// If all ids are already assigned, returns input.
	/// </summary>
	private int ProvideUniqueId(int input)
	{
		int uniqueId = input;

		Gui.Assert (input < uniqueIdsPool.Length);
		if (input < uniqueIdsPool.Length)
		{
			// Walks forward from input, wrapping at the pool end, and stops on the first free slot
			// or after a full turn back to input. When every slot is taken, input is returned and
			// stays marked.
			for (bool loop = true; loop && uniqueIdsPool[uniqueId]; uniqueId = (uniqueId + 1) % uniqueIdsPool.Length, loop = input != uniqueId) { }
			// Occupy last found spot
			uniqueIdsPool[uniqueId] = true;
		}

		return uniqueId;
	}

	private void ReleasePopulations()
	{
		// Skipped while the application quits, so the database is not restored then.
		if (this.applicationQuit == false && this.hasLoadedPopulation)
		{
			UnloadPopulations();
		}
	}

	private void DoLoadPopulations()
	{
		if (this.hasLoadedPopulation == false)
		{
			// Walks backward because standard duplicates are removed from the list during the
			// walk.
			for (int i = savedPopulations.Count - 1; i >= 0; i--)
			{
				PopulationDefinition population = savedPopulations[i];
				PopulationDefinition originalPopulation = null;
				if (this.populationsDatabase.TryGetValue(population.Name, out originalPopulation))
				{
					// A saved copy with the same id as a standard database entry adds nothing, so
					// it is dropped from the saved list.
					if (originalPopulation.IsStandard && originalPopulation.UniquePopulationId == population.UniquePopulationId)
					{
						savedPopulations.Remove(population);
						Game.LogWarning("PopulationManager skipped saved population '{0}' as it is a standard population", new object[]
						{
							originalPopulation.Name,
						});

						continue;
					}

					// The database entry is kept so UnloadPopulations can put it back after the
					// saved definition replaces it.
					this.originalPopulations[population.Name] = originalPopulation;
				}

				// Fix traits
				population.RemoveMissingTraitsAndFixOrder();

				// Registers the saved definition in the database. UnloadPopulations undoes this
				// per name.
				populationsDatabase.Touch(population);
			}

			Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();
			this.hasLoadedPopulation = true;
		}
	}

	private void UnloadPopulations()
	{
		if (this.hasLoadedPopulation)
		{
			for (int i = 0; i < savedPopulations.Count; i++)
			{
				PopulationDefinition population = savedPopulations[i];

				PopulationDefinition originalPopulation = null;
				// Populations that replaced a database entry get the entry back. Populations that
				// were new are removed.
				if (originalPopulations.TryGetValue(population.Name, out originalPopulation))
				{
					populationsDatabase.Touch(originalPopulation);
					originalPopulations.Remove(population.Name);
				}
				else
				{
					populationsDatabase.Remove(population);
				}
			}
			Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();

			this.hasLoadedPopulation = false;
			// Slots are freed only after the database is restored, ready for the next load.
			this.InitializeUniqueIdPool ();
		}
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{

	}

	public byte[] DumpAsBytes()
	{
		return new byte[0];
	}

	/// <secret>
	/// Serialize attributes
	/// </secret>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	/// <secret>
	/// Serialize elements
	/// </secret>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// The luxury mapping is saved so LoadGame reuses it instead of drawing again, which keeps
		// every session on the same mapping.
		this.luxuryResourceByPopulationName = serializer.SerializeElement<StaticString, StaticString>("LuxuryResourceByPopulationName", luxuryResourceByPopulationName);
		this.populationBoosts = serializer.SerializeElement<PopulationBoost>("PopulationBoosts", populationBoosts);

		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves of version 0 have no SavedPopulations element. The list then keeps its current
		// content.
		if (versionNumber >= 1)
		{
			this.savedPopulations = serializer.SerializeElement<PopulationDefinition>("SavedPopulations", this.savedPopulations);
		}
	}

	/// <secret>
	/// The Population Manager binds some services.
	/// </secret>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		// Boost countdown is driven by turn-end state changes. UnbindServices removes this
		// handler.
		endTurnService.Target.GameClientStateChange += EndTurnService_GameClientStateChange;
		populationsDatabase = Databases.GetDatabase<PopulationDefinition>(false);
		Game.AssertNotNull(populationsDatabase);
		// The slot pool needs the Gui icon elements and must exist before UniquifyPopulation runs.
		InitializeUniqueIdPool();
		serviceContainer.AddService<IPopulationsManagementService>(this);
	}

	/// <secret>
	/// Unbind some services.
	/// </secret>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		if (endTurnService != null && endTurnService.IsAlive)
		{
			endTurnService.Target.GameClientStateChange -= EndTurnService_GameClientStateChange;
			endTurnService = null;
		}
		serviceContainer.RemoveService<IPopulationsManagementService>();
		base.UnbindServices(serviceContainer);
	}

	/// <summary>
	/// Reinit the population in a deterministic way
	/// </summary>
	/// <param name="game"></param>
	/// <returns></returns>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);

		// luxury resources are assigned to population in a determinate way
		Cyrotor.Utilities.Random deterministicRandom = new Cyrotor.Utilities.Random((int)game.Galaxy.Seed);
		List<string> populationResourceNames = new List<string>();
		List<string> candidateResourceNames = new List<string>();

		foreach (PopulationDefinition definition in populationsDatabase.GetValues())
		{
			// Don't recompute luxury stuff that were already saved in the savegame. Penalize luxury wealth for the existing mapping too.
			if (luxuryResourceByPopulationName.ContainsKey(definition.Name))
				continue;

			Game.AssertNotNull(definition.GrowthBoostLuxuryOptions);
			populationResourceNames.Clear();
			candidateResourceNames.Clear();

			// Find candidates among possible luxuries
			for (int index = 0; index < definition.GrowthBoostLuxuryOptions.Length; index++)
			{
				if (game.Galaxy.IsLuxuryExistent(definition.GrowthBoostLuxuryOptions[index]))
				{
					populationResourceNames.Add(definition.GrowthBoostLuxuryOptions[index]);
				}
			}
			// A population with no luxury present on the map gets no mapping, and
			// GetPopulationLuxury then returns null for it.
			if (populationResourceNames.Count == 0)
			{
				Data.LogError("Could not find a Luxury resource for {0}", definition.Name);
				continue;
			}

			candidateResourceNames.AddRange(populationResourceNames);

			// Penalize candidates by number of pouplation already using each resources
			foreach (KeyValuePair<StaticString, StaticString> pair in luxuryResourceByPopulationName)
			{
				if (!populationResourceNames.Contains(pair.Value))
					continue;

				if (candidateResourceNames.Contains(pair.Value))
				{
					candidateResourceNames.Remove(pair.Value);
					continue;
				}

				candidateResourceNames.AddRange(populationResourceNames);
			}

			// If every option was removed, e.g. a single option already used once, all options
			// become equally likely again.
			if (candidateResourceNames.Count == 0)
				candidateResourceNames.AddRange(populationResourceNames);

			StaticString resourceName = candidateResourceNames[deterministicRandom.Next(candidateResourceNames.Count)];
			luxuryResourceByPopulationName[definition.Name] = resourceName;

			Game.Log("[Population] {0}: {1}", definition.Name, resourceName);
		}
	}

	/// <summary>
	/// Cache the application quit state
	/// </summary>
	protected void OnApplicationQuit()
	{
		this.applicationQuit = true;
	}

	#region IPopulationsManagementService
	bool IPopulationsManagementService.CanDestroyPopulation(StaticString affinityName)
	{
		PopulationDefinition population = populationsDatabase.GetValue(affinityName);

		return population.IsInvincible == false;
	}

	bool IPopulationsManagementService.CanMovePopulation(StaticString affinityName)
	{
		PopulationDefinition population = populationsDatabase.GetValue(affinityName);

		return population.IsUnmovable == false;
	}

	/// <summary>
	/// Get matching Luxury resource name based on a population name.
	/// </summary>
	/// <param name="populationName"></param>
	/// <returns></returns>
	StaticString IPopulationsManagementService.GetPopulationLuxury(StaticString populationName)
	{
		if (luxuryResourceByPopulationName.ContainsKey(populationName))
			return luxuryResourceByPopulationName[populationName];

		return null;
	}

	/// <summary>
	/// Returns all population names related with a luxury resource.
	/// </summary>
	/// <param name="luxury"></param>
	/// <returns></returns>
	IEnumerable<StaticString> IPopulationsManagementService.FindPopulationFromLuxury(StaticString luxury)
	{
		foreach (KeyValuePair<StaticString, StaticString> kvp in luxuryResourceByPopulationName)
		{
			if (luxury == kvp.Value)
				yield return kvp.Key;
		}
	}

	/// <summary>
	/// Returns the current population boost related with an empire/population pairs, otherwise null.
	/// </summary>
	PopulationBoost IPopulationsManagementService.GetPopulationBoost(Empire empire, StaticString populationName)
	{
		for (int i = 0; i < populationBoosts.Count; i++)
		{
			PopulationBoost populationBoost = populationBoosts[i];
			if (populationBoost.EmpireIndex == empire.Index && populationBoost.PopulationName == populationName)
				return populationBoost;
		}

		return null;
	}

	/// <summary>
	/// Returns how much a population boost costs (in resources) for the given empire and population name.
	/// </summary>
	ResourceStock IPopulationsManagementService.GetPopulationBoostCost(Empire empire, StaticString populationName)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			Game.LogError("Tried to apply a PopulationBoost on an empire without a DepartmentOfTheInterior. This should not happen.");
			return null;
		}

		Population population;
		if (departmentOfTheInterior.PopulationsByAffinity.TryGetValue(populationName, out population) == false)
		{
			Game.LogError("{0} does not have a population '{1}' on the empire", empire, populationName);
			return null;
		}

		int populationCount = population.Count;
		float multiplier = empire.GetPropertyValue(SimulationProperties.Empire.PopulationBoostCostMultiplier);
		// Cost scales with population size. E.g. 6 population at multiplier 1.5 costs 9 of the
		// mapped luxury.
		float amount = populationCount * multiplier;
		Game.Assert(amount >= 0);

		// Relies on LoadGame having mapped a luxury for this population.
		StaticString luxuryRessource = ((IPopulationsManagementService)this).GetPopulationLuxury(populationName);
		Game.Assert(StaticString.IsNullOrEmpty(luxuryRessource) == false);
		return new ResourceStock(luxuryRessource, amount);
	}

	/// <summary>
	/// Returns how many turns a population boost lasts for the given empire.
	/// </summary>
	int IPopulationsManagementService.GetPopulationBoostDuration(Empire empire)
	{
		// Falls back to 10 turns when the registry has no value. The result is rounded up after
		// scaling, e.g. 10 × 0.75 = 7.5 gives 8.
		int registryDuration = Runtime.Registry.GetValue(PopulationBoostDurationRegistryKey, 10);
		float multiplier = empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);

		return (int)System.Math.Ceiling(multiplier * registryDuration);
	}

	/// <summary>
	/// Applies an empire/population boost, for a given duration.
	/// </summary>
	void IPopulationsManagementService.ApplyPopulationBoost(Empire empire, StaticString populationName, int duration)
	{
		// There is no check for an existing boost of the same empire and population.
		// GetPopulationBoost returns the earliest one added.
		PopulationBoost boost = new PopulationBoost(empire.Index, populationName, duration);
		this.populationBoosts.Add(boost);
	}
	#endregion

	protected override void Releasing()
	{
		ReleasePopulations();
		base.Releasing();
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Ended))
		{
			// Walks backward because expired boosts are removed during the walk.
			for (int i = populationBoosts.Count - 1; i >= 0; i--)
			{
				PopulationBoost populationBoost = populationBoosts[i];
				populationBoost.RemainingTurns--;

				// A boost expires on the turn end that brings it to 0. E.g. a duration of 3 ends
				// at the third turn end after it was applied.
				if (populationBoost.RemainingTurns == 0)
				{
					populationBoost.RemoveEffects();
					populationBoosts.RemoveAt(i);

					var eventService = Services.GetService<IEventService>();
					Game.AssertNotNull(eventService);
					eventService.Notify(new global::EventPopulationBoostEnded(this.Game.Empires[populationBoost.EmpireIndex], populationBoost.PopulationName));
				}
			}
		}
	}

}
