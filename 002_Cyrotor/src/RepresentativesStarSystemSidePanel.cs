/*
 * Shows a colonized star system's council as a table of representative counts per politics, a row
 * of support gauges for each non-neutral politics, and a button that opens the political overview.
 * Load caches the non-neutral politics list that sets how many gauges there are and how wide. Bind
 * fetches the council, subscribes to the system's Refreshed event, which only sets Dirty, and
 * builds a GuiPoliticalAssembly for the system. Refresh fills the table, updates the button and
 * resizes the breakdown area from the grid image. It then refreshes the assembly with support
 * sorting and draws one gauge per cached politics. The button state is set either through the
 * tutorial disabler's callback or directly.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Collections.ObjectModel;

public class RepresentativesStarSystemSidePanel : SidePanel
{
	#region Fields
	public AgeTransform NoRepresentativesGroup;

	public AgeTransform RepresentativeItemsTable;

	public AgeTransform OpenPoliticalOverviewButton;

	public GuiTutorialDisablerTarget OpenPoliticalOverviewButtonDisabler;

	public Transform RepresentativeItemPrefab;

	public AgeTransform PoliticalSensitivityBreakdown;

	public AgeTransform PoliticsGaugesContainer;

	public AgePrimitiveImage PoliticsGaugesGrid;

	public Transform PoliticsSensitivityGaugePrefab;

	private ColonizedStarSystem privateColonizedStarSystem;

	/// <summary>
	/// Rebuilt whenever the bound star system changes, and null while no system is bound.
	/// </summary>
	private PoliticalAssemblyPanel.GuiPoliticalAssembly guiPoliticalAssembly;

	private List<GuiPolitics> guiPolitics;
	#endregion Fields

	#region Properties

	public Council Council { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return privateColonizedStarSystem;
		}
		private set
		{
			// The old system is unsubscribed before the swap, so only the current system can mark
			// the panel dirty.
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
				guiPoliticalAssembly = null;
			}
			privateColonizedStarSystem = value;
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
				guiPoliticalAssembly = new PoliticalAssemblyPanel.GuiPoliticalAssembly(privateColonizedStarSystem);
			}
		}
	}
	#endregion Properties

	#region Methods
	public override void Load()
	{
		base.Load();

		guiPolitics = new List<GuiPolitics>();
		ReadOnlyCollection<GuiPolitics> allGuiPolitics = Gui.GuiWrapperProviderService.GuiPolitics;

		foreach (GuiPolitics guiPolitic in allGuiPolitics)
		{
			if (!guiPolitic.PoliticsDefinition.IsNeutral)
			{
				guiPolitics.Add(guiPolitic);
			}
		}

		PoliticsGaugesContainer.StrictVisibility = true;
	}

	public override void Unload()
	{
		guiPolitics = null;

		base.Unload();
	}

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		Gui.AssertNotNull(colonizedStarSystem);
		// The council is read before the system property is set, so both describe the same system
		// once Bind returns.
		Council = colonizedStarSystem.GetCouncil();
		ColonizedStarSystem = colonizedStarSystem;

		if (OpenPoliticalOverviewButtonDisabler != null)
		{
			// The callback is attached only while the disabler is uninitialized, and Register runs
			// only if it is not yet registered. Repeated Bind calls therefore register it only
			// once.
			if (!OpenPoliticalOverviewButtonDisabler.Initialized)
			{
				OpenPoliticalOverviewButtonDisabler.OnRefresh = OpenPoliticalOverviewButtonDisabler_OnRefresh;
			}
			if (!OpenPoliticalOverviewButtonDisabler.IsRegistered)
			{
				OpenPoliticalOverviewButtonDisabler.Register();
			}
		}
	}

	public void Unbind()
	{
		Council = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Without a council, Refresh logs a warning and leaves the previous display unchanged.
		if (Council == null)
		{
			Gui.LogWarning("Trying to refresh RepresentativesStarSystemSidePanel without any Council");
			return;
		}
		Dictionary<StaticString, int> representativeCountByPolitics = Council.GetRepresentativeCountByPolitics();
		if (representativeCountByPolitics == null || representativeCountByPolitics.Count == 0)
		{
			NoRepresentativesGroup.Visible = true;
			RepresentativeItemsTable.Visible = false;
		}
		else
		{
			NoRepresentativesGroup.Visible = false;
			RepresentativeItemsTable.Visible = true;
			RepresentativeItemsTable.ReserveChildren(representativeCountByPolitics.Count, RepresentativeItemPrefab, "RepresentativeItem");
			RepresentativeItemsTable.RefreshChildrenIDictionary(representativeCountByPolitics, RefreshRepresentativeItem);
		}
		// With a disabler, its Refresh calls back into
		// OpenPoliticalOverviewButtonDisabler_OnRefresh, which fetches the counts again. Without
		// one, the counts already fetched here are used.
		if (OpenPoliticalOverviewButtonDisabler != null)
		{
			OpenPoliticalOverviewButtonDisabler.Refresh();
		}
		else
		{
			RefreshPoliticalOverviewButton(representativeCountByPolitics);
		}

		// Height comes from the grid image's pixel height scaled by the upscale factor relative to
		// 1.5. A 120-pixel image gives 120 at factor 1.5 and 240 at factor 3.
		PoliticalSensitivityBreakdown.Height = Mathf.Round(PoliticsGaugesGrid.Image.height * (AgeUtils.CurrentUpscaleFactor() / 1.5f));
		RefreshPoliticsGauges();
	}

	private void RefreshPoliticalOverviewButton(Dictionary<StaticString, int> representativeCountByPolitics)
	{
		// Empty population is checked first, so its message wins even when the system also has no
		// representatives.
		if (ColonizedStarSystem.PopulationCount == 0)
		{
			OpenPoliticalOverviewButton.Enable = false;
			OpenPoliticalOverviewButton.AgeTooltip.Content = Gui.FormatFailure(
				"%StarSystemSideOpenPopulationPanelDescription", FailureFlags.NoPopulationOnSystem, null, null, null);
		}
		else if (representativeCountByPolitics == null || representativeCountByPolitics.Count == 0)
		{
			OpenPoliticalOverviewButton.Enable = false;
			OpenPoliticalOverviewButton.AgeTooltip.Content = Gui.FormatFailure(
				"%StarSystemSideOpenPopulationPanelDescription", FailureFlags.NoRepresentativesOnSystem, null, null, null);
		}
		else
		{
			OpenPoliticalOverviewButton.Enable = true;
			OpenPoliticalOverviewButton.AgeTooltip.Content = Gui.Localize("%StarSystemSideOpenPopulationPanelDescription");
		}
	}

	private void RefreshRepresentativeItem(AgeTransform tableItem, KeyValuePair<StaticString, int> reference, int index)
	{
		SystemRepresentativeItem component = tableItem.GetComponent<SystemRepresentativeItem>();
		Gui.AssertNotNull(component);
		// Each row's tooltip is anchored to the whole table rather than to the row.
		tableItem.AgeTooltip.Anchor = RepresentativeItemsTable;
		component.Refresh(reference.Key, reference.Value, AgeTransform);
	}

	private void RefreshPoliticsGauges()
	{
		// The assembly must be refreshed before SupportByPolitics is read in the per-gauge
		// callback.
		guiPoliticalAssembly.Refresh(PoliticalAssemblyPanel.GuiPoliticalAssembly.SortingMethod.Support);

		PoliticsGaugesContainer.ReserveChildren(guiPolitics.Count, PoliticsSensitivityGaugePrefab, "RepresentativeItem");
		PoliticsGaugesContainer.RefreshChildrenIList(guiPolitics, RefreshPoliticsSensitivityGauge);
	}

	private void RefreshPoliticsSensitivityGauge(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
	{
		float supportPercentage;
		PoliticsSensitivityGauge gauge;

		supportPercentage = 0;

		gauge = tableItem.GetComponent<PoliticsSensitivityGauge>();
		// Every gauge starts dimmed at 0.2. It is raised to 0.6 only when its politics appears in
		// the assembly's support list.
		gauge.Gauge.AgeTransform.Alpha = 0.2f;
		gauge.Icon.AgeTransform.Alpha = 0.2f;

		gauge.Gauge.AgeTransform.Height = tableItem.Height - tableItem.PixelMarginBottom;

		// Politics are matched by Name. If none matches, support stays 0, so the gauge is empty
		// and dim.
		foreach (KeyValuePair<GuiPolitics, float> item in guiPoliticalAssembly.SupportByPolitics)
		{
			if (item.Key.Name == guiPolitics.Name)
			{
				supportPercentage = item.Value;
				gauge.Gauge.AgeTransform.Alpha = 0.6f;
				gauge.Icon.AgeTransform.Alpha = 0.6f;
			}
		}

		gauge.Gauge.TintColor = guiPolitics.Color;

		gauge.AgeTransform.Height = this.PoliticsGaugesContainer.Height;
		
		// Each gauge takes an equal horizontal slice. With 4 politics, the item at index 1 spans
		// PercentLeft 25 to PercentRight 50.
		float pPoliticsGaugesGridWidthInPourcent = 1.0f / this.guiPolitics.Count;

		tableItem.PercentLeft = 100.0f * pPoliticsGaugesGridWidthInPourcent * index;
		tableItem.PercentRight = 100.0f * pPoliticsGaugesGridWidthInPourcent * (index+1);
		
		// Support is treated as a 0 to 1 fraction. A value of 0.3 clips the top 70%, leaving a 30%
		// bar.
		gauge.Clipper.PercentTop = 100f * (1 - supportPercentage);
		gauge.Icon.Image = guiPolitics.GetImage(Gui.ImageSize.Small);
		gauge.Icon.TintColor = guiPolitics.Color;
	}

	private void OnOpenPopulationPanelCb(GameObject obj = null)
	{
		// Opens the population window bound to the current system, if that window can be obtained.
		StarSystemPopulationModalWindow starSystemPopulationModalWindow = Gui.GuiService.GetWindow<StarSystemPopulationModalWindow>(true);
		if (starSystemPopulationModalWindow != null)
		{
			starSystemPopulationModalWindow.Bind(ColonizedStarSystem);
			Gui.GuiService.ShowWindow<StarSystemPopulationModalWindow>(false);
		}
	}
	#endregion Methods

	#region Events
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		Dirty = true;
	}

	private void OpenPoliticalOverviewButtonDisabler_OnRefresh(out AgeTransform button, out AgeTooltip tooltip)
	{
		// Hands the disabler the button and tooltip, then sets their state from a fresh
		// representative count. A null council yields null counts.
		button = OpenPoliticalOverviewButton;
		tooltip = OpenPoliticalOverviewButton.AgeTooltip;
		RefreshPoliticalOverviewButton(Council != null ? Council.GetRepresentativeCountByPolitics() : null);
	}

	private void OnApplyHighDefinition(float scale)
	{
		Dirty = true;
	}
	#endregion
}
