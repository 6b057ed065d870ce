/*
 * Writes the bound property's value into the label and the description property's string into the
 * tooltip. Floats are formatted with the column's digit count and sign setting, other values use
 * ToString, and null gives an empty label.
 */
using Cyrotor.Extensions;
public class GuiTableCellText : GuiTableCell
{
	#region Exposed members

	public AgePrimitiveLabel Label;

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null)
		{
			object value = this.property.GetValue(this.data, null);
			if (value is float)
			{
				this.Label.Text = ((float)value).ToString(this.ColumnInfo.DigitsNumber, false, this.ColumnInfo.Signed);
			}
			else
			{
				this.Label.Text = value != null ? value.ToString() : string.Empty;
			}
		}

		if (this.descriptionProperty != null)
		{
			object value = this.descriptionProperty.GetValue(this.data, null);
			// A non-string description leaves the current tooltip content unchanged.
			if (value is string)
			{
				this.Tooltip.Content = (string)value;
			}
		}
	}

	#endregion
}
