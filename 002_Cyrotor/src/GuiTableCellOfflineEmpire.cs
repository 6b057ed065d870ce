/*
 * Shows an empire from a saved game record. It draws a faction label with symbol and name, tinted
 * in the empire color, and the empire's own name. Bind caches the OfflineEmpire from the bound
 * property. Refresh draws it and copies a string description into the tooltip, and SetComparable
 * sorts by faction name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellOfflineEmpire : GuiTableCell
{
	public AgePrimitiveLabel FactionNameLabel;

	public AgePrimitiveLabel EmpireNameLabel;

	public GuiTableCellOfflineEmpire()
	{
	}

	private OfflineEmpire OfflineEmpire { get; set; }

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);
		if (this.property != null)
		{
			this.OfflineEmpire = (this.property.GetValue(this.data, null) as OfflineEmpire);
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		// The reference is dropped only after the base has unbound.
		this.OfflineEmpire = null;
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.OfflineEmpire != null)
		{
			this.FactionNameLabel.TintColor = this.OfflineEmpire.Color;
			// A missing faction shows the localized FactionUnknown title with no symbol.
			this.FactionNameLabel.Text = (this.OfflineEmpire.Faction != null) ? this.OfflineEmpire.Faction.GetSymbolString(false) + " " + this.OfflineEmpire.Faction.LocalizedName : Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown);
			this.EmpireNameLabel.Text = (string)this.OfflineEmpire.LocalizedName;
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
			// Reads from this.data, not the data argument, so sorting uses the currently bound
			// row.
			OfflineEmpire offlineEmpire = this.property.GetValue(this.data, null) as OfflineEmpire;
			if (offlineEmpire != null)
			{
				string comparable;
				// A missing faction sorts under the FactionUnknown title, matching the label text
				// without its symbol.
				if (offlineEmpire.Faction != null)
				{
					comparable = offlineEmpire.Faction.LocalizedName;
				}
				else
				{
					comparable = Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown);
				}
				this.Comparable = comparable;
			}
		}
	}
}
