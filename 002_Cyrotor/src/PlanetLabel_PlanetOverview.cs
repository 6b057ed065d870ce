/*
 * Builds the full planet overview panel for the bound planet. The panel shows title, status, size
 * and type, gameplay types, resource deposits, anomalies, curiosities, depletion, lore for unique
 * planets, and one score line per raw yield. Load fills the yield property and symbol lists and
 * creates the score lines once. Refresh then rebuilds every section and re-lays out the info
 * group, but only while the panel is shown or showing. Table items are reused across refreshes, so
 * anomaly and curiosity items are unbound before they are rebound, and again when the planet is
 * unbound.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor;
using System.Linq;

public class PlanetLabel_PlanetOverview : PlanetLabel
{
	public AgeTransform InfoGroup;
	public AgeTransform ContentTable;
	public AgePrimitiveLabel PlanetTitle;
	public AgePrimitiveLabel UniquePlanet;
	public AgePrimitiveLabel PlanetStatus;
	public AgePrimitiveLabel PlanetType;
	public AgePrimitiveLabel PlanetSize;


	public AgeTransform PlanetGameplayTypeTable;
	public Transform PlanetGameplayTypePrefab;

	public AgeTransform PlanetAnomaliesTable;
	public Transform PlanetAnomalyItemPrefab;
	public AgeTransform PlanetCuriositiesTable;
	public Transform PlanetCuriosityItemPrefab;
	public Transform ResourceDepositPrefab;
	public AgeTransform ResourceDepositsGroup;
	public AgeTransform DepletionLine;
	public AgePrimitiveLabel DepletionLabel;
	public AgeTooltip DepletionTooltip;

	public Transform FidsScoreLinePrefab;
	public AgeTransform FidsScoreTable;

	public AgeTransform LoreGroup;

	public AgePrimitiveLabel LoreLabel;

	private List<GuiSimulationProperty> fidsiProperties = new List<GuiSimulationProperty>();
	private List<string> fidsiSymbols = new List<string>();
	private List<StaticString> planetGameplayTypeNames = new List<StaticString>();


	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

	public override void Load()
	{
		base.Load();

		// The order here is food, industry, dust, science. It must match fidsiSymbols, because
		// BindScoreLine pairs the two lists by index.
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawFood));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawIndustry));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawDust));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawScience));

		// Load adds to fidsiProperties without clearing it, so Unload's clear is what keeps the
		// list at four entries after a reload.
		fidsiSymbols.Clear();
		fidsiSymbols.Add("[foodColored]");
		fidsiSymbols.Add("[industryColored]");
		fidsiSymbols.Add("[dustColored]");
		fidsiSymbols.Add("[scienceColored]");
		fidsiSymbols.Add("[prestigeColored]");

		ContentTable.StrictVisibility = true;
		PlanetAnomaliesTable.StrictVisibility = true;
		ResourceDepositsGroup.StrictVisibility = true;
		PlanetCuriositiesTable.StrictVisibility = true;
		FidsScoreTable.StrictVisibility = true;

		this.FidsiParametersGuiElement = Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement;
		Gui.AssertNotNull(this.FidsiParametersGuiElement);

		FidsScoreTable.StrictVisibility = true;
		// Score lines are created once, one per property. RefreshFidsScores later reads
		// Children[i] by the same index, so the child count must stay equal to
		// fidsiProperties.Count.
		FidsScoreTable.ReserveChildren(fidsiProperties.Count, this.FidsScoreLinePrefab, "Item");
		FidsScoreTable.RefreshChildrenIList(fidsiProperties, this.BindScoreLine);
	}

	public override void Unload()
	{
		this.FidsiParametersGuiElement = null;
		fidsiSymbols.Clear();
		// Clearing both lists lets the next Load rebuild them from empty instead of appending
		// duplicates.
		fidsiProperties.Clear();
		base.Unload();
	}

	public override void BindPlanet(Planet planet, float planetRadiusFactor)
	{
		base.BindPlanet(planet, planetRadiusFactor);
		// The tooltip frame target is set to null after the base bind.
		this.PlanetTooltipFrame.Target = null;
	}

	public override void UnbindPlanet()
	{
		this.PlanetTooltipFrame.ReleaseData();
		// Every child is assumed to carry a PlanetAnomalyItem or PlanetCuriosityItem component.
		// The items are unbound before the base unbind runs.
		for (int i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
		{
			PlanetAnomalyItem anomalyItem = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
			anomalyItem.Unbind();
		}
		for (int j = 0; j < this.PlanetCuriositiesTable.Children.Count; j++)
		{
			PlanetCuriosityItem curiosityItem = this.PlanetCuriositiesTable.Children[j].GetComponent<PlanetCuriosityItem>();
			curiosityItem.Unbind();
		}
		base.UnbindPlanet();
	}

	/// <summary>
	/// This empty override means the label's position and size are not updated from the camera
	/// here.
	/// </summary>
	public override void RefreshPositionAndSize(Camera camera)
	{
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Refresh does nothing unless Shown or Showing is set, so this refresh comes after the
		// base show step.
		this.RefreshNow();
		InfoGroup.StartAllModifiers(true);
	}

	protected override void OnEndHide()
	{
		InfoGroup.StartAllModifiers(false);
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// While hidden, no section is rebuilt.
		if (!base.Shown && !base.Showing)
		{
			return;
		}


		RefreshPlanetBasicInfo();

		RefreshPlanetGameplayTypes();

		RefreshResources();

		RefreshPlanetAnomalies();

		RefreshPlanetCuriosities();

		RefreshPlanetDepletion();

		RefreshLore();

		RefreshFidsScores();

		// The order matters. The inner table is arranged first, then the info group. The group is
		// then sized to its last visible child before it is centred, so centring uses the new
		// height.
		ContentTable.ArrangeChildren(false);
		InfoGroup.ArrangeChildren(false);
		InfoGroup.FitToLastVisibleChildVertically();
		InfoGroup.CenterOnParentVertically();
	}

	private void RefreshLore()
	{
		LoreGroup.Visible = Planet.IsUnique;
		if (Planet.IsUnique)
		{
			LoreLabel.Text = Gui.GetLocalizedDescription(Planet.UniquePlanetName);
		}
	}

	private void RefreshPlanetAnomalies()
	{

		// Items are unbound first so that a reused item keeps no binding from a previous planet.
		// With zero anomalies the table is hidden and its children stay unbound.
		for (int i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
		{
			PlanetAnomalyItem component = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
			component.Unbind();
		}

		PlanetAnomaliesTable.Visible = this.Planet.Anomalies.Count > 0;
		if (PlanetAnomaliesTable.Visible)
		{
			PlanetAnomaliesTable.ReserveChildren(this.Planet.Anomalies.Count, PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
			PlanetAnomaliesTable.RefreshChildrenIList(this.Planet.Anomalies, RefreshPlanetAnomalyItem);
			PlanetAnomaliesTable.ArrangeChildren(false);
		}
	}

	private void RefreshResources()
	{
		// Unlike the other tables, this group gets no visibility toggle here.
		ResourceDepositsGroup.ReserveChildren(this.Planet.ResourceDeposits.Count, ResourceDepositPrefab, "ResourceDepositItem");
		ResourceDepositsGroup.RefreshChildrenIList(this.Planet.ResourceDeposits, RefreshResourceDepositItem);
		ResourceDepositsGroup.ArrangeChildren(false);
	}

	private void RefreshPlanetBasicInfo()
	{

		PlanetLabel.RefreshPlanetTitle(this.Planet, PlanetTitle);
		UniquePlanet.Visible = this.Planet.IsUnique;
		PlanetLabel.RefreshPlanetStatus(this.Planet, PlanetStatus, null);


		GuiElement element;
		// Size and type each resolve to a GUI element. Its Title fills the label and its
		// Description fills the tooltip.
		element = Gui.GetGuiElement(this.Planet.Size);
		PlanetSize.Text =  element.Title;
		PlanetSize.AgeTransform.AgeTooltip.Content = element.Description;

		element = Gui.GetGuiElement(this.Planet.Type);
		PlanetType.Text = element.Title;
		PlanetType.AgeTransform.AgeTooltip.Content = element.Description;

	}

	private void RefreshPlanetCuriosities()
	{
		// Children are included even when hidden, so items from an earlier, longer curiosity list
		// are unbound too.
		foreach (PlanetCuriosityItem planetCuriosityItem in PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
		{
			planetCuriosityItem.Unbind();
		}


		System.Collections.ObjectModel.ReadOnlyCollection<Curiosity> remainingCuriosities = guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);

		PlanetCuriositiesTable.Visible = remainingCuriosities.Count > 0;
		if (PlanetCuriositiesTable.Visible)
		{
			PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, this.PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
			PlanetCuriositiesTable.RefreshChildrenIList(remainingCuriosities, this.RefreshPlanetCuriosityItem);
			PlanetCuriositiesTable.ArrangeChildren(false);
		}

	}

	private void RefreshPlanetGameplayTypes()
	{
		planetGameplayTypeNames.Clear();
		// The list is cleared before the fill, so only this planet's gameplay type names remain.
		// An empty result hides the table.
		Planet.FillDescriptorNameListFromType("PlanetGameplayType", ref planetGameplayTypeNames);

		PlanetGameplayTypeTable.Visible = planetGameplayTypeNames.Count > 0;
		if (PlanetGameplayTypeTable.Visible)
		{
			PlanetGameplayTypeTable.ReserveChildren(this.planetGameplayTypeNames.Count, this.PlanetGameplayTypePrefab, "PlanetGameplayType");
			PlanetGameplayTypeTable.RefreshChildrenIList(planetGameplayTypeNames, this.RefreshPlanetGameplayTypeItem);
			PlanetGameplayTypeTable.ArrangeChildren(false);
		}
	}

	private void RefreshPlanetDepletion()
	{

		if (Planet.IsPartiallyOrFullyDepleted())
		{
			DepletionLine.Visible = true;
			// The element key is built by appending the depletion state to "PlanetDepletionState".
			GuiElement depletionStateElement = Gui.GetGuiElement("PlanetDepletionState" + Planet.GetDepletionState());

			if (Planet.IsDepletionInProgress())
			{
				int depletionRemainingTurns = Planet.GetDepletionRemainingTurns();
				float depletionPoints = Planet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionPoints).Value;
				float depletionMax = Planet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionMax).Value;
				// Remaining turns are capped in the text. 12 turns shows "12", while 1200 turns
				// (or anything from 999 up) shows "999+". The "OnGoing" variants of the title and
				// description keys are used only while depletion is in progress. The tooltip also
				// receives the current and maximum depletion points.
				DepletionLabel.Text = Gui.Localize(depletionStateElement.Title + "OnGoing", (depletionRemainingTurns >= 999) ? "999+" : depletionRemainingTurns.ToString());
				DepletionTooltip.Content = Gui.Localize(depletionStateElement.Description + "OnGoing",
				                                        (depletionRemainingTurns >= 999) ? "999+" : depletionRemainingTurns.ToString(),
				                                        depletionPoints,
				                                        depletionMax);
			}
			else
			{
				// Depletion is not in progress here, so the plain state title and description are
				// shown.
				DepletionLabel.Text = depletionStateElement.Title;
				this.DepletionTooltip.Content = depletionStateElement.Description;
			}
		}
		else
		{
			DepletionLine.Visible = false;
		}
	}

	private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
	{
		PlanetGameplayTypeItem planetGameplayTypeItem = tableItem.GetComponent<PlanetGameplayTypeItem>();
		if (planetGameplayTypeItem != null)
		{
			planetGameplayTypeItem.Bind(planetGameplayTypeName);
		}
	}

	private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		PlanetAnomalyItem planetAnomalyItem = tableItem.GetComponent<PlanetAnomalyItem>();
		if (planetAnomalyItem != null)
		{
			// Each bind receives a fresh, empty failure list.
			planetAnomalyItem.Bind(anomaly.AnomalyDefinition, this.Planet, Databases.GetDatabase<AnomalyReductionDefinition>(false), new List<FailureInfo>());
		}
	}

	private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
	{
		PlanetCuriosityItem planetCuriosityItem = tableItem.GetComponent<PlanetCuriosityItem>();
		if (planetCuriosityItem != null)
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem colonizedStarSystem = null;

			// The curiosity item is bound only when the player's empire has a colonized star
			// system at this planet's node. Otherwise the item stays unbound, as
			// RefreshPlanetCuriosities left it.
			if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition, out colonizedStarSystem))
			{
				planetCuriosityItem.Bind(planetCuriosity, this.Client, PlanetCuriosityItem.CuriosityInteraction.System, colonizedStarSystem, false, null);
				planetCuriosityItem.Refresh();
			}
		}
	}

	private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
	{
		ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
		if (resourceDepositItem != null)
		{
			GuiResourceDeposit guiElement = new GuiResourceDeposit(resourceDeposit);
			resourceDepositItem.RefreshPlanetOverview(guiElement);
		}
	}

	private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		FidsScoreLine scoreLine = item.GetComponent<FidsScoreLine>();
		// The symbol is picked by list position, while the colour is looked up by the property
		// name.
		scoreLine.Bind(fidsiSymbols[index], FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name));
	}

	private void RefreshFidsScores()
	{
		// The delay starts at zero on each refresh and is passed by reference, so every score
		// line's Refresh reads and can advance the same running value.
		float delay = 0f;
		for (int i = 0; i < fidsiProperties.Count; i++)
		{
			float value = this.Planet.SimulationObject.GetPropertyValue(fidsiProperties[i].Name);
			// The planet's current value of each raw yield property goes to the matching score
			// line created in Load.
			FidsScoreTable.Children[i].GetComponent<FidsScoreLine>().Refresh(value, FidsiParametersGuiElement.FidsThresholds, ref delay);
		}
		FidsScoreTable.ArrangeChildren();
	}
}
