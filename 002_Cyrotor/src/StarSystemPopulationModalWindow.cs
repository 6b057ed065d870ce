/*
 * Shows the population and political support of one colonized star system. Load builds one toggle
 * for each non-neutral politics. Binding a system wraps it in a political assembly, subscribes to
 * its Refreshed event and gathers its nonzero populations in descending order of count. Each
 * refresh re-sorts the assembly by support, shows only the toggles whose politics appear in its
 * support table, and redraws the events panel. Choosing a politics rebinds the events panel to
 * that politics, the support table, the populations and the available politics. Hiding unbinds the
 * events panel and the system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#pragma warning disable 414, 618, 649

public class StarSystemPopulationModalWindow : GuiModalWindow
{
	public GuiRadioGroup PoliticsSelectionGroup;
	public Transform PoliticalImpactTogglePrefab;
	public PoliticalEventsPopulationPanel PoliticalEventsPanel;

	/// <summary>
	/// Backing field of ColonizedStarSystem, whose setter swaps the Refreshed subscription, the
	/// assembly wrapper and the population list together.
	/// </summary>
	private ColonizedStarSystem colonizedStarSystem;
	private List<GuiPolitics> guiPolitics;
	/// <summary>
	/// Support for each politics in the bound system; null while no system is bound.
	/// </summary>
	private PoliticalAssemblyPanel.GuiPoliticalAssembly guiPoliticalAssembly;
	private int highestPopulationCount;
	/// <summary>
	/// Populations with a count above zero, largest first, filled by SetPopulationDetails.
	/// </summary>
	private List<PopulationStarSystem> populations = new List<PopulationStarSystem>();

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.colonizedStarSystem;
		}
		private set
		{
			// The old system's populations are cleared and its handler detached before the new one
			// is stored, so the list never mixes two systems.
			if (this.colonizedStarSystem != null)
			{
				this.populations.Clear();
				this.colonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
				this.guiPoliticalAssembly = null;
			}
			this.colonizedStarSystem = value;
			if (this.colonizedStarSystem != null)
			{
				this.colonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
				this.guiPoliticalAssembly = new PoliticalAssemblyPanel.GuiPoliticalAssembly(this.colonizedStarSystem);
				// For an exploited system the populations are read from its Mothership, otherwise
				// from the system itself.
				ExploitedStarSystem exploitedStarSystem = this.colonizedStarSystem as ExploitedStarSystem;
				if (exploitedStarSystem != null)
				{
					this.SetPopulationDetails(exploitedStarSystem.Mothership.PopulationsByAffinity);
				}
				else
				{
					this.SetPopulationDetails(this.ColonizedStarSystem.PopulationsByAffinity);
				}
			}
		}
	}

	private Empire InspectedEmpire { get; set; }

	private DepartmentOfTheInterior DepartmentOfTheInterior { get; set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public void Unbind()
	{
		this.ColonizedStarSystem = null;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Neutral politics get no toggle. Toggle order matches this list's order, which is how
		// OnPoliticsSwitchCb maps an index back to a politics.
		this.guiPolitics = new List<GuiPolitics>();
		ReadOnlyCollection<GuiPolitics> allGuiPolitics = Gui.GuiWrapperProviderService.GuiPolitics;
		foreach (GuiPolitics politics in allGuiPolitics)
		{
			if (!politics.PoliticsDefinition.IsNeutral)
			{
				this.guiPolitics.Add(politics);
			}
		}
		this.PoliticsSelectionGroup.TogglesTable.ReserveChildren(this.guiPolitics.Count, this.PoliticalImpactTogglePrefab, "TogglePolitics");
		this.PoliticsSelectionGroup.TogglesTable.RefreshChildrenIList<GuiPolitics>(this.guiPolitics, this.BindPoliticalImpactToggle);
		this.PoliticsSelectionGroup.Load();
		this.PoliticalEventsPanel.Load();
	}

	protected override void Unload()
	{
		// Toggles are unbound before the panels unload and the list is dropped.
		this.PoliticsSelectionGroup.TogglesTable.RefreshChildrenIList<GuiPolitics>(this.guiPolitics, this.UnbindPoliticalImpactToggle);
		this.PoliticalEventsPanel.Unload();
		this.PoliticsSelectionGroup.Unload();
		this.guiPolitics = null;
		base.Unload();
	}

	protected override void OnGameReleasing()
	{
		this.UnbindInspectedEmpire();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// RefreshNow runs first so the assembly has been refreshed before AvailableGuiPolitics is
		// read. With no selection yet, the first available politics is selected.
		this.RefreshNow();
		if (this.PoliticalEventsPanel.SelectedGuiPolitics == null && this.guiPoliticalAssembly.AvailableGuiPolitics.Count > 0)
		{
			this.PoliticsSelectionGroup.CurrentSelection = 0;
			this.OnClickPolitics(this.guiPoliticalAssembly.AvailableGuiPolitics[0]);
		}
		this.PoliticalEventsPanel.Show();
	}

	/// <summary>
	/// Hiding also unbinds the system, which clears the populations and detaches the Refreshed
	/// handler.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.PoliticalEventsPanel.Hide();
		this.PoliticalEventsPanel.Unbind();
		this.Unbind();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.guiPoliticalAssembly.Refresh(PoliticalAssemblyPanel.GuiPoliticalAssembly.SortingMethod.Support);
		this.PoliticsSelectionGroup.TogglesTable.RefreshChildrenIList<GuiPolitics>(this.guiPolitics, this.RefreshPoliticalImpactToggle);
		this.PoliticalEventsPanel.RefreshNow();
	}

	/// <summary>
	/// Keeps only populations with a count above zero, tracks the highest count, and sorts in
	/// descending order. For counts 3, 7, 0 and 5 the list becomes 7, 5, 3 and
	/// highestPopulationCount is 7.
	/// </summary>
	private void SetPopulationDetails(Dictionary<StaticString, Population> populationsByAffinity)
	{
		int totalPopulationCount = 0;
		this.highestPopulationCount = 0;
		foreach (PopulationStarSystem population in populationsByAffinity.Values)
		{
			if (population.Count > 0)
			{
				this.populations.Add(population);
				totalPopulationCount += population.Count;
				if (population.Count > this.highestPopulationCount)
				{
					this.highestPopulationCount = population.Count;
				}
			}
		}
		if (totalPopulationCount > 0)
		{
			this.populations.Sort((PopulationStarSystem left, PopulationStarSystem right) => -1 * left.Count.CompareTo(right.Count));
		}
	}

	private void BindPoliticalImpactToggle(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
	{
		PoliticalImpactToggle toggle = tableItem.GetComponent<PoliticalImpactToggle>();
		toggle.Bind(guiPolitics);
	}

	private void UnbindPoliticalImpactToggle(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
	{
		PoliticalImpactToggle toggle = tableItem.GetComponent<PoliticalImpactToggle>();
		toggle.Unbind();
	}

	/// <summary>
	/// A toggle starts hidden and disabled. It is shown only if its politics matches an entry in
	/// the support table by Name, and marked selected when its name equals the events panel's
	/// selection.
	/// </summary>
	private void RefreshPoliticalImpactToggle(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
	{
		tableItem.Alpha = 0f;
		tableItem.Enable = false;
		foreach (KeyValuePair<GuiPolitics, float> support in this.guiPoliticalAssembly.SupportByPolitics)
		{
			if (support.Key.Name == guiPolitics.Name)
			{
				tableItem.Alpha = 1f;
				tableItem.Enable = true;
				PoliticalImpactToggle toggle = tableItem.GetComponent<PoliticalImpactToggle>();
				bool selected = false;
				if (this.PoliticalEventsPanel.SelectedGuiPolitics != null)
				{
					selected = this.PoliticalEventsPanel.SelectedGuiPolitics.Name == guiPolitics.Name;
				}
				toggle.Refresh(support.Value, selected);
			}
		}
	}

	private void BindInspectedEmpire(Empire empire)
	{
		Gui.AssertNotNull(empire);
		this.InspectedEmpire = empire;
		this.DepartmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
	}

	private void UnbindInspectedEmpire()
	{
		this.InspectedEmpire = null;
		this.DepartmentOfTheInterior = null;
	}

	/// <summary>
	/// The events panel is unbound first. It is rebound with the support table's own key that
	/// matches by Name. If no key matches, it stays unbound and the window is not marked dirty.
	/// </summary>
	private void OnClickPolitics(GuiPolitics guiPolitics)
	{
		this.PoliticalEventsPanel.Unbind();
		foreach (KeyValuePair<GuiPolitics, float> support in this.guiPoliticalAssembly.SupportByPolitics)
		{
			if (support.Key.Name == guiPolitics.Name)
			{
				this.PoliticalEventsPanel.Bind(support.Key, this.guiPoliticalAssembly.SupportByPolitics, this.populations.AsReadOnly(), this.guiPoliticalAssembly.AvailableGuiPolitics);
				this.Dirty = true;
				break;
			}
		}
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void OnPoliticsSwitchCb(int politics)
	{
		this.OnClickPolitics(this.guiPolitics[politics]);
	}
}
