/*
 * Presents one mod filter as a labelled toggle with a tooltip. Refresh binds the client and filter
 * and copies the filter's title, active state and description. The toggle callback writes the new
 * state back into the GuiModFilter and then notifies the client with OnToggleModFilterCb.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Represents the definition of a mod filter (i.e. one of the IModFilter validator).
/// </summary>
public class ModFilterItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveLabel FilterTitle;
    public AgeControlToggle FilterToggle;
    public AgeTooltip FilterTooltip;

    #endregion Unity Serialized Fields

    #region Properties

    /// <summary>
    /// Gets the GUI mod filter.
    /// </summary>
    public GuiModFilter GuiModFilter { get; private set; }

    #endregion Properties

    #region Private Fields

    private GameObject client;

    #endregion Private Fields

    #region Public Methods

    public void Refresh(GameObject client, GuiModFilter guiModFilter)
    {
        this.client = client;
        this.GuiModFilter = guiModFilter;
        this.FilterTitle.Text = this.GuiModFilter.Title;
        this.FilterToggle.State = this.GuiModFilter.Active;
        this.FilterTooltip.Content = this.GuiModFilter.Description;
    }

    #endregion Public Methods

    #region AgeControlToggle Callbacks

    private void OnToggleCb(GameObject obj = null)
    {
        // The filter is updated before the message is sent, so the client reads the new value.
        // Without a client the change is only stored.
        this.GuiModFilter.Active = this.FilterToggle.State;
        if (this.client != null)
        {
            client.SendMessage("OnToggleModFilterCb");
        }
    }

    #endregion AgeControlToggle Callbacks
}
