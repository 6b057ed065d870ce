/*
 * Draws an IRatioProvider row as "current/max" text and a circular gauge, with both values shifted
 * so that MinValue counts as zero. ReflectionBased returns false. Refresh stores the filled
 * fraction that SetComparable later uses as the sort key, so sorting reflects the last refresh.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableCellRatio : GuiTableCell
{
	public static readonly string RatioLabelFormat = "{0}/{1}";

	public GuiTableCellRatio()
	{
	}

	public override bool ReflectionBased
	{
		get
		{
			return false;
		}
	}

	public AgePrimitiveArc Gauge;

	public AgePrimitiveLabel RatioLabel;

	private IRatioProvider ratioData;

	private float filledRatio;

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);

		this.ratioData = (data as IRatioProvider);
	}

	public override void Unbind()
	{
		this.ratioData = null;

		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		int current = 0;
		int max = 0;

		if (ratioData != null)
		{
			// For example, Min 10, Current 25 and Max 40 give the label 15/30, a ratio of 0.5 and
			// a 180 degree arc.
			current = (this.ratioData.CurrentValue - this.ratioData.MinValue).ToInt();
			max = (this.ratioData.MaxValue - this.ratioData.MinValue).ToInt();
		}
		else
		{
			// Missing data still draws 0/0 with an empty gauge after the warning.
			Gui.LogWarning("Invalid data");
		}

		this.RatioLabel.Text = string.Format(GuiTableCellRatio.RatioLabelFormat, current, max);
		// A zero or negative span gives an empty gauge instead of a division by zero.
		this.filledRatio = ((max > 0) ? current / (float)max : 0f);
		this.Gauge.MaxAngle = 360f * this.filledRatio;
	}

	public override void SetComparable(object data)
	{
		this.Comparable = this.filledRatio;
	}
}
