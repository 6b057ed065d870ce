/*
 * A legend entry for one science state. It colors the background and the small image from the
 * technology-state GUI elements, and takes its key text and tooltip from the element named
 * DeadStatePrefix plus the state. The highlight shows only for the Available state.
 */
using UnityEngine;

public class DeedKeyGroup : GuiBehaviour
{
    public static readonly string DeadStatePrefix = "DeedState";

    public AgeTooltip Tooltip;

    public AgePrimitiveImage DeedBackground;
    public AgeTransform HighlightGroup;
    public AgePrimitiveImage MinimalImage;
    public AgePrimitiveLabel Key;

    public void Bind(ScienceConstructibleElement.State state)
    {
        string stateBackgroundUid = TechnologyItem2.TechnologyStateBackgroundPrefix + state.ToString();
        DeedBackground.TintColor = Gui.GetColor(stateBackgroundUid, false);

        string iconUid = TechnologyItem2.TechnologyStateIconPrefix + state.ToString();
        Cyrotor.Unity.Gui.ExtendedGuiElement iconGuiElement = Gui.GetExtendedGuiElement(iconUid);
        MinimalImage.TintColor = iconGuiElement.Color;

        // For example, the Available state looks up "DeedStateAvailable".
        Cyrotor.Unity.Gui.GuiElement deedGuiElement = Gui.GetGuiElement(DeedKeyGroup.DeadStatePrefix + state.ToString());
        Key.Text = deedGuiElement.Title;
        Tooltip.Content = deedGuiElement.Description;

        HighlightGroup.Visible = (state == ScienceConstructibleElement.State.Available);
    }
}
