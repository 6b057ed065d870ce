/*
 * Shows one planet as a card: its image, its name tinted by owner or by whether it can be
 * colonized, its type and gameplay types, its FIDSI yields, and either action buttons with
 * deposits, anomalies and curiosities or a population panel, depending on Mode. Load must run
 * first to fill the FIDSI symbol list and fetch shared GUI data. Bind then attaches a GuiPlanet
 * and subscribes to the planet, its colonized planet and the end-turn service, and Unbind releases
 * them. Refresh rebuilds the sections and runs again on each subscribed event. Button handlers
 * either post game orders, disabling the card until the order's ticket is raised, or send a
 * message to the client object given to Bind.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class PlanetCard : GuiBehaviour
{
	/// <summary>
	/// Selects which half of the card Bind and Refresh fill: Actions shows the deposit, anomaly,
	/// curiosity and action tables, and Population shows the population enumerator instead.
	/// </summary>
	public enum DisplayMode
	{
		Actions,
		Population
	}

	public Transform PlanetGameplayTypePrefab;

	public Transform PlanetCardDepositItemPrefab;

	public Transform PlanetCardAnomalyItemPrefab;

	public Transform PlanetCardCuriosityItemPrefab;

	public AgePrimitiveImage PlanetImage;

	public AgeTooltip PlanetImageTooltip;

	public AgePrimitiveLabel PlanetNameLabel;

	public AgeTransform PlanetTypeGroup;

	public AgePrimitiveLabel PlanetTypeLabel;

	public AgeTransform PlanetGameplayTypesTable;

	public AgeTransform PlanetFeatureTablesTable;

	public AgeTransform ResourceDepositItemsTable;

	public AgeTransform AnomalyItemsTable;

	public AgeTransform CuriosityItemsTable;

	public AgeTransform PlanetActionsTable;

	public AgePrimitiveImage PlanetImprovementImage;

	public AgeTooltip PlanetImprovementTooltip;

	/// <summary>
	/// Read by Bind and Refresh, so it has to be set before Bind; changing it afterwards does not
	/// toggle the table visibility that Bind set.
	/// </summary>
	public PlanetCard.DisplayMode Mode { get; set; }

	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}
		// Moves the Refreshed and OnColonizedPlanetChanged subscriptions from the old planet to
		// the new one, so a card rebound to another planet stops refreshing for the previous one.
		// Assigning null only detaches.
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Planet_Refreshed);
				this.privatePlanet.OnColonizedPlanetChanged -= new EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
			}
			this.privatePlanet = value;
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged += new EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
				this.privatePlanet.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Planet_Refreshed);
			}
		}
	}

	public ColonizedPlanet ColonizedPlanet
	{
		get
		{
			return this.privateColonizedPlanet;
		}
		// Moves the Refreshed subscription to the new colonized planet.
		// Planet_OnColonizedPlanetChanged assigns this again when the planet changes owner or is
		// colonized, so the card follows the current colony.
		private set
		{
			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedPlanet_Refreshed);
			}
			this.privateColonizedPlanet = value;
			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedPlanet_Refreshed);
			}
		}
	}

	public AgeControlButton ColonizeButton;

	public AgeControlButton BuildInfrastructureButton;

	public AgeControlButton ReduceAnomalyButton;

	public AgeControlButton TerraformButton;

	public FidsiEnumerator FidsiEnumerator;

	public Transform FidsiScoreLinePrefab;

	public AgeTransform FidsiScoreTable;

	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

	public PlanetPopulationEnumerator PlanetCardPopulationEnumerator;

	public AgeControlHoverArea DragDropHighlightHoverArea;

	public GuiValueController HoverValueController;

	public AgeModifierSet HoverModifierSet;

	/// <summary>
	/// Filled again on each RefreshPlanetTypes through FillDescriptorNameListFromType and bound row
	/// by row to the gameplay type table.
	/// </summary>
	private List<StaticString> planetGameplayTypeNames = new List<StaticString>();

	private List<GuiResourceDeposit> guiResourceDeposits = new List<GuiResourceDeposit>();

	/// <summary>
	/// Shared scratch list: RefreshColonizeButton clears and fills it, RefreshPlanetName passes it
	/// to IsColonizable, and each anomaly item receives the same instance, so what it holds depends
	/// on which refresh step ran last.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	private GuiPlanet guiPlanet;

	private Planet privatePlanet;

	private ColonizedPlanet privateColonizedPlanet;

	private ColonizedStarSystem playerColonizedStarSystem;

	private DepartmentOfIndustry playerDepartmentOfIndustry;

	private GameObject client;

	private bool hovered;

	private IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Holds one symbol per FIDSI score row, indexed by row position; BindScoreLine reads entry
	/// index for each displayed row, so DisplayedProperties must not exceed the five entries Load
	/// adds.
	/// </summary>
	private List<string> fidsiSymbols = new List<string>();

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		// Swaps the GameClientStateChange subscription between services; Unbind assigns null so
		// the card no longer refreshes on turn changes.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	/// <summary>
	/// Must run before Bind, since Bind's score-line binding reads fidsiSymbols and
	/// FidsiParametersGuiElement. Clearing the list first keeps a second Load from doubling the
	/// symbols.
	/// </summary>
	public void Load()
	{
		this.fidsiSymbols.Clear();
		this.fidsiSymbols.Add("[foodColored]");
		this.fidsiSymbols.Add("[industryColored]");
		this.fidsiSymbols.Add("[dustColored]");
		this.fidsiSymbols.Add("[scienceColored]");
		this.fidsiSymbols.Add("[prestigeColored]");
		this.FidsiScoreTable.StrictVisibility = true;
		this.FidsiParametersGuiElement = (Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement);
		this.anomalyReductionDefinitionDatabase = Databases.GetDatabase<AnomalyReductionDefinition>(false);
	}

	/// <summary>
	/// Needs both a GuiPlanet and its Planet; either missing logs an error and returns without
	/// touching the current binding. The colonized planet and the industry agency are captured here
	/// and read by the later refresh steps.
	/// </summary>
	public void Bind(GuiPlanet guiPlanet, ColonizedStarSystem playerColonizedStarSystem, GameObject client)
	{
		if (guiPlanet == null)
		{
			Gui.LogError("Trying to bind a PlanetCard to a null GuiPlanet.");
			return;
		}
		if (guiPlanet.Planet == null)
		{
			Gui.LogError("Trying to bind a PlanetCard to a null Planet.");
			return;
		}
		this.guiPlanet = guiPlanet;
		this.Planet = this.guiPlanet.Planet;
		this.ColonizedPlanet = this.guiPlanet.Planet.ColonizedPlanet;
		this.playerColonizedStarSystem = playerColonizedStarSystem;
		this.playerDepartmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
		this.client = client;
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.FidsiEnumerator.LoadPlanet(this.Planet, base.AgeTransform, AgeTooltipAnchorMode.Free_CustomLocalPoints);
		// The initial choice between the score table and the FIDSI enumerator is made here.
		// RefreshFidsi later picks its branch from ColonizedPlanet instead.
		if (this.Planet.IsColonized)
		{
			this.FidsiScoreTable.Visible = false;
			this.FidsiEnumerator.AgeTransform.Visible = true;
		}
		else
		{
			this.FidsiScoreTable.Visible = true;
			this.FidsiEnumerator.AgeTransform.Visible = false;
			// Creates one row per FIDSI property; BindScoreLine sets up the rows once, and
			// RefreshFidsi later only updates their values through RefreshScoreLine.
			this.FidsiScoreTable.ReserveChildren(this.FidsiEnumerator.FidsiProperties.Count, this.FidsiScoreLinePrefab, "Item");
			this.FidsiScoreTable.RefreshChildrenIList<GuiSimulationProperty>(this.FidsiEnumerator.FidsiProperties, new AgeTransform.RefreshTableItem<GuiSimulationProperty>(this.BindScoreLine));
		}
		if (this.Mode == PlanetCard.DisplayMode.Actions)
		{
			this.ResourceDepositItemsTable.Visible = true;
			this.AnomalyItemsTable.Visible = true;
			this.CuriosityItemsTable.Visible = true;
			this.PlanetActionsTable.Visible = true;
			// Hiding and unbinding the population panel in Actions mode keeps it from holding on
			// to a planet bound earlier in Population mode.
			this.PlanetCardPopulationEnumerator.Hide(true);
			this.PlanetCardPopulationEnumerator.Unbind();
		}
		else
		{
			this.ResourceDepositItemsTable.Visible = false;
			this.AnomalyItemsTable.Visible = false;
			this.CuriosityItemsTable.Visible = false;
			this.PlanetActionsTable.Visible = false;
			this.PlanetCardPopulationEnumerator.Bind(this.Planet, this.client);
			this.PlanetCardPopulationEnumerator.Show();
		}
	}

	/// <summary>
	/// Unbinds each anomaly, curiosity and gameplay type row, releases the improvement tooltip, and
	/// clears the planet, service, client and system references; the Planet setter detaches the
	/// planet's event handlers as part of this.
	/// </summary>
	public void Unbind()
	{
		foreach (PlanetAnomalyItem planetAnomalyItem in this.AnomalyItemsTable.GetChildren<PlanetAnomalyItem>(true))
		{
			planetAnomalyItem.Unbind();
		}
		foreach (PlanetCuriosityItem planetCuriosityItem in this.CuriosityItemsTable.GetChildren<PlanetCuriosityItem>(true))
		{
			planetCuriosityItem.Unbind();
		}
		foreach (PlanetGameplayTypeItem planetGameplayTypeItem in this.PlanetGameplayTypesTable.GetChildren<PlanetGameplayTypeItem>(true))
		{
			planetGameplayTypeItem.Unbind();
		}
		this.PlanetImprovementTooltip.ReleaseData();
		this.PlanetCardPopulationEnumerator.Unbind();
		this.FidsiEnumerator.Unload();
		this.EndTurnService = null;
		this.client = null;
		this.playerDepartmentOfIndustry = null;
		this.playerColonizedStarSystem = null;
		this.Planet = null;
		this.guiPlanet = null;
	}

	/// <summary>
	/// Runs each section in a fixed order and returns early with a warning if no planet is bound.
	/// RefreshColonizeButton runs before the action tables so the colonize button's position is
	/// known when they are centred on it.
	/// </summary>
	public void Refresh()
	{
		if (this.Planet == null)
		{
			Gui.LogWarning("Trying to refresh PlanetCard without any Planet");
			return;
		}
		this.RefreshPlanetImage();
		this.RefreshPlanetName();
		this.RefreshPlanetTypes();
		this.RefreshFidsi();
		this.RefreshColonizeButton();
		this.RefreshPlanetImprovement();
		if (this.Mode == PlanetCard.DisplayMode.Actions)
		{
			this.RefreshResourceDeposits();
			this.RefreshAnomalies();
			this.RefreshCuriosities();
			// Curiosity rows and the action table are usable only while the client state is ready,
			// so the buttons inside stay blocked during turn processing even when a button itself
			// reports Enable true.
			this.CuriosityItemsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			this.PlanetFeatureTablesTable.ArrangeChildren(false);
			// Arranges the table first so its size is final, then aligns its vertical centre with
			// the colonize button.
			this.PlanetFeatureTablesTable.CenterY = this.ColonizeButton.AgeTransform.CenterY;
			this.RefreshBuildInfrastructureButton();
			this.RefreshReduceAnomalyButton();
			this.RefreshTerraformButton();
			this.PlanetActionsTable.ArrangeChildren(false);
			this.PlanetActionsTable.CenterY = this.ColonizeButton.AgeTransform.CenterY;
			this.PlanetActionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			return;
		}
		this.RefreshPopulation();
	}

	/// <summary>
	/// Drives the hover highlight from the cursor position each call. On entering, the modifier
	/// animates from the current value to 1 over 0.2 × (1 − value) seconds; on leaving, the
	/// modifier's values are 0 and the current value and the duration is 0.2 × value. For example,
	/// leaving at value 0.7 gives 0.14 seconds, so an interrupted transition takes only the
	/// remaining share of 0.2 seconds.
	/// </summary>
	public void UpdateHover()
	{
		Rect globalPosition = base.AgeTransform.GetGlobalPosition();
		bool cursorInside = globalPosition.Contains(AgeManager.Instance.AgeCursor.ScreenPoint);
		if (!this.hovered && cursorInside)
		{
			this.HoverModifierSet.ModifierItems[0].SetValue(0, this.HoverValueController.CurrentValue);
			this.HoverModifierSet.ModifierItems[0].SetValue(1, 1f);
			this.HoverModifierSet.ModifierItems[0].Duration = 0.2f * (1f - this.HoverValueController.CurrentValue);
			this.HoverModifierSet.StartModifiers(true);
			this.hovered = cursorInside;
			return;
		}
		if (this.hovered && !cursorInside)
		{
			this.HoverModifierSet.ModifierItems[0].SetValue(0, 0f);
			this.HoverModifierSet.ModifierItems[0].SetValue(1, this.HoverValueController.CurrentValue);
			this.HoverModifierSet.ModifierItems[0].Duration = 0.2f * this.HoverValueController.CurrentValue;
			this.HoverModifierSet.StartModifiers(false);
			this.hovered = cursorInside;
			return;
		}
		// Once no modifier is running, the controller is pinned to 1 or 0 to match the hover
		// state, so the value settles even after an interrupted animation.
		if (this.hovered && !this.HoverModifierSet.ModifiersRunning)
		{
			this.HoverValueController.CurrentValue = 1f;
			return;
		}
		if (!this.hovered && !this.HoverModifierSet.ModifiersRunning)
		{
			this.HoverValueController.CurrentValue = 0f;
		}
	}

	/// <summary>
	/// Refreshes first so the card shows current data during the drag. On the player's own colony,
	/// the drop highlight shows unless this planet is where the dragged population came from;
	/// otherwise the population panel is hidden.
	/// </summary>
	public void OnDragStarted()
	{
		this.Refresh();
		if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
		{
			ColonizedPlanet colonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
			this.DragDropHighlightHoverArea.AgeTransform.Visible = (this.ColonizedPlanet != colonizedPlanet);
			return;
		}
		this.PlanetCardPopulationEnumerator.Hide();
	}

	/// <summary>
	/// Always clears the highlight and drag state; only in Population mode does it refresh and
	/// re-show the panel that OnDragStarted may have hidden.
	/// </summary>
	public void OnDragCancelled()
	{
		this.DragDropHighlightHoverArea.AgeTransform.Visible = false;
		this.PlanetCardPopulationEnumerator.ResetDragDropInteraction();
		if (this.Mode != PlanetCard.DisplayMode.Population)
		{
			return;
		}
		if (this.Planet != null)
		{
			this.Refresh();
		}
		if (!this.PlanetCardPopulationEnumerator.Shown)
		{
			this.PlanetCardPopulationEnumerator.Show();
		}
	}

	/// <summary>
	/// Rows at or past DisplayedProperties are hidden; each shown row takes its symbol from
	/// fidsiSymbols and its colour from the property name.
	/// </summary>
	private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			FidsScoreLine component = item.GetComponent<FidsScoreLine>();
			component.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name, false));
			return;
		}
		item.Visible = false;
	}

	/// <summary>
	/// Reads the current value of each shown property from the planet's simulation object and
	/// points the row tooltip at that property, with the planet as context.
	/// </summary>
	private void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			FidsScoreLine component = item.GetComponent<FidsScoreLine>();
			component.RefreshSimple(this.Planet.SimulationObject.GetPropertyValue(property.Name), this.FidsiParametersGuiElement.FidsThresholds);
			if (component.Tooltip != null)
			{
				component.Tooltip.Content = property.Name;
				component.Tooltip.Class = property.TooltipClass;
				component.Tooltip.Context = this.Planet.SimulationObject;
				component.Tooltip.Target = property;
				return;
			}
		}
		else
		{
			item.Visible = false;
		}
	}

	/// <summary>
	/// Scales the image by size, from 1 for huge down to 0.6 for tiny in steps of 0.1; any other
	/// size string leaves the scale the planet before it left.
	/// </summary>
	private void RefreshPlanetImage()
	{
		this.PlanetImageTooltip.Target = this.guiPlanet;
		this.PlanetImage.Image = this.guiPlanet.GetImage(Gui.ImageSize.Planetoid);
		if (this.guiPlanet.PlanetSize == "PlanetSizeHuge")
		{
			this.PlanetImage.AgeTransform.UniformScale = 1f;
			return;
		}
		if (this.guiPlanet.PlanetSize == "PlanetSizeLarge")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.9f;
			return;
		}
		if (this.guiPlanet.PlanetSize == "PlanetSizeMedium")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.8f;
			return;
		}
		if (this.guiPlanet.PlanetSize == "PlanetSizeSmall")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.7f;
			return;
		}
		if (this.guiPlanet.PlanetSize == "PlanetSizeTiny")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.6f;
		}
	}

	/// <summary>
	/// A colonized planet takes its owner's empire colour; an uncolonized one uses a colonizable or
	/// uncolonizable colour from IsColonizable for the player's empire.
	/// </summary>
	private void RefreshPlanetName()
	{
		this.PlanetNameLabel.Text = this.guiPlanet.Title;
		if (this.Planet.IsColonized)
		{
			if (this.ColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				this.PlanetNameLabel.TintColor = Gui.PlayerEmpire.Color;
				return;
			}
			this.PlanetNameLabel.TintColor = this.ColonizedPlanet.ColonizedStarSystem.Empire.Color;
			return;
		}
		else
		{
			if (this.Planet.IsColonizable(Gui.PlayerEmpire, this.failureInfos))
			{
				this.PlanetNameLabel.TintColor = Gui.GetColor("PlanetLabelColonizable", false);
				return;
			}
			this.PlanetNameLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable", false);
			return;
		}
	}

	/// <summary>
	/// Unbinds every existing row before rebinding so no row keeps a gameplay type from an earlier
	/// refresh, and hides the table when the planet has none.
	/// </summary>
	private void RefreshPlanetTypes()
	{
		foreach (PlanetGameplayTypeItem planetGameplayTypeItem in this.PlanetGameplayTypesTable.GetChildren<PlanetGameplayTypeItem>(true))
		{
			planetGameplayTypeItem.Unbind();
		}
		GuiElement guiElement = Gui.GetGuiElement(this.Planet.Type);
		this.PlanetTypeLabel.Text = guiElement.Title;
		this.PlanetTypeLabel.AgeTransform.AgeTooltip.Content = guiElement.Description;
		this.planetGameplayTypeNames.Clear();
		this.Planet.FillDescriptorNameListFromType("PlanetGameplayType", ref this.planetGameplayTypeNames);
		this.PlanetGameplayTypesTable.Visible = (this.planetGameplayTypeNames.Count > 0);
		if (this.PlanetGameplayTypesTable.Visible)
		{
			this.PlanetGameplayTypesTable.ReserveChildren(this.planetGameplayTypeNames.Count, this.PlanetGameplayTypePrefab, "PlanetGameplayType");
			this.PlanetGameplayTypesTable.RefreshChildrenIList<StaticString>(this.planetGameplayTypeNames, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshPlanetGameplayTypeItem));
			this.PlanetGameplayTypesTable.ArrangeChildren(false);
		}
	}

	private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
	{
		PlanetGameplayTypeItem component = tableItem.GetComponent<PlanetGameplayTypeItem>();
		if (component != null)
		{
			component.Bind(planetGameplayTypeName, this.HoverValueController);
		}
	}

	/// <summary>
	/// The button is hidden unless the empire may colonize, the player's system here is a colony,
	/// and the planet is neither tagged as being colonized nor already queued. If it passes,
	/// colonizing with an improvement enables it only while the client state is ready; failures
	/// disable it and list their reasons in the tooltip; no failures and no ability hide it again.
	/// </summary>
	private void RefreshColonizeButton()
	{
		this.failureInfos.Clear();
		if (!this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, this.failureInfos))
		{
			this.ColonizeButton.Visible = false;
			return;
		}
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony)
		{
			this.ColonizeButton.Visible = false;
			return;
		}
		if (this.Planet.SimulationObject.Tags.Contains("PlanetStatusBeingColonized") || this.IsQueuedForColonization(this.playerColonizedStarSystem))
		{
			this.ColonizeButton.Visible = false;
			return;
		}
		this.ColonizeButton.Visible = true;
		if (this.guiPlanet.CanColonizeWithImprovement(this.failureInfos))
		{
			this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = "%PlanetColonizeButtonDescription";
		}
		else if (this.failureInfos.Count > 0)
		{
			this.ColonizeButton.Enable = false;
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetColonizeButtonDescription", this.failureInfos);
		}
		else
		{
			this.ColonizeButton.Visible = false;
		}
		// Runs for each outcome that reaches this point, so the button hint always reflects the
		// failures gathered above.
		Gui.FormatButtonHint(this.ColonizeButton.AgeTransform, this.failureInfos, true);
	}

	/// <summary>
	/// Shows only the first improvement in the list; with no colony or no improvements the image is
	/// hidden and the tooltip data released.
	/// </summary>
	private void RefreshPlanetImprovement()
	{
		if (!this.Planet.IsColonized || this.ColonizedPlanet == null || this.Planet.ColonizedPlanet.PlanetImprovements.Count == 0)
		{
			this.PlanetImprovementImage.Visible = false;
			this.PlanetImprovementTooltip.ReleaseData();
			return;
		}
		IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Planet.ColonizedPlanet.PlanetImprovements[0].PlanetImprovementDefinition);
		this.PlanetImprovementImage.Visible = true;
		this.PlanetImprovementImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);
		this.PlanetImprovementTooltip.Class = guiConstructible.TooltipClass;
		this.PlanetImprovementTooltip.Content = guiConstructible.Name;
		this.PlanetImprovementTooltip.Target = guiConstructible;
		this.PlanetImprovementTooltip.Context = this.Planet.ColonizedPlanet;
		this.PlanetImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.Grid_MiddleToBorder;
		this.PlanetImprovementTooltip.Anchor = null;
	}

	/// <summary>
	/// Wraps the colony's deposits afresh each refresh; an uncolonized planet gives an empty list,
	/// so the table reserves no rows.
	/// </summary>
	private void RefreshResourceDeposits()
	{
		this.guiResourceDeposits.Clear();
		if (this.ColonizedPlanet != null)
		{
			for (int i = 0; i < this.ColonizedPlanet.ColonizedResourceDeposits.Count; i++)
			{
				this.guiResourceDeposits.Add(new GuiResourceDeposit(this.ColonizedPlanet.ColonizedResourceDeposits[i]));
			}
		}
		this.ResourceDepositItemsTable.ReserveChildren(this.guiResourceDeposits.Count, this.PlanetCardDepositItemPrefab, "PlanetCardDepositItem");
		this.ResourceDepositItemsTable.RefreshChildrenIList<GuiResourceDeposit>(this.guiResourceDeposits, new AgeTransform.RefreshTableItem<GuiResourceDeposit>(this.RefreshResourceDepositItem));
		this.ResourceDepositItemsTable.ArrangeChildren(false);
	}

	private void RefreshResourceDepositItem(AgeTransform tableItem, GuiResourceDeposit guiResourceDeposit, int index)
	{
		ResourceDepositItem component = tableItem.GetComponent<ResourceDepositItem>();
		if (component != null)
		{
			component.Refresh(guiResourceDeposit);
		}
	}

	/// <summary>
	/// Unbinds old rows before reserving, so rows left over from a planet with more anomalies do
	/// not keep their previous bindings.
	/// </summary>
	private void RefreshAnomalies()
	{
		foreach (PlanetAnomalyItem planetAnomalyItem in this.AnomalyItemsTable.GetChildren<PlanetAnomalyItem>(true))
		{
			planetAnomalyItem.Unbind();
		}
		this.AnomalyItemsTable.ReserveChildren(this.Planet.Anomalies.Count, this.PlanetCardAnomalyItemPrefab, "PlanetCardAnomalyItem");
		this.AnomalyItemsTable.RefreshChildrenIList<Anomaly>(this.Planet.Anomalies, new AgeTransform.RefreshTableItem<Anomaly>(this.RefreshAnomalyItem));
		this.AnomalyItemsTable.ArrangeChildren(false);
	}

	private void RefreshAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		PlanetAnomalyItem component = tableItem.GetComponent<PlanetAnomalyItem>();
		if (component != null)
		{
			component.Bind(anomaly.AnomalyDefinition, this.Planet, this.anomalyReductionDefinitionDatabase, this.failureInfos, null);
		}
	}

	/// <summary>
	/// Lists only the curiosities still remaining for the player's empire, after unbinding the rows
	/// from the last refresh.
	/// </summary>
	private void RefreshCuriosities()
	{
		foreach (PlanetCuriosityItem planetCuriosityItem in this.CuriosityItemsTable.GetChildren<PlanetCuriosityItem>(true))
		{
			planetCuriosityItem.Unbind();
		}
		ReadOnlyCollection<Curiosity> remainingCuriosities = this.guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);
		this.CuriosityItemsTable.ReserveChildren(remainingCuriosities.Count, this.PlanetCardCuriosityItemPrefab, "PlanetCardCuriosityItem");
		this.CuriosityItemsTable.RefreshChildrenIList<Curiosity>(remainingCuriosities, new AgeTransform.RefreshTableItem<Curiosity>(this.RefreshCuriosityItem));
		this.CuriosityItemsTable.ArrangeChildren(false);
	}

	private void RefreshCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
	{
		PlanetCuriosityItem component = tableItem.GetComponent<PlanetCuriosityItem>();
		if (component != null)
		{
			// The curiosity row is bound with this card's game object and the player's system at
			// this planet, so its interactions act through that system.
			component.Bind(planetCuriosity, base.gameObject, PlanetCuriosityItem.CuriosityInteraction.System, this.playerColonizedStarSystem, true, null);
			component.Refresh();
		}
	}

	/// <summary>
	/// Shown only on the player's own colonized planet inside a system in the Colony state. It is
	/// enabled when the industry agency offers any constructible in the planet improvement
	/// category, checked with the Discard flag; otherwise it stays visible but disabled with a
	/// failure tooltip.
	/// </summary>
	private void RefreshBuildInfrastructureButton()
	{
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony || !this.Planet.IsColonized || this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
		{
			this.BuildInfrastructureButton.Visible = false;
			return;
		}
		this.BuildInfrastructureButton.Visible = true;
		IEnumerable<IConstructible> availableConstructibles = this.playerDepartmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, new StaticString[]
		{
			PlanetImprovementDefinition.ReadOnlyCategory
		}, new string[]
		{
			ConstructionFlags.Discard
		});
		if (availableConstructibles.Any<IConstructible>())
		{
			this.BuildInfrastructureButton.Enable = true;
			this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = "%PlanetBuildInfrastructureButtonDescription";
			return;
		}
		this.BuildInfrastructureButton.Enable = false;
		this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%PlanetBuildInfrastructureButtonDescription"), FailureFlags.NoRelevantConstruction, null, null, null);
	}

	/// <summary>
	/// Same gating as the infrastructure button, plus the planet needs at least one anomaly and
	/// HasAnyReduceableAnomaly must be true; availability is checked against the anomaly reduction
	/// category.
	/// </summary>
	private void RefreshReduceAnomalyButton()
	{
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony || !this.Planet.IsColonized || this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire || this.Planet.Anomalies.Count == 0 || !this.Planet.HasAnyReduceableAnomaly())
		{
			this.ReduceAnomalyButton.Visible = false;
			return;
		}
		this.ReduceAnomalyButton.Visible = true;
		IEnumerable<IConstructible> availableConstructibles = this.playerDepartmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, new StaticString[]
		{
			AnomalyReductionDefinition.ReadOnlyCategory
		}, new string[]
		{
			ConstructionFlags.Discard
		});
		if (availableConstructibles.Any<IConstructible>())
		{
			this.ReduceAnomalyButton.Enable = true;
			this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = "%PlanetReduceAnomalyButtonDescription";
			return;
		}
		this.ReduceAnomalyButton.Visible = true;
		this.ReduceAnomalyButton.Enable = false;
		this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetReduceAnomalyButtonDescription", FailureFlags.NoReductionAvailable, null, null, null);
	}

	/// <summary>
	/// Also hidden until the player's industry agency reports terraformation unlocked; availability
	/// is checked against the terraformation category.
	/// </summary>
	private void RefreshTerraformButton()
	{
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony || !this.Planet.IsColonized || this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire || !this.playerDepartmentOfIndustry.TerraformationGameplayUnlocked)
		{
			this.TerraformButton.Visible = false;
			return;
		}
		this.TerraformButton.Visible = true;
		IEnumerable<IConstructible> availableConstructibles = this.playerDepartmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, new StaticString[]
		{
			PlanetTerraformationDefinition.ReadOnlyCategory
		}, new string[]
		{
			ConstructionFlags.Discard
		});
		if (availableConstructibles.Any<IConstructible>())
		{
			this.TerraformButton.Enable = true;
			this.TerraformButton.AgeTransform.AgeTooltip.Content = "%PlanetTerraformButtonDescription";
			return;
		}
		this.TerraformButton.Enable = false;
		this.TerraformButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetTerraformButtonDescription", FailureFlags.NoTerraformationAvailable, null, null, null);
	}

	private void RefreshPopulation()
	{
		this.PlanetCardPopulationEnumerator.RefreshNow();
	}

	/// <summary>
	/// With a colony, the FIDSI enumerator shows the colony's values; without one, only the score
	/// rows are updated, using the rows reserved in Bind.
	/// </summary>
	private void RefreshFidsi()
	{
		if (this.ColonizedPlanet != null)
		{
			this.FidsiScoreTable.Visible = false;
			this.FidsiEnumerator.AgeTransform.Visible = true;
			this.FidsiEnumerator.Refresh(this.ColonizedPlanet);
			this.FidsiEnumerator.FidsiGroup.ArrangeChildren(false);
			return;
		}
		this.FidsiScoreTable.RefreshChildrenIList<GuiSimulationProperty>(this.FidsiEnumerator.FidsiProperties, new AgeTransform.RefreshTableItem<GuiSimulationProperty>(this.RefreshScoreLine));
		this.FidsiScoreTable.ArrangeChildren(false);
	}

	/// <summary>
	/// Looks for a construction in the player's queue at the given location whose element name
	/// matches this planet's colonization constructible and whose context GUID is this planet. A
	/// missing queue or missing constructible counts as not queued.
	/// </summary>
	private bool IsQueuedForColonization(IGameEntity location)
	{
		DepartmentOfIndustry departmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
		ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(location);
		if (constructionQueue == null)
		{
			return false;
		}
		PlanetColonizationConstructibleElement colonizationConstructible = this.Planet.GetColonizationConstructible(Gui.PlayerEmpire, null);
		return colonizationConstructible != null && constructionQueue.Exists((Construction construction) => construction.ConstructibleElement.Name == colonizationConstructible.Name && construction.ConstructionContext.GUID == this.Planet.GUID);
	}

	/// <summary>
	/// Re-enables the card disabled by OnColonizeCb or OnExploreCuriosity once the ticket is
	/// raised, whatever its result.
	/// </summary>
	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		base.AgeTransform.Enable = true;
	}

	/// <summary>
	/// Needs the player's system at this planet and an expedition definition the empire qualifies
	/// for; either missing logs an error without posting. Holding Alt routes the ticket to
	/// OnHeadConstructionQueued instead of OnOrderComplete.
	/// </summary>
	private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
	{
		Curiosity curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;
		if (this.playerColonizedStarSystem == null)
		{
			Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
			return;
		}
		PlanetCuriosityExpeditionDefinition bestPlanetCuriosityExpeditionDefinition = curiosity.GetBestPlanetCuriosityExpeditionDefinition(Gui.PlayerEmpire);
		if (bestPlanetCuriosityExpeditionDefinition == null)
		{
			Gui.LogError("There is no PlanetCuriosityExpeditionDefinition that meets the prerequisites for {0}", new object[]
			{
				Gui.PlayerEmpire
			});
			return;
		}
		base.AgeTransform.Enable = false;
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Cyrotor.Unity.Game.Orders.Order order = new OrderQueuePlanetCuriosityExpedition(activePlayerController.Empire.Index, this.playerColonizedStarSystem, curiosity, bestPlanetCuriosityExpeditionDefinition);
		global::Ticket ticket;
		if (Input.IsAltKeyDown())
		{
			activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnHeadConstructionQueued));
			return;
		}
		activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
	}

	/// <summary>
	/// When the queued expedition was processed, posts a second order moving that construction to
	/// position 0 of the system's queue; the card is re-enabled whatever the result.
	/// </summary>
	private void OnHeadConstructionQueued(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result == PostOrderResponse.Processed)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderQueuePlanetCuriosityExpedition orderQueuePlanetCuriosityExpedition = args.Order as OrderQueuePlanetCuriosityExpedition;
			Cyrotor.Unity.Game.Orders.Order order = new OrderMoveConstruction(activePlayerController.Empire.Index, this.playerColonizedStarSystem.GUID, orderQueuePlanetCuriosityExpedition.ConstructionGameEntityGUID, 0);
			activePlayerController.PostOrder(order);
		}
		base.AgeTransform.Enable = true;
	}

	/// <summary>
	/// While a hint is active on the colonize button, a click opens the hint instead of posting an
	/// order.
	/// </summary>
	private void OnColonizeCb()
	{
		if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
		{
			Gui.ActivateHint(this.ColonizeButton.AgeTransform);
			return;
		}
		if (this.playerColonizedStarSystem == null)
		{
			Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
			return;
		}
		PlanetColonizationConstructibleElement colonizationConstructible = this.Planet.GetColonizationConstructible(Gui.PlayerEmpire, null);
		if (colonizationConstructible == null)
		{
			Gui.LogError("Cannot find the colonization constructible for planet type '{0}'", new object[]
			{
				this.Planet.Type
			});
			return;
		}
		// The card stays disabled until OnOrderComplete runs, which blocks a second colonization
		// order from repeated clicks.
		base.AgeTransform.Enable = false;
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Cyrotor.Unity.Game.Orders.Order order = new OrderQueuePlanetColonizationConstruction(Gui.PlayerEmpire.Index, this.playerColonizedStarSystem.GUID, colonizationConstructible.Name, this.Planet.GUID);
		global::Ticket ticket;
		activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
		Gui.PlaySound(888340630u);
	}

	/// <summary>
	/// The three action callbacks forward the click to the client object given to Bind, passing
	/// this card so the receiver can read Planet and ColonizedPlanet.
	/// </summary>
	private void OnBuildInfrastructureCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickBuildInfrastructure", this);
	}

	private void OnReduceAnomalyCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickReduceAnomaly", this);
	}

	private void OnTerraformCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickTerraform", this);
	}

	private void Planet_Refreshed(object sender)
	{
		this.Refresh();
	}

	private void ColonizedPlanet_Refreshed(object sender)
	{
		this.Refresh();
	}

	/// <summary>
	/// Reassigns ColonizedPlanet before refreshing so the Refreshed subscription moves to the new
	/// colony and the refresh reads it.
	/// </summary>
	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		this.ColonizedPlanet = this.Planet.ColonizedPlanet;
		this.Refresh();
	}

	/// <summary>
	/// Refreshes only on entering the finished-and-locked or main turn states, which also updates
	/// the ready-state checks on the buttons and tables.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Refresh();
		}
	}
}
