/*
 * Shows a Texture2D taken from the bound property. Rows sort by the texture's name, and by null
 * when the value is not a texture.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableCellImage : GuiTableCell
{
	public GuiTableCellImage()
	{
	}

	public AgePrimitiveImage Image;

	public override void SetComparable(object data)
	{
		Texture2D texture2D = this.property.GetValue(data, null) as Texture2D;

		if (texture2D != null)
		{
			this.Comparable = texture2D.name;
		}
		else
		{
			this.Comparable = null;
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		if (this.property != null)
		{
			// A value that is not a Texture2D clears the image to null.
			this.Image.Image = (this.property.GetValue(data, null) as Texture2D);
		}
	}
}
