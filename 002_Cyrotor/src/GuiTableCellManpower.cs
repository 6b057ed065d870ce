/*
 * Shows a garrison's current manpower against its MaximumManpower and keeps the text current. Bind
 * casts the row to GuiGarrison. The setter moves the Refreshed subscription between garrisons, so
 * Garrison_Refreshed reruns Refresh while the cell is shown. Unbind sets it to null to detach the
 * handler first.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiTableCellManpower : GuiTableCellTextCurrentMax
{
	public GuiTableCellManpower()
	{
	}

	public GuiGarrison GuiGarrison
	{
		get { return this.privateGuiGarrison; }
		private set
		{
			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.Refreshed -= this.Garrison_Refreshed;
			}

			this.privateGuiGarrison = value;

			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.Refreshed += this.Garrison_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		// interactive is always forwarded as false.
		base.Bind(columnInfo, data, false);

		this.GuiGarrison = (this.data as GuiGarrison);
	}

	public override void Refresh()
	{
		base.Refresh();

		// Rows that are not garrisons keep only the base text.
		if (this.GuiGarrison != null)
		{
			this.FormatMinMax(this.property.GetValue(this.data, null), this.GuiGarrison.MaximumManpower, true);
		}
	}

	public override void Unbind()
	{
		this.GuiGarrison = null;

		base.Unbind();
	}

	private void Garrison_Refreshed(object sender)
	{
		// Hidden cells ignore garrison updates.
		if (!this.Shown)
		{
			return;
		}
		this.Refresh();
	}

	private GuiGarrison privateGuiGarrison;
}
