/*
 * Shows a localized session value from the bound property. When the row's end-game summary is
 * modded, it appends a second line with the localized modded-games title. Nothing changes unless
 * both the property and a GuiEndGameSummary row are present.
 */
using Cyrotor.Unity.Gui;

public class GuiTableCellSessionInfo : GuiTableCell
{
	public GuiTableCellSessionInfo()
	{
	}

	private GuiEndGameSummary GuiEndGameSummary { get; set; }

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);

		this.GuiEndGameSummary = this.data as GuiEndGameSummary;
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null && this.GuiEndGameSummary != null)
		{
			object value = this.property.GetValue(this.data, null);

			// A null value leaves the label as the base refresh left it.
			if (value != null)
			{
				this.Label.Text = Gui.Localize(value.ToString());
				if (this.GuiEndGameSummary.EndGameSummary.IsModded)
				{
					this.Label.Text = this.Label.Text + "\n" + Gui.Localize("%JournalModalWindowShowModdedGamesTitle");
				}
			}
		}
	}

	public AgePrimitiveLabel Label;
}
