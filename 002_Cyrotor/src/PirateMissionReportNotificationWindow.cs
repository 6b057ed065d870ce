/*
 * Fills a pirate mission report notification with the interruption cause, ship and blockade
 * counts, and two tables of leeched resources: the raw amounts and what the player gained.
 * OnBeginShow reads the notification, sets the labels and rebuilds both tables through
 * RefreshLeechedResourcesTable, which binds one ResourceItem per dictionary entry. The details
 * panel is expanded or collapsed by OnMissionReportCb, which plays the panel's modifiers according
 * to the toggle. On the first show the toggle stays hidden until OnEndShow reveals it with its
 * modifiers; on later shows it is visible from the start.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Object = UnityEngine.Object;

public class PirateMissionReportNotificationWindow : NotificationWindow
{
    [Header("Cause")]
    public AgePrimitiveLabel CauseLabel;

    [Header("Mission Report Details")]
    public AgeTransform MissionReportPanel;
    public AgeControlToggle MissionReportToggle;
    public AgePrimitiveLabel DestroyedShipsCountLabel;
    public AgePrimitiveLabel DamagedShipsCountLabel;
    public AgePrimitiveLabel TurnsSpentBlockadingLabel;
    public AgeTransform RawLeechedResourcesLine;
    public Transform ResourceItemPrefab;
    public AgeTransform RawLeechedResourcesTable;
    public AgeTransform RawLeechedResourcesNoneLabel;

    [Header("Resources Gained")]
    public AgeTransform PlayerLeechedResourcesTable;
    public AgeTransform PlayerLeechedResourcesNoneLabel;

    /// <summary>
    /// Unscaled floor for the raw leeched resources line height; scaled by the current upscale
    /// factor in RealMinMissionReportLineHeight.
    /// </summary>
    public float MinMissionReportLineHeight = 32f;

    private NotificationPirateMissionReport NotificationPirateMissionReport { get; set; }

    /// <summary>
    /// With the default 32 and an upscale factor of 1.5 this returns 48.
    /// </summary>
    private float RealMinMissionReportLineHeight
    {
        get { return MinMissionReportLineHeight*AgeUtils.CurrentUpscaleFactor(); }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // Starts with the toggle off and the panel's modifiers reset, so the panel state matches
        // the toggle before any callback runs.
        MissionReportToggle.State = false;
        MissionReportPanel.ResetAllModifiers(true, false);
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // On the first show the toggle is hidden here and revealed with its modifiers in
        // OnEndShow.
        if (FirstShow)
        {
            MissionReportToggle.Visible = false;
        }
        else
        {
            MissionReportToggle.Visible = true;
            MissionReportToggle.AgeTransform.ResetAllModifiers(false, false);
        }

        // Data.
        NotificationPirateMissionReport = GuiNotification as NotificationPirateMissionReport;
        Gui.AssertNotNull(NotificationPirateMissionReport);

        // Cause.
        CauseLabel.Text =
            Gui.Localize(
                "%NotificationPirateMissionReportCause" + NotificationPirateMissionReport.InterruptionCause + "Title");

        // Mission Report Details.
        DestroyedShipsCountLabel.Text = Gui.Localize("%NotificationPirateMissionReportDestroyedShipsTitle",
            Gui.HighlightText(NotificationPirateMissionReport.DestroyedShipsCount.ToString()));
        DamagedShipsCountLabel.Text = Gui.Localize("%NotificationPirateMissionReportDamagedShipsTitle",
            Gui.HighlightText(NotificationPirateMissionReport.DamagedShipsCount.ToString()));
        TurnsSpentBlockadingLabel.Text = Gui.Localize("%NotificationPirateMissionReportTurnsSpentBlockadingTitle",
            Gui.HighlightText(NotificationPirateMissionReport.TurnsSpentBlockading.ToString()));

        // Leeched Resources.
        RefreshLeechedResourcesTable(RawLeechedResourcesTable, RawLeechedResourcesNoneLabel,
            NotificationPirateMissionReport.RawLeechedResources);

        // Read after RefreshLeechedResourcesTable has arranged the table, so its height reflects
        // the new items; with a 48 floor, a 30-high table gives a 48 line and a 60-high table
        // gives 60.
        RawLeechedResourcesLine.Height = RawLeechedResourcesTable.Height > RealMinMissionReportLineHeight
            ? RawLeechedResourcesTable.Height
            : RealMinMissionReportLineHeight;

        RefreshLeechedResourcesTable(PlayerLeechedResourcesTable, PlayerLeechedResourcesNoneLabel,
            NotificationPirateMissionReport.PlayerLeechedResources);
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();

        if (FirstShow)
        {
            MissionReportToggle.Visible = true;
            MissionReportToggle.AgeTransform.StartAllModifiers(true, false);
        }
    }

    /// <summary>
    /// Shows the table with one item per resource, or only the "none" label when the dictionary is
    /// empty.
    /// </summary>
    private void RefreshLeechedResourcesTable(AgeTransform table, AgeTransform noneLabel,
        Dictionary<StaticString, float> leechedResources)
    {
        if (leechedResources.Count > 0)
        {
            noneLabel.Visible = false;
            table.Visible = true;

            // Makes the table hold one child per entry before they are bound, then arranges and
            // centers them.
            table.ReserveChildren(leechedResources.Count, ResourceItemPrefab, "LeechedResourceItem");
            table.RefreshChildrenIDictionary(leechedResources, RefreshLeechedResourceItem);
            table.ArrangeChildren();
            table.CenterOnParentVertically();
        }
        else
        {
            noneLabel.Visible = true;
            table.Visible = false;
        }
    }

    /// <summary>
    /// Binds a table item to a resource key located on the player's empire and its treasury, with
    /// the leeched amount; items without a ResourceItem component are left untouched.
    /// </summary>
    private void RefreshLeechedResourceItem(AgeTransform tableItem, KeyValuePair<StaticString, float> kvp, int index)
    {
        ResourceItem resourceItem = tableItem.GetComponent<ResourceItem>();

        if (resourceItem != null)
        {
            GuiLocatedResource resource = new GuiLocatedResource(kvp.Key, Gui.PlayerEmpire.SimulationObject,
                Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
            resourceItem.Bind(resource, kvp.Value, false);
        }
    }

    /// <summary>
    /// Plays the panel's modifiers one way when the toggle is on and the other way when it is off.
    /// </summary>
    private void OnMissionReportCb(GameObject obj = null)
    {
        if (MissionReportToggle.State)
        {
            MissionReportPanel.StartAllModifiers(true, false);
        }
        else
        {
            MissionReportPanel.StartAllModifiers(false, false);
        }
    }
}
