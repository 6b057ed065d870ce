/*
 * Shows a garrison's health as current over maximum text and as a horizontal gauge. Bind sets a
 * fixed tooltip key and takes the row as GuiGarrison. The setter moves the Refreshed subscription
 * between garrisons, so Garrison_Refreshed redraws a shown cell, and Unbind clears it to detach
 * the handler.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiTableCellHealth : GuiTableCellTextCurrentMax
{
	public GuiTableCellHealth()
	{
	}

	public AgeTransform GaugeProgress;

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
		base.Bind(columnInfo, data, false);

		this.Tooltip.Content = "%FleetHealthDescription";
		
		// Uses the data argument directly; Refresh reads GuiGarrison without a null check, so rows
		// must be garrisons.
		this.GuiGarrison = (data as GuiGarrison);
	}

	public override void Refresh()
	{
		base.Refresh();
		
		this.FormatMinMax(this.property.GetValue(this.data, null), this.GuiGarrison.MaximumHealth, true);

		// A zero maximum keeps the gauge empty instead of dividing by zero. For example, 30 of 120
		// health gives 0.25 and PercentRight 25.
		float healthRatio = 0f;
		if (this.GuiGarrison.MaximumHealth > 0f)
		{
			healthRatio = this.GuiGarrison.Health / this.GuiGarrison.MaximumHealth;
		}
		this.GaugeProgress.PercentRight = (100f * healthRatio);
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
			return;
		}
		this.Refresh();
	}

	private GuiGarrison privateGuiGarrison;
}
