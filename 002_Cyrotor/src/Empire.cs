/*
 * Defines the game-side empire: a simulation entity that reads most of its state from the
 * departments (agencies) attached to it, or from simulation properties on its SimulationObject.
 * Most getters fetch one department and return a neutral value (null, 0, false or an empty list)
 * when that department is absent. OnInitialize builds the agencies and flattens them into an array
 * that Update<T> walks every game state. UpdateGameModifiers applies speed, difficulty and
 * tutorial descriptors and then refreshes, and OnRefreshed copies several property values into
 * cached fields. SerializeAttributes and SerializeElements both read and write the same members,
 * so one method serves saving and loading.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[SerializationVersion(1u)]
public class Empire : Cyrotor.Unity.Game.Empire, IComparable, ICostResolutionContext, IDumpable, ISerializable, IEntityActionInitiator, ILocalizedNameProvider, IGameEntity
{
	/// <summary>
	/// Raised by SwitchFaction after the new faction is stored, but before the faction-switched
	/// event goes to the event service.
	/// </summary>
	public event Action OnFactionChanged;

	public PlayerControllersContainer PlayerControllers
	{
		get;
		private set;
	}

	/// <summary>
	/// True once OnRelease has run (destroyed) or the base class has been disposed.
	/// </summary>
	public bool Destroyed
	{
		get
		{
		    return disposed || destroyed;
		}
	}

	/// <summary>
	/// Elimination is stored as a tag on the simulation object rather than as a field, so it
	/// travels with that object's state. The setter only accepts true, and it adds the tag only if
	/// the tag is absent, so a repeated assignment adds no duplicate tag.
	/// </summary>
	public bool HasBeenEliminated
	{
		get
		{
			return base.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated);
		}
        set
        {
            Game.Assert(value, "Cannot un-eliminate an empire");
            if (!HasBeenEliminated)
            {
                base.SimulationObject.Tags.AddTag(Empire.TagEmpireEliminated);
            }
        }
	}

	public bool MarkedForElimination { get; set; }

	public float MarketplaceAdBaseCost
	{
		get
		{
			return MarketplaceAdvertisementDefinition.GetBaseCost(this);
		}
	}

	public float MarketplaceAdCostByTurn
	{
		get
		{
			return MarketplaceAdvertisementDefinition.GetCostPerTurn(this);
		}
	}

	/// <summary>
	/// Returns a new list copied from the education department's pending choices, so callers can
	/// change it without touching the department. It is empty when nothing is pending.
	/// </summary>
	public List<DepartmentOfEducation.HeroChoice> HeroChoices
	{
		get
		{
			DepartmentOfEducation departmentOfEducation = base.GetAgency<DepartmentOfEducation>();
			List<DepartmentOfEducation.HeroChoice> list = new List<DepartmentOfEducation.HeroChoice>();
			if (departmentOfEducation.PendingHeroChoices != null)
			{
				list.AddRange(from heroChoice in departmentOfEducation.PendingHeroChoices
					select heroChoice);
			}
			return list;
		}
	}

	/// <summary>
	/// Number of unlocked play deck slots, or 0 when the empire has no defense department.
	/// </summary>
	public int PlayDeckSize
	{
		get
		{
			DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				return departmentOfDefense.PlayDeck.UnlockedSlotsCount;
			}
			return 0;
		}
	}

	/// <summary>
	/// Asserts that the interior department exists, then checks whether it has a home system node.
	/// </summary>
	public bool HasHomeSystem
	{
		get
		{
			DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(departmentOfTheInterior);
			return !(departmentOfTheInterior.HomeSystemNode == null);
		}
	}

	public virtual Faction Faction
	{
		get;
		protected set;
	}

	/// <summary>
	/// Computed once from the faction's affinity mapping by dropping its first 15 characters, then
	/// cached in simpleAffinityMapping for every later read.
	/// </summary>
	public string ShortAffinityMapping
	{
		get
		{
			if (string.IsNullOrEmpty(this.simpleAffinityMapping))
			{
				this.simpleAffinityMapping = this.Faction.AffinityMapping.ToString().Substring(15);
			}
			return this.simpleAffinityMapping;
		}
	}

	public StaticString InitialFactionName { get; protected set; }

	public bool IsControlledByAI { get; set; }

	public virtual Color Color { get; protected set; }

	public virtual Color DefaultColor
	{
		get
		{
			return this.Color;
		}
	}

	public virtual int ColorIndex
	{
		get
		{
			return this.colorIndex;
		}
	}

	/// <summary>
	/// Falls back to the raw entity name; subclasses can override it to supply a localized string.
	/// </summary>
	public virtual string LocalizedName
	{
		get
		{
			return (string)this.Name;
		}
	}

	public bool HasLinkVision
	{
		get
		{
			DepartmentOfScience departmentOfScience = base.GetAgency<DepartmentOfScience>();
			return departmentOfScience != null && departmentOfScience.HasLinkVision;
		}
	}

	public bool HasMotherships
	{
		get
		{
			DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
			return departmentOfDefense != null && departmentOfDefense.HasMotherships;
		}
	}

	public bool HasOmniscience
	{
		get
		{
			DepartmentOfScience departmentOfScience = base.GetAgency<DepartmentOfScience>();
			return departmentOfScience != null && departmentOfScience.HasOmniscience;
		}
	}

	/// <summary>
	/// This and the other movement values below are cached copies of simulation properties and are
	/// refreshed in OnRefreshed.
	/// </summary>
	public float BaseWarpSpeed { get; private set; }

	public float BaseWormholeSpeed { get; private set; }

	public float BasePortalMaximumCost { get; private set; }

	public float BaseFreeMovementSpeed { get; private set; }

	/// <summary>
	/// The flags below follow one convention: a property value above 0 enables the ability, and 0
	/// or a negative value disables it.
	/// </summary>
	public bool CanRootSystems
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.CanRootSystems) > 0f;
		}
	}

	public bool HasSuperColonizer
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.HasSuperColonizer) > 0f;
		}
	}

	public bool CanSellShips
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.CanSellShips) > 0f;
		}
	}

	public bool HasWormholeTechnology
	{
		get
		{
			// 1E-45f rounds to the smallest positive float, so any wormhole speed above that
			// smallest value counts as having the technology.
			return this.BaseWormholeSpeed > 1E-45f;
		}
	}

	public bool HasAccessToMarketplace
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.HasAccessToMarketplace) > 0f;
		}
	}

	public bool HasGeneHunter
	{
		get
		{
			DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
			return departmentOfTheInterior != null && departmentOfTheInterior.IsGeneHunter();
		}
	}
    
	public bool CanHaveTradingCompanies
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.CanHaveTradingCompanies) > 0f;
		}
	}

	public bool CanBuyout
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.BuyoutActivated) > 0f;
		}
	}

	public bool CanBuyoutWithEmpirePoint
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated) > 0f;
		}
	}

	/// <summary>
	/// Set in OnRefreshed from the matching simulation property.
	/// </summary>
	public bool IgnoresColdWarRules { get; private set; }

	public bool HasPopulationDiversityEffect
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.HasPopulationDiversityEffect) > 0f;
		}
	}

	public float PopulationImmigrationRatio
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.PopulationImmigrationRatio);
		}
	}

	/// <summary>
	/// Both blockade flags are updated together in OnRefreshed, which tells the commerce department
	/// only when either flag changes.
	/// </summary>
	public bool IgnoresColdWarTradingRouteBlockade { get; private set; }

	public bool IgnoresTradingRouteBlockade { get; private set; }

	public bool CanUsePortals { get; private set; }

	public bool CannotUsePortals { get; private set; }

	public float RootingIsolatedRadius { get; private set; }

	public List<string> Personalities { get; set; }

	/// <summary>
	/// Bit mask of the empires this one shares vision with. OnInitialize ORs the empire's own Bits
	/// into it.
	/// </summary>
	public long VisionSharingBits { get; set; }

	public string FactionShipsCustomSkin { get; set; }

	public string HeroShipsCustomSkin { get; set; }

	public int EmpireIndex
	{
		get
		{
			return base.Index;
		}
	}

	/// <summary>
	/// The index is formatted as two digits with zero padding, so index 3 gives "empire#03" and
	/// index 12 gives "empire#12".
	/// </summary>
	internal string PlayerID
	{
		get
		{
			return string.Format("empire#{0:D2}", base.Index);
		}
	}

	public static readonly StaticString SimulationObjectClass = "ClassEmpire";

	public static readonly StaticString TagEmpireEliminated = new StaticString("EmpireEliminated");

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	/// <summary>
	/// The empire is its own cost resolution context: it is both the paying empire and the stock
	/// location, and both simulation objects resolve to its own.
	/// </summary>
	Empire ICostResolutionContext.Empire
	{
		get
		{
			return this;
		}
	}

	IGameEntity ICostResolutionContext.StockLocation
	{
		get
		{
			return this;
		}
	}

	Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.SimulationObject
	{
		get
		{
			return base.SimulationObject;
		}
	}

	Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.StockLocationSimulationObject
	{
		get
		{
			return base.SimulationObject;
		}
	}

	/// <summary>
	/// Sets the faction before InitialFactionName, which copies the faction's name. SetColor only
	/// accepts the index when it differs from the -1 default and is not negative.
	/// </summary>
	public Empire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex) : base(name)
	{
		this.GUID = guid;
		this.IsControlledByAI = true;
		this.Faction = faction;
		this.InitialFactionName = this.Faction.Name;
		this.PlayerControllers = new PlayerControllersContainer();
        this.SetColor(colorIndex);
        this.Personalities = new List<string>();
	}

	/// <summary>
	/// Used when the empire is built for deserialization: GUID, Faction and color stay unset until
	/// SerializeAttributes and SerializeElements fill them.
	/// </summary>
	protected Empire()
	{
		this.IsControlledByAI = true;
		this.PlayerControllers = new PlayerControllersContainer();
		this.Personalities = new List<string>();
	}

	/// <summary>
	/// Only the empire research resource has a queue here; any other resource name, or a missing
	/// science department, gives null.
	/// </summary>
	public ReadOnlyCollection<Construction> GetPendingConstructions(StaticString resourceName)
	{
		if (resourceName == DepartmentOfTheTreasury.Resources.EmpireResearch)
		{
			DepartmentOfScience departmentOfScience = base.GetAgency<DepartmentOfScience>();
			if (departmentOfScience != null)
			{
				return departmentOfScience.ResearchQueue.PendingConstructions;
			}
		}
		return null;
	}

	/// <summary>
	/// Like GetPendingConstructions, but returns the researches already in progress, and again only
	/// for empire research.
	/// </summary>
	public ReadOnlyCollection<Construction> GetStartedConstructions(StaticString resourceName)
	{
		if (resourceName == DepartmentOfTheTreasury.Resources.EmpireResearch)
		{
			DepartmentOfScience departmentOfScience = base.GetAgency<DepartmentOfScience>();
			if (departmentOfScience != null)
			{
				return departmentOfScience.ResearchesInProgress;
			}
		}
		return null;
	}

	public ReadOnlyCollection<RecipeSlot> GetAvailableRecipeSlots()
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = base.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null)
		{
			return departmentOfTheTreasury.AvailableRecipeSlots;
		}
		return null;
	}

	public ReadOnlyCollection<ActiveLaw> GetActiveLaws()
	{
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs != null)
		{
			return departmentOfDomesticAffairs.Senate.ActiveLaws;
		}
		return null;
	}

	/// <summary>
	/// Gives the domestic affairs department's senate, or null when that department is absent.
	/// </summary>
	public Senate GetSenat()
	{
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs != null)
		{
			return departmentOfDomesticAffairs.Senate;
		}
		return null;
	}

	public Election GetElection()
	{
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs != null)
		{
			return departmentOfDomesticAffairs.Election;
		}
		return null;
	}

	public ReadOnlyCollection<DiplomaticRelation> GetDiplomaticRelations()
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			return departmentOfForeignAffairs.DiplomaticRelations;
		}
		return null;
	}

	public ReadOnlyCollection<EntityAction> GetEntityActions()
	{
		DepartmentOfLabour departmentOfLabour = base.GetAgency<DepartmentOfLabour>();
		return departmentOfLabour.EntityActions;
	}

	/// <summary>
	/// The three repartition getters ask the defense department for the weighted manpower cost of
	/// one unit of a troop type, and return 0 when there is no defense department.
	/// </summary>
	public float GetInfantryRepartitionCost()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			return departmentOfDefense.ComputeWeightUnitaryManpowerCost(GroundBattleTroopType.Infantry);
		}
		return 0f;
	}

	public float GetTankRepartitionCost()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			return departmentOfDefense.ComputeWeightUnitaryManpowerCost(GroundBattleTroopType.Tank);
		}
		return 0f;
	}

	public float GetPlaneRepartitionCost()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			return departmentOfDefense.ComputeWeightUnitaryManpowerCost(GroundBattleTroopType.Plane);
		}
		return 0f;
	}

	/// <summary>
	/// Returns one population per affinity from the interior department's dictionary values, or
	/// null without that department.
	/// </summary>
	public IEnumerable<Population> GetEmpirePopulation()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.PopulationsByAffinity.Values;
		}
		return null;
	}

	public List<StaticString> GetAssimilatedPopulationAffinities()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.AssimilatedPopulationAffinitiesForAI;
		}
		return null;
	}

	public float GetAssimilationPopulationThreshold()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.AssimilationPopulationThreshold;
		}
		return 0f;
	}

	/// <summary>
	/// Collects the names of the plays the deck controller offers, in its order. The list is empty
	/// without a defense department.
	/// </summary>
	public List<string> GetAvailablePlay()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		List<string> list = new List<string>();
		if (departmentOfDefense != null)
		{
			for (int i = 0; i < departmentOfDefense.PlayDeckController.AvailablePlays.Count; i++)
			{
				EncounterPlayDefinition encounterPlayDefinition = departmentOfDefense.PlayDeckController.AvailablePlays[i];
				list.Add(encounterPlayDefinition.Name);
			}
		}
		return list;
	}

	/// <summary>
	/// Builds one entry per slot. A filled slot gives its play name and an available slot gives an
	/// empty string; slots in any other state are skipped, so the list can be shorter than Slots.
	/// For example, slots [Filled "A", Available, some other state] produce ["A", ""].
	/// </summary>
	public List<string> GetPlayDeck()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		List<string> list = new List<string>();
		if (departmentOfDefense != null)
		{
			for (int i = 0; i < departmentOfDefense.PlayDeck.Slots.Length; i++)
			{
				EncounterPlayDeckSlot encounterPlayDeckSlot = departmentOfDefense.PlayDeck.Slots[i];
				if (encounterPlayDeckSlot.State == EncounterPlayDeckSlot.SlotState.Filled)
				{
					list.Add(encounterPlayDeckSlot.Play.Name);
				}
				else if (encounterPlayDeckSlot.State == EncounterPlayDeckSlot.SlotState.Available)
				{
					list.Add(string.Empty);
				}
			}
		}
		return list;
	}

	public float GetPlayDeckChangeCost()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			return departmentOfDefense.GetPlaydeckChangeCost();
		}
		return 0f;
	}

	public float GetRebellionValue()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.RebellionValue;
		}
		return 0f;
	}

	public float GetRebellionProgressPerTurn()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.GetRebellionProgressPerTurn();
		}
		return 0f;
	}

	public float GetRebellionTriggerValue()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			return departmentOfTheInterior.GetRebellionTriggerValue();
		}
		return 0f;
	}

	public bool CanManipulateTimeBubble()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		return departmentOfTheInterior != null && departmentOfTheInterior.CanManipulateTimeBubble();
	}

	/// <summary>
	/// Expands the stock counts into repeated names: a stock of {X: 2, Y: 1} gives [X, X, Y]. The
	/// order follows the dictionary's enumeration.
	/// </summary>
	public List<string> GetTimeBubbleStock()
	{
		List<string> list = new List<string>();
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			list.Clear();
			foreach (KeyValuePair<TimeBubbleDefinition, int> stockEntry in departmentOfTheInterior.TimeBubblesStock)
			{
				for (int i = 0; i < stockEntry.Value; i++)
				{
					list.Add(stockEntry.Key.Name);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Lists the GUID of each active time bubble, in the interior department's order.
	/// </summary>
	public List<ulong> GetActiveTimeBubblesGuid()
	{
		List<ulong> list = new List<ulong>();
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			list.Clear();
			for (int i = 0; i < departmentOfTheInterior.TimeBubbles.Count; i++)
			{
				TimeBubble timeBubble = departmentOfTheInterior.TimeBubbles[i];
				list.Add(timeBubble.GUID);
			}
		}
		return list;
	}

    private float GetForceTruceRefusalCost()
    {
        return DepartmentOfTheTreasury.GetForceTruceRefusalCost(this);
    }
	
	/// <summary>
	/// The cast throws InvalidCastException for an object that is not an Empire. A null argument
	/// casts to null and reaches the null branch of the typed overload.
	/// </summary>
	public int CompareTo(object obj)
	{
		return this.CompareTo((Empire)obj);
	}

	/// <summary>
	/// A null argument returns -1, which places this empire before it. Otherwise the GUID
	/// comparison is negated, giving descending GUID order: comparing GUID 5 with GUID 7 gives
	/// -(-1) = 1, so the empire with GUID 7 sorts first.
	/// </summary>
	public int CompareTo(Empire other)
	{
		if (other == null)
		{
			return -1;
		}
		if (other == this)
		{
			return 0;
		}
		return -this.GUID.CompareTo(other.GUID);
	}

	/// <summary>
	/// Adds one space to the indent before passing the dump to the simulation object.
	/// </summary>
	public void DumpAsText(StringBuilder content, string indent = "")
	{
		base.SimulationObject.DumpAsText(content, indent + " ");
	}

	public byte[] DumpAsBytes()
	{
		return base.SimulationObject.DumpAsBytes();
	}

	/// <summary>
	/// Each SerializeAttribute call writes the given value when saving and returns the stored one
	/// when loading, and the result is always assigned back. Color goes through SetColor, so after
	/// loading the color is looked up again in the current palette rather than stored. Null skins
	/// are written as empty strings.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
		this.SetColor(serializer.SerializeAttribute<int>("ColorIndex", this.colorIndex));
		this.VisionSharingBits = serializer.SerializeAttribute<long>("VisionSharingBits", this.VisionSharingBits);
		this.InitialFactionName = serializer.SerializeAttribute<StaticString>("InitialFactionName", this.InitialFactionName);
		this.FactionShipsCustomSkin = serializer.SerializeAttribute<string>("FactionShipsCustomSkin", string.IsNullOrEmpty(this.FactionShipsCustomSkin) ? string.Empty : this.FactionShipsCustomSkin);
		this.HeroShipsCustomSkin = serializer.SerializeAttribute<string>("HeroShipsCustomSkin", string.IsNullOrEmpty(this.HeroShipsCustomSkin) ? string.Empty : this.HeroShipsCustomSkin);
	}

	/// <summary>
	/// The version number comes from the version provider; the class declares version 1. Data older
	/// than version 1 has no Personalities element, so the list starts empty and AssignPersonality
	/// can fill it later.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		this.Faction = serializer.SerializeElement<Faction>("Faction", this.Faction, SerializationOption.SerializeTypeName | SerializationOption.Required);
		// Saves without an initial faction name take it from the loaded faction.
		if (this.Faction != null && StaticString.IsNullOrEmpty(this.InitialFactionName))
		{
			this.InitialFactionName = this.Faction.Name;
		}
		if (versionNumber >= 1u)
		{
			this.Personalities = serializer.SerializeElement<string>("Personalities", this.Personalities);
        }
        else
        {
			this.Personalities = new List<string>();
		}
	}

	/// <summary>
	/// Hook called after faction trait commands run. It forwards the call to the defense department
	/// when that department exists.
	/// </summary>
	public virtual void OnFactionTraitCommandsExecuted()
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			departmentOfDefense.PostFactionTraitCommandsExecution();
		}
	}

	/// <summary>
	/// Walks the flat array built in OnInitialize, so it must not run before initialization or
	/// after Dispose clears the array. Only agencies that implement the updatable interface for
	/// this exact state type T receive the update.
	/// </summary>
	public void Update<T>(GameInterface gameInterface, T gameState) where T : GameState
	{
		for (int i = 0; i < this.agenciesArray.Length; i++)
		{
			Cyrotor.Unity.Game.Agency agency = this.agenciesArray[i];
			if (agency is IGameStateUpdatable<T>)
			{
				(agency as IGameStateUpdatable<T>).Update(gameInterface);
			}
		}
	}

	/// <summary>
	/// Forwards another empire's elimination to five departments in a fixed order: defense,
	/// interior, foreign affairs, internal affairs, domestic affairs. Any department the empire
	/// lacks is skipped.
	/// </summary>
	public virtual void OnEmpireEliminated(Empire empire, bool authorized)
	{
		DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			departmentOfDefense.OnEmpireEliminated(empire, authorized);
		}
		DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior.OnEmpireEliminated(empire, authorized);
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.OnEmpireEliminated(empire, authorized);
		}
		DepartmentOfInternalAffairs departmentOfInternalAffairs = base.GetAgency<DepartmentOfInternalAffairs>();
		if (departmentOfInternalAffairs != null)
		{
			departmentOfInternalAffairs.OnEmpireEliminated(empire, authorized);
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs != null)
		{
			departmentOfDomesticAffairs.OnEmpireEliminated(empire, authorized);
		}
	}

	/// <summary>
	/// Sets the galaxy and empire counts as base values, then swaps in descriptors for game speed,
	/// difficulty and tutorial mode, and finally assigns personalities and refreshes. If a
	/// descriptor is missing, an error is logged and the method returns early, so the later
	/// descriptors, AssignPersonality and Refresh are all skipped.
	/// </summary>
	public virtual void UpdateGameModifiers(Game game)
	{
		this.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfGalaxyNodes, (float)game.Galaxy.GameNodes.Length);
		this.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfMajorEmpires, (float)game.MajorEmpiresCount);
		this.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfMinorEmpires, (float)game.MinorEmpiresCount);
		// Counts star system nodes other than quest nodes; nodes of other types are ignored.
		int starSystemNodeCount = 0;
		for (int i = 0; i < game.Galaxy.GameNodes.Length; i++)
		{
			StarSystemNode starSystemNode = game.Galaxy.GameNodes[i] as StarSystemNode;
			if (starSystemNode != null && !starSystemNode.IsQuestNode)
			{
				starSystemNodeCount++;
			}
		}
		this.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfInitialAvailableStarSystemNodes, (float)starSystemNodeCount);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor value;
		// The descriptor name is the prefix "GameSpeed" followed by the game speed value.
		if (!database.TryGetValue("GameSpeed" + (string)game.GameSpeed, out value))
		{
			Game.LogError("Could not retrieve descriptor GameSpeed{0}", new object[] { game.GameSpeed });
			return;
		}
		this.SwapDescriptor(value);
		// Human and AI empires use separate difficulty descriptor families. An AI empire at
		// difficulty D looks up "GameDifficultyAI" followed by D.
		string difficultyDescriptorName = (!this.IsControlledByAI) ? "GameDifficultyHuman" : "GameDifficultyAI";
		difficultyDescriptorName += (string)game.GameDifficulty;
		if (!database.TryGetValue(difficultyDescriptorName, out value))
		{
			Game.LogError("Could not retrieve descriptor {0}", new object[] { difficultyDescriptorName });
			return;
		}
		this.SwapDescriptor(value);
		// The tutorial descriptor only applies to human empires when a tutorial mode is set. In
		// every other case any tutorial descriptor already present is removed, so a later call
		// reverts it.
		if (!this.IsControlledByAI && !StaticString.IsNullOrEmpty(game.TutorialMode))
		{
			if (!database.TryGetValue("TutorialMode" + (string)game.TutorialMode, out value))
			{
				Game.LogError("Could not retrieve descriptor TutorialMode{0}", new object[] { game.TutorialMode });
				return;
			}
			this.SwapDescriptor(value);
		}
		else
		{
			base.RemoveDescriptorByType("TutorialMode");
        }
        this.AssignPersonality();
		this.Refresh(false);
	}

	/// <summary>
	/// Only empire improvement unlocks are acted on here. Passing departmentOfDevelopment avoids a
	/// lookup. Other unlock types, or a missing development department, return true.
	/// </summary>
	public bool NotifyUnlock(UnlockDatatableElement unlock, DepartmentOfDevelopment departmentOfDevelopment = null)
	{
		EmpireImprovementDefinition empireImprovementDefinition = unlock as EmpireImprovementDefinition;
		if (empireImprovementDefinition != null)
		{
			departmentOfDevelopment = (departmentOfDevelopment ?? base.GetAgency<DepartmentOfDevelopment>());
			if (departmentOfDevelopment != null)
			{
				return departmentOfDevelopment.TryUnlockEmpireImprovement(empireImprovementDefinition);
			}
		}
		return true;
	}

	/// <summary>
	/// Does nothing when the faction name is unchanged, when the name is not in the database, or
	/// when the new faction has the same affinity mapping.
	/// </summary>
	public void SwitchFaction(StaticString newFactionName, bool switchLivingPopulation = true)
	{
		if (this.Faction.Name == newFactionName)
		{
			return;
		}
		IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
		Game.AssertNotNull(database);
		Faction value = database.GetValue(newFactionName);
		if (value == null)
		{
			Diagnostics.LogError("Could not retrieve Faction {0} in database.", new object[] { newFactionName });
			return;
		}
		if (value.AffinityMapping.Name == this.Faction.AffinityMapping.Name)
		{
			return;
		}
		// When the affinities differ, it works on the instance returned by CreateInstance and
		// gives that instance the current faction's affinity, so the empire keeps its affinity and
		// the database entry is not given a new one.
		if (value.Affinity.Name != this.Faction.Affinity.Name)
		{
			XmlNamedReference affinity = this.Faction.Affinity;
			value = value.CreateInstance();
			value.Affinity = affinity;
		}
		StaticString oldAffinity = this.Faction.MajorPopulationAffinity.Affinity;
		this.Faction = value;
		StaticString newAffinity = this.Faction.MajorPopulationAffinity.Affinity;
		// Living population and troops are converted only when the major population affinity
		// actually changes and the caller asked for it; both departments are asserted to exist.
		if (switchLivingPopulation && oldAffinity != newAffinity)
		{
			DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(departmentOfTheInterior);
			departmentOfTheInterior.SwitchFaction(oldAffinity, newAffinity);
			DepartmentOfDefense departmentOfDefense = base.GetAgency<DepartmentOfDefense>();
			Game.AssertNotNull(departmentOfDefense);
			departmentOfDefense.SwitchFaction(oldAffinity, newAffinity);
		}
		if (this.OnFactionChanged != null)
		{
			this.OnFactionChanged();
		}
		// Listeners on OnFactionChanged run first, then the event service is notified.
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventFactionSwitched(this));
	}

	public Empire GetEmpire()
	{
		return this;
	}

	public override string ToString()
	{
		return string.Format("Empire {0}", base.Index);
	}

	/// <summary>
	/// Runs after every refresh and copies property values into the cached fields. The cold-war
	/// blockade flag is also true when IgnoresTradingRouteBlockade was already set before this
	/// refresh.
	/// </summary>
	protected override void OnRefreshed()
	{
		base.OnRefreshed();
		bool ignoresBlockade = this.GetPropertyValue(SimulationProperties.Empire.IgnoresTradingRouteBlockade) > 0f;
		bool ignoresColdWarBlockade = this.IgnoresTradingRouteBlockade || this.GetPropertyValue(SimulationProperties.Empire.IgnoresColdWarTradingRouteBlockade) > 0f;
		// The commerce department is told only when one of the two blockade flags changed, not on
		// every refresh.
		if (ignoresBlockade != this.IgnoresTradingRouteBlockade || ignoresColdWarBlockade != this.IgnoresColdWarTradingRouteBlockade)
		{
			this.IgnoresTradingRouteBlockade = ignoresBlockade;
			this.IgnoresColdWarTradingRouteBlockade = ignoresColdWarBlockade;
			DepartmentOfCommerce departmentOfCommerce = base.GetAgency<DepartmentOfCommerce>();
			if (departmentOfCommerce != null)
			{
				departmentOfCommerce.NotifyBlockadeAbilityChanged();
			}
		}
		this.IgnoresColdWarRules = (this.GetPropertyValue(SimulationProperties.Empire.IgnoresColdWarRules) > 0f);
		this.RootingIsolatedRadius = this.GetPropertyValue(SimulationProperties.Empire.RootingIsolatedRadius);
		this.BaseWarpSpeed = this.GetPropertyValue(SimulationProperties.Empire.BaseWarpSpeed);
		this.BaseWormholeSpeed = this.GetPropertyValue(SimulationProperties.Empire.BaseWormholeSpeed);
		this.BasePortalMaximumCost = this.GetPropertyValue(SimulationProperties.Empire.BasePortalMaximumCost);
		this.BaseFreeMovementSpeed = this.GetPropertyValue(SimulationProperties.Empire.BaseFreeMovementSpeed);
		this.CanUsePortals = (this.GetPropertyValue(SimulationProperties.Empire.CanUsePortals) > 0f);
		this.CannotUsePortals = (this.GetPropertyValue(SimulationProperties.Empire.CannotUsePortals) > 0f);
	}

	/// <summary>
	/// Runs only while the list is empty, so personalities loaded from a save, or set by an earlier
	/// call, are kept and not duplicated.
	/// </summary>
	protected void AssignPersonality()
	{
		if (this.Personalities.Count != 0)
		{
			return;
		}
		IDatabase<PersonalityDefinition> database = Databases.GetDatabase<PersonalityDefinition>(false);
		Game.AssertNotNull(database);
		foreach (PersonalityDefinition personalityDefinition in database)
		{
			PrerequisiteContext context = new PrerequisiteContext(base.SimulationObject);
			// A personality is skipped if any restriction prerequisite fails. It is added only if
			// at least one condition prerequisite passes, so a null condition list never adds it.
			if (personalityDefinition.RestrictionPrerequisites != null && personalityDefinition.RestrictionPrerequisites.Any((Prerequisite x) => !x.Check(context)))
			{
				continue;
			}
			if (personalityDefinition.ConditionPrerequisites != null && personalityDefinition.ConditionPrerequisites.Any((Prerequisite x) => x.Check(context)))
			{
				Diagnostics.Log(Diagnostics.Flags.Xml, "Add personality {0} to empire {1}", new object[] { personalityDefinition.Name, base.Index });
				this.Personalities.Add(personalityDefinition.Name);
			}
		}
	}

    /// <summary>
    /// Each empire always shares vision with itself through its own bit. Agencies are created by
    /// the subclass hook and copied into an array sized from agenciesByType before base
    /// initialization runs.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        this.VisionSharingBits |= this.Bits;

        this.CreateAgencies();

        this.agenciesArray = new Cyrotor.Unity.Game.Agency[this.agenciesByType.Count];
        int agencyIndex = 0;
        foreach (Cyrotor.Unity.Game.Agency agency in this.Agencies)
        {
            this.agenciesArray[agencyIndex++] = agency;
        }
        yield return base.OnInitialize();

        yield break;
    }
    /// <summary>
    /// Sets the destroyed flag read by Destroyed before the base release runs.
    /// </summary>
    protected override void OnRelease()
	{
		this.destroyed = true;
		base.OnRelease();
	}

	/// <summary>
	/// On managed disposal it drops the agency array and detaches both player controllers.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing)
		{
			this.agenciesArray = null;
			this.PlayerControllers.Client = null;
			this.PlayerControllers.Server = null;
		}
	}

	/// <summary>
	/// Empty hook that subclasses override to add their departments; it is called from
	/// OnInitialize.
	/// </summary>
	protected virtual void CreateAgencies()
	{
	}

	/// <summary>
	/// Registers the empire in the entity repository after the base load finishes.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        gameEntityRepositoryService.Register(this);
		yield break;
	}

	/// <summary>
	/// Ignores a call with the index already stored and rejects negative indexes. The palette is
	/// chosen by the GUI option and the index wraps: with 10 colors, index 12 gives color 2. If the
	/// palette is not found, it returns without storing the index or the color, so a later call
	/// with the same index tries again.
	/// </summary>
	private void SetColor(int colorIndex)
	{
		if (this.colorIndex != colorIndex)
		{
			if (colorIndex < 0)
			{
				Diagnostics.LogError("Invalid color index; must be a positive integer.");
				return;
			}
			IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();
			if (guiOptionsService != null)
			{
				string empireColorPalette = guiOptionsService.EmpireColorPalette;
				IDatabase<Palette> database = Databases.GetDatabase<Palette>(false);
				Palette value;
				if (database != null && database.TryGetValue(empireColorPalette, out value))
				{
					if (value.Colors == null || value.Colors.Length == 0)
					{
						Diagnostics.LogError("Invalid color palette (name: '{0}').", new object[] { empireColorPalette });
						return;
					}
					this.colorIndex = colorIndex;
					this.Color = value.Colors[colorIndex % value.Colors.Length].Color;
				}
				return;
			}
			Diagnostics.LogError("Unable to retrieve the color palette");
			return;
		}
	}

	private float[] GetColorRGB()
	{
		return new float[] { this.Color.r, this.Color.g, this.Color.b };
	}

	/// <summary>
	/// Loaded on first use from the first entry of the ad definitions list. If the lookup fails the
	/// field stays null and the next access tries again.
	/// </summary>
	private MarketplaceAdvertisementDefinition MarketplaceAdvertisementDefinition
	{
		get
		{
			if (this.marketplaceAdvertisementDefinition == null)
			{
				Cyrotor.Unity.Framework.IDatabase<MarketplaceAdvertisementDefinition> database = Databases.GetDatabase<MarketplaceAdvertisementDefinition>(false);
				Cyrotor.WeakReference<Cyrotor.Unity.Framework.IDatabase<MarketplaceAdvertisementDefinition>> weakReference = new Cyrotor.WeakReference<Cyrotor.Unity.Framework.IDatabase<MarketplaceAdvertisementDefinition>>(database);
				Game.AssertNotNull(weakReference);
				Game.Assert(weakReference.IsAlive);
				if (!weakReference.Target.TryGetValue(AdCreationModalWindow.AdDefinitions[0], out this.marketplaceAdvertisementDefinition))
				{
					Game.LogError("Could not find MarketplaceAdvertisementDefinition {0}", new object[] { AdCreationModalWindow.AdDefinitions[0] });
				}
			}
			return this.marketplaceAdvertisementDefinition;
		}
	}

	private MarketplaceAdvertisementDefinition marketplaceAdvertisementDefinition;

	private string simpleAffinityMapping;

	private bool destroyed;

	/// <summary>
	/// -1 is the unset value, which lets the first SetColor call with any valid index pass the
	/// change check.
	/// </summary>
	private int colorIndex = -1;

	/// <summary>
	/// Flat copy of the agencies, built in OnInitialize for Update&lt;T&gt; and cleared in Dispose.
	/// </summary>
	private Cyrotor.Unity.Game.Agency[] agenciesArray;
}
