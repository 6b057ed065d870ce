/*
 * Academy side panel showing progress toward the next hero unlock and each class's share of it.
 * Bind stores the simulation gauge and its DepartmentOfEducation, both read by Refresh. Refresh
 * picks one of three views: academy destroyed, academy restored while the metaplot is not won, or
 * the gauge. The gauge view explains a locked recruitment through a failure tooltip, or fills the
 * stock and net bars as fractions of the unlock threshold. It then builds one
 * HeroUnlockGaugeLineItem per class. Unbind releases every line item found under the odds table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroUnlockGaugeItem : GuiBehaviour
{
	public AgeTransform GaugeGroup;

	public AgeTransform OddsGroup;

	public AgePrimitiveImage HeroGenericImage;

	public AgePrimitiveLabel PercentageLabel;

	public AgeTransform GaugeStockPoints;

	public AgeTransform GaugeNetPoints;

	public Transform ClassOddPrefab;

	public AgeTransform ClassOddsTable;

	public AgeTransform Separator;

	public AgeTooltip GaugeTooltip;

	public AgePrimitiveLabel MetaplotEndedLabel;

	private HeroUnlockGauge gauge;

	private DepartmentOfEducation departmentOfEducation;

	public void Bind(HeroUnlockGauge simulationGauge)
	{
		this.gauge = simulationGauge;
		this.departmentOfEducation = this.gauge.DepartmentOfEducation;
	}

	public void Unbind()
	{
		this.gauge = null;
		this.departmentOfEducation = null;
		HeroUnlockGaugeLineItem[] lineItems = this.ClassOddsTable.GetComponentsInChildren<HeroUnlockGaugeLineItem>();
		if (lineItems != null)
		{
			foreach (HeroUnlockGaugeLineItem heroUnlockGaugeLineItem in lineItems)
			{
				heroUnlockGaugeLineItem.Unbind();
			}
		}
	}

	public void Refresh()
	{
		// The destroyed check comes first, so it wins over the restored state.
		if (Gui.PlayerGuiEmpire.HasDestroyedAcademy)
		{
			this.GaugeGroup.Visible = false;
			this.OddsGroup.Visible = false;
			this.MetaplotEndedLabel.Visible = true;
			this.MetaplotEndedLabel.Text = Gui.Localize("%HeroUnlockSideAcademyDestroyedTitle");
		}
		else if (Gui.PlayerGuiEmpire.HasRestoredAcademy && !Gui.PlayerGuiEmpire.HasWonMetaplot)
		{
			this.GaugeGroup.Visible = false;
			this.OddsGroup.Visible = false;
			this.MetaplotEndedLabel.Visible = true;
			this.MetaplotEndedLabel.Text = Gui.Localize("%HeroUnlockSideAcademyRestoredAndLockedTitle");
		}
		else
		{
			this.GaugeGroup.Visible = true;
			this.OddsGroup.Visible = true;
			this.MetaplotEndedLabel.Visible = false;
			Gui.ForceRealTextureSize(this.HeroGenericImage, false);
			// An explicit lock is reported before the not-yet-unlocked case.
			if (this.departmentOfEducation.HeroRecruitmentLocked)
			{
				this.GaugeStockPoints.Visible = false;
				this.GaugeNetPoints.Visible = false;
				this.PercentageLabel.Text = "%AcademySideRecruitmentLockedTitle";
				StaticString failure = FailureFlags.HeroUnlockIsCurrentlyLocked;
				this.GaugeTooltip.Content = Gui.FormatFailureInfo("%AcademySideRecruitmentLockedDescription", new FailureInfo(failure));
			}
			else if (!this.departmentOfEducation.HeroRecruitmentUnlocked)
			{
				this.GaugeStockPoints.Visible = false;
				this.GaugeNetPoints.Visible = false;
				this.PercentageLabel.Text = "%AcademySideRecruitmentLockedTitle";
				FailureInfo failureInfo = null;
				// If the first technology carrying the unlock descriptor is not yet Available, the
				// tooltip names that requirement. Otherwise, if any constructible carries the
				// unlock descriptor, it names the improvement requirement; if neither applies, the
				// failure info stays null.
				List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(DepartmentOfEducation.UnlockTechnologyDescriptor);
				if (technologyNamesByDescriptor != null && technologyNamesByDescriptor.Count > 0)
				{
					DepartmentOfScience departmentOfScience = this.departmentOfEducation.Empire.GetAgency<DepartmentOfScience>();
					Game.AssertNotNull(departmentOfScience);
					if (departmentOfScience.GetTechnologyState(technologyNamesByDescriptor[0]) < ScienceConstructibleElement.State.Available)
					{
						failureInfo = new FailureInfo(FailureFlags.MustHaveTechnologyOrFindAcademy, DepartmentOfEducation.UnlockTechnologyDescriptor);
					}
				}
				if (failureInfo == null)
				{
					if (technologyNamesByDescriptor != null)
					{
						technologyNamesByDescriptor.Clear();
					}
					technologyNamesByDescriptor = IndustryConstructibleElement.GetConstructibleNamesByDescriptorName(DepartmentOfEducation.UnlockConstructibleDescriptor);
					if (technologyNamesByDescriptor != null && technologyNamesByDescriptor.Count > 0)
					{
						failureInfo = new FailureInfo(FailureFlags.MustBuildImprovementOrFindAcademy, DepartmentOfEducation.UnlockConstructibleDescriptor);
					}
				}
				this.GaugeTooltip.Content = Gui.FormatFailureInfo("%AcademySideRecruitmentLockedDescription", failureInfo);
			}
			else if (this.departmentOfEducation.HeroUnlockThreshold != 0)
			{
				// Stock fills from the left and net continues after it, capped at what remains:
				// threshold 100 with 40 points and 30 net gives bars 0..40 and 40..70, while 90
				// points and 30 net cuts the net bar to 90..100.
				float stockFraction = Math.Min(this.gauge.GetPoints() / this.departmentOfEducation.HeroUnlockThreshold, 1f);
				float netFraction = Math.Min(this.gauge.GetNetPoints() / this.departmentOfEducation.HeroUnlockThreshold, 1f - stockFraction);
				this.GaugeStockPoints.Visible = (stockFraction > 0f);
				if (this.GaugeStockPoints.Visible)
				{
					this.GaugeStockPoints.PercentRight = stockFraction * 100f;
				}
				this.GaugeNetPoints.Visible = (netFraction > 0f);
				if (this.GaugeNetPoints.Visible)
				{
					this.GaugeNetPoints.PercentLeft = stockFraction * 100f;
					this.GaugeNetPoints.PercentRight = (stockFraction + netFraction) * 100f;
				}
				this.GaugeTooltip.Content = string.Concat(new string[]
				{
					Gui.Localize("%AcademySideProgressingDescription"),
					"\r\n",
					string.Format(Gui.Localize("%AcademySideProgressingFormat", new object[]
					{
						this.gauge.GetPoints().ToString(0, false, false),
						this.gauge.GetNetPoints().ToString(0, false, true),
						this.departmentOfEducation.HeroUnlockThreshold.ToString()
					}), new object[0])
				});
				this.PercentageLabel.Text = stockFraction.ToString(0, true, false);
			}
			else
			{
				// With a zero threshold only the bar widths are reset; visibility, label and
				// tooltip keep their earlier values.
				this.GaugeStockPoints.PercentRight = 0f;
				this.GaugeNetPoints.PercentLeft = 0f;
				this.GaugeNetPoints.PercentRight = 0f;
			}
			// Layout is rearranged after visibility and widths change, inner groups before this
			// item.
			this.GaugeGroup.ArrangeChildren(false);
			this.ClassOddsTable.ReserveChildren(this.gauge.Classes.Length, this.ClassOddPrefab, "ProbabilityItem");
			this.ClassOddsTable.RefreshChildrenIList<HeroUnlockClassGauge>(this.gauge.Classes, new AgeTransform.RefreshTableItem<HeroUnlockClassGauge>(this.BindClassGaugeItem));
			this.ClassOddsTable.ArrangeChildren(false);
			this.OddsGroup.ArrangeChildren(false);
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	/// <summary>
	/// The line item may sit on a child of the table item; this item's transform becomes its
	/// tooltip anchor.
	/// </summary>
	private void BindClassGaugeItem(AgeTransform tableItem, HeroUnlockClassGauge classGauge, int index)
	{
		HeroUnlockGaugeLineItem componentInChildren = tableItem.GetComponentInChildren<HeroUnlockGaugeLineItem>();
		if (componentInChildren != null)
		{
			componentInChildren.Bind(classGauge, this.gauge, base.AgeTransform);
			componentInChildren.Refresh();
		}
	}
}
