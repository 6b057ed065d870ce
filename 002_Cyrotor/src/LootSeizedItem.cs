/*
 * Displays one seized resource amount with its icon and tooltip for the attacking empire, and
 * hides itself when the amount is zero or negative.
 */
using System.Resources;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class LootSeizedItem : GuiBehaviour
{
    public AgePrimitiveLabel LootSeizedTitle;

    public AgeTooltip LootSeizedTooltip;

    public AgePrimitiveImage ResourceImage;

    private string resourceName;

    private float resourceValue;

    public LootSeizedItem()
    {
    }

    public void RefreshLoot(Empire attackerEmpire, string resourceNameItem, float resourceValueItem)
    {
        this.resourceName = resourceNameItem;
        this.resourceValue = resourceValueItem;

        GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource((StaticString)this.resourceName);
        Gui.AssertNotNull(guiResource);

        string resourceValueString = this.resourceValue.ToString();

        this.LootSeizedTitle.Text = resourceValueString;

        if (guiResource != null)
        {
            this.ResourceImage.Image = guiResource.GetImage(attackerEmpire, Gui.ImageSize.Small);
            this.ResourceImage.TintColor = guiResource.Color;

            // Strategic resources always use the fixed "StrategicResourceBanner" tooltip class;
            // others use the resource's own class.
            this.LootSeizedTooltip.Class = guiResource.ResourceType == ResourceDefinition.Type.Strategic ? "StrategicResourceBanner" : guiResource.TooltipClass;
            this.LootSeizedTooltip.Context = attackerEmpire;
            this.LootSeizedTooltip.Target = guiResource;
            this.LootSeizedTooltip.Content = guiResource.Title;
            this.LootSeizedTooltip.AnchorMode = AgeTooltipAnchorMode.RightUp;
            this.LootSeizedTooltip.Anchor = null;
        }
        else
        {
            // Fallback when no GUI resource exists: icon and tint are looked up directly by the
            // resource name, and the tooltip is left unchanged.
            Gui.LogWarning("Could not find GuiResource for {0}", new object[] { resourceNameItem });

            this.ResourceImage.Image = Gui.GetTexture((StaticString)resourceNameItem, Gui.ImageSize.Small);
            this.ResourceImage.TintColor = Gui.GetColor((StaticString)resourceNameItem);
        }

        // Visibility is decided after the label and icon are set, so a hidden item still holds the
        // latest values.
        base.AgeTransform.Visible = resourceValueItem > 0f;
    }

    /// <summary>
    /// Clears only the stored name and value; labels, image and tooltip keep their content.
    /// </summary>
    public void Unbind()
    {
        this.resourceName = string.Empty;
        this.resourceValue = 0f;
    }
}
