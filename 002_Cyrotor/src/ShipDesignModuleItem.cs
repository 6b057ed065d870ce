/*
 * Lists one module the player can put on a ship design. Bind copies icon, tooltip and highlight
 * data from a GuiEditionModule and disables the item when that module reports any failure info. A
 * double click asks the client to auto-equip the module, and a drag start hands this item to the
 * client.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ShipDesignModuleItem : GuiBehaviour
{
    #region Public Fields

    public AgePrimitiveImage Icon;
    public AgeTooltip Tooltip;
    public AgeControlDragArea DragControl;
    public GuiHighlightBaseTarget HighlightTarget;

    #endregion

    #region Private Fields

    private GameObject client;

    #endregion

    #region Public Properties

    public GuiEditionModule GuiEditionModule { get; private set; }

    /// <summary>
    /// Valid only while bound; Unbind sets GuiEditionModule to null.
    /// </summary>
    public ModuleDefinition ModuleDefinition
    {
        get
        {
            return this.GuiEditionModule.ModuleDefinition;
        }
    }

    #endregion

    #region Public Methods and Operators

    public void Bind(GuiEditionModule guiEditionModule, GameObject client, object context)
    {
        this.GuiEditionModule = guiEditionModule;
        this.client = client;
        this.Icon.Image = this.GuiEditionModule.GetImage(Gui.ImageSize.Small);
        Gui.ForceRealTextureSize(this.Icon, true);
        this.Icon.TintColor = Color.white;
        // Registered by module name; Unbind unregisters it.
        this.HighlightTarget.Specify((string)this.GuiEditionModule.ModuleDefinition.Name);
        this.Tooltip.Class = this.GuiEditionModule.TooltipClass;
        this.Tooltip.Content = this.GuiEditionModule.Title;
        this.Tooltip.Target = this.GuiEditionModule;
        this.Tooltip.Context = context;
        // One failure info is enough to disable the item.
        this.AgeTransform.Enable = this.GuiEditionModule.FailureInfos.Count == 0;
    }

    public void Unbind()
    {
        this.HighlightTarget.Unregister();
        this.Tooltip.ReleaseData();
        this.client = null;
        this.GuiEditionModule = null;
    }

    /// <summary>
    /// Sends the module definition, not the item, as OnModuleAutoEquip; it needs a non-null client
    /// from Bind.
    /// </summary>
    public void OnDoubleClickCb(GameObject obj = null)
    {
        this.client.SendMessage("OnModuleAutoEquip", this.GuiEditionModule.ModuleDefinition);
    }

    #endregion

    #region Methods

    private void OnDragStartedCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnModuleItemDragStarted", this);
        }
    }

    #endregion
}
