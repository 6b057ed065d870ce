/*
 * Holds references to a symbol image, a value label and a highlight target for one
 * symbol-and-value pair.
 */
using Cyrotor.Unity.Gui;

public class ValueDuplet : GuiBehaviour
{
	public AgePrimitiveImage Symbol;

	public AgePrimitiveLabel Value;

	public GuiHighlightBaseTarget Highlight;
}
