/*
 * Carries the module being dragged in the ship design editor, the item it came from and the design
 * being edited. Drop targets read these properties, and the icon is centered on the cursor on each
 * update.
 */
#region

using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ShipDesignModuleDraggedItem : GuiBehaviour, IDraggedItem
{
    #region Public Fields

    public AgePrimitiveImage Icon;

    #endregion

    #region Public Properties

    public GuiBehaviour SourceItem { get; set; }

    public GuiModule GuiModule { get; set; }

    public ShipDesign EditedShipDesign { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// GuiModule must be set before the drag starts, since the icon comes from it.
    /// </summary>
    public void OnDragStarted()
    {
        this.Icon.Image = this.GuiModule.GetImage(Gui.ImageSize.Small);
    }

    public void OnDragCancelled()
    {
    }

    public void OnDragUpdated()
    {
        this.AgeTransform.CenterX = AgeManager.Instance.Cursor.x;
        this.AgeTransform.CenterY = AgeManager.Instance.Cursor.y;
    }

    #endregion

    #region Explicit Interface Properties

    AgeTransform IDraggedItem.AgeTransform
    {
        get
        {
            return this.AgeTransform;
        }
    }

    #endregion
}
