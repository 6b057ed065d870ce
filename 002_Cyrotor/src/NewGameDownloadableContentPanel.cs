/*
 * Shows, on the new game screen, the addon DLCs whose accessibility includes Shared, as a table of
 * minimal DLC icons. While shown, the panel subscribes to the current session's change and lobby
 * data events through a weak reference. Either event marks it dirty, so Refresh rebuilds the list
 * and table. Hiding clears the list, drops the session and its subscriptions, and clears the dirty
 * flag.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// This PUI panel controls the DLC tab of the new game screen.
/// </summary>
public class NewGameDownloadableContentPanel : GuiPanel, INewGameCustomPanel
{
    #region Unity Serialized Fields

    public AgeTransform MainContent;

    public UnityEngine.Transform DLCItemPrefab;
    public AgeTransform DLCItemsTable;

    #endregion Unity Serialized Fields

    #region Privates Fields

    /// <summary>
    /// Rebuilt from the DLC service on every Refresh and emptied on hide.
    /// </summary>
    private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();

    /// <summary>
    /// Weak reference to the session, read and written only through the Session property.
    /// </summary>
    private Cyrotor.WeakReference<Session> privateSessionWeakRef;

    #endregion Privates Fields

    #region Private Properties

    /// <summary>
    /// The setter first unsubscribes from the previous session if it is still alive, then
    /// subscribes to the new one. Setting null only unsubscribes, and setting the same session
    /// again does not add a second subscription.
    /// </summary>
    private Session Session
    {
        get
        {
            if (privateSessionWeakRef == null)
                return null;
            else
                return privateSessionWeakRef.Target;
        }
        set
        {
            if (privateSessionWeakRef != null && privateSessionWeakRef.Target != null)
            {
                privateSessionWeakRef.Target.SessionChange -= this.Session_SessionChange;
                privateSessionWeakRef.Target.LobbyDataChange -= this.Session_LobbyDataChange;
            }

            privateSessionWeakRef = null;

            if (value != null)
            {
                privateSessionWeakRef = new Cyrotor.WeakReference<Session>(value);
            }

            if (privateSessionWeakRef != null && privateSessionWeakRef.Target != null)
            {
                privateSessionWeakRef.Target.SessionChange += this.Session_SessionChange;
                privateSessionWeakRef.Target.LobbyDataChange += this.Session_LobbyDataChange;
            }
        }
    }

    #endregion Private Properties

    #region INewGameCustomPanel

    /// <summary>
    /// The new game screen argument is not used; loading goes through the panel's own Load.
    /// </summary>
    public void Load(NewGameScreen newGameScreen)
    {
        this.Load();
    }

    #endregion INewGameCustomPanel

    #region GuiPanel Methods

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        ISessionService sessionService = Services.GetService<ISessionService>();
        // The cast yields null when the service's session is not a Session, and then no events are
        // subscribed.
        this.Session = sessionService.Session as Session;
                
        this.Dirty = true;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.filteredGuiDLCs.Clear();
        this.Session = null;
        this.Dirty = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.FilterGuiDLCList();

        if (this.filteredGuiDLCs.Count > 0)
        {
            this.MainContent.Visible = true;
            // Children are reserved up to the list size from the prefab, each one is bound by
            // RefreshDLCItem, and the table is arranged. An empty list hides the whole content
            // instead.
            this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLC Item");
            this.DLCItemsTable.RefreshChildrenIList<GuiDLC>(filteredGuiDLCs, RefreshDLCItem);
            this.DLCItemsTable.ArrangeChildren();
        }
        else
        {
            this.MainContent.Visible = false;
        }
    }
    #endregion GuiPanel Methods

    #region Private Methods

    /// <summary>
    /// Keeps only Addon contents whose accessibility has the Shared flag. Each is wrapped by name
    /// into its GuiDLC from the wrapper provider, in the service's enumeration order.
    /// </summary>
    private void FilterGuiDLCList()
    {
        this.filteredGuiDLCs.Clear();

        IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();

        foreach (var downloadableContent in dlcService.EnumerableDownloadableContents)
        {
            // filter non-standard dlcs
            if (downloadableContent.Type != DownloadableContentType.Addon)
            {
                continue;
            }

            // filter unshared dlcs
            if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Shared) == 0)
            {
                continue;
            }

            var guiDLC = Gui.GuiWrapperProviderService.GetGuiDLC((string)downloadableContent.Name);
            this.filteredGuiDLCs.Add(guiDLC);
        }
    }

    private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
    {
        DLCItemMinimal dlcItem = tableItem.GetComponent<DLCItemMinimal>();
        if (dlcItem != null)
        {
            // With HandleAccessibility off, DLCItemMinimal leaves the icon enabled whatever the
            // install state. The tooltip class is set after Refresh so it replaces the class
            // Refresh copied, and the tooltip is anchored to the item.
            guiDLC.HandleAccessibility = false;
            dlcItem.Refresh(guiDLC);
            dlcItem.Tooltip.Class = "DLCItemWithAnchors";
            dlcItem.Tooltip.Anchor = dlcItem.AgeTransform;
            dlcItem.Tooltip.AnchorMode = AgeTooltipAnchorMode.AutomaticBound;
        }
    }

    #endregion Privates Methods

    #region Service Event Handlers

    /// <summary>
    /// Both session events only mark the panel dirty; the rebuild happens on the next Refresh.
    /// </summary>
    private void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        this.Dirty = true;
    }

    #endregion Service Event Handlers
}
