/*
 * Bind writes the garrison's empire name into Label, tinted by GuiEmpire.Colorize. For a
 * LesserEmpire it first tries a per-garrison name looked up by the garrison GUID and localized. It
 * falls back to LocalizedName when that lookup returns null or the empire is not a lesser one.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellEmpire : GuiTableCell
{
	public AgePrimitiveLabel Label;

	public GuiTableCellEmpire()
	{
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);

		GuiGarrison guiGarrison = this.data as GuiGarrison;
		// The row data must be a GuiGarrison.
		Game.AssertNotNull(guiGarrison);

		Empire displayedEmpire = guiGarrison.DisplayedEmpire;
		LesserEmpire lesserEmpire = displayedEmpire as LesserEmpire;
		string text = null;
		if (lesserEmpire != null)
		{
			string lesserName = lesserEmpire.GetLesserName(guiGarrison.Garrison.GUID);
			if (lesserName != null)
			{
				text = Gui.Localize(lesserName);
			}
		}
		if (text == null)
		{
			text = displayedEmpire.LocalizedName;
		}
		this.Label.Text = GuiEmpire.Colorize(displayedEmpire, text);
	}
}
