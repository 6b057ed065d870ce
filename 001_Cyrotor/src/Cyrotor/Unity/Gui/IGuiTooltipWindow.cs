using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The window a tooltip controller shows: it binds the hovered tooltip with its description,
    /// adds its own offsets to the place the controller computes, and is told when it has moved.
    /// </summary>
    public interface IGuiTooltipWindow
    {
        void Bind(AgeTooltip tooltip, GuiTooltipDescription tooltipDescription, GameObject client);

        float ComputeHorizontalOffset();

        float ComputeVerticalOffset();

        void OnPositionChanged();
    }
}
