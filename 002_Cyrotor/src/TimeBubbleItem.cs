/*
 * Shows one slot of a time bubble stock. BindAsEmpty draws a locked or free placeholder that
 * cannot be clicked. Bind shows a bubble, a destroy button, and an hourglass while the bubble
 * exists in the world. Clicking an active bubble moves the galaxy view to its position, and
 * clicking a stocked bubble switches to the time bubble cursor. Destroying asks for confirmation
 * first; on OK it posts either a stock order or an order that destroys the spawned bubble by its
 * GUID.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;


public class TimeBubbleItem : GuiBehaviour
{
    public AgePrimitiveImage BubbleIcon;
    public AgeTransform BubbleActiveHourglass;
    public AgeControlButton DestroyBubbleButton;
    public Texture2D LockIcon;
    public Texture2D FreeIcon;

    public GuiTimeBubble GuiTimeBubble { get; private set; }

    /// <summary>
    /// The client must not be null here, because its AgeTransform becomes the tooltip anchor.
    /// </summary>
    public void BindAsEmpty(bool isLocked, GameObject client)
    {
        this.Unbind();

        this.BubbleIcon.Image = isLocked ? this.LockIcon : this.FreeIcon;
        this.AgeTransform.Enable = false;
        this.DestroyBubbleButton.Visible = false;
        this.BubbleActiveHourglass.Visible = false;

        AgeTooltip tooltip = AgeTransform.AgeTooltip;
        tooltip.Content = Gui.Localize("%TimeBubbleStockPanelEmptySlot");
        tooltip.Anchor = client.GetComponent<AgeTransform>();
        tooltip.AnchorMode = AgeTooltipAnchorMode.MIDDLE;

    }

    public void Bind(GuiTimeBubble guiTimeBubble, GameObject client)
    {
        this.Unbind();

        this.GuiTimeBubble = guiTimeBubble;
        this.BubbleIcon.Image = Gui.GetTexture(this.GuiTimeBubble.Definition.Name, Gui.ImageSize.Small);
        this.DestroyBubbleButton.Visible = true;

        // A non-null TimeBubble marks a bubble that is present in the world. Its hourglass
        // modifiers start only when they are not already running, so a rebind does not restart
        // them.
        this.BubbleActiveHourglass.Visible = this.GuiTimeBubble.TimeBubble != null;
        if (this.BubbleActiveHourglass.Visible && this.BubbleActiveHourglass.ModifiersRunning == false)
        {
            this.BubbleActiveHourglass.StartAllModifiers(true);
        }

        AgeTooltip tooltip = AgeTransform.AgeTooltip;
        AgeTooltip destroyBubbleTooltip = this.DestroyBubbleButton.AgeTransform.AgeTooltip;

        if (this.GuiTimeBubble != null)
        {
            tooltip.Class = this.GuiTimeBubble.TooltipClass;
            tooltip.Target = this.GuiTimeBubble;
            tooltip.Anchor = client != null ? client.GetComponent<AgeTransform>() : null;
            tooltip.AnchorMode = AgeTooltipAnchorMode.MIDDLE;
            // The main tooltip follows IsActive, while the destroy tooltip follows TimeBubble,
            // mirroring the split in the click and validation handlers.
            tooltip.Content = this.GuiTimeBubble.IsActive
                ? "%TimeBubbleStockPanelSpawnedBubbleClickActionDescription"
                : "%TimeBubbleStockPanelBubbleInStockClickActionDescription";
            destroyBubbleTooltip.Content = this.GuiTimeBubble.TimeBubble != null
                                               ? "%TimeBubbleStockPanelDestroySpawnedBubbleDescription"
                                               : "%TimeBubbleStockPanelDestroyBubbleInStockDescription";
        }

        this.AgeTransform.Enable = true;
    }

    public void Unbind()
    {
        // Resets interaction and tooltip state as well as the data, because Bind and BindAsEmpty
        // both call this first on a reused slot.
        this.AgeTransform.OnResetInteraction();
        this.BubbleIcon.Image = null;
        this.DestroyBubbleButton.Visible = false;
        this.GuiTimeBubble = null;

        AgeTooltip tooltip = AgeTransform.AgeTooltip;
        tooltip.Anchor = null;
        tooltip.Class = string.Empty;
        tooltip.ReleaseData();
        this.DestroyBubbleButton.AgeTransform.AgeTooltip.ReleaseData();
    }

    #region Callbacks

    private void OnClickBubbleCb(object sender = null)
    {
        if (this.GuiTimeBubble != null)
        {
            if (this.GuiTimeBubble.IsActive)
            {
                // Reads TimeBubble.GalaxyPosition, so an active bubble is expected to have a
                // TimeBubble.
                Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GuiTimeBubble.TimeBubble.GalaxyPosition);
            }
            else
            {
                ICursorService cursorService = Services.GetService<ICursorService>();
                cursorService.ChangeCursor(typeof(TimeBubbleCursor), new object[] { this.GuiTimeBubble.Name });
            }
        }
    }

    private void OnClickDestroyBubbleCb(object sender = null)
    {
        string message = (this.GuiTimeBubble.TimeBubble != null) ? Gui.Localize("%TimeBubbleStockPanelDestroyBubbleConfirmation") : Gui.Localize("%TimeBubbleStockPanelRemoveBubbleConfirmation");
        Gui.GuiService.ShowMessage(message, MessageBoxType.INFORMATIVE, new MessageBoxResultEventArgs.EventHandler(this.OnDestroyBubbleValidation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
    }

    private void OnDestroyBubbleValidation(object sender, MessageBoxResultEventArgs e)
    {
        // Only OK acts; cancelling leaves the bubble unchanged.
        if (e.Result == MessageBoxResult.Ok)
        {
            Gui.AssertNotNull(this.GuiTimeBubble);

            IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();

            // A bubble still in stock is changed through OrderAddTimeBubbleStock with -1 for its
            // definition, while a spawned bubble is destroyed through its GUID.
            if (this.GuiTimeBubble.TimeBubble == null)
            {
                OrderAddTimeBubbleStock order = new OrderAddTimeBubbleStock(Gui.PlayerEmpire.Index, this.GuiTimeBubble.Definition.Name, -1);
                Gui.GetActivePlayerController().PostOrder(order);
            }
            else
            {
                OrderDestroyTimeBubble order = new OrderDestroyTimeBubble(playerControllerRepository.ActivePlayerController.Empire.Index, this.GuiTimeBubble.TimeBubble.GUID);
                playerControllerRepository.ActivePlayerController.PostOrder(order);
            }
        }
    }

    #endregion
}
