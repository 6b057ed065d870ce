/*
 * Drives a set of coordination request toggles that act as a radio group and control the cursor.
 * OnGameCreated fetches the request and cursor services, and OnGameReleasing clears them. Turning
 * a toggle on switches to a CoordinationRequestCursor carrying the attack or defend type; turning
 * it off sends that cursor back to the galaxy cursor. Any cursor change to another cursor type
 * resets all toggles, keeping them in step with the cursor. BuildToggleTooltips writes either
 * failure reasons or default text onto both request toggles.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections.Generic;

public class RequestsListPanel : GuiPanel {

    public AgeControlToggle[] Toggles;
    public AgeTransform AttackRequestToggle;
    public AgeTransform DefendRequestToggle;
    private ICoordinationRequestRepositoryService requestService;
    private ICursorService privateCursorService;

    public ICursorService CursorService
    {
        get { return this.privateCursorService; }
        // Moves the CursorChanged subscription from the old service to the new one, so a handler
        // is never left on a released service. Assigning null leaves nothing subscribed.
        set
        {
            if (this.privateCursorService != null)
            {
                this.privateCursorService.CursorChanged -= this.PrivateCursorService_CursorChanged;
            }

            this.privateCursorService = value;

            if (this.privateCursorService != null)
            {
                this.privateCursorService.CursorChanged += this.PrivateCursorService_CursorChanged;
            }
        }
    }

    #region GuiBehaviour Methods
    public void OnGameCreated()
    {
        this.requestService = Services.GetService<ICoordinationRequestRepositoryService>();
        Gui.AssertNotNull(this.requestService);
        this.CursorService = Services.GetService<ICursorService>();
        Gui.AssertNotNull(this.CursorService);
    }

    public void OnGameReleasing()
    {
        this.requestService = null;
        this.CursorService = null;
    }
    #endregion

    #region Callbacks
    public void OnToggleAttackCb(GameObject obj)
    {
        AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
        // Other toggles are switched off even when the request service is missing; only the cursor
        // change depends on it.
        ChangeStateToggles(toggle);
        if (this.requestService != null)
        {
            HandleCursorRequest(toggle.State, CoordinationRequest.CoordinationRequestType.Attack);
        }
    }

    public void OnToggleDefendCb(GameObject obj)
    {
        AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
        ChangeStateToggles(toggle);
        if (this.requestService != null)
        {
            HandleCursorRequest(toggle.State, CoordinationRequest.CoordinationRequestType.Defend);
        }
    }
    #endregion

    public void ResetToggles()
    {
        // Only toggles that are on are written, so toggles already off are left untouched.
        for (int i = 0; i < this.Toggles.Length; i++)
        {
            if (this.Toggles[i].State)
            {
                this.Toggles[i].State = !this.Toggles[i].State;
            }
        }
    }

    public void ChangeEnableToggles(bool enable)
    {
        for (int i = 0; i < this.Toggles.Length; i++)
        {
            // Writes Enable only where it differs from the requested value.
            if (this.Toggles[i].Enable != enable)
            {
                this.Toggles[i].Enable = enable;
            }
        }
    }

    public void BuildToggleTooltips()
    {
        EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(true);
        Gui.AssertNotNull(window);
        CoordinationRequestLabelsWindow requestLabelsWindow = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
        Gui.AssertNotNull(requestLabelsWindow);

        List<FailureInfo> failureInfoList = new List<FailureInfo>();
        // Possible reasons are: not in an alliance; a screen is visible; or no screen is visible
        // but requests cannot be shown on the current layer. The last two both add
        // RequestNotInGalaxyView, but they depend on opposite values of IsAnyScreenVisible, so at
        // most one adds it.
        if (!window.IsPlayerInAlliance)
        {
            FailureInfo.Add(FailureFlags.RequestEmpireNotInAnAlliance, failureInfoList);
        }
        if (window.GuiGameWindowService.Target.IsAnyScreenVisible)
        {
            FailureInfo.Add(FailureFlags.RequestNotInGalaxyView, failureInfoList);
        }
        if (!window.GuiGameWindowService.Target.IsAnyScreenVisible && !requestLabelsWindow.CanShowRequestsDependingOnLayer(window.LayerService.LayerDescriptorCurrent))
        {
            FailureInfo.Add(FailureFlags.RequestNotInGalaxyView, failureInfoList);
        }

        // When any reason applies, both toggles get the same combined failure text instead of
        // their own localized tooltips.
        if (failureInfoList.Count > 0)
        {
            string contentTooltip = Gui.FormatFailureInfos(failureInfoList);
            AttackRequestToggle.AgeTooltip.Content = contentTooltip;
            DefendRequestToggle.AgeTooltip.Content = contentTooltip;
        }
        else
        {
            AttackRequestToggle.AgeTooltip.Content = Gui.Localize("%CoordinationToolsButtonRequestsAttackTooltip");
            DefendRequestToggle.AgeTooltip.Content = Gui.Localize("%CoordinationToolsButtonRequestsDefendTooltip");
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Forces an immediate refresh each time the panel starts to show.
        RefreshNow();
    }

    protected override void Refresh()
    {
        base.Refresh();
    }

    #region Private methods
    private void ChangeStateToggles(AgeControlToggle toggleClicked)
    {
        // When the clicked toggle is now on, every other toggle is turned off. When it was turned
        // off, the others are left as they are. A null toggle does nothing.
        if (toggleClicked != null)
        {
            for (int i = 0; i < this.Toggles.Length; i++)
            {
                if (this.Toggles[i] != toggleClicked && toggleClicked.State)
                {
                    this.Toggles[i].State = !toggleClicked.State;
                }
            }
        }
    }

    private void HandleCursorRequest(bool buttonState, CoordinationRequest.CoordinationRequestType requestType)
    {
        if (buttonState)
        {
            ChangeCursorRequestType(requestType);
        }
        else
        {
            ResetCursorRequestType();
        }
    }

    private void ChangeCursorRequestType(CoordinationRequest.CoordinationRequestType requestType)
    {
        if (this.CursorService != null)
        {
            // The request type is passed as the cursor's constructor argument array.
            this.CursorService.ChangeCursor(typeof(CoordinationRequestCursor), new object[] { requestType });
        }
    }

    private void ResetCursorRequestType()
    {
        // Only a request cursor is sent back to the galaxy cursor; any other current cursor is
        // left alone.
        if (this.CursorService != null && this.CursorService.CurrentCursor is CoordinationRequestCursor)
        {
            ((CoordinationRequestCursor)this.CursorService.CurrentCursor).SwitchToGalaxyCursor();
        }
    }
    #endregion

    #region Event Handlers
    private void PrivateCursorService_CursorChanged(object sender, CursorChangeEventArgs e)
    {
        // Switching from attack to defend keeps the toggles, because the new cursor is still a
        // CoordinationRequestCursor.
        if (this.CursorService.CurrentCursor.GetType() != typeof(CoordinationRequestCursor))
        {
            this.ResetToggles();
        }
    }
    #endregion
}
