/*
 * Shows a fleet's movement points against the garrison's MaximumMovementPoints. Its setter
 * subscribes to the Fleet's Refreshed event, and only when IsFleet is true, so non-fleet garrisons
 * get no live updates. Bind sets a fixed tooltip key, and Unbind clears the garrison to detach the
 * handler.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiTableCellMovementPoints : GuiTableCellTextCurrentMax
{
	public GuiTableCellMovementPoints()
	{
	}

	public GuiGarrison GuiGarrison
	{
		get { return this.privateGuiGarrison; }
		private set
		{
			// IsFleet is checked on the old value as well, so the unsubscribe mirrors the earlier
			// subscribe.
			if (this.privateGuiGarrison != null && this.privateGuiGarrison.IsFleet)
			{
				this.privateGuiGarrison.Fleet.Refreshed -= this.Garrison_Refreshed;
			}

			this.privateGuiGarrison = value;

			if (this.privateGuiGarrison != null && this.privateGuiGarrison.IsFleet)
			{
				this.privateGuiGarrison.Fleet.Refreshed += this.Garrison_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		this.Tooltip.Content = "%FleetMovementPointsDescription";

		this.GuiGarrison = (data as GuiGarrison);
	}

	public override void Refresh()
	{
		base.Refresh();

		// GuiGarrison is read without a null check, so this cell needs garrison rows.
		this.FormatMinMax(this.property.GetValue(this.data, null), this.GuiGarrison.MaximumMovementPoints, true);
	}

	public override void Unbind()
	{
		this.GuiGarrison = null;

		base.Unbind();
	}

	private void Garrison_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			// Hidden cells skip redraws from fleet updates.
			return;
		}
		this.Refresh();
	}

	private GuiGarrison privateGuiGarrison;
}
