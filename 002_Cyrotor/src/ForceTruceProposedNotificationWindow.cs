/*
 * Shows a proposed forced truce to the player and sends back the answer. OnBeginShow resolves the
 * notification's tributes against the running game and collapses both breakdown groups. Refresh
 * then fills both sides, the war-score label and gauge, one breakdown table per side, and the
 * refusal cost. The toggle callbacks expand or collapse the groups. The accept and refuse
 * callbacks both go through AnswerForceTruce, which posts an order for the notification's war and
 * then dismisses the notification.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ForceTruceProposedNotificationWindow : ForceTruceBaseNotificationWindow
{
    public Transform BreakdownLinePrefab;

    public AgeControlToggle WinnerBreakdownToggle;
    public AgeTransform WinnerBreakdownGroup;
    public AgeTransform WinnerBreakdownTable;

    public AgeControlToggle LooserBreakdownToggle;
    public AgeTransform LooserBreakdownGroup;
    public AgeTransform LooserBreakdownTable;

    public AgeTransform RefuseButton;
    public AgePrimitiveLabel RefuseButtonCostLabel;

    /// <summary>
    /// Set from GuiNotification by both OnBeginShow and Refresh; AnswerForceTruce reads the war
    /// GUID from it.
    /// </summary>
    private NotificationForceTruceProposed NotificationForceTruceProposed { get; set; }

    protected override void OnBeginShow(bool instant)
    {
        this.NotificationForceTruceProposed = this.GuiNotification as NotificationForceTruceProposed;
        Gui.Assert(this.NotificationForceTruceProposed != null);

        for (var i = 0; i < this.NotificationForceTruceProposed.DiplomaticTributes.Length; i++)
        {
            var diplomaticTribute = this.NotificationForceTruceProposed.DiplomaticTributes[i];

            // Tributes with neither empire set get LoadGame called with the current game. Tributes
            // with either empire already set are skipped.
            if (diplomaticTribute.EmpireWhichProvides == null && diplomaticTribute.EmpireWhichReceives == null)
            {
                diplomaticTribute.LoadGame(Gui.Game);
            }
        }

        // These are reset before base.OnBeginShow, so every showing starts with both breakdowns
        // closed.
        WinnerBreakdownToggle.State = false;
        LooserBreakdownToggle.State = false;
        WinnerBreakdownGroup.ResetAllModifiers(true, false, true);
        LooserBreakdownGroup.ResetAllModifiers(true, false, true);

        base.OnBeginShow(instant);
    }

    protected override void Refresh()
    {
        this.NotificationForceTruceProposed = this.GuiNotification as NotificationForceTruceProposed;
        Gui.AssertNotNull(this.NotificationForceTruceProposed);
        // The receiving empires are shown as the winner and the providing empires as the loser.
        SetParticipantLabel(WinnerTitle, WinnerLabel, WinnerGradientBackground, this.NotificationForceTruceProposed.EmpiresWhichReceives);
        SetParticipantLabel(LooserTitle, LooserLabel, LooserGradientBackground, this.NotificationForceTruceProposed.EmpiresWhichProvides);

        // WAR SCORE
        WarScoreLabel.Text = string.Format("{0}[warPoint]", this.NotificationForceTruceProposed.TotalWarExhaustCompensation * (this.NotificationForceTruceProposed.IsWinner ? 1f : -1f));

        // Both lists are indexed at element 0, so each must hold at least one empire. The gauge
        // runs to 100, and its value is 100 minus the compensation, clamped: compensation 30 gives
        // 70, 120 gives 0 and -10 gives 100. The label above shows the same compensation, negated
        // when the player is not the winner; 30 then reads -30[warPoint].
        WarScoreGauge.Refresh(100f, this.NotificationForceTruceProposed.EmpiresWhichReceives[0].Color, Mathf.Clamp(100f - this.NotificationForceTruceProposed.TotalWarExhaustCompensation, 0f, 100f), this.NotificationForceTruceProposed.EmpiresWhichProvides[0].Color, 0.5f, false);

        // BREAKDOWN TABLES
        var datas = new List<NotificationForceTruceBreakdownData>();

        for (var index = 0; index < this.NotificationForceTruceProposed.WinnerCompensationsPerEntity.Count; index++)
        {
            datas.Add(new NotificationForceTruceBreakdownData(this.NotificationForceTruceProposed.WinnerCompensationsPerEntity[index]));
        }

        var looserDatas = new List<NotificationForceTruceBreakdownData>();

        for (var index = 0; index < this.NotificationForceTruceProposed.LooserCompensationsPerEntity.Count; index++)
        {
            looserDatas.Add(new NotificationForceTruceBreakdownData(this.NotificationForceTruceProposed.LooserCompensationsPerEntity[index]));
        }

        // After its per-entity lines, the loser table gets one final line carrying the war exhaust
        // under a localized title.
        looserDatas.Add(new NotificationForceTruceBreakdownData(Gui.Localize("%NotificationForceTruceBreakdownWarLostTitle"), this.NotificationForceTruceProposed.WarExhaust));

        // ReserveChildren sizes the table to one child per entry from the prefab.
        // RefreshChildrenIList binds each child through BindBreakdownLine, and ArrangeChildren
        // then lays them out.
        WinnerBreakdownTable.ReserveChildren(datas.Count, this.BreakdownLinePrefab, "WinnerBreakdownLine");
        WinnerBreakdownTable.RefreshChildrenIList(datas, this.BindBreakdownLine);
        WinnerBreakdownTable.ArrangeChildren();

        LooserBreakdownTable.ReserveChildren(looserDatas.Count, this.BreakdownLinePrefab, "LooserBreakdownLine");
        LooserBreakdownTable.RefreshChildrenIList(looserDatas, this.BindBreakdownLine);
        LooserBreakdownTable.ArrangeChildren();

        // REFUSE BUTTON
        var refusalCost = DepartmentOfTheTreasury.GetForceTruceRefusalCost(Gui.PlayerEmpire).ToString();
        RefuseButtonCostLabel.Text = Gui.Localize("%NotificationForceTruceRefuseCostTitle", refusalCost);

        // When the player cannot afford the cost, the button is disabled and its tooltip gives the
        // failure reason, with the cost followed by [prestigeColored].
        if (DepartmentOfTheTreasury.CanAffordForceTruceRefusalCost(Gui.PlayerEmpire))
        {
            RefuseButton.Enable = true;
            RefuseButton.AgeTooltip.Content = Gui.Localize("%NotificationForceTruceRefuseDescription");
        }
        else
        {
            RefuseButton.Enable = false;
            RefuseButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationForceTruceRefuseDescription", FailureFlags.CannotAfford, refusalCost + "[prestigeColored]", null, null);
        }

        base.Refresh();
    }

    /// <summary>
    /// Items without a ForceTruceBreakdownLine component are left unbound.
    /// </summary>
    private void BindBreakdownLine(AgeTransform tableItem, NotificationForceTruceBreakdownData breakdownData, int index)
    {
        var forceTruceBreakdownLine = tableItem.GetComponent<ForceTruceBreakdownLine>();
        if (forceTruceBreakdownLine != null)
        {
            forceTruceBreakdownLine.Bind(breakdownData);
        }
    }

    /// <summary>
    /// The notification is dismissed whether or not the war is found. When the lookup fails, only a
    /// warning is logged and no order is posted.
    /// </summary>
    private void AnswerForceTruce(ForceTruce.State state)
    {
        var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance;
        if (diplomaticWarRepositoryService.TryGetWarInstance(this.NotificationForceTruceProposed.WarInstanceGUID, out warInstance))
        {
            var orderAnswerForceTruce = new OrderAnswerForceTruce(warInstance, state);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(orderAnswerForceTruce);
        }
        else
        {
            Game.LogWarning("Could not retrieve WarInstance#{0} from repository. Hiding notification.", this.NotificationForceTruceProposed.WarInstanceGUID);
        }

        Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification);
    }

    /// <summary>
    /// Reads the toggle state at call time, calling StartAllModifiers() when the toggle is on and
    /// StartAllModifiers(false) when it is off. The loser callback does the same for its own group.
    /// </summary>
    private void OnWinnerBreakdownCb(GameObject obj = null)
    {
        if (this.WinnerBreakdownToggle.State)
        {
            this.WinnerBreakdownGroup.StartAllModifiers();
        }
        else
        {
            this.WinnerBreakdownGroup.StartAllModifiers(false);
        }
    }

    private void OnLooserBreakdownCb(GameObject obj = null)
    {
        if (this.LooserBreakdownToggle.State)
        {
            this.LooserBreakdownGroup.StartAllModifiers();
        }
        else
        {
            this.LooserBreakdownGroup.StartAllModifiers(false);
        }
    }

    /// <summary>
    /// Accept and refuse differ only in the state passed to AnswerForceTruce.
    /// </summary>
    private void OnAcceptCb(GameObject obj = null)
    {
        AnswerForceTruce(ForceTruce.State.Accepted);
    }

    private void OnRefuseCb(GameObject obj = null)
    {
        AnswerForceTruce(ForceTruce.State.Refused);
    }
}
