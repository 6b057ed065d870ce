using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
#if ENABLE_DIAGNOSTICS
#endif

public class HeroInspectionModalWindow : GuiModalWindow
{
    public enum HeroHubMode
    {
        None,
        ShipDesign,
        Overview,
        SkillTree,
    }

    public AgeTransform HubPanelsTable;
    public HeroOverviewPanel OverviewPanel;

    public SkillTreeEditionPanel SkillTreeEditionPanel;

    public AgePrimitiveLabel ShipDesignPanelTitle;
    public Transform ShipDesignEditionPanelPrefab;
    public GuiPanelHolder ShipDesignHolder;

    public AgeControlButton ApplyDesignButton;
    public AgeControlButton ApplySkillsButton;
    public AgeControlButton ApplyAllButton;
    public AgeControlButton ResetDesignButton;
    public AgeControlButton ResetSkillsButton;

    public AgeControlButton AutoDesignButton;

    // Feedback shown to the player when no reset or validation is allowed
    public AgePrimitiveLabel ReadOnlyDescription;

    public AgeControlButton BackToOverviewLeftButton;
    public AgeControlButton BackToOverviewRightButton;

    public AgeTransform TooltipAnchor;

    public static readonly StaticString ShipDesignPanelTitleLocalization = "%ShipDesignHeroModalWindowTitle";
    // Localization label for the no-change reason
    public static readonly StaticString HeroNotRecruitedLocalization = "%HeroInspectionNotRecruitedDescription";


    private readonly int maxHeroNameLength = 32;

    private List<FailureInfo> cachedFailureInfo = new List<FailureInfo>();

    private ShipDesignEditionPanel shipDesignEditionPanel;
    private Dictionary<HeroHubMode, GuiPanel> hubMap;
    private string tutorialKey;

    public HeroHubMode CurrentHubMode
    {
        get;
        private set;
    }

    public HeroHubMode ForcedHubMode
    {
        get;
        set;
    }

    public GuiHero GuiHero
    {
        get;
        private set;
    }
    public GuiShip GuiShip
    {
        get;
        private set;
    }
    public GuiShipDesign GuiShipDesign
    {
        get;
        private set;
    }
    public bool AllowsShipDesignChanges
    {
        get;
        private set;
    }
    public bool AllowsSkillsChanges
    {
        get;
        private set;
    }

