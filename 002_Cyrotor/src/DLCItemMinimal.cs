/*
 * Shows a DLC as a small icon whose tooltip targets the GuiDLC. When HandleAccessibility is set,
 * the item is enabled only if accessibility is numerically at least Installed; otherwise it is
 * always enabled.
 */
using UnityEngine;

/// <summary>
/// Represents a generic item in a list of DLC.
/// </summary>
public class DLCItemMinimal : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveImage IconImage;
    public AgeTooltip Tooltip;
    
    #endregion Unity Serialized Fields

    #region Public Methods

    public void Refresh(GuiDLC guiDLC)
    {
        // A null DLC hides the item and is reported through the assertion before returning.
        if (guiDLC == null)
        {
            this.AgeTransform.Visible = false;
            Gui.AssertNotNull(guiDLC);
            return;
        }

        this.IconImage.Image = guiDLC.GetImage(Gui.ImageSize.Small);

        this.Tooltip.Class = guiDLC.TooltipClass;
        this.Tooltip.Content = (string)guiDLC.Name;
        this.Tooltip.Target = guiDLC;

        this.AgeTransform.Enable = guiDLC.HandleAccessibility ? guiDLC.DownloadableContent.Accessibility >= DownloadableContentAccessibility.Installed : true;
    }

    #endregion Public Methods
}
