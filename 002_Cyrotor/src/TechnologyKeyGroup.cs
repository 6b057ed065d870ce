/*
 * Fills one legend entry for a research state using the same colour and text keys as the
 * technology nodes: the prefix plus the state name. The background key gives the disk tint, the
 * icon key gives the image tint, title and tooltip text, and the outer ring shows only for
 * available, queued and in-progress states.
 */
using UnityEngine;

public class TechnologyKeyGroup : GuiBehaviour
{
	public AgeTooltip Tooltip;

	public AgePrimitiveSector MainDisk;

	public AgePrimitiveSector OuterCircle;

	public AgePrimitiveImage MinimalImage;

	public AgePrimitiveLabel Key;

	public void Bind(ScienceConstructibleElement.State state)
	{
		Cyrotor.StaticString staticString = TechnologyItem2.TechnologyStateBackgroundPrefix + state;
		MainDisk.TintColor = Gui.GetColor(staticString);
		staticString = TechnologyItem2.TechnologyStateIconPrefix + state;
		Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(staticString);
		MinimalImage.TintColor = extendedGuiElement.Color;
		Key.Text = extendedGuiElement.Title;
		Tooltip.Content = extendedGuiElement.Description;
		OuterCircle.AgeTransform.Visible = state == ScienceConstructibleElement.State.Available || state == ScienceConstructibleElement.State.Queued || state == ScienceConstructibleElement.State.InProgress;
	}
}
