/*
 * Base cell holding an Icon image and a Label for subclasses to fill.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellIconText : GuiTableCell
{
	public GuiTableCellIconText()
	{
	}

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Label;
}
