/*
 * Shows a flotilla's number as a badge tinted with the given color, disabled when the flotilla is
 * invalid. Unbind only hides it and leaves its text and colors for the next Bind.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFlotillaIndex3D : GuiBehaviour
{
	public AgePrimitiveImage Background;

	public AgePrimitiveLabel IndexLabel;

	public AgeModifierSet IndexLabelModifierSet;

	public void Bind(int index, Color color, bool isValid)
	{
		base.AgeTransform.Visible = true;
		base.AgeTransform.Enable = isValid;
		Background.TintColor = color;
		IndexLabel.Text = index.ToString();
		if (IndexLabelModifierSet != null)
		{
			// The same color is written to ranks 2 and 3 of the label's modifier set as well as to
			// the label itself.
			Gui.OverrideTintColorRGBAtRank(IndexLabelModifierSet, "AgePrimitiveLabel", color.r, color.g, color.b, 2);
			Gui.OverrideTintColorRGBAtRank(IndexLabelModifierSet, "AgePrimitiveLabel", color.r, color.g, color.b, 3);
		}
		IndexLabel.TintColor = color;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
	}
}
