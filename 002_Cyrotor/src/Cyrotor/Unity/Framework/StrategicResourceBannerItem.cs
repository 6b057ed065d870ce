/*
 * A resource banner entry that adds an underline, shown only when the location's property named
 * "Net" followed by the resource name is above zero. Its tooltip targets the located resource,
 * with that resource's location as context.
 */
namespace Cyrotor.Unity.Framework
{
    using Cyrotor.Unity.Gui;
    using UnityEngine;

    public class StrategicResourceBannerItem : ResourceItem
    {
        public AgeTransform Underline;

        public override void Bind(GuiLocatedResource guiLocatedResource, bool firstRefresh, bool usePlusForNet,  bool showSmallValueDecimal = true)
        {
            base.Bind(guiLocatedResource, firstRefresh, usePlusForNet, showSmallValueDecimal);
            float netValue = guiLocatedResource.Location.GetPropertyValue((StaticString)string.Format("Net{0}", this.GuiLocatedResource.Name));
            Underline.Visible = netValue > 0f;
        }

        public override void SetTooltipProperties()
        {
            this.Tooltip.Target = this.GuiLocatedResource;
            this.Tooltip.Context = this.GuiLocatedResource.Location;
        }
    }
}
