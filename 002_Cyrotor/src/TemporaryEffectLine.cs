/*
 * Shows one temporary effect as an icon, a label and a tooltip. When no GUI element is found for
 * the effect, it logs a warning and hides the row.
 */
using UnityEngine;

public class TemporaryEffectLine : GuiBehaviour {
    #region Fields
    public AgePrimitiveImage Icon;
    public AgePrimitiveLabel Label;
    public AgeTooltip Tooltip;
    #endregion

    #region Methods
    /// <summary>
    /// Looks up the element under "TemporaryEffect" plus the definition name. The label localizes
    /// its title with the remaining turn count passed in as a highlighted argument. The tooltip
    /// points at a GuiTemporaryEffect wrapper with the effect's context and is anchored at the
    /// given anchor, bottom-right by default.
    /// </summary>
    public virtual void Refresh(TemporaryEffect temporaryEffect, Empire affectedEmpire, AgeTransform tooltipAnchor, AgeTooltipAnchorMode anchorMode = AgeTooltipAnchorMode.BottomRight)
    {
        var guiElement = Gui.GetGuiElement("TemporaryEffect" + temporaryEffect.Definition.Name);
        var guiTemporaryEffect = new GuiTemporaryEffect(temporaryEffect.Definition, affectedEmpire, temporaryEffect, true);

        if (guiElement != null)
        {
            this.AgeTransform.Visible = true;
            this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small);
            this.Label.Text = Gui.Localize(guiElement.Title, Gui.HighlightText(temporaryEffect.RemainingTurns.ToString()));
            this.Tooltip.Class = guiTemporaryEffect.TooltipClass;
            this.Tooltip.Target = guiTemporaryEffect;
            this.Tooltip.Context = temporaryEffect.Context;
            this.Tooltip.Anchor = tooltipAnchor;
            this.Tooltip.AnchorMode = anchorMode;
        }
        else
        {
            Gui.LogWarning("No GuiElement for temporary effect: " + temporaryEffect.Definition.Name);
            this.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Takes the element directly and sets the tooltip to its plain localized description, so it
    /// shows no turn count and sets no tooltip target.
    /// </summary>
    public virtual void Refresh(Cyrotor.Unity.Gui.GuiElement effectGuiElement)
    {
        if (effectGuiElement != null)
        {
            this.AgeTransform.Visible = true;
            this.Icon.Image = Gui.GetTexture(effectGuiElement, Gui.ImageSize.Small);
            this.Label.Text = Gui.Localize(effectGuiElement.Title);
            this.Tooltip.Content = Gui.Localize(effectGuiElement.Description);
        }
        else
        {
            Gui.LogWarning("The GuiElement given in parameter is null");
            this.AgeTransform.Visible = false;
        }
    }
    #endregion
}
