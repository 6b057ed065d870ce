/*
 * Shows one resource deposit group in a star system label. Bind looks up the group's extended GUI
 * element by name, tints the icon with its color and gives it the element's small texture. It then
 * enables the icon only when the player empire exploits the group, and fills the tooltip with the
 * failure infos that the exploitation check collected. Unbind and an unknown name both hide the
 * element.
 */
namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using System.Collections.Generic;
    using Cyrotor.Unity.Gui;
    using UnityEngine;

    public class StarSystemLabelDepositItem : GuiBehaviour
    {
        public AgePrimitiveImage ResourceImage;

        public AgeTooltip AgeTooltip;

        public void Bind(StarSystemNode starSystemNode, GuiResourceDepositGroup guiResourceDepositGroup)
        {
            ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(guiResourceDepositGroup.Name);
            if (extendedGuiElement != null)
            {
                AgeTransform.Visible = true;
                ResourceImage.TintColor = extendedGuiElement.Color;
                ResourceImage.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small);
                List<FailureInfo> failureInfos = new List<FailureInfo>();
                ResourceImage.AgeTransform.Enable = guiResourceDepositGroup.IsExploited(Gui.PlayerEmpire, failureInfos);

                if (this.AgeTooltip != null)
                {
                    this.AgeTooltip.Class = guiResourceDepositGroup.TooltipClass;
                    this.AgeTooltip.Target = guiResourceDepositGroup;
                    this.AgeTooltip.Content = Gui.FormatFailureInfos(failureInfos);
                }
            }
            else
            {
                // An unknown element name is logged and the item is hidden rather than left
                // showing a previous deposit's icon.
                Gui.LogError("'{0}' gui element doesn't exist !", guiResourceDepositGroup.Name);
                AgeTransform.Visible = false;
            }
        }

        public void Unbind()
        {
            AgeTransform.Visible = false;
        }
    }
}
