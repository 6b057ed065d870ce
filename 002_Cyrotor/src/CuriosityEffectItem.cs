/*
 * Fills one curiosity effect row from a CuriosityEffectInfo: title, reward text, category, a
 * tooltip either anchored to the row or following the cursor, and an icon shown in a square or
 * rectangular slot depending on the texture's shape.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CuriosityEffectItem : GuiBehaviour
{
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel EffectLabel;
    public AgePrimitiveLabel EffectCategory;
    public AgePrimitiveImage EffectIconSquare;
    public AgePrimitiveImage EffectIconRectangle;
    public AgeTooltip Tooltip;

    public CuriosityEffectItem() { }

    // Methods
    public void Refresh(CuriosityEffectInfo effectInfo)
    {
        this.TitleLabel.Text = effectInfo.CategoryTitle;

        if (effectInfo.TooltipAnchored)
        {
            Tooltip.AnchorMode = AgeTooltipAnchorMode.Auto;
            Tooltip.Anchor = base.AgeTransform;
        }
        else
        {
            Tooltip.AnchorMode = AgeTooltipAnchorMode.FollowCursor;
            Tooltip.Anchor = null;
        }
        Tooltip.Class = effectInfo.TooltipClass;
        Tooltip.Content = effectInfo.TooltipContent;
        Tooltip.Target = effectInfo.TooltipTarget;
        Tooltip.Context = Gui.PlayerEmpire;

        this.EffectLabel.Text = effectInfo.GetEffectRewardInfo();
        this.EffectCategory.Text = effectInfo.EffectTypeTitle;
        Texture2D texture = effectInfo.Image;
        // Textures within 10% of square use the square slot: 64x64 gives 0, 100x95 gives about
        // 0.05, while 128x64 gives 1 and goes to the rectangle.
        if (Math.Abs(1f - (texture.width * 1f) / texture.height) < 0.1f)
        {
            this.EffectIconSquare.Visible = true;
            this.EffectIconSquare.Image = texture;
            this.EffectIconRectangle.Visible = false;
        }
        else
        {
            this.EffectIconSquare.Visible = false;
            this.EffectIconRectangle.Visible = true;
            this.EffectIconRectangle.Image = texture;
        }
    }
}
