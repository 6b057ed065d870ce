/*
 * Shows the inspected empire's assimilation status. It looks for the largest non-major population
 * the interior department can assimilate and shows either a "not ready" label with count against
 * threshold, or a ready icon with a tooltip. Bind must come before Refresh, because Refresh reads
 * the empire and the department set there. The empire's Refreshed event only marks the panel
 * dirty.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GeneManagementShortcutPanel : GuiPanel
{
	public AgePrimitiveLabel AssimilationStatusLabel;

	public AgePrimitiveImage ReadyIcon;

	private DepartmentOfTheInterior departmentOfTheInterior;

	public Empire InspectedEmpire { get; private set; }

	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
        this.InspectedEmpire.Refreshed += this.InspectedEmpire_Refreshed;
		this.departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
	}

	public void Unbind()
	{
		this.departmentOfTheInterior = null;
        // Unbind expects a prior Bind. It reads InspectedEmpire before clearing it.
        this.InspectedEmpire.Refreshed -= this.InspectedEmpire_Refreshed;
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		int largestCount = 0;
		GuiPopulation guiPopulation = null;
		List<IGuiPopulation> guiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, false, null);
		// Only GuiPopulation entries that are not major and are assimilable compete. A strictly
		// greater count wins, so ties keep the first entry, and a count of 0 is never chosen.
		foreach (IGuiPopulation item in guiPopulations)
		{
			GuiPopulation itemPopulation = item as GuiPopulation;
			bool isGuiPopulation = itemPopulation != null;
			bool isMajor = isGuiPopulation && itemPopulation.Population.IsMajorPopulation;
			bool canAssimilate = this.departmentOfTheInterior.CanAssimilatePopulation(item.AffinityName);
			if (isGuiPopulation && !isMajor && canAssimilate)
			{
				int count = item.GetCount();
				if (count > largestCount)
				{
					largestCount = item.GetCount();
					guiPopulation = itemPopulation;
				}
			}
		}
		// Thresholds are rounded up away from zero. For example, 4.2 becomes 5.
		int assimilationThreshold = (int)this.departmentOfTheInterior.AssimilationPopulationThreshold.CeilAwayFromZero();
		int nextAssimilationThreshold = (int)this.departmentOfTheInterior.AssimilationPopulationNextThreshold.CeilAwayFromZero();
		this.ReadyIcon.Visible = false;
		this.AssimilationStatusLabel.Visible = true;
		// Three cases: no candidate shows a not-ready label with count 0. A candidate that has
		// enough population hides the label so the ready icon shows. Otherwise the label shows the
		// candidate's count against the threshold.
		if (guiPopulation == null)
		{
			this.AssimilationStatusLabel.Text = Gui.Localize("%AssimilationStatusAssimilationNotReadyTitle", string.Empty, 0, assimilationThreshold.ToString());
			this.AssimilationStatusLabel.AgeTransform.AgeTooltip.Content = "%AssimilationStatusNoCandidateDescription";
		}
		else if (this.departmentOfTheInterior.HasEnoughPopulationForAssimilation(guiPopulation.AffinityName))
		{
			this.ReadyIcon.AgeTransform.AgeTooltip.Content = Gui.Localize("%AssimilationStatusAssimilationReadyDescription", guiPopulation.GetFullTitle(true, false), nextAssimilationThreshold);
			this.AssimilationStatusLabel.Visible = false;
		}
		else
		{
			this.AssimilationStatusLabel.Text = Gui.Localize("%AssimilationStatusAssimilationNotReadyTitle", guiPopulation.SymbolString, guiPopulation.GetCount().ToString(), assimilationThreshold.ToString());
			this.AssimilationStatusLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%AssimilationStatusAssimilationNotReadyDescription", new object[4]
			{
				guiPopulation.GetFullTitle(true, false),
				guiPopulation.GetCount().ToString(),
				assimilationThreshold.ToString(),
				nextAssimilationThreshold.ToString()
			});
			this.AssimilationStatusLabel.AgeTransform.Alpha = 1f;
		}
		// Exactly one of the label and the ready icon ends up visible.
		this.ReadyIcon.Visible = !this.AssimilationStatusLabel.Visible;
	}

	private void OnPopulationButtonClicked(GameObject sender = null)
	{
        Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
	}

	private void InspectedEmpire_Refreshed(object sender)
	{
		base.Dirty = true;
	}
}
