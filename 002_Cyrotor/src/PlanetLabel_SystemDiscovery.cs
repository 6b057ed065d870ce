/*
 * Shows a short discovery summary for a planet, revealing each line with a typewriter effect and a
 * matching sound. Refresh fills the labels and tables in display order. Each label passes through
 * ConfigureModifier, which gives its typewriter a start delay and then advances a shared delay by
 * 0.2, so the lines start one after another. The score lines also take that delay by reference.
 * OnBeginShow then extends the delay to the end of the last label's typing, and the sound
 * coroutine waits that long between its start and stop sounds. Planet must be set before the panel
 * is shown, and it is cleared once hiding ends.
 */
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using AI;

public class PlanetLabel_SystemDiscovery : GuiPanel
{
    /// <summary>
    /// These names look up the extended GUI element and its start and stop sound definitions used
    /// by PlayTypeWriterSound.
    /// </summary>
    public static readonly StaticString TypeWriterElementName = new StaticString("SystemDiscovery_Typewriter");
    public static readonly StaticString TypeWriterStart = new StaticString("Start");
    public static readonly StaticString TypeWriterStop = new StaticString("Stop");

	public AgeTransform ContentTable;
	public AgePrimitiveLabel PlanetTitle;
	public AgePrimitiveLabel UniqueSubtitle;
	public AgePrimitiveLabel PlanetSizeAndType;
	public AgePrimitiveLabel PlanetStatus;
	public AgePrimitiveLabel HostilePresenceTitle;
	public AgeTransform PlanetAnomaliesTable;
	public Transform PlanetAnomalyItemPrefab;
	public AgeTransform PlanetCuriositiesTable;
	public Transform PlanetCuriosityItemPrefab;
	public Transform ResourceDepositPrefab;
	public AgeTransform ResourceDepositsGroup;
	public Transform FidsScoreLinePrefab;
	public AgeTransform FidsScoreTable;

	/// <summary>
	/// This holds the typing duration of the most recently configured label. OnBeginShow uses it to
	/// find when the whole reveal ends.
	/// </summary>
	private float lastDuration;
	private float delay;
	/// <summary>
	/// This is the gap between consecutive labels' start delays. The delay is later passed to
	/// WaitForSeconds, so it is in seconds.
	/// </summary>
	private float increment = 0.2f;
	private IColonizedStarSystemRepositoryService colonizedStarSystemService;
	private ColonizedStarSystem colonizedStarSystem;
	private List<GuiSimulationProperty> fidsiProperties = new List<GuiSimulationProperty>();
	private List<string> fidsiSymbols = new List<string>();

	public Planet Planet { get; set; }

	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

