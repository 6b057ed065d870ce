/*
 * Formats two values as "current/max" in the label. When floor is set, float values are rounded
 * down first, so 3.7 and 10.2 give "3/10".
 */
using UnityEngine;

public class GuiTableCellTextCurrentMax : GuiTableCellText
{
	#region Public

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
	}

	#endregion
	#region Protected

	/// <summary>
	/// Each value is floored separately and only when it is a float. Other types are written with
	/// ToString unchanged.
	/// </summary>
	protected void FormatMinMax(object minValue, object maxValue, bool floor)
	{
		if (minValue is float && floor)
		{
			minValue = Mathf.Floor((float)minValue);
		}
		if (maxValue is float && floor)
		{
			maxValue = Mathf.Floor((float)maxValue);
		}

		this.Label.Text = string.Format("{0}/{1}", minValue.ToString(), maxValue.ToString());
	}

	#endregion
}
