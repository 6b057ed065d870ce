/*
 * Fills the victory title and subtitle labels of an end-game summary row. Bind keeps the row as a
 * GuiEndGameSummary. Refresh builds a string of colored faction symbols for every winning empire.
 * It then picks victory, elimination or defeat wording around the highlighted, localized name of
 * the achieved victory, and copies a string description property into the tooltip.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiTableCellGameResults : GuiTableCell
{
	public GuiTableCellGameResults()
	{
	}

	private GuiEndGameSummary GuiEndGameSummary { get; set; }

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);

		this.GuiEndGameSummary = (this.data as GuiEndGameSummary);
	}

	public override void Unbind()
	{
		this.GuiEndGameSummary = null;
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null && this.GuiEndGameSummary != null)
		{
			// Symbols are joined with no separator, one per winner, each in its empire's color. A
			// winner without a faction uses the FactionUnknown symbol.
			string faction = string.Empty;
			foreach (OfflineEmpire offlineEmpire in this.GuiEndGameSummary.WinnerEmpires)
			{
				string symbolString = (offlineEmpire.Faction != null) ? offlineEmpire.Faction.GetSymbolString(false) : Gui.GetSymbolString(GuiEndGameSummary.FactionUnknown, false, false);
				faction += Gui.ColorizeText(symbolString, offlineEmpire.Color);
			}
			string localizedTitle = Gui.GetLocalizedTitle(this.GuiEndGameSummary.EndGameSummary.AchievedVictory.Name);

			// A win shows the winners and the victory type, and a loss shows either elimination or
			// who won.
			if (this.GuiEndGameSummary.HasWon)
			{
				this.VictoryStatusLabel.Text = Gui.Localize("%EndGameSummaryVictoryTitle", new object[0]);
				this.VictoryTypeLabel.Text = Gui.Localize("%EndGameSummaryVictorySubTitle", new object[] {
					faction,
					Gui.HighlightText(localizedTitle)
				});
			}
			else
			{
				this.VictoryStatusLabel.Text = Gui.Localize("%EndGameSummaryDefeatTitle");
				// Eliminated players get a subtitle with only the victory name, without the
				// winners' symbols.
				if (this.GuiEndGameSummary.PlayerEmpire.IsEliminated)
				{
					this.VictoryTypeLabel.Text = Gui.Localize("%EndGameSummaryEliminationSubTitle", new object[] {
						Gui.HighlightText(localizedTitle)
					});
				}
				else
				{
					this.VictoryTypeLabel.Text = Gui.Localize("%EndGameSummaryDefeatSubTitle", new object[] {
						faction,
						Gui.HighlightText(localizedTitle)
					});
				}
			}
		}

		// Runs even when no summary is bound; a non-string description leaves the tooltip as it
		// was.
		if (this.descriptionProperty != null)
		{
			object value = this.descriptionProperty.GetValue(this.data, null);

			if (value is string)
			{
				this.Tooltip.Content = (string)value;
			}
		}
	}

	public AgePrimitiveLabel VictoryStatusLabel;

	public AgePrimitiveLabel VictoryTypeLabel;
}
