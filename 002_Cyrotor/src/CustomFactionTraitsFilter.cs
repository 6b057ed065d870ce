/*
 * Shows a trait family's title as the label and its description as the tooltip content.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;

public class CustomFactionTraitsFilter : GuiBehaviour
{
    public AgePrimitiveLabel Label;
    public AgeTooltip Tooltip;

    public void Bind(GuiElement familyGuiElement)
    {
        this.Label.Text = familyGuiElement.Title;
        this.Tooltip.Content = familyGuiElement.Description;
    }

}
