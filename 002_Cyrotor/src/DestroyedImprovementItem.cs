/*
 * Fills a list entry for a destroyed constructible with its title and small image, then makes the
 * entry visible.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class DestroyedImprovementItem : GuiBehaviour
{
    public AgePrimitiveLabel ImprovementTitle;
    public AgePrimitiveImage ImprovementImage;
    public AgeTooltip ImprovementTooltip;

    public void Bind(IGuiConstructible guiConstructible)
    {
        this.ImprovementTitle.Text = guiConstructible.Title;
        // The tooltip is set on this item's own transform, with the constructible itself as the
        // tooltip target.
        base.AgeTransform.AgeTooltip.Class = "DestroyedConstructible";
        base.AgeTransform.AgeTooltip.Content = guiConstructible.Title;
        base.AgeTransform.AgeTooltip.Target = guiConstructible;
        this.ImprovementImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);
        base.AgeTransform.Visible = true;
    }
}
