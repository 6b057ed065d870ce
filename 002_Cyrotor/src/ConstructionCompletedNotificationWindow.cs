/*
 * Lists completed constructions as table rows. The entity repository is kept as a weak reference
 * once the game's service is available, and dropped when the game is released. Each Refresh
 * re-reads the notification, reserves one row per completed construction and binds each row by
 * looking up its context GUID in that repository and its constructible name in the constructible
 * repository. It then arranges the table and the outer container, and any row whose entity or
 * constructible can't be found is unbound and hidden.
 */
#region using declarations

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#endregion

public class ConstructionCompletedNotificationWindow : NotificationWindow
{
    #region Fields
    public Transform CompletedConstructionLinePrefab;
    public AgeTransform CompletedConstructionLinesTable;
    public AgeTransform ContentContainer;
    public float MaxMainContainerHeight;
    /// <summary>
    /// Assigned in OnGameCreated and cleared in OnGameReleasing. Rows read its Target without a
    /// null check, so they need a created game.
    /// </summary>
    private WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    #endregion

    #region Properties
    private NotificationConstructionsCompleted NotificationConstructionsCompleted { get; set; }
    #endregion

    #region Methods

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        // Waits until the service exists, then stores the weak reference.
        yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(delegate(WeakReference<IGameEntityRepositoryService> serviceWeakRef)
        {
            this.gameEntityRepository = serviceWeakRef;
        });
    }

    protected override void OnGameReleasing()
    {
        this.gameEntityRepository = null;
        base.OnGameReleasing();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationConstructionsCompleted = this.GuiNotification as NotificationConstructionsCompleted;
        Gui.AssertNotNull(this.NotificationConstructionsCompleted);
        // Reserves one row per entry, then binds the rows in list order.
        this.CompletedConstructionLinesTable.ReserveChildren(this.NotificationConstructionsCompleted.ConstructionsCompleted.Count, this.CompletedConstructionLinePrefab, "CompletedConstructionLine");
        this.CompletedConstructionLinesTable.RefreshChildrenIList(this.NotificationConstructionsCompleted.ConstructionsCompleted, this.BindCompletedConstructionLine);
        this.CompletedConstructionLinesTable.ArrangeChildren(false);

        // The outer container is arranged after the table, so its layout uses the rows just
        // arranged.
        this.ContentContainer.ArrangeChildren(false);
    }

    private void BindCompletedConstructionLine(AgeTransform tableItem, NotificationConstructionsCompleted.ConstructionCompleted constructionCompleted, int index)
    {
        var constructionCompletedLine = tableItem.GetComponent<ConstructionCompletedNotificationLine>();
        if (constructionCompletedLine != null)
        { 
            IGameEntity gameEntity;
            // Both lookups must succeed for the row to be bound; a failure of either one unbinds
            // and hides the row.
            if (this.gameEntityRepository.Target.TryGetValue(constructionCompleted.ContextGUID, out gameEntity))
            {
                IConstructible constructible = null;
                if (Services.GetService<IConstructibleRepositoryService>().TryGetValue(constructionCompleted.ConstructibleName, out constructible))
                {
                    constructionCompletedLine.Bind(gameEntity, constructible, this.gameObject);
                    constructionCompletedLine.RefreshContent();
                }
                else
                {
                    constructionCompletedLine.Unbind();
                    constructionCompletedLine.AgeTransform.Visible = false;
                }
            }
            else
            {
                constructionCompletedLine.Unbind();
                constructionCompletedLine.AgeTransform.Visible = false;
            }
        }
    }

    /// <summary>
    /// Switches to the management view of the system's node and closes the notification.
    /// </summary>
    private void OnSelectSystemCb(ColonizedStarSystem colonizeStarSystem)
    {
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizeStarSystem.Node.GUID);
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
    }

    private void OnSystemStateChanged()
    {
        // Only marks the window dirty, so the rows are rebuilt on the next Refresh.
        this.Dirty = true;
    }
    #endregion
}
