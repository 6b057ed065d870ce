/*
 * Draws an empire's population census as a ring of arcs, one per population or merged group, each
 * with a label on the left or right side. Bind attaches to the empire's DepartmentOfTheInterior
 * and subscribes to its assimilation event, which marks the panel dirty. Refresh rebuilds the
 * population list, lays the arcs out through RefreshPopulationCensusArc and stacks each side's
 * labels. TryToMerge then folds the smallest populations into a GuiPopulationsGroup, and the
 * layout repeats until neither side has more than eight labels. Refresh dereferences the
 * department, so Bind with a non-null empire must come first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine.UI;

public class PopulationCensusPanel : GuiPanel
{
	public Transform PopulationCensusArcPrefab;

	public AgeTransform PopulationCensusArcsContainer;

	public AgePrimitiveLabel TotalCountLabel;

	public AgeControlButton PopulationDetailsButton;

	public AgeControlButton GeneManagementButton;

	public AgeTransform HighlightContainer;

	/// <summary>
	/// Populations as enumerated for the empire; ArrangePopulationsList reads its first entry.
	/// guiPopulations is the working copy that TryToMerge rewrites with groups.
	/// </summary>
	private List<IGuiPopulation> rawGuiPopulations = new List<IGuiPopulation>();
	private List<IGuiPopulationRelated> guiPopulations = new List<IGuiPopulationRelated>();
	/// <summary>
	/// Arcs sorted by label side during one layout pass. Both lists are cleared at the start of
	/// every pass because RefreshPopulationCensusArc only appends to them.
	/// </summary>
	private List<PopulationCensusArc> leftArcs = new List<PopulationCensusArc>();
	private List<PopulationCensusArc> rightArcs = new List<PopulationCensusArc>();

	private IGuiPopulationRelatedComparer populationComparer;
	private DepartmentOfTheInterior departmentOfTheInterior;
	/// <summary>
	/// Running start angle shared by the arcs of a layout. ArrangePopulationsList sets it, and it
	/// is passed by ref to each arc's Refresh.
	/// </summary>
	private float nextArcStartAngle;

	public Empire InspectedEmpire
	{ get; private set; }

	/// <summary>
	/// Setting this moves the PopulationAssimilated subscription. The handler is removed from the
	/// old department before the new one is stored, so assigning null in Unbind also unsubscribes.
	/// </summary>
	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.departmentOfTheInterior;
		}
		set
		{
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.PopulationAssimilated -= this.DepartmentOfTheInterior_OnPopulationAssimilated;
			}
			this.departmentOfTheInterior = value;
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.PopulationAssimilated += this.DepartmentOfTheInterior_OnPopulationAssimilated;
			}
		}
	}

	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
		if (this.InspectedEmpire != null)
		{
			this.DepartmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
			// Exactly one of the two buttons is shown: gene management for gene hunters,
			// population details otherwise.
			this.GeneManagementButton.Visible = this.DepartmentOfTheInterior.IsGeneHunter();
			this.PopulationDetailsButton.Visible = !this.GeneManagementButton.Visible;
			this.populationComparer = new IGuiPopulationRelatedComparer(this.InspectedEmpire, true);
		}
	}

	public void Unbind()
	{
		if (this.InspectedEmpire != null)
		{
			this.populationComparer = null;
			this.DepartmentOfTheInterior = null;
			this.InspectedEmpire = null;
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		int populationCount = this.DepartmentOfTheInterior.PopulationCount;
		this.TotalCountLabel.Text = populationCount.ToString();
		// ArrangePopulationsList divides by the population count, so that path is only reached for
		// a positive count.
		if (populationCount > 0)
		{
			this.RebuildListOfGuiPopulations();
			int mergePassCount = 0;
			// Each pass lays out the current list. If TryToMerge folded populations into a group
			// it returns true and the list is laid out again. The counter caps the loop at 1000
			// extra passes, and the assert below reports hitting it.
			do
			{
				this.leftArcs.Clear();
				this.rightArcs.Clear();
				this.guiPopulations.Sort(this.populationComparer);
				// Reserving one child per entry before the refresh keeps table items and
				// populations aligned by index.
				this.PopulationCensusArcsContainer.ReserveChildren(this.guiPopulations.Count, this.PopulationCensusArcPrefab, "PopCensusArc");
				this.PopulationCensusArcsContainer.RefreshChildrenIList(this.guiPopulations, new AgeTransform.RefreshTableItem<IGuiPopulationRelated>(this.RefreshPopulationCensusArc));
				this.ArrangeLabelsEvenly(this.leftArcs);
				this.ArrangeLabelsEvenly(this.rightArcs);
			}
			while (this.TryToMerge() && mergePassCount++ < 1000);
			Gui.Assert(mergePassCount < 1000, "Something went wront in PopulationCensusPanel", new object[0]);
			this.PopulationDetailsButton.AgeTransform.Enable = true;
		}
		else
		{
			this.PopulationDetailsButton.AgeTransform.Enable = false;
			this.PopulationCensusArcsContainer.DestroyAllChildren();
		}
		// The gene button follows the details button's enable state, so both are disabled when the
		// empire has no population.
		this.GeneManagementButton.AgeTransform.Enable = this.PopulationDetailsButton.AgeTransform.Enable;
	}

	/// <summary>
	/// Returns false when both sides already fit in eight labels. Otherwise it collects populations
	/// to merge, starting with any existing group. In that case the threshold starts at the group's
	/// largest member count, and the group's own arc is taken out of whichever side holds it. Each
	/// round raises the threshold by one and pulls every arc at or below it from both sides. This
	/// stops once both sides fit and at least two entries are collected. Example: if the left side
	/// has ten arcs, two with count 1, threshold 1 removes both and leaves eight.
	/// </summary>
	private bool TryToMerge()
	{
		if (this.leftArcs.Count <= 8 && this.rightArcs.Count <= 8)
		{
			return false;
		}
		List<IGuiPopulationRelated> mergedPopulations = new List<IGuiPopulationRelated>();
		int countThreshold = 0;
		GuiPopulationsGroup guiPopulationsGroup = this.guiPopulations.Find((IGuiPopulationRelated pop) => pop is GuiPopulationsGroup) as GuiPopulationsGroup;
		if (guiPopulationsGroup != null)
		{
			for (int i = 0; i < guiPopulationsGroup.GuiPopulations.Length; i++)
			{
				countThreshold = Mathf.Max(guiPopulationsGroup.GuiPopulations[i].GetCount(), countThreshold);
			}
			// The old group becomes a member of the new group built below, so earlier merges are
			// nested rather than lost.
			mergedPopulations.Add(guiPopulationsGroup);
			int removedGroupArcCount = this.rightArcs.RemoveAll((PopulationCensusArc arc) => arc.GuiPopulation is GuiPopulationsGroup);
			if (removedGroupArcCount == 0)
			{
				removedGroupArcCount += this.leftArcs.RemoveAll((PopulationCensusArc arc) => arc.GuiPopulation is GuiPopulationsGroup);
			}
			Gui.Assert(removedGroupArcCount == 1);
		}
		int roundCount = 0;
		while ((this.leftArcs.Count > 8 || this.rightArcs.Count > 8 || mergedPopulations.Count < 2) && roundCount++ < 1000)
		{
			countThreshold++;
			this.FindMergeablePopulation(this.rightArcs, countThreshold, mergedPopulations);
			this.FindMergeablePopulation(this.leftArcs, countThreshold, mergedPopulations);
		}
		Gui.Assert(roundCount < 1000, "Something went wront in PopulationCensusPanel", new object[0]);
		for (int j = 0; j < mergedPopulations.Count; j++)
		{
			this.guiPopulations.Remove(mergedPopulations[j]);
		}
		// Replacing the merged entries with one group shrinks the list; returning true makes
		// Refresh sort and lay it out again.
		this.guiPopulations.Add(new GuiPopulationsGroup(mergedPopulations));
		return true;
	}

	private void FindMergeablePopulation(List<PopulationCensusArc> arcs, int populationCount, List<IGuiPopulationRelated> mergeablePop)
	{
		// Walks backwards so RemoveAt does not shift the entries still to be checked.
		for (int i = arcs.Count - 1; i >= 0; i--)
		{
			PopulationCensusArc populationCensusArc = arcs[i];
			if (populationCensusArc.GuiPopulation.GetCount() <= populationCount)
			{
				mergeablePop.Add(populationCensusArc.GuiPopulation);
				arcs.RemoveAt(i);
			}
		}
	}

	private void RebuildListOfGuiPopulations()
	{
		this.rawGuiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, false, null);
		this.guiPopulations.Clear();
		for (int i = 0; i < this.rawGuiPopulations.Count; i++)
		{
			this.guiPopulations.Add(this.rawGuiPopulations[i]);
		}
		this.ArrangePopulationsList();
	}

	private void ArrangePopulationsList()
	{
		// Default start angle, kept when there is at most one raw population.
		this.nextArcStartAngle = -90f;
		if (this.rawGuiPopulations.Count <= 1)
		{
			return;
		}
		// Share of the first population as enumerated, before sorting. Above 25% the start angle
		// moves back by half the excess, taken as a fraction of 360. Example: a share of 0.75
		// gives excess 0.5; half of that is 0.25, times 360 is 90, so the start becomes -180.
		float firstPopulationShare = this.rawGuiPopulations[0].GetCount() / (float)this.DepartmentOfTheInterior.PopulationCount;
		if (firstPopulationShare > 0.25f)
		{
			this.nextArcStartAngle = -90f - (firstPopulationShare - 0.25f) / 2f * 360f;
		}
	}

	private void ArrangeLabelsEvenly(List<PopulationCensusArc> arcs)
	{
		if (arcs.Count <= 0)
		{
			return;
		}
		arcs.Sort((PopulationCensusArc x, PopulationCensusArc y) => x.ArcCenterY.CompareTo(y.ArcCenterY));
		// Labels are sorted by arc center height, then stacked as a block centered in the
		// container. Example: a 400-high container with five 40-high labels puts the first at (400
		// - 200) / 2 = 100 and the rest at 140, 180, 220 and 260.
		arcs[0].LabelsContainer.Y = (this.PopulationCensusArcsContainer.Height - arcs[0].LabelsContainer.Height * arcs.Count) * 0.5f;
		for (int i = 0; i < arcs.Count; i++)
		{
			arcs[i].LabelsContainer.Y = arcs[0].LabelsContainer.Y + i * arcs[i].LabelsContainer.Height;
			// Extents and the MultiLine are recomputed after each move so they use the new Y.
			arcs[i].LabelsContainer.ComputeExtents(0f, 0f);
			arcs[i].MultiLine.AgeTransform.ComputeExtents(0f, 0f);
			arcs[i].MultiLine.Refresh();
		}
	}

	private void RefreshPopulationCensusArc(AgeTransform tableItem, IGuiPopulationRelated guiPopulation, int index)
	{
		PopulationCensusArc component = tableItem.GetComponent<PopulationCensusArc>();
		if (component != null)
		{
			// Passes the total population and the shared start angle by ref, so consecutive arcs
			// use one running angle. The label side the arc reports decides which list it joins.
			component.Refresh(guiPopulation, this.DepartmentOfTheInterior.PopulationCount, ref this.nextArcStartAngle);
			if (component.LabelSide == PopulationCensusArc.Side.Left)
			{
				this.leftArcs.Add(component);
			}
			else
			{
				this.rightArcs.Add(component);
			}
		}
	}

	private void OnPopulationDetailsCb()
	{
		Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
	}

	private void OnManageGeneCb()
	{
		Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
	}

	/// <summary>
	/// Only marks the panel dirty; the census itself is rebuilt in Refresh, not here.
	/// </summary>
	private void DepartmentOfTheInterior_OnPopulationAssimilated()
	{
		this.Dirty = true;
	}
}