	public override void Load()
	{
		base.Load();

		// The properties are paired by index with the four symbols below in BindScoreLine.
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawFood));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawIndustry));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawDust));
		fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.Planet.PlanetRawScience));

		fidsiSymbols.Clear();
		fidsiSymbols.Add("[foodColored]");
		this.fidsiSymbols.Add("[industryColored]");
		this.fidsiSymbols.Add("[dustColored]");
		this.fidsiSymbols.Add("[scienceColored]");

		this.FidsiParametersGuiElement = Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement;
		Gui.AssertNotNull(this.FidsiParametersGuiElement);


		FidsScoreTable.StrictVisibility = true;
		FidsScoreTable.ReserveChildren(fidsiProperties.Count, this.FidsScoreLinePrefab, "Item");
		FidsScoreTable.RefreshChildrenIList(fidsiProperties, this.BindScoreLine);


		ContentTable.StrictVisibility = true;
		PlanetAnomaliesTable.StrictVisibility = true;
		ResourceDepositsGroup.StrictVisibility = true;
		PlanetCuriositiesTable.StrictVisibility = true;

	}

	public override void Unload()
	{
		// Clearing the lists keeps the next Load from appending duplicates. The cached pirate lair
		// is also dropped here, because Refresh only searches while it is null.
		fidsiSymbols.Clear();
		fidsiProperties.Clear();
		this.FidsiParametersGuiElement = null;
		this.colonizedStarSystem = null;
		if (this.colonizedStarSystemService != null)
		{
			this.colonizedStarSystemService = null;
		}
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.RefreshNow();
		// Worked example: say the last label configured in Refresh (HostilePresenceTitle) got
		// start delay d, with typing duration D. The shared delay is then d + 0.2, and adding D −
		// 0.2 gives d + D, which is when that label finishes typing.
		delay += (lastDuration - increment);
		AgeTransform.StartAllModifiers(true, true);
		// StartCoroutine runs the coroutine up to its first yield right away, so the wait uses the
		// delay just computed.
		StartCoroutine(PlayTypeWriterSound());
	}

	protected override void OnEndHide()
	{
		this.Planet = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.colonizedStarSystemService == null)
		{
			this.colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
		}
		Gui.AssertNotNull(this.colonizedStarSystemService);
		// The search runs only while no system is cached. The loop keeps the last PirateLair found
		// at the planet's node, and the result stays until Unload.
		if (this.colonizedStarSystemService != null && this.colonizedStarSystem == null)
		{
			foreach (ColonizedStarSystem systemAtNode in this.colonizedStarSystemService.GetValues(this.Planet.StarSystemNode.NodePosition))
			{
				if (systemAtNode is PirateLair && this.colonizedStarSystem != systemAtNode)
				{
					this.colonizedStarSystem = systemAtNode;
				}
			}
		}
		// The reset makes the reveal timing restart from zero on each refresh.
		delay = 0f;

		PlanetLabel.RefreshPlanetTitle(this.Planet, PlanetTitle);
		UniqueSubtitle.Visible = this.Planet.IsUnique;
		// The hostile presence line needs both a pirate-lair-holder planet and a PirateLair found
		// at its node.
		HostilePresenceTitle.Visible = (this.Planet.IsPirateLairHolder && this.colonizedStarSystem != null && (this.colonizedStarSystem is PirateLair));

		PlanetSizeAndType.Text = Gui.Localize("%PlaneSizeAndTypeFormat", Gui.Localize(Gui.GetTitle(this.Planet.Size)), Gui.Localize(Gui.GetTitle(this.Planet.Type)));
		PlanetLabel.RefreshPlanetStatus(this.Planet, PlanetStatus, null);

		// The call order sets the reveal order: each call takes the current delay and pushes it
		// 0.2 further.
		ConfigureModifier(PlanetTitle);
		ConfigureModifier(UniqueSubtitle);
		ConfigureModifier(PlanetSizeAndType);
		ConfigureModifier(PlanetStatus);

		RefreshPlanetAnomalies();
		RefreshResourceDeposits();
		RefreshPlanetCuriosities();
		RefreshFidsScores();

		ContentTable.ArrangeChildren(false);

		// This label is configured last, even when it is hidden. Its start delay and duration
		// therefore set the end time OnBeginShow computes.
		ConfigureModifier(HostilePresenceTitle);
		
	}

	private void RefreshPlanetCuriosities()
	{
		// A new GuiPlanet is built on each refresh to list the curiosities still remaining for the
		// player's empire.
		GuiPlanet guiPlanet = new GuiPlanet(Planet);

		var remainingCuriosities = guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);

		PlanetCuriositiesTable.Visible = remainingCuriosities.Count > 0;
		if (PlanetCuriositiesTable.Visible)
		{
			PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
			PlanetCuriositiesTable.RefreshChildrenIList(remainingCuriosities, RefreshPlanetCuriosityItem);
			PlanetCuriositiesTable.ArrangeChildren(false);
		}
	}
	
	private void RefreshPlanetAnomalies()
	{
		PlanetAnomaliesTable.Visible = this.Planet.Anomalies.Count > 0;
		if (PlanetAnomaliesTable.Visible)
		{
			PlanetAnomaliesTable.ReserveChildren(this.Planet.Anomalies.Count, PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
			PlanetAnomaliesTable.RefreshChildrenIList(this.Planet.Anomalies, RefreshPlanetAnomalyItem);
			PlanetAnomaliesTable.ArrangeChildren(false);
		}
	}

	private void RefreshResourceDeposits()
	{
		ResourceDepositsGroup.Visible = this.Planet.ResourceDeposits.Count > 0;
		if (ResourceDepositsGroup.Visible)
		{
			ResourceDepositsGroup.ReserveChildren(this.Planet.ResourceDeposits.Count, ResourceDepositPrefab, "ResourceDepositItem");
			ResourceDepositsGroup.RefreshChildrenIList(Planet.ResourceDeposits, RefreshResourceDepositItem);
			ResourceDepositsGroup.ArrangeChildren(false);
		}
	}

	private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		FidsScoreLine scoreLine = item.GetComponent<FidsScoreLine>();
		scoreLine.Bind(fidsiSymbols[index], FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name));
	}

	private void RefreshFidsScores()
	{
		for (int i = 0; i < fidsiProperties.Count; i++)
		{
			float value = this.Planet.SimulationObject.GetPropertyValue(fidsiProperties[i].Name);
			FidsScoreTable.Children[i].GetComponent<FidsScoreLine>().Refresh(value, FidsiParametersGuiElement.FidsThresholds, ref this.delay);
		}
		FidsScoreTable.ArrangeChildren();
	}

	private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
	{
		AgePrimitiveLabel label = tableItem.GetComponent<AgePrimitiveLabel>();
		GuiCuriosity guiElement = new GuiCuriosity(planetCuriosity);
		label.Text = Gui.Localize("%StarSystemDiscoveryCuriosityTitle", Gui.Localize(guiElement.Title));
		ConfigureModifier(label);
	}

	private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		AgePrimitiveLabel label = tableItem.GetComponent<AgePrimitiveLabel>();
		GuiAnomaly guiElement = Gui.GuiWrapperProviderService.GetGuiAnomaly(anomaly.AnomalyDefinition.Name);
		// The localized title is wrapped between a colour key built from the anomaly's colour and
		// the "#REVERT#" tag.
		label.Text = Gui.Localize("%StarSystemDiscoveryAnomalyTitle", AgeUtils.ColorToHexaKey(guiElement.Color) + Gui.Localize(guiElement.Title) + "#REVERT#");
		ConfigureModifier(label);
	}

	private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
	{
		AgePrimitiveLabel label = tableItem.GetComponent<AgePrimitiveLabel>();
		GuiResourceDeposit guiElement = new GuiResourceDeposit(resourceDeposit);
		// The category text comes from a key built as "%" + Category + "Title". For example, a
		// category X gives "%XTitle".
		label.Text = Gui.Localize("%StarSystemDiscoveryResourceDepositTitle", guiElement.SymbolString + Gui.Localize(guiElement.Title), Gui.Localize("%" + guiElement.Category + "Title"));
		ConfigureModifier(label);
	}

	private void ConfigureModifier(AgePrimitiveLabel label)
	{

		// The label is assumed to carry an AgeModifierTypewriter. The typewriter is set up from
		// the label's final text, so the text must be assigned before this call.
		AgeModifierTypewriter modifierTypeWriter = label.GetComponent<AgeModifierTypewriter>();
		modifierTypeWriter.SetupModifier(label.Text, 0, 50f);
		// The label's start delay is the running delay before the increment. For example, the
		// first four labels get 0, 0.2, 0.4 and 0.6.
		lastDuration = modifierTypeWriter.Duration;
		modifierTypeWriter.StartDelay = delay;
		this.delay += increment;
	}

	private IEnumerator PlayTypeWriterSound()
	{
        var guiElement = Gui.GetExtendedGuiElement(PlanetLabel_SystemDiscovery.TypeWriterElementName);
        Gui.PlaySoundTag(Gui.GetSoundDefinition(guiElement, PlanetLabel_SystemDiscovery.TypeWriterStart));
		// This waits the full reveal time computed in OnBeginShow before stopping the sound.
		yield return new WaitForSeconds(delay);
        Gui.PlaySoundTag(Gui.GetSoundDefinition(guiElement, PlanetLabel_SystemDiscovery.TypeWriterStop));
	}
}
