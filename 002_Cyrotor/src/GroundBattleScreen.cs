/*
 * Displays a ground battle between the player's empire, always on the left card, and its opponent
 * on the right. Bind stores the battle, report and end-turn service and pushes one record per
 * battle onto four parallel stacks. Unbind pops that record and clears everything, and it runs
 * each time the window finishes hiding. OnBeginShow gets the viewer from the current galaxy view
 * level, binds both cards and fills the introduction labels while keeping them hidden. OnEndShow
 * then reveals them and starts their modifiers. Unit unregistrations from the viewer mark the
 * window dirty so Refresh updates both cards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundBattleScreen : GuiWindow
{
    // Fields
    public GroundBattleViewerCard LeftCard;
    public GroundBattleViewerCard RightCard;
    public AgeTransform IntroductionGroup;
    public AgeTransform SkipButton;
    public AgePrimitiveLabel IntroductionLocationLabel;
    public AgePrimitiveLabel IntroductionLeftEmpireNameLabel;
    public AgePrimitiveLabel IntroductionLeftStrategyNameLabel;
    public AgePrimitiveLabel IntroductionRightEmpireNameLabel;
    public AgePrimitiveLabel IntroductionRightStrategyNameLabel;
    private GroundBattleViewer viewer;
    private IEndTurnService endTurnService;
    /// <summary>
    /// These four stacks keep equal length because Bind pushes to all four and Unbind pops from all
    /// four. Their tops describe the most recently bound battle, which the overlap error message
    /// reports.
    /// </summary>
    private Stack<GameEntityGUID> locationStack = new Stack<GameEntityGUID>();
    private Stack<int> turnStack = new Stack<int>();
    private Stack<int> attackerStack = new Stack<int>();
    private Stack<int> defenderStack = new Stack<int>();

    // Properties
    public bool IsBinded { get; private set; }

    private GroundBattle GroundBattle { get; set; }

    private GroundBattleBattleReport BattleReport { get; set; }

    private GroundBattleViewer GroundBattleViewer
    {
        get
        {
            return this.viewer;
        }
        // Moves the unit-unregistered subscription from the old viewer to the new one; assigning
        // null, as Unbind does, only detaches it.
        set
        {
            if (this.viewer != null)
                this.viewer.OnUnitUnregistered -= new GroundBattleViewer.UnitUnregisteredHandler(this.GroundBattleViewer_OnUnitUnregistered);
            this.viewer = value;
            if (!(this.viewer != null))
                return;
            this.viewer.OnUnitUnregistered += new GroundBattleViewer.UnitUnregisteredHandler(this.GroundBattleViewer_OnUnitUnregistered);
        }
    }

    private Empire LeftEmpire
    {
        get
        {
            return Gui.PlayerEmpire;
        }
    }

    /// <summary>
    /// The player's opponent: the defender when the player attacks, otherwise the attacker.
    /// </summary>
    private Empire RightEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                return this.GroundBattle.DefenderEmpire;
            return this.GroundBattle.AttackerEmpire;
        }
    }

    /// <summary>
    /// Like RightEmpire, except that when the player defends it returns DisplayedAttackerEmpire
    /// instead of the real attacker. RightCard receives both, and the right introduction name uses
    /// this one.
    /// </summary>
    private Empire DisplayedRightEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                return this.GroundBattle.DefenderEmpire;
            return this.GroundBattle.DisplayedAttackerEmpire;
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }
        // Same subscription hand-over as the viewer setter, for the client-state change event.
        set
        {
            if (this.endTurnService != null)
                this.endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            this.endTurnService = value;
            if (this.endTurnService == null)
                return;
            this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
        }
    }

    // Methods
    public bool HandleInput(StaticString inputAction)
    {
        // Exit asks the viewer to leave the battle and reports the action as handled; any other
        // action returns false.
        if (inputAction == InputAction.Exit)
        {
            this.GroundBattleViewer.Exit(false);
            return true;
        }
        return false;
    }

    public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report)
    {
        // A bound screen is unbound first, popping its record. A non-empty stack below therefore
        // means a record from an earlier Bind has not been popped.
        if (this.IsBinded)
            this.Unbind();
        Gui.AssertNotNull(groundBattle);
        this.GroundBattle = groundBattle;
        this.BattleReport = report;
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.IsBinded = true;
        if (this.locationStack.Count > 0)
        {
            // Logs the new battle's location, turn and empire indices next to the newest stacked
            // record, then logs a timestamp and raises a GUI error. The new record is still pushed
            // afterwards.
            string errorMessage = string.Format("Error : trying to spawn a ground battle at location {0} at turn {1} from attacker {2} on defender {3}, while another ground battle was started at location {4} at turn {5}, from attacker {6} on defender {7}", groundBattle.DefenderColonizedStarSystemGUID, this.EndTurnService.Turn, groundBattle.AttackerEmpire.Index, groundBattle.DefenderEmpire.Index, this.locationStack.Peek(), this.turnStack.Peek(), this.attackerStack.Peek(), this.defenderStack.Peek());
            Jenkins.Log(errorMessage, new object[0]);
            Jenkins.Log("Registered at {0}:{1}:{2}:{3}", DateTime.Now.Hour.ToString("D2"), DateTime.Now.Minute.ToString("D2"), DateTime.Now.Second.ToString("D2"), DateTime.Now.Millisecond.ToString("D3"));
            Gui.LogError(errorMessage);
        }
        this.locationStack.Push(groundBattle.DefenderColonizedStarSystemGUID);
        this.turnStack.Push(this.EndTurnService.Turn);
        this.attackerStack.Push(groundBattle.AttackerEmpire.Index);
        this.defenderStack.Push(groundBattle.DefenderEmpire.Index);
    }

    public void Unbind()
    {
        // Pops one entry from each stack, so every call must be matched by an earlier Bind;
        // Stack.Pop throws on an empty stack.
        this.locationStack.Pop();
        this.turnStack.Pop();
        this.attackerStack.Pop();
        this.defenderStack.Pop();
        // Clearing the service and the viewer through their setters removes both event
        // subscriptions.
        this.EndTurnService = null;
        this.GroundBattle = null;
        this.BattleReport = null;
        this.GroundBattleViewer = null;
        this.IsBinded = false;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // A battle missing either empire is only logged here; execution continues to the checks
        // below.
        if (this.GroundBattle != null && (this.GroundBattle.AttackerEmpire == null || this.GroundBattle.DefenderEmpire == null))
        {
            if (this.GroundBattle.AttackerEmpire == null)
                Jenkins.Log("Trying to show Battle ID {0} at {1}, but its attacker empire is null", this.GroundBattle.GUID, this.GroundBattle.DefenderColonizedStarSystemGUID);
            if (this.GroundBattle.DefenderEmpire == null)
                Jenkins.Log("Trying to show Battle ID {0} at {1}, but its defender empire is null", this.GroundBattle.GUID, this.GroundBattle.DefenderColonizedStarSystemGUID);
            Jenkins.Log("Can be replayed", this.GroundBattle.CanBeReplayed);
        }
        // The viewer comes from the active galaxy view level, so the screen can only be shown
        // during the ground battle view. Otherwise, or without a bound battle, it hides itself and
        // stops.
        if (Gui.GuiGameWindowService.CurrentGalaxyViewLevel is GalaxyViewLevel_GroundBattle)
            this.GroundBattleViewer = (Gui.GuiGameWindowService.CurrentGalaxyViewLevel as GalaxyViewLevel_GroundBattle).GalaxyGroundBattle.Viewer;
        else
        {
            Gui.LogError("Trying to show the GroundBattleScreen while not in the GalaxyViewLevel_GroundBattle.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        if (this.GroundBattle == null)
        {
            Gui.LogError("Trying to show the GroundBattleScreen while the GroundBattle object is null.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        // Screens behind this one stay hidden while it is open and are restored in OnBeginHide.
        Gui.GuiService.HideAllAgeScreensBehind(this.AgeTransform.Screen);
        this.LeftCard.Bind(this.GroundBattle, this.BattleReport, this.GroundBattleViewer, this.LeftEmpire);
        this.RightCard.Bind(this.GroundBattle, this.BattleReport, this.GroundBattleViewer, this.RightEmpire, this.DisplayedRightEmpire);
        this.IntroductionLocationLabel.Text = Gui.Localize("%GroundBattleScreenLocationFormat", this.GroundBattle.DefenderNode.LocalizedName);
        GuiGroundBattleStrategy leftStrategy = new GuiGroundBattleStrategy(this.GroundBattle.GetStrategyNameOfEmpire(this.LeftEmpire), null);
        GuiGroundBattleStrategy rightStrategy = new GuiGroundBattleStrategy(this.GroundBattle.GetStrategyNameOfEmpire(this.RightEmpire), null);
        this.IntroductionLeftStrategyNameLabel.Text = leftStrategy.Title;
        this.IntroductionRightStrategyNameLabel.Text = rightStrategy.Title;
        GuiEmpire leftGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.LeftEmpire);
        this.IntroductionLeftEmpireNameLabel.Text = Gui.ColorizeText(leftGuiEmpire.GetLeaderName(this.GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false, true, "%EmpireYouTitle"), leftGuiEmpire.Empire.DefaultColor);
        GuiEmpire rightGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.DisplayedRightEmpire);
        this.IntroductionRightEmpireNameLabel.Text = Gui.ColorizeText(rightGuiEmpire.GetLeaderName(this.GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false, true, "%EmpireYouTitle"), rightGuiEmpire.Empire.DefaultColor);
        // The introduction, both cards and the skip button start invisible with their modifiers
        // reset. OnEndShow then reveals them and starts their modifiers once the show transition
        // ends.
        this.IntroductionGroup.Visible = false;
        this.IntroductionGroup.ResetAllModifiers(true, true, false);
        this.LeftCard.AgeTransform.Visible = false;
        this.LeftCard.AgeTransform.ResetAllModifiers(true, false, false);
        this.RightCard.AgeTransform.Visible = false;
        this.RightCard.AgeTransform.ResetAllModifiers(true, false, false);
        this.SkipButton.Visible = false;
        this.SkipButton.ResetAllModifiers(true, false, false);
        // Marks the window for Refresh, which updates both cards.
        this.Dirty = true;
        Gui.PlaySound(2526626142U);
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        this.IntroductionGroup.Visible = true;
        this.IntroductionGroup.StartAllModifiers(true, true);
        this.LeftCard.AgeTransform.Visible = true;
        this.LeftCard.EmpireNameGroup.Visible = true;
        this.LeftCard.AgeTransform.StartAllModifiers(true, true);
        this.RightCard.AgeTransform.Visible = true;
        this.RightCard.EmpireNameGroup.Visible = true;
        this.RightCard.AgeTransform.StartAllModifiers(true, true);
        this.SkipButton.Visible = true;
        this.SkipButton.StartAllModifiers(true, false);
    }

    protected override void Refresh()
    {
        // The battle is asserted present. Without a viewer the method returns before the base
        // refresh and before either card is refreshed.
        Gui.AssertNotNull(this.GroundBattle);
        if (this.GroundBattleViewer == null)
            return;
        base.Refresh();
        this.LeftCard.Refresh();
        this.RightCard.Refresh();
    }

    protected override void OnBeginHide(bool instant)
    {
        Gui.GuiService.ShowAllAgeScreensBehind(this.AgeTransform.Screen);
        base.OnBeginHide(instant);
    }

    protected override void OnEndHide()
    {
        // Unbinding at every end of hide pops the stacks, so each show/hide cycle consumes the
        // record from one Bind. Clearing Dirty drops any pending refresh.
        base.OnEndHide();
        this.Unbind();
        this.Dirty = false;
    }

    private void GroundBattleViewer_OnUnitUnregistered()
    {
        // A unit leaving the viewer changes what the cards show, so the window is marked for
        // refresh.
        this.Dirty = true;
    }

    private void OnCloseCb(GameObject obj = null)
    {
        // Closing takes the same path as the Exit input action.
        this.HandleInput(InputAction.Exit);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
    }
}
