/*
 * Shows one DLC in a list with portrait, title, type and description. Depending on ownership it
 * also shows an activation toggle or a buy button. Refresh binds the client GameObject and GuiDLC
 * and sets every widget. The toggle callback reports to that client through SendMessage. The buy
 * callback opens the store through the Steam overlay, or through the system browser when Steam is
 * not running.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using Cyrotor.Interop.Steamworks;
using UnityEngine;

/// <summary>
/// Represents a generic item in a list of DLC.
/// </summary>
public class DLCItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveImage PortraitImage;
    public AgeTransform IconGroup;
    public AgePrimitiveImage IconImage;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel TypeLabel;
    public AgeControlScrollView DescriptionScrollView;
    public AgePrimitiveLabel DescriptionLabel;
    public AgeControlToggle ActivateToggle;
    public AgeControlButton BuyButton;

    #endregion Unity Serialized Fields

    #region Private Fields

    /// <summary>
    /// Receiver of the OnToggleDLCItem message, replaced on each Refresh.
    /// </summary>
    private GameObject client;

    #endregion Private Fields

    #region Properties

    /// <summary>
    /// Gets or sets the GUI DLC.
    /// </summary>
    /// <value>
    /// The GUI DLC.
    /// </value>
    public GuiDLC GuiDLC { get; set; }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Can be called repeatedly for different DLCs. Each branch sets the visibility of the toggle,
    /// buy button and icon group, so a reused item shows the right controls.
    /// </summary>
    public void Refresh(GameObject client, GuiDLC guiDLC, bool activated)
    {
        this.client = client;
        this.GuiDLC = guiDLC;

        this.PortraitImage.Image = this.GuiDLC.GetImage(Gui.ImageSize.Medium);
        this.TitleLabel.Text = this.GuiDLC.Title;
        this.TypeLabel.Text = this.GuiDLC.LocalizedTypeTitle;
        this.DescriptionLabel.Text = this.GuiDLC.Description;
        // The scroll view recomputes its position after the description text changes.
        this.DescriptionScrollView.OnPositionRecomputed();

        // Addons show no toggle, buy button or icon.
        if (this.GuiDLC.Type == DownloadableContentType.Addon)
        {
            this.ActivateToggle.Visible = false;
            this.BuyButton.Visible = false;
            this.IconGroup.Visible = false;
        }
        else
        {
            this.IconGroup.Visible = true;
            this.IconImage.Image = this.GuiDLC.GetImage(Gui.ImageSize.Small);

            // Accessibility is tested as a flag set. Subscribed DLCs get the toggle; all others
            // get the buy button.
            bool subscribed = (this.GuiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Subscribed) == DownloadableContentAccessibility.Subscribed;
            if (subscribed)
            {
                this.ActivateToggle.AgeTransform.Visible = true;
                this.BuyButton.AgeTransform.Visible = false;

                this.ActivateToggle.State = activated;

                bool installed = (this.GuiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Installed) == DownloadableContentAccessibility.Installed;
                // The toggle is usable only when dynamic activation is supported and the DLC is
                // installed. A subscribed but uninstalled DLC also gets a coming-soon failure
                // tooltip when a tooltip exists.
                this.ActivateToggle.AgeTransform.Enable = (this.GuiDLC.DownloadableContent.IsDynamicActivationEnabled && installed);

                if (!installed && this.ActivateToggle.AgeTransform.AgeTooltip != null)
                {
                    this.ActivateToggle.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(string.Empty, (string)FailureFlags.ComingSoon);
                }
            }
            else
            {
                this.BuyButton.AgeTransform.Visible = true;

                ISteamService steamService = Services.GetService<ISteamService>();

                // The buy button is disabled while Steam is not running.
                this.BuyButton.Enable = steamService.IsSteamRunning;
                this.ActivateToggle.AgeTransform.Visible = false;
            }
        }

        this.AgeTransform.ArrangeChildren();
    }

    #endregion Public Methods

    #region AgeControlToggle Callbacks

    private void OnToggleActivationCb(GameObject obj = null)
    {
        if (this.client == null)
        {
            return;
        }

        client.SendMessage("OnToggleDLCItem", this);
    }

    /// <summary>
    /// App ids 0 and UInt32.MaxValue do nothing. Any other id opens the store in the Steam overlay
    /// when Steam runs. Otherwise it starts the store web page for that id through Process.Start.
    /// </summary>
    private void OnBuyCb(GameObject obj = null)
    {
        ISteamService steamService = Services.GetService<ISteamService>();
        if (this.GuiDLC.DownloadableContent.SteamAppId != 0 && this.GuiDLC.DownloadableContent.SteamAppId != UInt32.MaxValue)
        {
            if ((steamService != null) && (steamService.IsSteamRunning))
            {
                SteamAPI.SteamFriends.ActivateGameOverlayToStore(this.GuiDLC.DownloadableContent.SteamAppId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
            }
            else
            {
                System.Diagnostics.Process.Start("http://store.steampowered.com/app/" + this.GuiDLC.DownloadableContent.SteamAppId);
            }
        }
    }

    #endregion AgeControlToggle Callbacks
}
