/*
 * Displays one entry of the modding screen's mod list. The entry holds either a loaded mod or a
 * placeholder for a mod still downloading. Bind stores the owning panel, the slot and an optional
 * failure flag, fills labels and the portrait, and lays out the publishing button. It then calls
 * RefreshProgress and Refresh, which can also be called later on their own but rely on the
 * GuiModSlot and client that Bind set. Toggle callbacks do not change screen state themselves:
 * they forward clicks to the panel's AgeTransform through Unity SendMessage, passing this item's
 * GameObject.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Represents a generic item in a list of mods.
/// </summary>
public class AvailableModItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgeTooltip Tooltip;
    public AgeTransform ModContent;

    #region Selection Nested Items
    public AgeControlToggle SelectionToggle;
    public AgeTransform ToggleContentTable;
    public AgeTransform ToggleSecondaryGroup;
    public AgeTransform ToggleFrame;
    public AgePrimitiveLabel OrderNumberLabel;
    #endregion Nested Items

    #region Main Nested Group
    public AgePrimitiveLabel ModTitleLabel;
    public AgePrimitiveTexture ModPortraitTexture;
    public AgePrimitiveLabel ModTypeLabel;
    public AgeTransform ModAuthorGroup;
    public AgePrimitiveLabel ModAuthorLabel;
    public AgePrimitiveLabel ModFolderLabel;

    public AgeTransform UploadGroup;
    public AgeTransform UploadGauge;
    public AgePrimitiveLabel UploadTitle;

    public AgeTransform PublishingButton;
    public AgeControlToggle ActivationToggle;
    #endregion Main Nested Group

    #region DownloadDummy Nested Group
    public AgeTransform DownloadContent;
    public AgeTransform DownloadGauge;
    public AgePrimitiveLabel DownloadTitle;
    #endregion DownloadDummy Nested Group

    #endregion Unity Serialized Fields

    #region Private Fields

    /// <summary>
    /// Panel that owns this item, set by Bind. It is read for modding screen state and is the
    /// SendMessage target of the toggle callbacks.
    /// </summary>
    protected IModdingPanel client;
    /// <summary>
    /// Optional failure key. When it is non-null it produces the red tooltip text and disables the
    /// selection toggle.
    /// </summary>
    protected StaticString failureFlag;
    #endregion Private Fields

    /// <summary>
    /// Gets or sets the GUI mod slot.
    /// </summary>
    /// <value>
    /// The GUI mod slot.
    /// </value>
    public GuiModSlot GuiModSlot { get; private set; }

    /// <summary>
    /// Binds the specified GUI mod.
    /// </summary>
    /// <param name="guiModSlot">The GUI mod slot.</param>
    /// <param name="imageSize">The mod preview image size.</param>
    /// <param name="orderIndex">The index of the targeted element in an ordered list, or -1 to leave this field blank.</param>
    /// <param name="failureFlag">The failure flag.</param>
    public void Bind(IModdingPanel client, GuiModSlot guiModSlot, StaticString imageSize, int orderIndex, StaticString failureFlag = null)
    {
        // These three fields are set first because everything below, and the later
        // RefreshProgress, Refresh and callback calls, read them.
        this.client = client;
        this.GuiModSlot = guiModSlot;
        this.failureFlag = failureFlag;

        // Index 0 shows the localized one-character standalone marker with a description tooltip.
        // A positive index shows its number, so 3 shows "3". Any negative value such as -1 leaves
        // the label empty and releases the tooltip.
        if (orderIndex == 0)
        {
            this.OrderNumberLabel.Text = Gui.Localize("%ModTypeStandaloneTitleOneChar");
            this.OrderNumberLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%ModTypeStandaloneDescription");
        }
        else
        {
            this.OrderNumberLabel.Text = (orderIndex > 0) ? orderIndex.ToString() : string.Empty;
            this.OrderNumberLabel.AgeTransform.AgeTooltip.ReleaseData();
        }

        // A slot without a GuiMod is a download placeholder, so title and portrait are only filled
        // when a mod exists.
        if (this.GuiModSlot.GuiMod != null)
        {
            this.ModTitleLabel.Text = this.GuiModSlot.Title;
            this.ModPortraitTexture.Texture = this.GuiModSlot.GuiMod.GetImage(imageSize);
        }

        if (this.failureFlag != null)
        {
            // The flag is wrapped into a %Failure…Description key, localized and colorized red.
            // With no flag the tooltip data is released so no text from an earlier Bind remains.
            this.Tooltip.Content = Gui.ColorizeText(Gui.Localize("%Failure" + this.failureFlag + "Description"), "#E73C3C#");
        }
        else
        {
            this.Tooltip.ReleaseData();
        }

        // Chooses between the mod content view and the download placeholder view.
        if (this.GuiModSlot.GuiMod != null)
        {
            this.ModContent.Visible = true;
            this.DownloadContent.Visible = false;

            this.ModAuthorLabel.Text = Gui.Localize("%ModAuthorTitle", Gui.HighlightText(this.GuiModSlot.GuiMod.Author));
            this.ModTypeLabel.Text = this.GuiModSlot.GuiMod.LocalizedTypeTitle;
            this.ModTypeLabel.AgeTransform.AgeTooltip.Content = this.GuiModSlot.GuiMod.LocalizedTypeDescription;
            this.ModFolderLabel.Text = this.GuiModSlot.GuiMod.FolderNameTitle;
            this.ModFolderLabel.AgeTransform.AgeTooltip.Content = this.GuiModSlot.GuiMod.FolderNameDescription;


            // The publish button appears only for local mods while the Steam UGC service runs. Its
            // width is taken from the selection toggle's right margin and subtracted from the
            // group's 160 base width scaled by the upscale factor; the frame gets the opposite
            // margin. At factor 1 with a 40-wide button, the group becomes 120.
            if (this.GuiModSlot.GuiMod.IsLocal &&
                this.client.ModdingScreen.SteamUGCService.IsSteamUGCRunning)
            {
                this.PublishingButton.Visible = true;
                this.SelectionToggle.AgeTransform.PixelMarginRight = this.PublishingButton.Width;
                this.ToggleFrame.PixelMarginRight = -this.PublishingButton.Width;
                this.ToggleSecondaryGroup.Width = 160 * AgeUtils.CurrentUpscaleFactor() - this.PublishingButton.Width;
                // A positive PublishedFileId selects the update description rather than the
                // first-publish description.
                this.PublishingButton.AgeTooltip.Content = (this.GuiModSlot.GuiMod.PublishedFileId > 0) ? "%ModdingScreenUpdateModButtonDescription" : "%ModdingScreenPublishModButtonDescription";
            }
            else
            {
                // Without the button, margins return to 0 and the group takes its full scaled
                // width, undoing layout from an earlier Bind.
                this.PublishingButton.Visible = false;
                this.SelectionToggle.AgeTransform.PixelMarginRight = 0;
                this.ToggleFrame.PixelMarginRight = 0;
                this.ToggleSecondaryGroup.Width = 160 * AgeUtils.CurrentUpscaleFactor();
            }
            // Selection is disabled for failed mods. The children are then rearranged so the new
            // margins and widths take effect.
            this.SelectionToggle.AgeTransform.Enable = this.failureFlag == null;
            this.SelectionToggle.AgeTransform.ArrangeChildren(false);
        }
        else
        {
            this.ModContent.Visible = false;
            this.DownloadContent.Visible = true;
        }

        // RefreshProgress may switch back to the download view for a downloading slot, overriding
        // the visibility chosen above.
        this.RefreshProgress();

        this.Refresh();
    }

    /// <summary>
    /// A mod counts as activated when any entry of ActivatedGuiMods has the same Name, found by a
    /// linear search that stops at the first match. Selection instead compares the GuiMod by
    /// reference with SelectedGuiMod. Placeholder slots show both toggles off.
    /// </summary>
    public void Refresh()
    {
        if (this.GuiModSlot.GuiMod != null)
        {
            bool activatedState = false;
           
            for (int i = 0; i < client.ModdingScreen.ActivatedGuiMods.Count; i++)
            {
                if (client.ModdingScreen.ActivatedGuiMods[i].Name == this.GuiModSlot.GuiMod.Name)
                {
                    activatedState = true;
                    break;
                }
            }
            // Force the Activation toggle to active when a custom configuration is set 
            if (this.client.ModdingScreen.AvailableModsPanel.CustomConfiguration != null && !activatedState)
            {
                // The mod is treated as active, and OnToggleActivationCb sends the panel the same
                // activation message a click would send.
                activatedState = true;
                this.OnToggleActivationCb();
            }
            
            this.ActivationToggle.State = activatedState;
            this.SelectionToggle.State = this.GuiModSlot.GuiMod == client.ModdingScreen.SelectedGuiMod;
        }
        else
        {
            this.ActivationToggle.State = false;
            this.SelectionToggle.State = false;
        }
        // Lock the ActivationToggle when a custom configuration is set
        this.ActivationToggle.Enable = client.ModdingScreen.AvailableModsPanel.CustomConfiguration == null;
    }

    /// <summary>
    /// Picks the upload, download or idle view from the slot's flags. The upload view requires a
    /// GuiMod, while the download check runs even without one. Progress is multiplied by 100 into a
    /// percent width, and a gauge stays hidden until it exceeds 1, so progress 0.005 gives 0.5 and
    /// remains hidden.
    /// </summary>
    public void RefreshProgress()
    {
        if (this.GuiModSlot.GuiMod != null &&
            this.GuiModSlot.IsUploading)
        {
            this.ModAuthorGroup.Visible = false;
            this.UploadGroup.Visible = true;

            this.UploadGauge.PercentRight = this.GuiModSlot.Progress * 100;
            this.UploadGauge.Visible = this.UploadGauge.PercentRight > 1;
            this.UploadTitle.Text = Gui.Localize("%ModUploadingTitle");

            // Publishing is blocked while an upload runs and enabled again in the idle branch.
            this.PublishingButton.Enable = false;
        }
        else if (this.GuiModSlot.IsDownloading)
        {
            this.ModContent.Visible = false;
            this.DownloadContent.Visible = true;

            this.DownloadGauge.PercentRight = this.GuiModSlot.Progress * 100;
            this.DownloadGauge.Visible = this.DownloadGauge.PercentRight > 1;
            this.DownloadTitle.Text = Gui.Localize("%ModDownloadingTitle");
        }
        else
        {
            // The idle branch does not touch ModContent or DownloadContent, so the view chosen by
            // Bind stays as it was.
            this.ModAuthorGroup.Visible = true;
            this.UploadGroup.Visible = false;

            this.PublishingButton.Enable = true;
        }
    }

    #region AgeControlToggle Callbacks

    /// <summary>
    /// Rejects placeholder slots and otherwise lets the panel handle the selection change.
    /// </summary>
    private void OnToggleSelectionCb(GameObject obj = null)
    {
        if (this.GuiModSlot.GuiMod == null)
        {
            Gui.LogError("Trying to select a GuiModSlot with no GuiMod. This item should be disabled.");
            return;
        }

       this.client.AgeTransform.SendMessage("OnToggleSelectionModItem", this.gameObject);
    }

    private void OnToggleActivationCb(GameObject obj = null)
    {
        if (this.GuiModSlot.GuiMod == null)
        {
            Gui.LogError("Trying to select a GuiModSlot with no GuiMod. This item should be disabled.");
            return;
        }

        this.client.AgeTransform.SendMessage("OnToggleActivationModItem", this.gameObject);
    }

    /// <summary>
    /// Delegates publishing to the modding screen. Placeholder slots are ignored without logging.
    /// </summary>
    private void OnPublishCb(GameObject obj = null)
    {
        if (this.GuiModSlot.GuiMod == null)
        {
            return;
        }

        this.client.ModdingScreen.PublishMod(this.GuiModSlot.GuiMod);
    }

    /// <summary>
    /// Forces selection on and flips activation locally before sending both messages, so the
    /// toggles show the new state at once. The selection message is sent before the activation
    /// message.
    /// </summary>
    private void OnDoubleClickSelectionCb(GameObject obj = null)
    {
        if (this.GuiModSlot.GuiMod == null)
        {
            Gui.LogError("Trying to double click a GuiModSlot with no GuiMod. This item should be disabled.");
            return;
        }

        this.SelectionToggle.State = true;
        this.ActivationToggle.State = !this.ActivationToggle.State;
        OnToggleSelectionCb(obj);
        OnToggleActivationCb(obj);
    }
    #endregion AgeControlToggle Callbacks
}
