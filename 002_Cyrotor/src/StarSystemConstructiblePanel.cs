/*
 * Lists what a colonized star system can build, filtered by a toggle row and sorted, and posts a
 * construction order when an item is clicked. Bind stores the system, then the empire's industry,
 * science and treasury agencies, the galaxy and the end-turn service, each through a property
 * setter that moves event subscriptions from the old source to the new one. Every subscribed event
 * only sets Dirty. Refresh rebuilds the filter toggles and the item table from the current filter.
 * The comparer is created in Load and given its cost context in Bind, so Load must run before Bind
 * or Unbind.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class StarSystemConstructiblePanel : GuiPanel
{
	/// <summary>
	/// The values are separate bits, so both kinds can be combined as 3.
	/// </summary>
	[Flags]
	public enum FilterFlags
	{
		StarSystemImprovement = 1,
		Ship = 2
	}

	/// <summary>
	/// Orders items by the GUI sorter's sub-category rank, then by industry cost, then by name.
	/// </summary>
	public class ConstructibleComparer : IComparer<IGuiConstructible>
	{
		private GuiSorter subCategoryGuiSortingElement;

		private ICostResolutionContext costResolutionContext;

		public ConstructibleComparer()
		{
			IDatabase<GuiSorter> database = Databases.GetDatabase<GuiSorter>(true);
			// If no sorter is found this stays null, and Compare skips the sub-category step.
			subCategoryGuiSortingElement = database.GetValue((StaticString)"Constructible_SubCategory", null);
		}

		public void BindCostResolutionContext(ICostResolutionContext context)
		{
			costResolutionContext = context;
		}

		public void UnbindCostResolutionContext()
		{
			costResolutionContext = null;
		}

		/// <summary>
		/// Example: two items in the same sub-category costing 40 and 60 give a negative result, so
		/// the 40 one sorts first. At equal cost, Name decides.
		/// </summary>
		public int Compare(IGuiConstructible x, IGuiConstructible y)
		{
			if (subCategoryGuiSortingElement != null)
			{
				int subCategoryComparison = subCategoryGuiSortingElement.Compare((StaticString)x.SubCategory, (StaticString)y.SubCategory);
				if (subCategoryComparison != 0)
				{
					return subCategoryComparison;
				}
			}
			// Costs are resolved against the bound context, which is the colonized system after
			// Bind and null after Unbind.
			int costComparison = x.GetIndustryCost(costResolutionContext).CompareTo(y.GetIndustryCost(costResolutionContext));
			if (costComparison != 0)
			{
				return costComparison;
			}
			return x.Name.CompareTo(y.Name);
		}
	}

	public Transform ConstructibleFilterPrefab;

	public AgeTransform ConstructibleFiltersTable;

	public AgeTransform ConstructibleTable;

	public Transform ConstructiblePrefab;

	/// <summary>
	/// These three names double as filter keys, and the current filter is matched against them with
	/// ==.
	/// </summary>
	public static StaticString ConstructibleFilterAll = new StaticString("ConstructibleFilterAll");

	public static StaticString ConstructibleFilterImprovements = new StaticString("ConstructibleFilterImprovements");

	public static StaticString ConstructibleFilterShips = new StaticString("ConstructibleFilterShips");

	public AgeControlButton ExpandButton;

	public List<StaticString> ConstructibleFilterNames = new List<StaticString>();

	/// <summary>
	/// Read once by OnBeginShow, which clears it, so the kept filter survives only one show.
	/// </summary>
	public bool KeepFilterForNextShow;

	private ConstructibleComparer constructibleComparer;

	private ColonizedStarSystem privateColonizedStarSystem;

	private DepartmentOfIndustry privateDepartmentOfIndustry;

	private DepartmentOfScience privateDepartmentOfScience;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	private Galaxy privateGalaxy;

	private IEndTurnService privateEndTurnService;

	private StarSystemConstructibleItem selectedItem;

	/// <summary>
	/// Reused between refreshes and cleared before each rebuild, then sorted and used as the
	/// table's data source.
	/// </summary>
	private List<IGuiConstructible> filteredGuiConstructible = new List<IGuiConstructible>();

	/// <summary>
	/// Optional: when set, each click is reported to it with the clicked item's transform and icon
	/// image.
	/// </summary>
	public IConstructionObserver ConstructionObserver { get; set; }

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return privateColonizedStarSystem;
		}
		// Handlers are detached from the previous system before attaching to the new one, so
		// rebinding never leaves duplicate or stale subscriptions.
		private set
		{
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.StarSystemImprovementCollectionChange -= ColonizedStarSystem_StarSystemImprovementCollectionChange;
				privateColonizedStarSystem.RecipeImprovementCollectionChange -= ColonizedStarSystem_RecipeImprovementCollectionChange;
			}
			privateColonizedStarSystem = value;
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.StarSystemImprovementCollectionChange += ColonizedStarSystem_StarSystemImprovementCollectionChange;
				privateColonizedStarSystem.RecipeImprovementCollectionChange += ColonizedStarSystem_RecipeImprovementCollectionChange;
			}
		}
	}

	private DepartmentOfIndustry DepartmentOfIndustry
	{
		get
		{
			return privateDepartmentOfIndustry;
		}
		// The same handler is registered for nine constructible types. The add and remove lists
		// must name the same types, even though their order differs, or a rebind leaves a
		// subscription behind.
		set
		{
			if (privateDepartmentOfIndustry != null)
			{
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<ShipDesign>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<Recipe>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
			}
			privateDepartmentOfIndustry = value;
			if (privateDepartmentOfIndustry != null)
			{
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<ShipDesign>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<Recipe>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
			}
		}
	}

	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return privateDepartmentOfScience;
		}
		set
		{
			if (privateDepartmentOfScience != null)
			{
				privateDepartmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
			}
			privateDepartmentOfScience = value;
			if (privateDepartmentOfScience != null)
			{
				privateDepartmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return privateDepartmentOfTheTreasury;
		}
		set
		{
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			privateDepartmentOfTheTreasury = value;
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	private Galaxy Galaxy
	{
		get
		{
			return privateGalaxy;
		}
		set
		{
			if (privateGalaxy != null)
			{
				privateGalaxy.OnPlanetColonization -= Galaxy_OnPlanetColonization;
			}
			privateGalaxy = value;
			if (privateGalaxy != null)
			{
				privateGalaxy.OnPlanetColonization += Galaxy_OnPlanetColonization;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		set
		{
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Reset to the All filter on each show unless KeepFilterForNextShow is set. Changed by
	/// OnToggleConstructibleFilter.
	/// </summary>
	private StaticString SelectedConstructibleFilterName { get; set; }

	public override void Load()
	{
		base.Load();
		// Bind and Unbind call into this comparer, so they rely on Load having run first.
		constructibleComparer = new ConstructibleComparer();
	}

	public override void Unload()
	{
		constructibleComparer = null;
		base.Unload();
	}

	/// <summary>
	/// Unbinds any previous system first, then binds the agencies of the system's own empire and
	/// marks the panel for refresh.
	/// </summary>
	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		if (ColonizedStarSystem != null)
		{
			Unbind();
		}
		ColonizedStarSystem = colonizedStarSystem;
		// A null system, or one without an empire, hides the panel and binds no agencies. In the
		// empire case the system itself stays stored.
		if (ColonizedStarSystem == null)
		{
			base.Visible = false;
			return;
		}
		if (ColonizedStarSystem.Empire == null)
		{
			base.Visible = false;
			return;
		}
		DepartmentOfIndustry = ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		DepartmentOfScience = ColonizedStarSystem.Empire.GetAgency<DepartmentOfScience>();
		DepartmentOfTheTreasury = ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
		Galaxy = Gui.Game.Galaxy;
		EndTurnService = Services.GetService<IEndTurnService>();
		// The system serves as cost context, so sorting uses costs as they apply in that system.
		constructibleComparer.BindCostResolutionContext(ColonizedStarSystem);
		Dirty = true;
	}

	/// <summary>
	/// Item rows are unbound before the sources are cleared, and the system is cleared last. Each
	/// setter detaches its own handlers.
	/// </summary>
	public void Unbind()
	{
		foreach (StarSystemConstructibleItem child in ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true))
		{
			child.Unbind();
		}
		constructibleComparer.UnbindCostResolutionContext();
		EndTurnService = null;
		Galaxy = null;
		DepartmentOfTheTreasury = null;
		DepartmentOfScience = null;
		DepartmentOfIndustry = null;
		ColonizedStarSystem = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Without the keep flag the filter returns to All. With it, the flag is consumed and the
		// previous filter stays.
		if (!KeepFilterForNextShow)
		{
			SelectedConstructibleFilterName = ConstructibleFilterAll;
		}
		else
		{
			KeepFilterForNextShow = false;
		}
		RefreshConstructibleFilters();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Without a bound system there is nothing to list, so only a warning is logged and the
		// tables are left as they are.
		if (ColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to refresh StarSystemConstructiblePanel without any ColonizedStarSystem");
			return;
		}
		RefreshConstructibleFilters();
		RefreshConstructibleItems();
		// The item table accepts input only while the client state reports ready.
		ConstructibleTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	/// <summary>
	/// Rebuilds the three filter toggles every time: existing toggles are unbound, the name list is
	/// refilled, and each toggle is rebound with its on state.
	/// </summary>
	private void RefreshConstructibleFilters()
	{
		foreach (ConstructibleFilter child in ConstructibleFiltersTable.GetChildren<ConstructibleFilter>(true))
		{
			child.Unbind();
		}
		ConstructibleFilterNames.Clear();
		ConstructibleFilterNames.Add(ConstructibleFilterAll);
		ConstructibleFilterNames.Add(ConstructibleFilterImprovements);
		ConstructibleFilterNames.Add(ConstructibleFilterShips);
		ConstructibleFiltersTable.ReserveChildren(ConstructibleFilterNames.Count, ConstructibleFilterPrefab, "ConstructibleFilter");
		ConstructibleFiltersTable.RefreshChildrenIList(ConstructibleFilterNames, BindConstructibleFilter);
		ConstructibleFiltersTable.ArrangeChildren(false);
	}

	private void RefreshConstructibleItems()
	{
		Gui.AssertNotNull(ColonizedStarSystem.Empire);
		// Available constructibles are requested for the system's own categories, with the Discard
		// construction flag passed along.
		IEnumerable<IConstructible> availableConstructibles = DepartmentOfIndustry.GetAvailableConstructibles(ColonizedStarSystem, ((IConstructibleContext)ColonizedStarSystem).ConstructibleCategories, new string[1] { ConstructionFlags.Discard });
		filteredGuiConstructible.Clear();
		foreach (IConstructible item in availableConstructibles)
		{
			// A fresh GUI wrapper is made for every available constructible on each refresh,
			// before the filter is applied.
			IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(item);
			if (IsConstructibleMatchingCurrentFilter(guiConstructible))
			{
				filteredGuiConstructible.Add(guiConstructible);
			}
		}
		filteredGuiConstructible.Sort(constructibleComparer);
		ConstructibleTable.ReserveChildren(filteredGuiConstructible.Count, ConstructiblePrefab, "Item");
		ConstructibleTable.RefreshChildrenIList(filteredGuiConstructible, RefreshConstructibleItem);
		// Rows past the filtered count are unbound. Example: 10 reserved rows and 7 items leave
		// rows 7 to 9 unbound.
		for (int i = filteredGuiConstructible.Count; i < ConstructibleTable.Children.Count; i++)
		{
			StarSystemConstructibleItem component = ConstructibleTable.Children[i].GetComponent<StarSystemConstructibleItem>();
			if (null != component)
			{
				component.Unbind();
			}
		}
	}

	/// <summary>
	/// Improvements matches element and recipe wrappers, and Ships matches ship designs. An
	/// unrecognised filter name matches nothing, which leaves the table empty.
	/// </summary>
	private bool IsConstructibleMatchingCurrentFilter(IGuiConstructible guiConstructible)
	{
		if (SelectedConstructibleFilterName == ConstructibleFilterAll)
		{
			return true;
		}
		if (SelectedConstructibleFilterName == ConstructibleFilterImprovements)
		{
			if (!(guiConstructible is GuiConstructibleElement))
			{
				return guiConstructible is GuiRecipe;
			}
			return true;
		}
		if (SelectedConstructibleFilterName == ConstructibleFilterShips)
		{
			return guiConstructible is GuiShipDesign;
		}
		return false;
	}

	private void BindConstructibleFilter(AgeTransform tableItem, StaticString constructibleFilterName, int index)
	{
		ConstructibleFilter component = tableItem.GetComponent<ConstructibleFilter>();
		if (component != null)
		{
			component.Bind(constructibleFilterName, this);
			// Only the toggle whose name equals the current filter is switched on.
			component.Toggle.State = constructibleFilterName == SelectedConstructibleFilterName;
		}
	}

	private void RefreshConstructibleItem(AgeTransform tableitem, IGuiConstructible guiConstructible, int index)
	{
		StarSystemConstructibleItem component = tableitem.GetComponent<StarSystemConstructibleItem>();
		if (component != null)
		{
			// The panel's gameObject is passed to each row along with the wrapper and the system.
			component.Bind(guiConstructible, ColonizedStarSystem, base.gameObject);
			component.RefreshContent();
		}
	}

	/// <summary>
	/// Builds a queue order for the active player's empire and this system. Holding Alt adds a
	/// callback that moves the new construction to the front.
	/// </summary>
	private void OnClickConstructibleItem(StarSystemConstructibleItem constructibleItem)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderQueueConstruction(activePlayerController.Empire.Index, ColonizedStarSystem.GUID, constructibleItem.GuiConstructible.Constructible);
		selectedItem = constructibleItem;
		if (Cyrotor.Unity.Input.Input.IsAltKeyDown())
		{
			activePlayerController.PostOrder(order, out var _, OnHeadConstructionQueued);
		}
		else
		{
			activePlayerController.PostOrder(order);
		}
		// selectedItem is cleared only when an observer exists. Otherwise it keeps the last
		// clicked row.
		if (ConstructionObserver != null)
		{
			ConstructionObserver.AcknowledgeConstruction(selectedItem.AgeTransform, selectedItem.Icon.Image);
			selectedItem = null;
		}
	}

	private void OnHeadConstructionQueued(object sender, TicketRaisedEventArgs args)
	{
		// The move is posted only after the queue order was processed, because it needs the
		// construction GUID that the processed order carries. Index 0 puts the construction at the
		// head of the queue.
		if (args.Result == PostOrderResponse.Processed)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderQueueConstruction obj = args.Order as OrderQueueConstruction;
			OrderMoveConstruction order = new OrderMoveConstruction(activePlayerController.Empire.Index, ColonizedStarSystem.GUID, obj.ConstructionGameEntityGUID, 0);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Changing the filter only marks the panel dirty, and the table is rebuilt on the next
	/// refresh.
	/// </summary>
	private void OnToggleConstructibleFilter(ConstructibleFilter constructibleFilter)
	{
		SelectedConstructibleFilterName = constructibleFilter.ConstructibleFilterName;
		Dirty = true;
	}

	/// <summary>
	/// This handler and the ones below it mark the panel dirty and do nothing else.
	/// </summary>
	private void ColonizedStarSystem_StarSystemImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void ColonizedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		Dirty = true;
	}

	private void Galaxy_OnPlanetColonization(object sender, PlanetColonizationEventArgs e)
	{
		Dirty = true;
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only the finished-and-locked and main-turn client states trigger a refresh. Other state
		// changes are ignored.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			Dirty = true;
		}
	}
}
