/*
 * Summarizes whether the mods a row requires can be used. The property must yield a string array
 * of mod names. GuiMod rates that set Green, Yellow or Red. Refresh then picks the matching valid,
 * fixable or invalid title and puts the formatted mod list into the tooltip description.
 * SetComparable sorts rows by the same state.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellMods : GuiTableCell
{
	public GuiTableCellMods()
	{
	}

	public AgePrimitiveLabel Label;

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null)
		{
			object value = this.property.GetValue(this.data, null);

			string[] modNames = value as string[];

			if (modNames != null)
			{
				RuntimeModuleConfigurationState modConfigurationState = GuiMod.GetModConfigurationState(modNames);

				// The formatted list is built once and used by whichever description is chosen.
				string items = GuiMod.FormatRequiredMods(modNames, true);

				// Any state outside these three leaves Label and Tooltip as they were.
				switch (modConfigurationState)
				{
					case RuntimeModuleConfigurationState.Green:
						{
							this.Label.Text = Gui.Localize("%ModConfigurationValidTitle");
							this.Tooltip.Content = Gui.Localize("%ModConfigurationValidDescription", new object[] { items });
							break;
						}
					case RuntimeModuleConfigurationState.Yellow:
						{
							this.Label.Text = Gui.Localize("%ModConfigurationFixableTitle");
							this.Tooltip.Content = Gui.Localize("%ModConfigurationFixableDescription", new object[] { items });
							break;
						}
					case RuntimeModuleConfigurationState.Red:
						{
							this.Label.Text = Gui.Localize("%ModConfigurationInvalidTitle");
							this.Tooltip.Content = Gui.Localize("%ModConfigurationInvalidDescription", new object[] { items });
							break;
						}
				}
			}
		}
	}

	public override void SetComparable(object data)
	{
		if (this.property != null)
		{
			object value = this.property.GetValue(data, null);

			string[] modNames = value as string[];

			if (modNames != null)
			{
				RuntimeModuleConfigurationState modConfigurationState = GuiMod.GetModConfigurationState(modNames);

				// The enum state itself is the sort key.
				this.Comparable = modConfigurationState;
				
				return;
			}
		}

		// Rows without a string array, or with no property, sort by the float 0f, while valid rows
		// sort by the enum.
		this.Comparable = 0f;
	}
}
