/*
 * Shows a garrison's current command points against its MaximumCommandPoints and keeps the text
 * current. Bind casts the row to GuiGarrison. The GuiGarrison setter moves the Refreshed
 * subscription from the old garrison to the new one, so Garrison_Refreshed reruns Refresh while
 * the cell is shown. Unbind sets it to null to detach the handler before the base unbinds.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiTableCellCommandPoints : GuiTableCellTextCurrentMax
{
	public GuiTableCellCommandPoints()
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
		// interactive is always passed to the base as false, whatever the caller asked for.
		base.Bind(columnInfo, data, false);

		this.GuiGarrison = (this.data as GuiGarrison);
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.GuiGarrison != null)
		{
			this.FormatMinMax(this.property.GetValue(this.data, null), this.GuiGarrison.MaximumCommandPoints, true);
		}
	}

	public override void Unbind()
	{
		this.GuiGarrison = null;

		base.Unbind();
	}

	private void Garrison_Refreshed(object sender)
	{
		// Hidden cells skip redraws from garrison updates.
		if (!this.Shown)
		{
			return;
		}
		this.Refresh();
	}

	private GuiGarrison privateGuiGarrison;
}
