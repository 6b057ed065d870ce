/*
 * Draws one slice of a population pie chart and places its labels. Callers run Refresh once per
 * slice and pass startAngle by ref, so each slice starts where the previous one ended plus a 2°
 * gap. Refresh picks the label side from the slice's middle angle and places Point at that angle
 * on the arc, exposing the spot as ArcCenterX and ArcCenterY. For a single population with
 * collection bonuses, it also fills the marker table through RefreshCollectionMarker and the boost
 * indicator through RefreshBoostSpecifics. For a group, the tooltip lists each member.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class PopulationCensusArc : GuiBehaviour
{
	public enum Side
	{
		Left,
		Right
	}

	public AgePrimitiveArc Arc;

	public AgeTransform LabelsContainer;

	public AgePrimitiveLabel AffinityLabel;

	public AgePrimitiveLabel CountLabel;

	public AgeTooltip Tooltip;

	public Horizontal4MultiLine MultiLine;

	public AgeTransform Point;

	public AgeTransform SubInfosTable;

	public AgeTransform CollectionTable;

	public Transform PopulationCollectionMarkerPrefab;

	public AgePrimitiveLabel PopulationBoostLabel;

	public IGuiPopulationRelated GuiPopulation
	{
		get;
		private set;
	}

	public PopulationCensusArc.Side LabelSide
	{
		get;
		private set;
	}

	public float ArcCenterX
	{
		get;
		private set;
	}

	public float ArcCenterY
	{
		get;
		private set;
	}

	public void Refresh(IGuiPopulationRelated guiPopulationRelated, float totalPopulationCount, ref float startAngle)
	{
		this.GuiPopulation = guiPopulationRelated;
		this.AffinityLabel.Text = this.GuiPopulation.GetFullTitle(true, true);
		this.Tooltip.Content = this.BuildTooltipContent(guiPopulationRelated);
		this.CountLabel.Text = this.GuiPopulation.GetCount().ToString();
		this.Arc.MinAngle = startAngle;
		// A slice covers its share of 360° minus 2°. With 10 of 40 and a start of 0, MinAngle is 0
		// and MaxAngle is 0 + 90 − 2 = 88.
		this.Arc.MaxAngle = this.Arc.MinAngle + 360f * (this.GuiPopulation.GetCount() / totalPopulationCount) - 2f;
		// The next slice starts after the 2° gap, so in that example it starts at 90.
		startAngle = this.Arc.MaxAngle + 2f;
		// The middle angle in that example is 44.
		float middleAngle = this.Arc.MinAngle + (this.Arc.MaxAngle - this.Arc.MinAngle) / 2f;
		// Adding 360 before the modulo also brings negative angles down to −360 into range. A
		// middle of 44 goes right, while 200 goes left.
		if ((middleAngle + 360f) % 360f > 180f)
		{
			this.LabelSide = PopulationCensusArc.Side.Left;
			this.LabelsContainer.AttachLeft = true;
			this.LabelsContainer.AttachRight = false;
			this.AffinityLabel.AgeTransform.AttachLeft = true;
			this.AffinityLabel.AgeTransform.AttachRight = false;
			this.AffinityLabel.Alignement = AgeTextAnchor.MiddleRight;
			this.Tooltip.AnchorMode = AgeTooltipAnchorMode.LeftTop;
			this.CountLabel.AgeTransform.AttachLeft = false;
			this.CountLabel.AgeTransform.AttachRight = true;
			this.CountLabel.Alignement = AgeTextAnchor.MiddleRight;
			this.MultiLine.OriginAnchor = AgePivotMode.CenterRight;
		}
		else
		{
			this.LabelSide = PopulationCensusArc.Side.Right;
			this.LabelsContainer.AttachLeft = false;
			this.LabelsContainer.AttachRight = true;
			this.AffinityLabel.AgeTransform.AttachLeft = false;
			this.AffinityLabel.AgeTransform.AttachRight = true;
			this.AffinityLabel.Alignement = AgeTextAnchor.MiddleLeft;
			this.Tooltip.AnchorMode = AgeTooltipAnchorMode.RightTop;
			this.CountLabel.AgeTransform.AttachLeft = true;
			this.CountLabel.AgeTransform.AttachRight = false;
			this.CountLabel.Alignement = AgeTextAnchor.MiddleLeft;
			this.MultiLine.OriginAnchor = AgePivotMode.CenterLeft;
		}
		// The count label's extents are recomputed after its attachments and alignment changed.
		this.CountLabel.AgeTransform.ComputeExtents(0f, 0f);
		// Degrees are converted to radians here. An angle of 0 lands at the horizontal middle of
		// the arc box's Y edge, and 90 lands at its right edge, halfway down.
		this.ArcCenterX = this.Arc.AgeTransform.X + (1f + Mathf.Sin(middleAngle * 0.017453292f)) * 0.5f * this.Arc.AgeTransform.Width;
		this.ArcCenterY = this.Arc.AgeTransform.Y + (1f - Mathf.Cos(middleAngle * 0.017453292f)) * 0.5f * this.Arc.AgeTransform.Height;
		this.Point.CenterX = this.ArcCenterX;
		this.Point.CenterY = this.ArcCenterY;
		bool hasCollectionMarkers = false;
		// A population group fails this cast, so only single populations get collection markers.
		IGuiPopulation guiPopulation = this.GuiPopulation as IGuiPopulation;
		if (guiPopulation != null)
		{
			// Markers only appear for a single population with at least one collection bonus;
			// groups and empty bonus lists leave hasCollectionMarkers false.
			PopulationCollectionBonusTrait.Item[] collectionBonuses = guiPopulation.CollectionBonuses;
			if (collectionBonuses != null && collectionBonuses.Length > 0)
			{
				this.CollectionTable.Visible = true;
				// The marker and sub-info sort orders flip with the label side, so the markers
				// mirror the label layout.
				this.CollectionTable.SecondOrder = ((this.LabelSide != PopulationCensusArc.Side.Left) ? AgeTableSortOrder.Descending : AgeTableSortOrder.Ascending);
				this.SubInfosTable.FirstOrder = ((this.LabelSide != PopulationCensusArc.Side.Left) ? AgeTableSortOrder.Descending : AgeTableSortOrder.Ascending);
				this.CollectionTable.ReserveChildren(collectionBonuses.Length, this.PopulationCollectionMarkerPrefab, "Item");
				this.CollectionTable.RefreshChildrenArray<PopulationCollectionBonusTrait.Item>(collectionBonuses, new AgeTransform.RefreshTableItem<PopulationCollectionBonusTrait.Item>(this.RefreshCollectionMarker));
				this.CollectionTable.ArrangeChildren(false);
				// The boost indicator is refreshed only when collection markers are shown.
				this.RefreshBoostSpecifics(this.GuiPopulation as GuiPopulation, Gui.PlayerEmpire);
				hasCollectionMarkers = true;
			}
		}
		// This final assignment decides visibility, so the table is hidden whenever the branch
		// above did not run.
		this.CollectionTable.Visible = hasCollectionMarkers;
	}

	private void RefreshBoostSpecifics(GuiPopulation guiPopulation, Empire empire)
	{
		// The label is reset to hidden and opaque first so that nothing from an earlier refresh
		// carries over.
		this.PopulationBoostLabel.Visible = false;
		this.PopulationBoostLabel.AgeTransform.Alpha = 1f;
		if (guiPopulation != null && guiPopulation.CanBeBoosted)
		{
			IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
			Gui.AssertNotNull(populationsManagementService);
			PopulationBoost populationBoost = populationsManagementService.GetPopulationBoost(empire, guiPopulation.AffinityName);
			if (populationBoost != null)
			{
				this.PopulationBoostLabel.Visible = true;
				this.PopulationBoostLabel.Text = populationBoost.RemainingTurns + "[turn]";
			}
			else
			{
				MajorEmpire majorEmpire = empire as MajorEmpire;
				int count = guiPopulation.GetCount();
				ResourceStock populationBoostCost = populationsManagementService.GetPopulationBoostCost(empire, guiPopulation.AffinityName);
				// The cost symbol is shown only for major empires whose luxury state is at least
				// 1, with a cost and a non-empty population.
				if (populationBoostCost != null && count > 0 && majorEmpire != null && (int)majorEmpire.GetLuxuryState(populationBoostCost.ResourceName) >= 1)
				{
					this.PopulationBoostLabel.Visible = true;
					this.PopulationBoostLabel.Text = Gui.GetSymbolString(populationBoostCost.ResourceName, true, false);
					// As in the filter row, the cost is checked as a negative transfer from the
					// treasury.
					float transferAmount = -populationBoostCost.Stock;
					DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
					Gui.AssertNotNull(departmentOfTheTreasury);
					if (!departmentOfTheTreasury.IsTransferOfResourcePossible(empire, populationBoostCost.ResourceName, ref transferAmount))
					{
						// An unaffordable boost stays visible but drawn at half alpha.
						this.PopulationBoostLabel.AgeTransform.Alpha = 0.5f;
					}
				}
			}
		}
		// Sub-infos are re-arranged in every case, because the label's visibility may have
		// changed.
		this.SubInfosTable.ArrangeChildren(false);
	}

	/// <summary>
	/// For a group, builds one "title: count" line per member, joined by newlines. Anything that is
	/// not a group gets an empty string.
	/// </summary>
	private string BuildTooltipContent(IGuiPopulationRelated guiPopulation)
	{
		string result = string.Empty;
		GuiPopulationsGroup guiPopulationsGroup = guiPopulation as GuiPopulationsGroup;
		if (guiPopulationsGroup != null)
		{
			for (int i = 0; i < guiPopulationsGroup.GuiPopulations.Length; i++)
			{
				if (i > 0)
				{
					result += "\n";
				}
				string text = result;
				result = string.Concat(new object[]
				{
					text,
					guiPopulationsGroup.GuiPopulations[i].GetFullTitle(true, true),
					": ",
					guiPopulationsGroup.GuiPopulations[i].GetCount()
				});
			}
		}
		return result;
	}

	private void RefreshCollectionMarker(AgeTransform item, PopulationCollectionBonusTrait.Item collectionBonus, int index)
	{
		PopulationCollectionMarker component = item.GetComponent<PopulationCollectionMarker>();
		// Each marker gets the slice's population and label side. For a group, the population
		// passed is null.
		component.Refresh(this.GuiPopulation as IGuiPopulation, collectionBonus, this.LabelSide);
	}
}
