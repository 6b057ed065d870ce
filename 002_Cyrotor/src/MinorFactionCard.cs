/*
 * Fills a card describing a minor empire as one major empire sees it: portrait, leader name, both
 * faction traits, relation state, points and trend, a gauge and the ally. Each trait label's
 * tooltip targets the trait wrapper; when no wrapper exists, the label shows the raw trait name
 * after a red color tag. Relation data comes from the minor empire's foreign affairs agency,
 * queried for the given major empire. The gauge is drawn by a static helper of the diplomacy modal
 * window.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class MinorFactionCard : GuiBehaviour
{
	public void Refresh(MajorEmpire majorEmpire, MinorEmpire minorEmpire, string imageSize)
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(minorEmpire);
		GuiFaction guiFaction = guiEmpire.GuiFaction;
		this.EmpireImage.Image = guiFaction.GetImage(imageSize);
		this.NameLabel.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
		if (this.NameLabel.AgeTransform.AgeTooltip != null)
		{
			this.NameLabel.AgeTransform.AgeTooltip.Content = guiFaction.Description;
		}
		GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(minorEmpire.MinorFaction.MajorTrait.Name);
		AgeTooltip ageTooltip = this.MajorTraitLabel.AgeTransform.AgeTooltip;
		if (guiFactionTrait != null)
		{
			this.MajorTraitLabel.Text = guiFactionTrait.Title;
			if (ageTooltip != null)
			{
				ageTooltip.Class = guiFactionTrait.TooltipClass;
				ageTooltip.Content = string.Empty;
				ageTooltip.Target = guiFactionTrait;
			}
		}
		else
		{
			// This is the fallback: the raw trait name after the #FF0000# color tag, with the
			// tooltip's data released instead of retargeted.
			this.MajorTraitLabel.Text = "#FF0000#" + minorEmpire.MinorFaction.MajorTrait.Name;
			if (ageTooltip != null)
			{
				ageTooltip.ReleaseData();
			}
		}
		// The minor trait gets the same handling, reusing both locals.
		guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(minorEmpire.MinorFaction.MinorTrait.Name);
		ageTooltip = this.MinorTraitLabel.AgeTransform.AgeTooltip;
		if (guiFactionTrait != null)
		{
			this.MinorTraitLabel.Text = guiFactionTrait.Title;
			if (ageTooltip != null)
			{
				ageTooltip.Class = guiFactionTrait.TooltipClass;
				ageTooltip.Content = string.Empty;
				ageTooltip.Target = guiFactionTrait;
			}
		}
		else
		{
			this.MinorTraitLabel.Text = "#FF0000#" + minorEmpire.MinorFaction.MinorTrait.Name;
			if (ageTooltip != null)
			{
				ageTooltip.ReleaseData();
			}
		}
		DepartmentOfForeignAffairs agency = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		// The assertion checks that the agency exists before the relation queries.
		Game.AssertNotNull(agency);
		float minorRelationPoints = agency.GetMinorRelationPoints(majorEmpire);
		float minorRelationTrend = agency.GetMinorRelationTrend(majorEmpire);
		MinorDiplomaticRelation minorDiplomaticRelation = agency.GetDiplomaticRelation(majorEmpire) as MinorDiplomaticRelation;
		ExtendedGuiElement extendedGuiElement = Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(minorDiplomaticRelation.State.Name);
		this.RelationLabel.Text = Gui.Localize(extendedGuiElement.Title);
		if (this.RelationLabelTooltip != null)
		{
			this.RelationLabelTooltip.Content = Gui.Localize(extendedGuiElement.Description);
		}
		// Points and trend are appended only when the relation state is known and the agency
		// reports it can transition from that state. The label then reads the state title followed
		// by " (points, trend[blue-gray]/[turn])".
		if (minorDiplomaticRelation.State.Name != DiplomaticRelationState.Names.Minor.Unknown && agency.CanTransitionFromMinorDiplomaticRelation(minorDiplomaticRelation.State.Name))
		{
			string pointsText = (minorDiplomaticRelation.State.Name != DiplomaticRelationState.Names.Minor.Unknown) ? minorRelationPoints.ToString(0, false, false) : "?";
			string trendText = minorRelationTrend.ToString(0, false, true);
			AgePrimitiveLabel label = this.RelationLabel;
			string text = label.Text;
			label.Text = string.Concat(new string[]
			{
				text,
				" (",
				pointsText,
				", ",
				trendText,
				"[blue-gray]/[turn])"
			});
		}
		// The gauge and its cursor are set from the same relation, points and trend.
		MinorFactionDiplomacyModalWindow.RefreshMinorRelationGauge(minorDiplomaticRelation, minorRelationPoints, minorRelationTrend, this.RelationGauge, this.RelationGaugeCursor.AgeTransform);
		// An ally is named only when the minor empire has an owner and an ownership type other
		// than Self (an empire that owns itself).
		if (minorEmpire.Owner != null && minorEmpire.OwnershipType != MinorEmpireOwnershipType.Self)
		{
			GuiEmpire ownerGuiEmpire = new GuiEmpire(minorEmpire.Owner);
			this.AllyLabel.Text = ownerGuiEmpire.GetLeaderAndFaction(minorEmpire.Owner, false, true);
		}
		else
		{
			// This key is assigned as is, with no Localize call here.
			this.AllyLabel.Text = "%MinorFactionNoAllyTitle";
		}
		if (this.NameLine != null)
		{
			// The optional name line is refitted to its last visible child after the labels
			// change.
			this.NameLine.FitToLastVisibleChildVertically();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The portrait is cleared on wake so that no image shows before the first Refresh.
		this.EmpireImage.Image = null;
	}

	public AgePrimitiveImage EmpireImage;

	public AgeTransform NameLine;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel MajorTraitLabel;

	public AgePrimitiveLabel MinorTraitLabel;

	public AgePrimitiveLabel RelationLabel;

	public AgeTooltip RelationLabelTooltip;

	public ProgressGaugeWithAdaptiveBackground RelationGauge;

	public AgePrimitiveImage RelationGaugeCursor;

	public AgePrimitiveLabel AllyLabel;
}
