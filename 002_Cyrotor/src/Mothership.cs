/*
 * A ship that holds populations by affinity, star system improvements and recipe improvements, and
 * can attach to an exploited star system. On attach it hands that system its improvements,
 * construction queue, rebellion value and sealed property values, then takes them back on detach.
 * While attached, happiness values come from the system, module descriptors are applied to it, and
 * population changes are pushed into its properties by UpdateSystemPopulation. Wrecking posts an
 * order to the server, and OnMothershipWrecked later stores the council, removes the ship from its
 * fleet and raises the node's wrecked count; OnMothershipReclaimed reverses this. Saves keep the
 * attached system only as a GUID, which Load resolves through the entity repository.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public class Mothership : Ship, IHappinessProvider, ICouncilOwner, IGameEntity, IPopulationOwner<Population>, ISimulationObjectProvider
{
	public static readonly StaticString CostReductionCategory = "Mothership";

	/// <summary>
	/// Descriptor name that BuildSimulationObject looks up and adds to every mothership's
	/// simulation object.
	/// </summary>
	public static readonly StaticString SimulationClass = "ClassMothership";

	/// <summary>
	/// Registry key read in Load. The formula text is passed to GetGrowthLimits, with "300" given
	/// as the fallback value.
	/// </summary>
	private static readonly string GrowthFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/MothershipGrowthFormula";

	/// <summary>
	/// Descriptor added to the ship in AttachToSystem and removed by name in DetachFromSystem, so
	/// it is present only while attached.
	/// </summary>
	private static readonly StaticString AttachedDescriptorName = "AttachedMothership";

	/// <summary>
	/// Holds the council only while the ship is a wreck. OnMothershipWrecked fills it from
	/// RemoveCouncilFrom, OnMothershipReclaimed hands it back and clears it, it is serialized only
	/// when non-null, and Dispose releases it.
	/// </summary>
	private Council empirelessCouncil;

	/// <summary>
	/// Queue held by the ship only while detached. DetachFromSystem takes it from the system, and
	/// AttachToSystem binds it back to the new system and sets it to null.
	/// </summary>
	private ConstructionQueue constructionQueue;

	/// <summary>
	/// Backing field for ExploitedStarSystem. Assign through the property so the serializable GUID
	/// stays in step.
	/// </summary>
	private ExploitedStarSystem privateExploitedStarSystem;

	/// <summary>
	/// GUID written to saves in place of the system reference. It is Zero while detached, and
	/// RetrieveExploitedStarSystem turns it back into an object during Load.
	/// </summary>
	private GameEntityGUID serializableExploitedStarSystemGUID = GameEntityGUID.Zero;

	/// <summary>
	/// Fallback for Empire while base.Empire is null. It is set by the constructor and replaced in
	/// SetGarrison whenever a garrison with an empire is assigned.
	/// </summary>
	private Empire creatorEmpire;

	/// <summary>
	/// Improvements carried while detached. CopyImprovements empties this list into the system on
	/// attach and refills it on detach.
	/// </summary>
	private List<StarSystemImprovement> starSystemImprovements = new List<StarSystemImprovement>();

	/// <summary>
	/// While detached, the number of entries here is the mothership level (see
	/// UpdateMothershipLevel).
	/// </summary>
	private List<RecipeImprovement> recipeImprovements = new List<RecipeImprovement>();

	/// <summary>
	/// At most one population per affinity. Entries are added by CreateMothershipPopulation and
	/// removed by SetPopulationCount when a count drops to zero and other affinities remain.
	/// </summary>
	private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();

	public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

	/// <summary>
	/// This and the three happiness members below delegate to the attached system. They return null
	/// or 0 while detached, because HappinessProvider is then null.
	/// </summary>
	public HappinessStatusSetDefinition CurrentHappinessStatusSet
	{
		get
		{
			if (HappinessProvider == null)
			{
				return null;
			}
			return HappinessProvider.CurrentHappinessStatusSet;
		}
	}

	public HappinessStatusDefinition CurrentHappinessStatus
	{
		get
		{
			if (HappinessProvider == null)
			{
				return null;
			}
			return HappinessProvider.CurrentHappinessStatus;
		}
	}

	public string HappinessTag
	{
		get
		{
			if (HappinessProvider == null)
			{
				return null;
			}
			return HappinessProvider.HappinessTag;
		}
	}

	public float HappinessValue
	{
		get
		{
			if (HappinessProvider == null)
			{
				return 0f;
			}
			return HappinessProvider.HappinessValue;
		}
	}

	/// <summary>
	/// Kept on the ship only while detached. AttachToSystem copies it to the system,
	/// DetachFromSystem reads it back, and it is saved as an attribute.
	/// </summary>
	public float RebellionValue
	{
		get;
		private set;
	}

	/// <summary>
	/// Wraps whichever list is current at the time of the call. Deserialization replaces the list,
	/// so a wrapper taken earlier shows the old one.
	/// </summary>
	public ReadOnlyCollection<StarSystemImprovement> StarSystemImprovements
	{
		get
		{
			return this.starSystemImprovements.AsReadOnly();
		}
	}

	/// <summary>
	/// This is the exploited system itself, so it is null exactly when IsAttached is false.
	/// </summary>
	private IHappinessProvider HappinessProvider
	{
		get
		{
			return this.ExploitedStarSystem;
		}
	}

	/// <summary>
	/// Returns null for a null or empty fleet or for a fleet with no mothership. With several
	/// motherships the comparator sorts by Level descending, weighted by 100 so that level
	/// dominates, then by population descending. For example, left level 3 with population 2
	/// against right level 2 with population 5 gives -100*1 - (-1) = -99, so left comes first.
	/// </summary>
	public static Mothership GetMothershipInFleet(Fleet fleet)
	{
		if (fleet == null || fleet.Ships == null || fleet.Ships.Count == 0)
		{
			return null;
		}
		List<Mothership> motherships = new List<Mothership>();
		for (int i = 0; i < fleet.Ships.Count; i++)
		{
			Mothership mothership = fleet.Ships[i] as Mothership;
			if (mothership != null)
			{
				motherships.Add(mothership);
			}
		}
		if (motherships.Count == 0)
		{
			return null;
		}
		if (motherships.Count == 1)
		{
			return motherships[0];
		}
		motherships.Sort((Mothership left, Mothership right) => -100 * left.Level.CompareTo(right.Level) - left.PopulationCount.CompareTo(right.PopulationCount));
		return motherships[0];
	}

	/// <summary>
	/// True whenever GetMothershipInFleet finds at least one mothership.
	/// </summary>
	public static bool FleetContainsMothership(Fleet fleet)
	{
		return !(Mothership.GetMothershipInFleet(fleet) == null);
	}

	/// <summary>
	/// Evaluates a registry formula with EmpireCount (the galaxy's starting positions) and
	/// GameNodeCount. The text is tokenized to reverse Polish notation and then executed, and the
	/// result is unboxed as float and rounded with Math.Round's default to-even rule, so 2.5 gives
	/// 2. Any exception while parsing or executing, including a result that is not a boxed float,
	/// is logged and yields 1.
	/// </summary>
	public static int GetStartingNumberOfMotherships(Galaxy galaxy)
	{
		string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDefense/StartingMothershipCountFormula");
		object[] array;
		try
		{
			array = Interpreter.TokenizeToReversePolishNotation(value);
		}
		catch (Exception ex)
		{
			Diagnostics.LogWarning("An exception has been raised while parsing the StartingMothershipCountFormula : {0}", new object[]
			{
				ex.ToString()
			});
			return 1;
		}
		InterpreterContext interpreterContext = new InterpreterContext();
		interpreterContext.Register("EmpireCount", galaxy.StartingPositions.Length);
		interpreterContext.Register("GameNodeCount", galaxy.GameNodes.Length);
		try
		{
			return (int)Math.Round((double)((float)Interpreter.Execute(array, interpreterContext)));
		}
		catch (Exception ex)
		{
			Diagnostics.LogWarning("An exception has been raised while executing the StartingMothershipCountFormula : {0}", new object[]
			{
				ex.ToString()
			});
			return 1;
		}
	}

	/// <summary>
	/// Takes the first available design flagged as a mothership and returns the latest design of
	/// its model. It returns null if the empire has no mothership design.
	/// </summary>
	public static ShipDesign GetLatestMothershipShipDesign(Empire empire)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		for (int i = 0; i < departmentOfDefense.AvailableShipDesigns.Count; i++)
		{
			ShipDesign shipDesign = departmentOfDefense.AvailableShipDesigns[i];
			if (shipDesign.IsMothershipDesign)
			{
				return departmentOfDefense.GetLatestShipDesignOfModel(shipDesign.Model);
			}
		}
		return null;
	}

	/// <summary>
	/// Explicit interface member that exposes the base simulation object to
	/// ISimulationObjectProvider callers.
	/// </summary>
	SimulationObject ISimulationObjectProvider.SimulationObject
	{
		get
		{
			return base.SimulationObject;
		}
	}

	/// <summary>
	/// InstanceIndex takes the game's running counter, which is then incremented, so motherships
	/// built with this constructor in one game get distinct indices. An invalid wreckage position
	/// and a wrecking index of -1 describe a ship that is not wrecked.
	/// </summary>
	public Mothership(GameEntityGUID guid, Empire empire) : base(guid, default(Cyrotor.Path.ModifierForwardType))
	{
		this.creatorEmpire = empire;
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull<IGameService>(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull<Game>(game);
		this.InstanceIndex = game.MothershipsDesignsCreated;
		game.MothershipsDesignsCreated++;
		this.WreckageNodePosition = NodePosition.Invalid;
		this.EmpireWhichWreckedIndex = -1;
	}

	protected Mothership()
	{
	}

	/// <summary>
	/// Attributes are read and written in the same order. The returned value is assigned back, so
	/// the same call both saves and loads.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.EmpireWhichWreckedIndex = serializer.SerializeAttribute<int>("EmpireWhichWreckedIndex", this.EmpireWhichWreckedIndex);
		this.RebellionValue = serializer.SerializeAttribute<float>("RebellionValue", this.RebellionValue);
	}

	/// <summary>
	/// Elements are read and written in the same fixed order. Each Has... boolean is written from
	/// the current nullness of its field, and on load it decides whether the following element is
	/// read at all, so the flag and its element must stay together and in sequence. The populations
	/// dictionary is filled in place rather than reassigned.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.serializableExploitedStarSystemGUID = serializer.SerializeElement<GameEntityGUID>("ExploitedStarSystemGUID", this.serializableExploitedStarSystemGUID);
		this.starSystemImprovements = serializer.SerializeElement<StarSystemImprovement>("StarSystemImprovements", this.starSystemImprovements, "StarSystemImprovement");
		serializer.SerializeElement<StaticString, Population>("PopulationsByAffinity", this.populationsByAffinity, SerializationOption.Polymorphic);
		bool hasConstructionQueue = serializer.SerializeElement<bool>("HasConstructionQueue", this.constructionQueue != null);
		if (hasConstructionQueue)
		{
			this.constructionQueue = serializer.SerializeElement<ConstructionQueue>("ConstructionQueue", this.constructionQueue);
		}
		this.recipeImprovements = serializer.SerializeElement<RecipeImprovement>("RecipeImprovements", this.recipeImprovements);
		this.InstanceIndex = serializer.SerializeElement<uint>("InstanceIndex", this.InstanceIndex);
		bool hasCouncil = serializer.SerializeElement<bool>("HasACouncil", this.empirelessCouncil != null);
		if (hasCouncil)
		{
			this.empirelessCouncil = serializer.SerializeElement<Council>("Council", this.empirelessCouncil);
		}
		this.WreckageNodePosition = serializer.SerializeElement<NodePosition>("WreckageNodePosition", this.WreckageNodePosition);
	}

	/// <summary>
	/// The level is the system's level minus one while attached (a level 3 system gives 2) and the
	/// recipe improvement count while detached (2 recipes give 2). After the property is set, the
	/// ship refreshes and the fleet visual is updated. The final push to the system does nothing
	/// while detached.
	/// </summary>
	public void UpdateMothershipLevel()
	{
		float mothershipLevel;
		if (this.ExploitedStarSystem != null)
		{
			mothershipLevel = this.ExploitedStarSystem.Level - 1;
		}
		else
		{
			mothershipLevel = this.recipeImprovements.Count;
		}
		this.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, mothershipLevel);
		this.Refresh(false);
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null)
		{
			fleet.OnVisualChanged();
		}
		this.UpdateSystemPopulation();
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries. Every improvement with the matching GUID
	/// is unparented and disposed.
	/// </summary>
	public void RemoveSystemImprovementByGUID(GameEntityGUID guid)
	{
		for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
		{
			StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
			if (starSystemImprovement.GUID == guid)
			{
				this.starSystemImprovements.RemoveAt(i);
				base.RemoveChild(starSystemImprovement);
				starSystemImprovement.Dispose();
			}
		}
	}

	/// <summary>
	/// Moves improvements rather than duplicating them. Each loop keeps taking index 0 until the
	/// source collection is empty, so it ends only because each Remove... call shrinks that
	/// collection. Toward the system, both ship lists end up empty. Back to the ship, eternal star
	/// system improvements are removed from the system but not kept, while every recipe improvement
	/// is kept and made a child of the ship.
	/// </summary>
	private void CopyImprovements(ExploitedStarSystem exploitedStarSystem, bool fromMothershipToSystem)
	{
		if (fromMothershipToSystem)
		{
			while (this.starSystemImprovements.Count > 0)
			{
				StarSystemImprovement starSystemImprovement = this.starSystemImprovements[0];
				exploitedStarSystem.AddStarSystemImprovement(starSystemImprovement);
				this.starSystemImprovements.Remove(starSystemImprovement);
			}
			while (this.recipeImprovements.Count > 0)
			{
				RecipeImprovement recipeImprovement = this.recipeImprovements[0];
				exploitedStarSystem.AddRecipeImprovement(recipeImprovement, false);
				this.recipeImprovements.Remove(recipeImprovement);
			}
		}
		else
		{
			while (exploitedStarSystem.StarSystemImprovements.Count > 0)
			{
				StarSystemImprovement starSystemImprovement = exploitedStarSystem.StarSystemImprovements[0];
				if (!starSystemImprovement.IsEternal)
				{
					this.starSystemImprovements.Add(starSystemImprovement);
					base.AddChild(starSystemImprovement);
				}
				exploitedStarSystem.RemoveStarSystemImprovement(starSystemImprovement, false);
			}
			while (exploitedStarSystem.RecipeImprovements.Count > 0)
			{
				RecipeImprovement recipeImprovement = exploitedStarSystem.RecipeImprovements[0];
				this.recipeImprovements.Add(recipeImprovement);
				base.AddChild(recipeImprovement);
				exploitedStarSystem.RemoveRecipeImprovement(recipeImprovement, false);
			}
		}
	}

	/// <summary>
	/// Subscribed in AttachToSystem and Load and unsubscribed in DetachFromSystem and Dispose. It
	/// keeps the system's population properties in step when its improvements change.
	/// </summary>
	private void ExploitedStarSystem_StarSystemImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.UpdateSystemPopulation();
	}

	/// <summary>
	/// Also copies the system's current Quality into the ship's base value, so the ship mirrors the
	/// system after recipe changes.
	/// </summary>
	private void ExploitedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.UpdateSystemPopulation();
		this.SetPropertyBaseValue(SimulationProperties.StarSystem.Quality, this.ExploitedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Quality));
	}

	/// <summary>
	/// Raised with the mothership as sender whenever one of its star system populations reports a
	/// change (see PopulationStarSystem_OnPoliticalScoreChanged).
	/// </summary>
	public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;

	/// <summary>
	/// Both counts round simulation property values to the nearest int. The maximum drives the
	/// clamp in SetPopulationCount.
	/// </summary>
	public int PopulationCount
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Population.PopulationCount));
		}
	}

	public int MaximumPopulationCountOnShip
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Mothership.MaximumPopulationCountOnShip));
		}
	}

	public float SystemGrowthStock
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		}
	}

	public bool DebugDisplayRepresentatives
	{
		get;
		set;
	}

	public Dictionary<StaticString, Population> PopulationsByAffinity
	{
		get
		{
			return this.populationsByAffinity;
		}
	}

	/// <summary>
	/// Stays null until Load reads it from the registry.
	/// </summary>
	private string GrowthFormula
	{
		get;
		set;
	}

	/// <summary>
	/// Asks the current Empire's domestic affairs agency. The council held in empirelessCouncil
	/// while wrecked is not consulted.
	/// </summary>
	public Council GetCouncil()
	{
		return this.Empire.GetAgency<DepartmentOfDomesticAffairs>().GetCouncil(this);
	}

	/// <summary>
	/// Returns how many were actually accepted after the ship cap. For example, with a maximum of
	/// 10, a current count of 8 and 5 added, SetPopulationCount(13) leaves an excess of 3 and this
	/// returns 2. The same accepted amount goes to the collection bonuses. A newly created
	/// population has its states scanned against the attached system, or against the ship when
	/// detached.
	/// </summary>
	public int AddPopulation(StaticString affinity, int toAddCount, bool updateGrowth = false)
	{
		bool newlyCreated = false;
		Population populationByAffinity = this.GetPopulationByAffinity(affinity);
		if (populationByAffinity == null)
		{
			populationByAffinity = this.CreateMothershipPopulation(affinity);
			newlyCreated = true;
			if (populationByAffinity == null)
			{
				Game.LogError("Cannot create population '{0}' on mother ship #{1}.", new object[]
				{
					affinity,
					this.GUID
				});
				return toAddCount;
			}
		}
		int count = populationByAffinity.Count;
		int excess = this.SetPopulationCount(affinity, count + toAddCount, updateGrowth);
		if (newlyCreated)
		{
			Empire empire = this.Empire;
			IGameEntity guid;
			if (this.ExploitedStarSystem != null)
			{
				guid = this.ExploitedStarSystem;
			}
			else
			{
				guid = this;
			}
			PopulationStateHelper.ScanAllStatesAndRaiseEvents(empire, guid, populationByAffinity);
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior.UpdatePopulationCollectionBonuses(affinity, toAddCount - excess, false);
		}
		return toAddCount - excess;
	}

	/// <summary>
	/// Returns toRemoveCount minus what SetPopulationCount reports. For example, a count of 3 with
	/// 3 removed asks for 0, gets 0 back and returns 3.
	/// </summary>
	public int RemovePopulation(StaticString affinity, int toRemoveCount, bool updateGrowth = false)
	{
		Population populationByAffinity = this.GetPopulationByAffinity(affinity);
		if (populationByAffinity == null)
		{
			Game.LogError("Population '{0}' not found on mother ship #{1}.", new object[]
			{
				affinity,
				this.GUID
			});
			return toRemoveCount;
		}
		int count = populationByAffinity.Count;
		int excess = this.SetPopulationCount(affinity, count - toRemoveCount, updateGrowth);
		return toRemoveCount - excess;
	}

	/// <summary>
	/// Keeps the affinity of the first population with a positive count, in the dictionary's
	/// enumeration order. It then disposes every population and recreates that affinity with a
	/// count of 1 and a growth update. If no population has a positive count, nothing changes.
	/// </summary>
	public void DestroyAllPopulationsButOne()
	{
		StaticString staticString = null;
		foreach (Population population in this.PopulationsByAffinity.Values)
		{
			if (population.Count > 0)
			{
				staticString = population.Affinity;
				break;
			}
		}
		if (staticString == null)
		{
			return;
		}
		foreach (Population population in this.populationsByAffinity.Values)
		{
			population.Dispose();
		}
		this.populationsByAffinity.Clear();
		this.AddPopulation(staticString, 1, true);
	}

	/// <summary>
	/// Returns null when the affinity has no entry.
	/// </summary>
	public Population GetPopulationByAffinity(StaticString affinity)
	{
		Population result = null;
		this.populationsByAffinity.TryGetValue(affinity, out result);
		return result;
	}

	/// <summary>
	/// For a positive target, the count is clamped to MaximumPopulationCountOnShip and the overflow
	/// is returned. For example, a target of 13 with a maximum of 10 sets 10 and returns 3, while a
	/// target of 7 sets 7 and returns 0. For zero or below, the entry is removed and disposed if
	/// other affinities exist, otherwise its count is set to 0, and the target itself is returned.
	/// Growth is reset only when the result is 0 and updateGrowth is set.
	/// </summary>
	private int SetPopulationCount(StaticString affinity, int populationCount, bool updateGrowth)
	{
		DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		departmentOfTheInterior.CreatePopulation(affinity);
		PopulationMothership populationMothership = this.GetPopulationByAffinity(affinity) as PopulationMothership;
		if (populationMothership == null)
		{
			Game.LogError("Population '{0}' not found on mother ship #{1}.", new object[]
			{
				affinity,
				this.GUID
			});
			return populationCount;
		}
		int result = populationCount;
		if (populationCount > 0)
		{
			int maximumPopulationCountOnShip = this.MaximumPopulationCountOnShip;
			if (populationMothership != null)
			{
				if (populationCount > maximumPopulationCountOnShip)
				{
					result = populationCount - maximumPopulationCountOnShip;
					populationCount = maximumPopulationCountOnShip;
				}
				else
				{
					result = 0;
				}
				populationMothership.SetCount(populationCount);
			}
		}
		else if (this.PopulationsByAffinity.Count > 1)
		{
			this.PopulationsByAffinity.Remove(affinity);
			populationMothership.Dispose();
		}
		else
		{
			populationMothership.SetCount(0);
		}
		this.Refresh(false);
		if (result == 0 && updateGrowth)
		{
			this.UpdateGrowthAccordingToPopulationCount();
		}
		this.UpdateSystemPopulation();
		return result;
	}

	/// <summary>
	/// The entry is added to the dictionary before CheckForCustomAffinity runs. Dictionary.Add
	/// throws on a duplicate key, so callers first check GetPopulationByAffinity. It returns null
	/// with a warning when the database has no definition for the affinity.
	/// </summary>
	private Population CreateMothershipPopulation(StaticString affinity)
	{
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
		PopulationDefinition populationDefinition = null;
		if (database.TryGetValue(affinity, out populationDefinition))
		{
			PopulationStarSystem populationStarSystem = new PopulationMothership(this, populationDefinition);
			this.populationsByAffinity.Add(affinity, populationStarSystem);
			populationStarSystem.CheckForCustomAffinity();
			populationStarSystem.OnPoliticalScoreChanged += this.PopulationStarSystem_OnPoliticalScoreChanged;
			return populationStarSystem;
		}
		Diagnostics.LogWarning("The database does not define a population linked to the affinity '{0}'", new object[]
		{
			affinity
		});
		return null;
	}

	/// <summary>
	/// Sets the growth stock just above the lower limit, by one percent of the span. For example,
	/// limits of 100 and 300 give a span of 200, a step of 2 and a stock of 102.
	/// </summary>
	private void UpdateGrowthAccordingToPopulationCount()
	{
		float lowerLimit;
		float upperLimit;
		this.Empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(this.PopulationCount, out lowerLimit, out upperLimit, this.GrowthFormula);
		float onePercentOfSpan = (upperLimit - lowerLimit) / 100f;
		this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, lowerLimit + onePercentOfSpan);
	}

	/// <summary>
	/// Only acts while attached. The ship is refreshed first so its maximum, count and growth stock
	/// reflect current modifiers before they are written into the system, which is refreshed last.
	/// </summary>
	private void UpdateSystemPopulation()
	{
		if (this.ExploitedStarSystem != null)
		{
			this.Refresh(false);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.ExploitedStarSystem.MaximumPopulationFromMothership, (float)this.MaximumPopulationCountOnShip);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.ExploitedStarSystem.PopulationOnMothership, (float)this.PopulationCount);
			this.ExploitedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, this.SystemGrowthStock);
			this.ExploitedStarSystem.Refresh(false);
		}
	}

	/// <summary>
	/// After deserialization, each population is loaded and bound to the ship. The political score
	/// relay is subscribed again for star system populations, since event subscriptions are not
	/// saved.
	/// </summary>
	private void LoadPopulation()
	{
		foreach (Population population in this.PopulationsByAffinity.Values)
		{
			population.Load(this);
			population.Bind(this, false);
			PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
			if (populationStarSystem != null)
			{
				populationStarSystem.OnPoliticalScoreChanged += this.PopulationStarSystem_OnPoliticalScoreChanged;
			}
		}
	}

	private void PopulationStarSystem_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
	{
		if (this.OnPoliticalScoreChanged != null)
		{
			this.OnPoliticalScoreChanged(this, e);
		}
	}

	/// <summary>
	/// Prefers the empire the base class reports and falls back to creatorEmpire, so a ship with no
	/// garrison empire still resolves one.
	/// </summary>
	public override Empire Empire
	{
		get
		{
			if (base.Empire != null)
			{
				return base.Empire;
			}
			return this.creatorEmpire;
		}
	}

	public bool IsAttached
	{
		get
		{
			return !(this.ExploitedStarSystem == null);
		}
	}

	/// <summary>
	/// Assigned once by the constructor and restored by SerializeElements.
	/// </summary>
	public uint InstanceIndex
	{
		get;
		private set;
	}

	/// <summary>
	/// The private setter writes the matching GUID, or Zero for null, so saves always agree with
	/// the live reference.
	/// </summary>
	public ExploitedStarSystem ExploitedStarSystem
	{
		get
		{
			return this.privateExploitedStarSystem;
		}
		private set
		{
			this.privateExploitedStarSystem = value;
			if (value != null)
			{
				this.serializableExploitedStarSystemGUID = value.GUID;
			}
			else
			{
				this.serializableExploitedStarSystemGUID = GameEntityGUID.Zero;
			}
		}
	}

	/// <summary>
	/// Invalid unless wrecked. OnMothershipWrecked sets it and OnMothershipReclaimed resets it.
	/// </summary>
	public NodePosition WreckageNodePosition
	{
		get;
		private set;
	}

	public int EmpireWhichWreckedIndex
	{
		get;
		set;
	}

	/// <summary>
	/// Set by Wreck while the wreck order is pending and cleared by OnMothershipWrecked. It is not
	/// serialized here.
	/// </summary>
	public bool IsMarkedForWreckage
	{
		get;
		set;
	}

	public override bool CanBeCapturedAfterEncounter
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Order matters. Populations and pending constructions are loaded before the attached system
	/// is resolved, collection handlers are subscribed only if a system was found, and the growth
	/// formula is read last. A Zero GUID leaves the ship detached.
	/// </summary>
	public override void Load()
	{
		base.Load();
		this.LoadPopulation();
		if (this.constructionQueue != null)
		{
			foreach (Construction construction in this.constructionQueue.PendingConstructions)
			{
				construction.OnLoad();
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		this.RetrieveExploitedStarSystem(gameEntityRepositoryService);
		if (this.ExploitedStarSystem != null)
		{
			this.ExploitedStarSystem.StarSystemImprovementCollectionChange += this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
			this.ExploitedStarSystem.RecipeImprovementCollectionChange += this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		}
		this.GrowthFormula = Runtime.Registry.GetValue<string>(Mothership.GrowthFormulaKey, "300");
	}

	/// <summary>
	/// Only a detached ship holds its own queue, so only then are its pending constructions given
	/// the game.
	/// </summary>
	public override void LoadGame(Game game)
	{
		base.LoadGame(game);
		if (this.constructionQueue != null)
		{
			foreach (Construction construction in this.constructionQueue.PendingConstructions)
			{
				construction.OnLoadGame(game);
			}
		}
	}

	/// <summary>
	/// Dereferences empirelessCouncil directly, so call it only when a council is stored, that is,
	/// while wrecked.
	/// </summary>
	public void LoadCouncil()
	{
		this.empirelessCouncil.OnLoad(this);
	}

	/// <summary>
	/// creatorEmpire follows the most recent garrison that has an empire, and is kept when a later
	/// garrison has none.
	/// </summary>
	public override void SetGarrison(Garrison garrison)
	{
		base.SetGarrison(garrison);
		if (garrison != null && garrison.Empire != null)
		{
			this.creatorEmpire = garrison.Empire;
		}
	}

	/// <summary>
	/// Module descriptors live on the attached system, so they are applied only while attached and
	/// after the base has bound the design.
	/// </summary>
	public override void BindShipDesign(ShipDesign shipDesign)
	{
		base.BindShipDesign(shipDesign);
		if (this.IsAttached)
		{
			this.ApplyMothershipModuleEffects();
		}
	}

	/// <summary>
	/// Effects are removed while the design is still bound, before the base unbinds it.
	/// </summary>
	public override void UnbindShipDesign(bool decreaseUsageCount = true)
	{
		if (this.IsAttached)
		{
			this.RemoveMothershipModuleEffects();
		}
		base.UnbindShipDesign(decreaseUsageCount);
	}

	/// <summary>
	/// Removal runs against the modules present before the retrofit and application against those
	/// present after it. GetMothershipModules reads the current sections each time.
	/// </summary>
	public override void RetrofitShipDesign(ShipDesign shipDesign)
	{
		if (this.IsAttached)
		{
			this.RemoveMothershipModuleEffects();
		}
		base.RetrofitShipDesign(shipDesign);
		if (this.IsAttached)
		{
			this.ApplyMothershipModuleEffects();
		}
	}

	/// <summary>
	/// Records the wrecking empire index, unassigns and injures the attached system's hero, and
	/// cancels pending attach actions started by this ship's garrison. The ship is then marked and
	/// a wreck order is posted when a server controller exists. The actual state change happens
	/// later in OnMothershipWrecked.
	/// </summary>
	public void Wreck(int empireWhichWreckedIndex = -1)
	{
		this.EmpireWhichWreckedIndex = empireWhichWreckedIndex;
		if (this.ExploitedStarSystem != null && this.ExploitedStarSystem.AssignedHero != null)
		{
			Hero assignedHero = this.ExploitedStarSystem.AssignedHero;
			assignedHero.SetRole(null, false);
			assignedHero.Injure();
		}
		DepartmentOfLabour departmentOfLabour = this.Empire.GetAgency<DepartmentOfLabour>();
		departmentOfLabour.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == this.Garrison.GUID);
		IsMarkedForWreckage = true;
		if (this.Empire.PlayerControllers.Server != null)
		{
			OrderWreckMothership order = new OrderWreckMothership(this.Empire.Index, this);
			this.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}

	/// <summary>
	/// The property is set first because every later step, including UpdateSystemPopulation and
	/// ApplyMothershipModuleEffects, reads ExploitedStarSystem. Sealed property values go between
	/// the two simulation objects in the opposite direction to DetachFromSystem. A queue carried
	/// from a previous detach is rebound, otherwise a new queue is added.
	/// </summary>
	public void AttachToSystem(ExploitedStarSystem exploitedStarSystem, Empire empireWhoCausedDecay)
	{
		Game.AssertNotNull(exploitedStarSystem);
		this.ExploitedStarSystem = exploitedStarSystem;
		this.ExploitedStarSystem.SimulationObject.CopySealedPropertiesValues(base.SimulationObject);
		this.CopyImprovements(exploitedStarSystem, true);
		exploitedStarSystem.RebellionValue = this.RebellionValue;
		exploitedStarSystem.StarSystemImprovementCollectionChange += this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
		exploitedStarSystem.RecipeImprovementCollectionChange += this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
		if (this.constructionQueue != null)
		{
			departmentOfIndustry.BindQueueTo<ExploitedStarSystem>(exploitedStarSystem, this.Empire, this.constructionQueue);
			this.constructionQueue = null;
		}
		else
		{
			departmentOfIndustry.AddQueueTo<ExploitedStarSystem>(exploitedStarSystem);
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor simulationDescriptor;
		if (!database.TryGetValue(Mothership.AttachedDescriptorName, out simulationDescriptor))
		{
			Game.LogError("Could not retrieve descriptor '{0}'", new object[]
			{
				Mothership.AttachedDescriptorName
			});
		}
		// After the attached descriptor is added, the system receives population values, the
		// empire refreshes, and listeners are notified. The event carries the decay empire's GUID
		// only when one was given.
		base.SimulationObject.AddDescriptor(simulationDescriptor);
		this.UpdateSystemPopulation();
		this.Empire.Refresh(false);
		this.ExploitedStarSystem.OnMothershipAttached();
		DepartmentOfCommerce departmentOfCommerce = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.AttachMothershipToColonizedStarSystem(this);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			if (empireWhoCausedDecay != null)
			{
				eventService.Notify(new EventMothershipAttached(this.Empire, exploitedStarSystem, this, (ulong)empireWhoCausedDecay.GUID));
			}
			else
			{
				eventService.Notify(new EventMothershipAttached(this.Empire, exploitedStarSystem, this));
			}
		}
		// A hero assigned to the fleet takes a role on the system. Module effects are applied, the
		// node is marked discovered for this empire, and resource stocks are clamped to the
		// system.
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null && fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(new HeroRole(exploitedStarSystem), true);
		}
		this.ApplyMothershipModuleEffects();
		this.ExploitedStarSystem.SetFullOwnership(false);
		if (exploitedStarSystem.Node.DiscoveryStatuses != null)
		{
			exploitedStarSystem.Node.DiscoveryStatuses[this.Empire.Index] = true;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		departmentOfTheTreasury.ClampResourceStocks(this.ExploitedStarSystem);
	}

	/// <summary>
	/// Returns false without a failure entry when detached. Otherwise the first blocking condition
	/// found (blockade, siege, ground battle, then frozen node) adds its single flag and stops the
	/// checks.
	/// </summary>
	public bool CanDetach(List<FailureInfo> failureInfos = null)
	{
		if (this.ExploitedStarSystem == null)
		{
			return false;
		}
		if (this.ExploitedStarSystem.IsBeingBlockaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.IsUnderSiege)
		{
			FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.IsBeingInvaded)
		{
			FailureInfo.Add(FailureFlags.GroundBattleInProgress, failureInfos);
			return false;
		}
		if (this.ExploitedStarSystem.Node.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pulls the system's queue onto the ship and cancels, walking backwards, planet curiosity
	/// expeditions, planet improvements and anomaly reductions. Any other pending construction
	/// stays in the queue and travels with the ship.
	/// </summary>
	public void DetachFromSystem()
	{
		if (!this.IsAttached)
		{
			Game.LogError("Cannot detach '{0}' because it is not attached.", new object[]
			{
				this.Name
			});
			return;
		}
		this.ExploitedStarSystem.DestroyFastForwardedImprovement();
		this.ExploitedStarSystem.MarkAsDestroyed();
		this.ExploitedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Remove, this.ExploitedStarSystem);
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null && this.ExploitedStarSystem.AssignedHero != null)
		{
			this.ExploitedStarSystem.AssignedHero.SetRole(new HeroRole(fleet), true);
		}
		DepartmentOfIndustry departmentOfIndustry = this.ExploitedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		Game.AssertNotNull(departmentOfIndustry);
		this.constructionQueue = departmentOfIndustry.GetConstructionQueue(this.ExploitedStarSystem);
		Game.AssertNotNull(this.constructionQueue);
		for (int i = this.constructionQueue.PendingConstructions.Count - 1; i >= 0; i--)
		{
			Construction construction = this.constructionQueue.PendingConstructions[i];
			if (construction is PlanetCuriosityExpeditionConstruction)
			{
				PlanetCuriosityExpeditionConstruction planetCuriosityExpeditionConstruction = construction as PlanetCuriosityExpeditionConstruction;
				departmentOfIndustry.ClientCancelConstruction(construction, planetCuriosityExpeditionConstruction.PlanetCuriosityExpeditionContext.ColonizedStarSystem);
			}
			else if (construction.ConstructibleElement is PlanetImprovementDefinition)
			{
				departmentOfIndustry.ClientCancelConstruction(construction, construction.ConstructionContext.StockLocation);
			}
			else if (construction.ConstructibleElement is AnomalyReductionDefinition)
			{
				departmentOfIndustry.ClientCancelConstruction(construction, construction.ConstructionContext.StockLocation);
			}
		}
		// After the queue is unbound, handlers are removed before improvements move back, so the
		// move does not trigger population updates on the system.
		departmentOfIndustry.UnbindQueueFrom<ExploitedStarSystem>(this.ExploitedStarSystem);
		this.ExploitedStarSystem.StarSystemImprovementCollectionChange -= this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
		this.ExploitedStarSystem.RecipeImprovementCollectionChange -= this.ExploitedStarSystem_RecipeImprovementCollectionChange;
		base.SimulationObject.CopySealedPropertiesValues(this.ExploitedStarSystem.SimulationObject);
		this.CopyImprovements(this.ExploitedStarSystem, false);
		this.RebellionValue = this.ExploitedStarSystem.RebellionValue;
		this.RemoveDescriptorByName(Mothership.AttachedDescriptorName);
		this.Refresh(false);
		this.Empire.Refresh(false);
		DepartmentOfCommerce departmentOfCommerce = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.DetachMothershipFromColonizedStarSystem(this);
		}
		// ExploitedStarSystem is cleared before UpdateMothershipLevel, so the level is recomputed
		// from the recipe improvements just moved back to the ship.
		this.ExploitedStarSystem.OnMothershipDetached();
		this.ExploitedStarSystem = null;
		this.UpdateMothershipLevel();
	}

	/// <summary>
	/// Cancels attach actions and posts the same wreck order as Wreck, but leaves
	/// EmpireWhichWreckedIndex and IsMarkedForWreckage unchanged.
	/// </summary>
	public void OnExploitedStarSystemLost(ExploitedStarSystem exploitedStarSystem)
	{
		DepartmentOfLabour departmentOfLabour = this.Empire.GetAgency<DepartmentOfLabour>();
		departmentOfLabour.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == this.Garrison.GUID);
		if (this.Empire.PlayerControllers.Server != null)
		{
			OrderWreckMothership order = new OrderWreckMothership(this.Empire.Index, this);
			this.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}

	/// <summary>
	/// The council goes to the reclaiming empire passed in, not to this.Empire. The node's wrecked
	/// count is lowered by one, and the new value is copied to every colonized star system at that
	/// node position. For example, a count of 2 becomes 1 on the node and on each system.
	/// </summary>
	public void OnMothershipReclaimed(GameNode node, Empire empire)
	{
		this.WreckageNodePosition = NodePosition.Invalid;
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		departmentOfDomesticAffairs.BindCouncilTo<Mothership>(this, this.empirelessCouncil);
		this.empirelessCouncil = null;
		DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.ReclaimMothership(this);
		}
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			float wreckedMothershipCount = starSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
			wreckedMothershipCount -= 1f;
			starSystemNode.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
			starSystemNode.Refresh(false);
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonizedStarSystemRepositoryService);
			IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(node.NodePosition);
			if (values != null)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in values)
				{
					colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
					colonizedStarSystem.Refresh(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears the pending mark, records the node, raises the loss event, and clears population
	/// event modifiers. The council is then kept in empirelessCouncil and any detached queue is
	/// emptied.
	/// </summary>
	public void OnMothershipWrecked(GameNode node)
	{
		this.IsMarkedForWreckage = false;
		this.WreckageNodePosition = node.NodePosition;
		Game.AssertNotNull(this.Empire);
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventMothershipLost(this.Empire, node, this));
		foreach (Population population in this.PopulationsByAffinity.Values)
		{
			population.ClearActivePopulationEventModifiers();
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		this.empirelessCouncil = departmentOfDomesticAffairs.RemoveCouncilFrom<Mothership>(this);
		DepartmentOfCommerce departmentOfCommerce = this.Empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.WreckMothership(this);
		}
		if (this.constructionQueue != null)
		{
			DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
			departmentOfIndustry.ClearConstructionQueue(this.constructionQueue, null);
		}
		// Asserts that the garrison is a fleet. An emptied fleet is reported to its empire's
		// defense agency, and the node's wrecked count rises by one, for example from 1 to 2, and
		// is mirrored to the colonized systems there.
		Fleet fleet = this.Garrison as Fleet;
		Game.AssertNotNull(fleet);
		fleet.RemoveShip(this, true, false);
		if (fleet.IsEmpty)
		{
			DepartmentOfDefense departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
			departmentOfDefense.OnFleetEmptied(fleet);
		}
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			float wreckedMothershipCount = starSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
			wreckedMothershipCount += 1f;
			starSystemNode.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
			starSystemNode.Refresh(false);
			IColonizedStarSystemRepositoryService colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonizedStarSystemRepository);
			IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepository.GetValues(node.NodePosition);
			if (values != null)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in values)
				{
					colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.WreckedMothershipCount, wreckedMothershipCount);
					colonizedStarSystem.Refresh(false);
				}
			}
		}
	}

	/// <summary>
	/// A missing class descriptor is logged and the object is still refreshed, with true passed to
	/// Refresh.
	/// </summary>
	protected override void BuildSimulationObject()
	{
		base.BuildSimulationObject();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(Mothership.SimulationClass, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			Diagnostics.LogError(Diagnostics.Flags.ErrorDatabase, "The descriptor '{0}' cannot be found in the database", new object[]
			{
				Mothership.SimulationClass
			});
		}
		this.Refresh(true);
	}

	/// <summary>
	/// The attached system is unsubscribed, released and disposed together with the ship. The
	/// improvement lists become null, so StarSystemImprovements must not be read after disposal.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (this.empirelessCouncil != null)
		{
			this.empirelessCouncil.Release();
			this.empirelessCouncil = null;
		}
		if (this.ExploitedStarSystem != null)
		{
			this.ExploitedStarSystem.StarSystemImprovementCollectionChange -= this.ExploitedStarSystem_StarSystemImprovementCollectionChange;
			this.ExploitedStarSystem.RecipeImprovementCollectionChange -= this.ExploitedStarSystem_RecipeImprovementCollectionChange;
			this.ExploitedStarSystem.Release();
			this.ExploitedStarSystem.Dispose();
			this.ExploitedStarSystem = null;
		}
		this.constructionQueue = null;
		this.starSystemImprovements = null;
		this.recipeImprovements = null;
	}

	/// <summary>
	/// Removes every system descriptor of every mothership module from the attached system, then
	/// refreshes the empire.
	/// </summary>
	private void RemoveMothershipModuleEffects()
	{
		Game.AssertNotNull(this.ExploitedStarSystem);
		foreach (MothershipModuleDefinition mothershipModuleDefinition in this.GetMothershipModules())
		{
			int descriptorIndex = 0;
			while (descriptorIndex < mothershipModuleDefinition.SystemDescriptors.Length)
			{
				this.ExploitedStarSystem.RemoveDescriptor(mothershipModuleDefinition.SystemDescriptors[descriptorIndex]);
				descriptorIndex++;
			}
		}
		this.Empire.Refresh(false);
	}

	/// <summary>
	/// Mirror of RemoveMothershipModuleEffects. A module that appears in several slots adds its
	/// descriptors once per slot.
	/// </summary>
	private void ApplyMothershipModuleEffects()
	{
		Game.AssertNotNull(this.ExploitedStarSystem);
		foreach (MothershipModuleDefinition mothershipModuleDefinition in this.GetMothershipModules())
		{
			int descriptorIndex = 0;
			while (descriptorIndex < mothershipModuleDefinition.SystemDescriptors.Length)
			{
				this.ExploitedStarSystem.AddDescriptor(mothershipModuleDefinition.SystemDescriptors[descriptorIndex], false);
				descriptorIndex++;
			}
		}
		this.Empire.Refresh(false);
	}

	/// <summary>
	/// Resolves only when no system is set yet and the saved GUID is valid. A failed lookup is
	/// logged and leaves ExploitedStarSystem null, which the assert then reports.
	/// </summary>
	private void RetrieveExploitedStarSystem(IGameEntityRepositoryService service)
	{
		Game.AssertNotNull(service);
		if (this.ExploitedStarSystem == null && this.serializableExploitedStarSystemGUID.IsValid)
		{
			IGameEntity gameEntity;
			if (!service.TryGetValue(this.serializableExploitedStarSystemGUID, out gameEntity))
			{
				Game.LogError("Could not retrieve entity #{0}", new object[]
				{
					this.serializableExploitedStarSystemGUID
				});
			}
			this.ExploitedStarSystem = (gameEntity as ExploitedStarSystem);
			Game.AssertNotNull(this.ExploitedStarSystem);
		}
	}

	/// <summary>
	/// Returns 0 when the garrison is not a fleet.
	/// </summary>
	private ulong GetAttachEntityActionGuid()
	{
		Fleet fleet = this.Garrison as Fleet;
		if (this.Garrison is Fleet)
		{
			return fleet.RetriveEntityActionGuid(typeof(AttachMothershipFleetActionDefinition));
		}
		return 0uL;
	}

	/// <summary>
	/// Lazily yields module definitions in section order and then slot order, skipping modules
	/// without a mothership definition. Each enumeration reads the sections as they are at that
	/// moment.
	/// </summary>
	private IEnumerable<MothershipModuleDefinition> GetMothershipModules()
	{
		for (int sectionId = 0; sectionId < this.Sections.Length; sectionId++)
		{
			ShipSection shipSection = this.Sections[sectionId];
			for (int moduleId = 0; moduleId < shipSection.Modules.Count; moduleId++)
			{
				Module module = shipSection.Modules[moduleId];
				if (module.Definition != null && module.Definition is MothershipModuleDefinition)
				{
					yield return module.Definition as MothershipModuleDefinition;
				}
			}
		}
	}
}
