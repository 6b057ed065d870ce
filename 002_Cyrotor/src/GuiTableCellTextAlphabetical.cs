/*
 * Sorts rows by text: a string value is cleaned into a reused builder and becomes the comparable
 * key, while any other value uses the base comparison. The sort direction is fixed.
 */
using System.Text;
using Cyrotor;

public class GuiTableCellTextAlphabetical : GuiTableCellText
{
	#region Privates

	/// <summary>
	/// Reused for each cleaned string to avoid a new builder per row.
	/// </summary>
	private StringBuilder cleanLine = new StringBuilder();

	#endregion

	#region Exposed members

	/// <summary>
	/// The getter always returns 1 and the setter ignores assignments, so this column's direction
	/// cannot be changed.
	/// </summary>
	public override int SortInversion
	{
		get
		{
			return 1;
		}
		protected set
		{
		}
	}

	public override void SetComparable(object data)
	{
		object value = this.property.GetValue(data, null);

		// It's a string.
		if (value is string)
		{
			// Clean line.
			AgeUtils.CleanLine(value as string, ref this.cleanLine);

			// Make comparable string.
			this.Comparable = this.cleanLine.ToString();
		}

		else
		{
			base.SetComparable(data);
		}
	}

	#endregion
}
