/*
 * Lists an empire's star systems whose construction queue is empty, and dismisses itself when no
 * row is visible. Refresh resolves the notification's star-system GUIDs through the weakly held
 * entity repository into privateStarSystemList, sizes the table to that list and binds each row. A
 * row is bound only while its system still has zero pending constructions; otherwise it is
 * unbound. OnBeginShow forces an immediate refresh so that OnEndShow counts rows built from
 * current data and calls OnDismissCb when none is visible.
 */
#region using declarations

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#endregion

public class ConstructionQueueEmptyNotificationWindow : NotificationWindow
{
    #region Fields

    public Transform ConstructionQueueEmptyLinePrefab;
    public AgeTransform ConstructionQueueEmptyLinesTable;
    public float MaxMainContainerHeight;

    /// <summary>
    /// Set once the game's service is available and cleared on release; Refresh reads its Target
    /// without a null check.
    /// </summary>
    WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    /// <summary>
    /// Reused list of resolved systems, cleared both at the start of each refresh and on release.
    /// </summary>
    System.Collections.Generic.List<ColonizedStarSystem> privateStarSystemList = new System.Collections.Generic.List<ColonizedStarSystem>();

    #endregion

    #region Properties

    NotificationConstructionQueueEmpty NotificationConstructionQueueEmpty { get; set; }

    #endregion

    #region Methods

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(delegate(WeakReference<IGameEntityRepositoryService> serviceWeakRef)
        {
            this.gameEntityRepository = serviceWeakRef;
        });
    }

    protected override void OnGameReleasing()
    {
        this.privateStarSystemList.Clear();
        this.gameEntityRepository = null;
        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.RefreshNow();
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();

        if (ConstructionQueueEmptyLinesTable.GetVisibleChildrenCount() == 0)
        {
            OnDismissCb(null);
        }
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationConstructionQueueEmpty = this.GuiNotification as NotificationConstructionQueueEmpty;
        Gui.AssertNotNull(this.NotificationConstructionQueueEmpty);

        IGameEntity gameEntity;
        // A missing empire only logs an error; the refresh continues, and the looked-up entity
        // isn't used afterwards.
        if (!this.gameEntityRepository.Target.TryGetValue(this.NotificationConstructionQueueEmpty.EmpireGUID, out gameEntity))
        {
            Gui.LogError("No Empire found with GUID : {0}", new object[] { this.NotificationConstructionQueueEmpty.EmpireGUID });
        }

        this.privateStarSystemList.Clear();

        for (int i = 0; i < this.NotificationConstructionQueueEmpty.StarSystemGUIDs.Count; i++)
        {
            IGameEntity gameEntitySystem;
            // GUIDs that can't be found are skipped. A found entity that isn't a
            // ColonizedStarSystem is added as null by the cast, and the bind callback skips it.
            // For example, 3 GUIDs with one missing give 2 rows.
            if (this.gameEntityRepository.Target.TryGetValue(this.NotificationConstructionQueueEmpty.StarSystemGUIDs[i], out gameEntitySystem))
                this.privateStarSystemList.Add(gameEntitySystem as ColonizedStarSystem);
        }

        ConstructionQueueEmptyLinesTable.ReserveChildren(this.privateStarSystemList.Count, ConstructionQueueEmptyLinePrefab, "EmptySystemQueueLine");
        ConstructionQueueEmptyLinesTable.RefreshChildrenIList(this.privateStarSystemList, this.BindConstructionQueueEmptyLine);
        ConstructionQueueEmptyLinesTable.ArrangeChildren(false);
    }

    private void BindConstructionQueueEmptyLine(AgeTransform tableItem, ColonizedStarSystem colonizedStarSystem, int index)
    {
        var constructionEmptyQueueLine = tableItem.GetComponent<ConstructionQueueEmptyNotificationLine>();
        // Rows whose line component or system is null are left untouched.
        if (constructionEmptyQueueLine != null && colonizedStarSystem != null)
        {
            DepartmentOfIndustry industry = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
            // The queue is checked again at bind time, so a system that has received a
            // construction since the notification is unbound instead of shown.
            if (industry.GetConstructionQueue(colonizedStarSystem).PendingConstructions.Count == 0)
            {
                constructionEmptyQueueLine.Bind(colonizedStarSystem, this.gameObject);
                constructionEmptyQueueLine.RefreshContent();
            }
            else
            {
                constructionEmptyQueueLine.Unbind();
            }
        }
    }

    private void OnSelectSystemCb(ColonizedStarSystem colonizedStarSystem)
    {
        // Switches to the management view of the system's node and closes the notification.
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizedStarSystem.Node.GUID);
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
    }
    #endregion
}