    private IEndTurnService privateEndTurnService;
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
            }
        }
    }

    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick
            || inputAction == InputAction.Exit)
        {
            if (!HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
            {
                if (CurrentHubMode == HeroHubMode.Overview)
                {
                    // Avoid losing ship design or skill tree changes that were not applied.
                    if (shipDesignEditionPanel.IsDesignModified || SkillTreeEditionPanel.IsSkillsModified)
                    {
                        Gui.GuiService.ShowMessage("%HeroInspectionConfirmLoseChangesDescription", MessageBoxType.INFORMATIVE,
                            OnConfirmLoseChanges, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
                    }
                    else
                    {
                        Gui.GuiService.HideWindow(this);
                    }
                }
                else
                {
                    SwitchHubMode(HeroHubMode.Overview);
                }
            }
            return true;
        }
        else if (inputAction == InputAction.Previous && !HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
        {
            if (CurrentHubMode == HeroHubMode.Overview)
            {
                SwitchHubMode(HeroHubMode.ShipDesign);
            }
            else if (CurrentHubMode == HeroHubMode.SkillTree)
            {
                SwitchHubMode(HeroHubMode.Overview);
            }
            return true;
        }
        else if (inputAction == InputAction.Next && !HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
        {
            if (CurrentHubMode == HeroHubMode.Overview)
            {
                SwitchHubMode(HeroHubMode.SkillTree);
            }
            else if (CurrentHubMode == HeroHubMode.ShipDesign)
            {
                SwitchHubMode(HeroHubMode.Overview);
            }
            return true;
        }
        return false;
    }

    public void Bind(Hero hero)
    {
        this.Bind(new GuiHero(hero));
    }
    
    public void Bind(GuiHero guiHero)
    {
        if (this.GuiHero != null || this.GuiShipDesign != null)
        {
            this.Unbind();
        }

        this.GuiHero = guiHero;
        // Verify whether the hero's ship and skill tree can be edited.

        // Ship Design part
        cachedFailureInfo.Clear();
        AllowsShipDesignChanges = this.GuiHero.Hero != null && DepartmentOfDefense.IsShipAvailableForRepair(this.GuiHero.Ship, cachedFailureInfo);

        // Skill Tree part
        // Only heroes of the player's empire can be edited.
        AllowsSkillsChanges = this.GuiHero.Hero != null && this.GuiHero.Hero.Empire == Gui.PlayerEmpire;

        this.BindShipDesignPanel();
        this.OverviewPanel.Bind(this.GuiHero, this.GuiShipDesign, AllowsShipDesignChanges, AllowsSkillsChanges);
        // Bind Skill Tree Panel
        this.SkillTreeEditionPanel.Bind(this.GuiHero, AllowsSkillsChanges);
    }

    public void Unbind()
    {
        this.shipDesignEditionPanel.Unbind();
        this.OverviewPanel.Unbind();
        // Unbind Skill Tree Panel
        this.SkillTreeEditionPanel.Unbind();
        this.GuiShip = null;
        this.GuiShipDesign = null;
        this.GuiHero = null;
    }

    public void SwitchHubMode(HeroHubMode newMode, bool instant = false)
    {
        if (this.CurrentHubMode != newMode)
        {
            this.hubMap[this.CurrentHubMode].Hide();
        }

        this.CurrentHubMode = newMode;
        this.hubMap[this.CurrentHubMode].Show(instant);

        if (!instant)
        {
            AgeModifierSet set = this.HubPanelsTable.AgeFirstModifierSet;
            AgeTransform table = this.hubMap[this.CurrentHubMode].AgeTransform;

            set.ModifierItems[0].SetValue(0, this.HubPanelsTable.PixelOffsetLeft / AgeUtils.CurrentUpscaleFactor());
            set.ModifierItems[0].SetValue(1, (-(table.Width*0.5f) - table.X) / AgeUtils.CurrentUpscaleFactor());
            set.StartModifiers(true);
        }
        else
        {
            this.hubMap[this.CurrentHubMode].AgeTransform.AgeFirstModifierSet.ResetModifiers(true);
            AgeTransform child = this.hubMap[this.CurrentHubMode].AgeTransform;
            this.HubPanelsTable.PixelOffsetLeft = -(child.Width * 0.5f) - child.X;
        }

        this.RefreshButtons();

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);
        if (this.tutorialKey != null)
        {
            tutorialManagementService.RemoveKey(this.tutorialKey);
            this.tutorialKey = null;
        }
        if (this.CurrentHubMode != HeroHubMode.None)
        {
            this.tutorialKey = string.Format("{0}_{1}", this.GetType(), this.CurrentHubMode.ToString());
            tutorialManagementService.AddKey(this.tutorialKey);
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        ForcedHubMode = HeroHubMode.None;

        this.shipDesignEditionPanel = this.ShipDesignHolder.AgeTransform.InstantiateChild<ShipDesignEditionPanel>(this.ShipDesignEditionPanelPrefab, "ShipDesignEditionPanel");
        this.ShipDesignHolder.TargetPanel = this.shipDesignEditionPanel;
        this.shipDesignEditionPanel.UpgradeCostTitle.Text = "%ShipDesignUpgradeHeroCostTitle";
        this.shipDesignEditionPanel.UpgradeCostTitle.AgeTransform.AgeTooltip.Content = "%ShipDesignUpgradeHeroCostDescription";
        this.shipDesignEditionPanel.ConstructionCostGroup.Visible = false;
        this.shipDesignEditionPanel.Load();
        this.shipDesignEditionPanel.OnDesignModified += this.ShipDesignEditionPanel_DesignModified;
        this.shipDesignEditionPanel.TooltipAnchor = this.TooltipAnchor;

        this.OverviewPanel.Load();
        // Load Skill Tree Panel
        this.SkillTreeEditionPanel.Load();
        this.SkillTreeEditionPanel.OnSkillsModified += this.SkillTreeEditionPanel_SkillsModified;

        this.hubMap = new Dictionary<HeroHubMode, GuiPanel>();
        this.hubMap.Add(HeroHubMode.ShipDesign, this.ShipDesignHolder);
        this.hubMap.Add(HeroHubMode.Overview, this.OverviewPanel);
        this.hubMap.Add(HeroHubMode.SkillTree, this.SkillTreeEditionPanel);
    } 

    protected override void Unload()
    {
        this.shipDesignEditionPanel.OnDesignModified -= this.ShipDesignEditionPanel_DesignModified;
        this.shipDesignEditionPanel.Unload();
        GameObject.Destroy(this.shipDesignEditionPanel.gameObject);
        this.shipDesignEditionPanel = null;

        this.OverviewPanel.Unload();

        this.SkillTreeEditionPanel.OnSkillsModified -= this.SkillTreeEditionPanel_SkillsModified;
        this.SkillTreeEditionPanel.Unload();

        this.hubMap = null;

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return this.OverviewPanel.OnGameCreated();
        yield return this.shipDesignEditionPanel.OnGameCreated();
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        this.OverviewPanel.OnGameReleasing();
        this.shipDesignEditionPanel.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
 
        if (this.ForcedHubMode != HeroHubMode.None)
        {
            this.CurrentHubMode = this.ForcedHubMode;
        }
        else
        {
            // Set Hub Mode to Overview 
            this.CurrentHubMode = HeroHubMode.Overview;
        }

        this.SwitchHubMode(this.CurrentHubMode, true);
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        this.shipDesignEditionPanel.Hide();
        this.hubMap[this.CurrentHubMode].Hide(true);

        base.OnEndHide();
        this.Unbind();

        if (Gui.GuiService.GetWindow<StarSystemScreen>(true).Shown)
        {
            Gui.GuiService.HideWindow<StarSystemScreen>(true);
            Gui.GuiService.ShowWindow<StarSystemScreen>(true);
        }

        if (this.tutorialKey != null)
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            tutorialManagementService.RemoveKey(this.tutorialKey);
            this.tutorialKey = null;
        }
    }

    private void BindShipDesignPanel()
    {
        GuiShip shipToBind = null;
        GuiShipDesign designToBind = null;
        if (this.GuiHero.Ship != null)
        {
            shipToBind = new GuiShip(this.GuiHero.Ship);
            designToBind = new GuiShipDesign(this.GuiHero.Ship);
        }
        else
        {
            shipToBind = new GuiShip(this.GuiHero.ShipDesign.Ship);
            designToBind = new GuiShipDesign(this.GuiHero.ShipDesign);
        }

        this.shipDesignEditionPanel.BindShipAndShipDesign(gameObject, shipToBind, designToBind, AllowsShipDesignChanges);
        this.GuiShip = this.shipDesignEditionPanel.GuiShip;
        this.GuiShipDesign = this.shipDesignEditionPanel.GuiShipDesign;

        this.ShipDesignPanelTitle.Text = Gui.Localize(ShipDesignPanelTitleLocalization);

        if (!AllowsShipDesignChanges)
        {
            this.ShipDesignPanelTitle.Text += " (" + Gui.Localize(ShipDesignModalWindow.ReadOnlyLocalization) + ")";
        }
    }

    private void RefreshButtons()
    {
        BackToOverviewLeftButton.Visible = CurrentHubMode == HeroHubMode.SkillTree;
        BackToOverviewRightButton.Visible = CurrentHubMode == HeroHubMode.ShipDesign;

        AutoDesignButton.Visible = false;

        ResetDesignButton.Visible = false;

        ApplyDesignButton.Visible = false;

        ResetSkillsButton.Visible = false;

        ApplySkillsButton.Visible = false;
        ApplyAllButton.Visible = false;

        ResetSkillsButton.Enable = SkillTreeEditionPanel.IsSkillsModified;
        ApplySkillsButton.Enable = SkillTreeEditionPanel.IsSkillsModified && Gui.GuiGameWindowService.IsCurrentClientStateReady();

        switch (CurrentHubMode)
        {
            case HeroHubMode.ShipDesign:

                shipDesignEditionPanel.VerifyUpgradeAndExplain(ApplyDesignButton);
                shipDesignEditionPanel.VerifyResetAndExplain(ResetDesignButton);
                shipDesignEditionPanel.VerifyAutoAndExplain(AutoDesignButton);

                if (this.AllowsShipDesignChanges)
                {
                    this.ApplyDesignButton.Visible = true;

                    this.ResetDesignButton.Visible = true;

                    this.AutoDesignButton.Visible = true;
                }

                // Display a label to the player explaining why
                ReadOnlyDescription.Visible = !AllowsShipDesignChanges;
                if (ReadOnlyDescription.Visible)
                {
                    // Unrecruited heroes cannot have their ship design edited
                    if (this.GuiHero.Hero == null)
                        ReadOnlyDescription.Text = "#E73C3C#" + Gui.Localize(HeroNotRecruitedLocalization) + Gui.RevertString;
                    else if (!DepartmentOfDefense.IsShipAvailableForRepair(this.GuiHero.Ship, cachedFailureInfo) && this.GuiHero.Hero.Empire != null)
                        ReadOnlyDescription.Text = Gui.FormatFailureInfos(cachedFailureInfo);
                    else
                    {
                        ReadOnlyDescription.Text = string.Empty;
                        Gui.LogWarning("Unsupported reason for Hero ShipDesign being read-only");
                    }
                }
                break;

            case HeroHubMode.Overview:
                if (this.AllowsShipDesignChanges || this.AllowsSkillsChanges)
                {
                    this.ApplyDesignButton.Visible = this.shipDesignEditionPanel.IsDesignModified && !SkillTreeEditionPanel.IsSkillsModified;
                    // Allow applying modifications from the overview hub mode
                    this.ApplySkillsButton.Visible = !this.shipDesignEditionPanel.IsDesignModified && SkillTreeEditionPanel.IsSkillsModified;

                    this.ApplyAllButton.Visible = this.shipDesignEditionPanel.IsDesignModified && SkillTreeEditionPanel.IsSkillsModified;
                }
                ReadOnlyDescription.Visible = false;
                break;

            // Apply and reset Skill Tree modifications in Skill Tree Hub Mode
            case HeroHubMode.SkillTree:
                if (this.AllowsSkillsChanges)
                {
                    this.ApplySkillsButton.Visible = true;
                    this.ResetSkillsButton.Visible = true;
                }

                // Display a label to the player explaining why
                ReadOnlyDescription.Visible = !AllowsShipDesignChanges;
                if (ReadOnlyDescription.Visible)
                {
                    // Hero not recruited cannot be edited
                    if (this.GuiHero.Hero == null)
                        ReadOnlyDescription.Text = "#E73C3C#" + Gui.Localize(HeroNotRecruitedLocalization) + Gui.RevertString;
                    else
                    {
                        ReadOnlyDescription.Text = string.Empty;
                        Gui.LogWarning("Unsupported reason for Hero ShipDesign being read-only");
                    }
                }
                break;
        }

        this.ApplyAllButton.Enable = this.ApplyDesignButton.Enable && this.ApplySkillsButton.Enable;

        // Center the "ReadOnly" hint on the screen
        if (ReadOnlyDescription.Visible) {
            ReadOnlyDescription.AgeTransform.CenterOnParentHorizontally();
        }
    }

    private void OnConfirmLoseChanges(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            Gui.GuiService.HideWindow(this);
        }
    }

    private void OnApplyDesignCb()
    {
        this.shipDesignEditionPanel.ApplyShipDesign(this.OnShipDesignOrderProcessed);
    }

    private void OnApplySkillsCb()
    {
        this.SkillTreeEditionPanel.ApplySkills();
    }

    private void OnApplyAllCb()
    {
        this.OnApplyDesignCb();
        this.OnApplySkillsCb();
    }

    private void OnAutoDesignCb(GameObject obj = null)
    {
        this.shipDesignEditionPanel.AutoDesign();
    }

    private void OnResetDesignCb()
    {
        this.shipDesignEditionPanel.ResetShipDesign();
    }

    private void OnResetSkillsCb()
    {
        this.SkillTreeEditionPanel.ResetSkills();
    }

    private void OnEditShipDesignCb()
    {
        if (!this.HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
        {
            this.SwitchHubMode(HeroHubMode.ShipDesign);
        }
    }

    private void OnEditSkillTreeCb()
    {
        if (!this.HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
        {
            this.SwitchHubMode(HeroHubMode.SkillTree);
        }
    }

    private void OnBackToOverviewCb()
    {
        if (!this.HubPanelsTable.AgeFirstModifierSet.ModifiersRunning)
        {
            this.SwitchHubMode(HeroHubMode.Overview);
        }
    }

    private void OnShowAssignmentLocationCb(GameObject obj = null)
    {
        if (!this.GuiHero.IsAssigned)
        {
            Gui.LogWarning("Trying to show location of a unassigned hero.");
            return;
        }

        if (this.GuiHero.Hero.Role.Assignation != null)
        {
            HandleInput(InputAction.Exit);
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GuiHero.Hero.Role.Assignation.GetGalaxyPosition());
        }
    }

    // Keep the UI in sync with the skill tree and ship design status so the player knows changes can be applied
    #region Maintain UI synchro
    private void ShipDesignEditionPanel_DesignModified(object sender, EventArgs e)
    {
        this.RefreshButtons();
    }

    // Listen to skill tree changes to refresh the button display.
    private void SkillTreeEditionPanel_SkillsModified(object sender, EventArgs e)
    {
        this.RefreshButtons();
    }

    private void OnShipDesignOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        this.shipDesignEditionPanel.Unbind();
        this.BindShipDesignPanel();
        this.OverviewPanel.GuiShipDesign = this.shipDesignEditionPanel.GuiShipDesign;
        this.OverviewPanel.ShipDesignOverviewPanel.Dirty = true;
        OnBackToOverviewCb();
    }
    #endregion

    // Rename hero
    private void OnRenameCb(GameObject sender = null)
    {
        if (this.GuiHero.Hero != null)
        {
            Gui.GuiService.RequestNewName(
                Gui.Localize("%HeroInspectionRenameHeroInputDescription", this.GuiHero.Title),
                this.GuiHero.Title,
                maxHeroNameLength,
                this.OnRenameInputChangedCb,
                this.OnRenameValidatedCb);
        }
    }

    private void OnRenameValidatedCb(string newName)
    {
        Gui.AssertNotNull(this.GuiHero.Hero);
        Gui.GetActivePlayerController().PostOrder(new OrderRenameHero(Gui.PlayerEmpire.Index, this.GuiHero.Hero, newName));
    }

    private bool OnRenameInputChangedCb(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName) || previousName == newName)
        {
            return false;
        }

        return GuiHero.IsHeroNameValid(GuiHero.HeroDefinition, newName, ref failureDescription);
    }

    // Refresh the buttons when the client turn state changes
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked)
                || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.RefreshButtons();
        }
    }
}
