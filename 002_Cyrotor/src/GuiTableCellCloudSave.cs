/*
 * Icon is shown only when the bound property is the bool true, and then the tooltip gets the
 * cloud-save description key. False or a non-bool value hides the icon and clears the tooltip.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellCloudSave : GuiTableCell
{
	public GuiTableCellCloudSave()
	{
	}

	public AgePrimitiveImage Icon;

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null)
		{
			object value = this.property.GetValue(this.data, null);
			
			if (value is bool)
			{
				this.Icon.Visible = (bool)value;

				this.Tooltip.Content = this.Icon.Visible ? "%LoadSaveModalWindowCloudSaveDescription" : string.Empty;
			}
			else
			{
				this.Icon.Visible = false;

				this.Tooltip.Content = string.Empty;
			}
		}
	}
}
