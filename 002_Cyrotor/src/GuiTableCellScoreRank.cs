/*
 * Shows a victory status as a rank badge and a floored score. Bind caches the
 * OfflineEmpire.VictoryStatus from the bound property. Refresh picks the ribbon for rank 1, the
 * circle for ranks above 1, and both for rank 0, then copies a string description into the
 * tooltip. SetComparable sorts by the raw score.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class GuiTableCellScoreRank : GuiTableCell
{
	public GuiTableCellScoreRank()
	{
	}

	public AgeTransform RankCircle;

	public AgeTransform RankRibbon;

	public AgePrimitiveLabel RankValue;

	public AgePrimitiveLabel ScoreValue;

	private OfflineEmpire.VictoryStatus victoryStatus;

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);
		if (this.property != null)
		{
			this.victoryStatus = (this.property.GetValue(this.data, null) as OfflineEmpire.VictoryStatus);
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		this.victoryStatus = null;
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.victoryStatus != null)
		{
			// For example, rank 1 shows only the ribbon, rank 3 only the circle, and rank 0 both.
			this.RankCircle.Visible = (this.victoryStatus.Rank == 0 || this.victoryStatus.Rank > 1);
			this.RankRibbon.Visible = (this.victoryStatus.Rank == 0 || this.victoryStatus.Rank == 1);
			this.RankValue.Text = string.Format(VictoryConditionSector.RankFormat, this.victoryStatus.Rank);
			// Floor drops the fraction, so a score of 152.9 shows 152.
			this.ScoreValue.Text = Mathf.Floor(this.victoryStatus.Score).ToString();
		}
		else
		{
			// Without a status, the circle shows a dash and the score reads 0.
			this.RankCircle.Visible = true;
			this.RankRibbon.Visible = false;
			this.RankValue.Text = "-";
			this.ScoreValue.Text = "0";
		}

		if (this.descriptionProperty != null)
		{
			object value = this.descriptionProperty.GetValue(this.data, null);

			if (value is string)
			{
				this.Tooltip.Content = (string)value;
			}
		}
	}

	public override void SetComparable(object data)
	{
		if (this.property != null)
		{
			OfflineEmpire.VictoryStatus victoryStatus = this.property.GetValue(this.data, null) as OfflineEmpire.VictoryStatus;
			// A missing status sorts as score 0. The value is read from this.data, not from the
			// argument.
			this.Comparable = ((victoryStatus != null) ? victoryStatus.Score : 0f);
		}
	}
}
