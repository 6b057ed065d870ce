/*
 * Shows a modal window about the pirate faction from the player's side: pirate power progress, the
 * player's standing with the pirates, a preview of the next pirate fleet with its reinforcement
 * thresholds, and the pirate diplomatic actions on offer. Load fetches the window's GUI element,
 * OnGameCreated hooks the end-turn and pirate services, and Bind attaches a given pirate empire,
 * which builds the portrait and action items before the window is shown. While it is open,
 * treasury, relation and turn-state events only set Dirty, and Refresh rebuilds every section from
 * the services and the player empire. OnEndHide sends the dialogue unload event and calls Unbind,
 * so a pirate empire must be bound again before the next showing.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;
using AI;

public class PirateDiplomacyModalWindow : GuiModalWindow
{
    /// <summary>
    /// Affinity key passed with the dialogue load and unload events, so both events name the same
    /// affinity.
    /// </summary>
    private static readonly StaticString PirateAffinityName = new StaticString("Pirate");

    [Header("Pirate Power")]
    public ProgressCircularGauge PiratePowerGauge;
    public AgePrimitiveLabel PiratePowerLabel;

    [Header("Standing")]
    public AgeTransform StandingGroup;
    public AgePrimitiveLabel StandingLabel;
    public BiDirectionalGauge StandingGauge;
    public AgePrimitiveImage StandingGaugeCursor;
    public Transform StandingGaugeItemPrefab;
    public AgeTransform StandingGaugeItemsTable;

    [Header("Portrait")]
    public AnimatedPortraitDisplay PortraitDisplay;

    [Header("Next Fleet Group")]
    public AgeTransform NextFleetGroup;
    public AgePrimitiveLabel NextFleetCooldownLabel;
    public AgePrimitiveLabel NextFleetHealthLabel;
    public AgePrimitiveLabel NextFleetOffenseLabel;
    public AgePrimitiveLabel NextFleetDefenseLabel;
    public Transform ReinforcementThresholdItemPrefab;
    public AgeTransform ReinforcementsThresholdsTable;
    public AgeTransform ReinforcementsThresholdsKeyCircle;
    public AgeTransform NoReinforcementsLabel;
    public AgeTransform ShipItemTooltipAnchor;

    [Header("Next Fleet Expandable Panel")]
    public AgeControlToggle NextFleetInfoToggle;
    public GuiPanel NextFleetInfoPanel;
    public AgeTransform NextFleetInfoHeaderTable;
    public AgeModifierSet NextFleetInfoModifierSet;
    public AgePrimitiveLabel NextFleetCommandPointsLabel;
    public AgePrimitiveLabel NextFleetMovementLabel;
    public Transform NextFleetEstimatedShipItemPrefab;
    public AgeTransform NextFleetEstimatedShipsTable;

    [Header("Pirate Actions")]
    public Transform PirateActionItemPrefab;
    public AgeTransform PirateActionsTable;

    [Header("Treasury Labels")]
    public AgePrimitiveLabel MoneyLabel;
    public AgePrimitiveLabel EmpirePointLabel;

    /// <summary>
    /// Running total of reinforcement costs. RefreshNextFleetGroup resets it to zero, then each
    /// RefreshReinforcementsThresholdItem call adds its item's cost, so each item's range starts
    /// where the previous one ended.
    /// </summary>
    float reinforcementThresholdSum;

    private IEndTurnService privateEndTurnService;
    private IPiratesManagementService privatePirateService;
    private DepartmentOfForeignAffairs privatePirateDepartmentOfForeignAffairs;
    /// <summary>
    /// Set in Load and cleared in Unload. Bind builds the action list only when it is set.
    /// </summary>
    private MinorFactionDiplomacyModalWindowGuiElement windowGuiElement;
    private PiratePortraitLipSync piratePortraitLipSync;
    /// <summary>
    /// Turn in which the Hello greeting last played, so later showings in the same turn play
    /// HelloAgain.
    /// </summary>
    private int lastOccurenceTurn;

    public float StandingGaugeTooltipAnchorModeThreshold = 32f;
    /// <summary>
    /// Ship previews rebuilt on every RefreshNextFleetGroup from the pirate phantom garrison. They
    /// are the source list for the estimated ships table.
    /// </summary>
    private readonly List<GuiShip> estimatedGuiShips = new List<GuiShip>();
    private readonly List<PirateFleetReinforcement> reinforcementsThresholds = new List<PirateFleetReinforcement>();
    private readonly List<PirateDiplomaticActionDefinition> availablePirateActions = new List<PirateDiplomaticActionDefinition>();
    /// <summary>
    /// Action items bound through BindPirateActionItem. They are kept so Refresh can update them
    /// and Unbind can release them.
    /// </summary>
    private readonly List<PirateDiplomacyActionItem> pirateActionItems = new List<PirateDiplomacyActionItem>();

    public float NextFleetInfoGroupMaxHeight = 320f;

    public MajorEmpire PlayerEmpire { get; private set; }

    public PirateEmpire PirateEmpire { get; set; }

    public GuiEmpire PirateGuiEmpire { get; set; }

    /// <summary>
    /// Each of the wrapped service properties below removes its handler from the old value before
    /// storing the new one and adding the handler to it. Assigning null therefore only detaches,
    /// and assigning the same kind of object twice never leaves two subscriptions.
    /// </summary>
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
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    private IPiratesManagementService PirateService
    {
        get { return this.privatePirateService; }
        set
        {
            if (this.privatePirateService != null)
            {
                this.privatePirateService.OnRelationPointsChanged -= this.PirateService_OnRelationPointsChanged;
            }

            this.privatePirateService = value;

            if (this.privatePirateService != null)
            {
                this.privatePirateService.OnRelationPointsChanged += this.PirateService_OnRelationPointsChanged;
            }
        }
    }

    private DepartmentOfForeignAffairs PirateDepartmentOfForeignAffairs
    {
        get { return this.privatePirateDepartmentOfForeignAffairs; }
        set
        {
            if (this.privatePirateDepartmentOfForeignAffairs != null)
            {
                this.privatePirateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.PirateDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }

            this.privatePirateDepartmentOfForeignAffairs = value;

            if (this.privatePirateDepartmentOfForeignAffairs != null)
            {
                this.privatePirateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.PirateDepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
        }
    }

    /// <summary>
    /// Configured maximum height scaled by the current UI upscale factor, in the same units as the
    /// table's measured Y and Height. For example, 320 with a factor of 1.5 gives 480.
    /// </summary>
    private float RealNextFleetInfoGroupMaxHeight
    {
        get { return this.NextFleetInfoGroupMaxHeight * AgeUtils.CurrentUpscaleFactor(); }
    }

    /// <summary>
    /// Stores the pirate empire, hooks its foreign affairs relation events and builds the portrait.
    /// It then resolves each action name listed on the window's GUI element in the entity action
    /// database. Names that are missing, or that are not pirate diplomatic actions, are skipped.
    /// PlayerEmpire should already be set through OnPlayerEmpireChanged, because the portrait and
    /// action items are bound with it.
    /// </summary>
    public void Bind(PirateEmpire pirateEmpire)
    {
        this.PirateEmpire = pirateEmpire;
        this.PirateDepartmentOfForeignAffairs = this.PirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
        this.PirateGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.PirateEmpire);

        BindPortrait();

        var databaseService = Databases.GetDatabase<EntityActionDefinition>(false);
        Game.AssertNotNull(databaseService);

        if (this.windowGuiElement != null)
        {
            this.availablePirateActions.Clear();

            if (this.windowGuiElement.MinorActions != null)
            {
                for (int i = 0; i < this.windowGuiElement.MinorActions.Length; i++)
                {
                    PirateDiplomaticActionDefinition pirateDiplomaticActionDefinition = databaseService.GetValue(this.windowGuiElement.MinorActions[i].ActionDefinitionName) as PirateDiplomaticActionDefinition;
                    if (pirateDiplomaticActionDefinition == null)
                    {
                        continue;
                    }

                    this.availablePirateActions.Add(pirateDiplomaticActionDefinition);
                }
            }

            // pirateActionItems is emptied here because the BindPirateActionItem callback below
            // adds one entry per bound table child.
            this.pirateActionItems.Clear();
            this.PirateActionsTable.ReserveChildren(this.availablePirateActions.Count, this.PirateActionItemPrefab, "PirateActionItem");
            this.PirateActionsTable.RefreshChildrenIList(this.availablePirateActions, this.BindPirateActionItem);
        }

        // The lip sync component is searched for only after BindPortrait, so that the portrait
        // model created there is in place.
        if (this.PortraitDisplay.Portrait != null)
        {
            this.piratePortraitLipSync = this.PortraitDisplay.Portrait.GetComponentInChildren<PiratePortraitLipSync>();
        }
    }

    /// <summary>
    /// Undoes Bind. Clearing PirateDepartmentOfForeignAffairs through its setter also removes the
    /// relation-state handler. PlayerEmpire and the service subscriptions are left in place.
    /// </summary>
    public void Unbind()
    {
        for (int i = 0; i < this.pirateActionItems.Count; i++)
        {
            this.pirateActionItems[i].Unbind();
        }
        this.pirateActionItems.Clear();

        this.PortraitDisplay.Unbind();
        this.PirateGuiEmpire = null;
        this.PirateDepartmentOfForeignAffairs = null;
        this.PirateEmpire = null;

        this.piratePortraitLipSync = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Forces a full Refresh for the newly shown content.
        this.Dirty = true;

        var audioService = Services.GetService<IAudioService>();
        audioService.SetState(2712822784u, 2913175418u);
        Gui.PlaySound(2740045621u);

        Cyrotor.Unity.Audio.IAudioModulesService audioModulesService = Services.GetService<Cyrotor.Unity.Audio.IAudioModulesService>();
        Gui.AssertNotNull(audioModulesService);

        audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.DialogueLoad, PirateAffinityName);

        // With no lip sync component on the portrait, the attitude and greeting steps are skipped.
        if (this.piratePortraitLipSync == null)
        {
            return;
        }

        // The pirate power level number is cast directly to an attitude value. If anything here
        // throws, the exception is logged and the attitude falls back to Unset, so showing the
        // window still completes.
        try
        {
            this.piratePortraitLipSync.SetAttitude((PirateAttitudeType)this.PirateService.PowerLevel.PowerLevel);
        }
        catch (Exception exception)
        {
            Game.LogException(exception);
            this.piratePortraitLipSync.SetAttitude(PirateAttitudeType.Unset);
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        Gui.PlaySound(3199859003u);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        Cyrotor.Unity.Audio.IAudioModulesService audioModulesService = Services.GetService<Cyrotor.Unity.Audio.IAudioModulesService>();
        if (audioModulesService != null)
        {
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.DialogueUnload, PirateAffinityName);
        }

        // Unbinding at the end of hiding means each opening needs a fresh Bind.
        this.Unbind();
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();

        // Greets with Hello on the first showing in a turn and with HelloAgain on any later
        // showing in that same turn.
        if (this.piratePortraitLipSync != null)
        {
            int currentTurn = Gui.Game.Turn;

            if (currentTurn != this.lastOccurenceTurn)
            {
                this.lastOccurenceTurn = currentTurn;
                this.piratePortraitLipSync.PlayDialogue(PirateDialogueType.Hello, true);
            }
            else
            {
                this.piratePortraitLipSync.PlayDialogue(PirateDialogueType.HelloAgain, true);
            }
        }
    }

    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();

        // The GUI element is looked up under the window type's name string. If it is not a
        // MinorFactionDiplomacyModalWindowGuiElement, the field ends up null and the assertion
        // reports it.
        this.windowGuiElement = Gui.GetGuiElement(this.GetType().ToString()) as MinorFactionDiplomacyModalWindowGuiElement;
        Gui.AssertNotNull(this.windowGuiElement);
    }

    protected override void Unload()
    {
        this.windowGuiElement = null;

        base.Unload();
    }

    protected override System.Collections.IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Assigning through the properties subscribes to turn state changes and relation point
        // changes for the whole game session.
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.PirateService = Services.GetService<IPiratesManagementService>();

        // The expandable next-fleet panel always starts a game collapsed, with its toggle off to
        // match.
        this.NextFleetInfoToggle.State = false;
        this.NextFleetInfoPanel.Hide(true);
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();

        this.NextFleetInfoToggle.State = false;
        this.NextFleetInfoPanel.Hide(true);

        // Setting null through the properties detaches the handlers before the services go away.
        this.PirateService = null;
        this.EndTurnService = null;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // The power gauge shows progress inside the current power level only. Example: stock 130,
        // level minimum 100, next threshold 200 gives 30 out of a span of 100.
        int pirateLevelStock = (int)this.PirateService.PowerPointsStock - (int)this.PirateService.PowerLevel.MinimumPowerPointsStock;
        int piratePowerLevelSpan = (int)this.PirateService.GetNextPowerPointsThreshold() - (int)this.PirateService.PowerLevel.MinimumPowerPointsStock;
        this.PiratePowerGauge.Refresh(pirateLevelStock, piratePowerLevelSpan);
        // The label is the pirate faction's symbol string followed by the power level number.
        this.PiratePowerLabel.Text = this.PirateGuiEmpire.GuiFaction.SymbolString + this.PirateService.PowerLevel.PowerLevel;

        this.RefreshStanding();
        this.RefreshNextFleetGroup();

        // Action items refresh their own content, then the table is arranged again because item
        // sizes may have changed.
        for (int i = 0; i < this.pirateActionItems.Count; i++)
        {
            this.pirateActionItems[i].RefreshContent();
        }
        this.PirateActionsTable.ArrangeChildren();

        // Money and influence are read from the player empire's simulation properties and shown
        // with no decimals.
        this.MoneyLabel.Text = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.BankAccount).ToString(0, false, false);
        this.EmpirePointLabel.Text = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock).ToString(0, false, false);
    }

    private void BindPortrait()
    {
        // The portrait is bound only if the pirate faction's model loads. Otherwise
        // PortraitDisplay keeps whatever it had.
        GameObject portraitModelGo = this.PirateGuiEmpire.GuiFaction.LoadModel();
        if (portraitModelGo != null)
        {
            this.PortraitDisplay.Bind(portraitModelGo, null, true, true, null, this.PlayerEmpire, this.PirateEmpire);
        }
    }

    /// <summary>
    /// Hides the whole standing group, with a warning, when the relation, its state or the state's
    /// extended GUI element is missing. Otherwise it colours and labels the standing and positions
    /// the gauge.
    /// </summary>
    private void RefreshStanding()
    {
        DiplomaticRelation diplomaticRelation = this.PirateDepartmentOfForeignAffairs.GetDiplomaticRelation(this.PlayerEmpire);
        if (diplomaticRelation == null)
        {
            Gui.LogWarning("We tried to display Pirate Standing but the Pirate Relation is null.");
            this.StandingGroup.Visible = false;
            return;
        }

        DiplomaticRelationState diplomaticRelationState = diplomaticRelation.State;
        if (diplomaticRelationState == null)
        {
            Gui.LogWarning("We tried to display Pirate Standing but the Pirate Relation State is null.");
            this.StandingGroup.Visible = false;
            return;
        }

        ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(diplomaticRelationState.Name);
        if (extendedGuiElement == null)
        {
            Gui.LogWarning("We tried to display Pirate Standing but the Pirate Relation State GuiElement is null.");
            this.StandingGroup.Visible = false;
            return;
        }

        this.StandingGroup.Visible = true;

        this.StandingLabel.TintColor = extendedGuiElement.Color;
        this.StandingLabel.Text = Gui.Localize(extendedGuiElement.Title);
        this.StandingLabel.AgeTransform.AgeTooltip.Content = Gui.Localize(extendedGuiElement.Description);

        // Relation points run from -100 to 100. The gauge takes them scaled to -1..1, and the
        // cursor maps them to 0..100 percent. Example: -40 gives a gauge value of -0.4 and a
        // cursor at 30 percent, flipped because the value is negative.
        float pirateStanding = this.PirateService.GetRelationPoints(this.PlayerEmpire);
        this.StandingGauge.Refresh(-1f, 1f, pirateStanding * 0.01f, 0f);
        this.StandingGaugeCursor.AgeTransform.PercentLeft = (pirateStanding + 100f) * 0.5f;
        this.StandingGaugeCursor.FlipHorizontal = (pirateStanding < 0f);

        // In the peace state the gauge takes the cursor's colour and the label shows the turns
        // left on the running change-relation action, if the player has one. Other states colour
        // the gauge with the state's own GUI colour.
        if (diplomaticRelationState.Name == DiplomaticRelationState.Names.Pirate.Peace)
        {
            this.StandingGauge.PositiveGauge.GetComponent<AgePrimitiveImage>().TintColor = this.StandingGaugeCursor.TintColor;
            this.StandingGauge.NegativeGauge.GetComponent<AgePrimitiveImage>().TintColor = this.StandingGaugeCursor.TintColor;

            DepartmentOfLabour departmentOfLabour = this.PlayerEmpire.GetAgency<DepartmentOfLabour>();
            ChangeRelationPirateDiplomaticAction entityAction = departmentOfLabour.GetEntityActionByEntityAndType<ChangeRelationPirateDiplomaticAction>(this.PlayerEmpire);
            if (entityAction != null)
            {
                this.StandingLabel.Text += string.Format(" - {0}[turn]", entityAction.RemainingTurns);
            }
        }
        else
        {
            this.StandingGauge.PositiveGauge.GetComponent<AgePrimitiveImage>().TintColor = extendedGuiElement.Color;
            this.StandingGauge.NegativeGauge.GetComponent<AgePrimitiveImage>().TintColor = extendedGuiElement.Color;
        }

        // One marker per relation threshold defined by the pirate service. Each marker is
        // positioned by RefreshStandingGaugeItem.
        this.StandingGaugeItemsTable.ReserveChildren(this.PirateService.RelationThresholds.Length, this.StandingGaugeItemPrefab, "StandingGaugeItem");
        this.StandingGaugeItemsTable.RefreshChildrenIList(this.PirateService.RelationThresholds, this.RefreshStandingGaugeItem);
    }

    /// <summary>
    /// Fills the next-fleet section: a spawn countdown, totals from the phantom garrison's ships,
    /// the reinforcement threshold row, and the estimated ship list. It then resizes the expandable
    /// panel to fit that list.
    /// </summary>
    private void RefreshNextFleetGroup()
    {
        // A countdown of zero or less is shown as 1, so the label never reads 0 turns.
        this.NextFleetCooldownLabel.Text = Gui.Localize("%PirateDiplomacyModalWindowNextFleetCooldownTitle", Gui.HighlightText(this.PirateService.TurnsBeforeFleetSpawn <= 0 ? "1" : this.PirateService.TurnsBeforeFleetSpawn.ToString()));

        float currentHealth = 0f;
        float offensivePower = 0f;
        float defensivePower = 0f;
        // Movement starts at float.MaxValue because it keeps the smallest MaximumMovement among
        // the ships. Example: ships with 5, 3 and 4 give 3. Health, powers and command points are
        // summed instead.
        float movement = float.MaxValue;
        float commandPoints = 0f;

        var phatomGarrison = PirateService.PiratePhantomGarrison;
        this.estimatedGuiShips.Clear();
        foreach (Ship item in phatomGarrison.ShipsIncludingHero)
        {
            currentHealth += item.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
            var pShipMovement = item.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
            if (pShipMovement < movement)
                movement = pShipMovement;
            offensivePower += item.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
            defensivePower += item.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
            commandPoints += item.GetPropertyValue(SimulationProperties.Ship.CommandPoints);
            this.estimatedGuiShips.Add(new GuiShip(item));
        }

        this.NextFleetHealthLabel.Text = currentHealth.ToString(0, false, false);
        this.NextFleetOffenseLabel.Text = offensivePower.ToString(0, false, false);
        this.NextFleetDefenseLabel.Text = defensivePower.ToString(0, false, false);

        // The running sum must be reset before the threshold items are refreshed below, or their
        // ranges would continue from the previous refresh.
        this.reinforcementThresholdSum = 0f;
        this.reinforcementsThresholds.Clear();
        for (int i = 0; i < this.PirateService.SelectedPirateFleetSpawn.Reinforcements.Length; i++)
        {
            this.reinforcementsThresholds.Add(this.PirateService.SelectedPirateFleetSpawn.Reinforcements[i]);
        }

        // With no reinforcements in the selected fleet spawn, only the "no reinforcements" label
        // is shown. RefreshReinforcementsThresholdItem is therefore only reached with a count of
        // at least one.
        if (this.reinforcementsThresholds.Count == 0)
        {
            this.NoReinforcementsLabel.Visible = true;
            this.ReinforcementsThresholdsKeyCircle.Visible = false;
            this.ReinforcementsThresholdsTable.Visible = false;
        }
        else
        {
            this.NoReinforcementsLabel.Visible = false;
            this.ReinforcementsThresholdsKeyCircle.Visible = true;
            this.ReinforcementsThresholdsTable.Visible = true;
            this.ReinforcementsThresholdsTable.ReserveChildren(this.reinforcementsThresholds.Count, this.ReinforcementThresholdItemPrefab, "ReinforcementThreshold");
            this.ReinforcementsThresholdsTable.RefreshChildrenIList(this.reinforcementsThresholds, this.RefreshReinforcementsThresholdItem);
        }

        this.NextFleetMovementLabel.Text = movement.ToString(0, false, false);
        this.NextFleetCommandPointsLabel.Text = commandPoints.ToString(0, false, false);
        this.NextFleetInfoHeaderTable.ArrangeChildren();

        this.NextFleetEstimatedShipsTable.ReserveChildren(this.estimatedGuiShips.Count, this.NextFleetEstimatedShipItemPrefab, "EstimatedShipDesignItem");
        this.NextFleetEstimatedShipsTable.RefreshChildrenIList(this.estimatedGuiShips, this.RefreshShipItem);
        this.NextFleetEstimatedShipsTable.ArrangeChildren();

        // The panel height follows the bottom of the ship table, including its bottom margin,
        // capped at the scaled maximum. It is divided by the upscale factor before being stored in
        // the modifier. Example: a bottom of 600 at factor 1.5 is capped to 480, which is stored
        // as 320.
        float nextFleetInfoAdaptedSize = Mathf.Min(this.NextFleetEstimatedShipsTable.Y + this.NextFleetEstimatedShipsTable.Height + this.NextFleetEstimatedShipsTable.PixelMarginBottom, this.RealNextFleetInfoGroupMaxHeight);

        this.NextFleetInfoModifierSet.ModifierItems[0].SetValue(1, nextFleetInfoAdaptedSize / AgeUtils.CurrentUpscaleFactor());
    }

    /// <summary>
    /// Converts a threshold's minimum relation points to a gauge percentage the same way as the
    /// cursor. Markers that land below 1 or above 99 percent are hidden. Example: -100 gives 0 and
    /// is hidden, and 50 gives 75.
    /// </summary>
    private void RefreshStandingGaugeItem(AgeTransform tableItem, PirateRelationThresholdDefinition relationThreshold, int index)
    {
        float relationPercent = (relationThreshold.MinimumRelationPoints + 100f) * 0.5f;
        if (relationPercent < 1f || relationPercent > 99f)
        {
            tableItem.Visible = false;
            return;
        }

        tableItem.Visible = true;
        tableItem.PercentRight = relationPercent;
    }

    /// <summary>
    /// Ship items are display-only here: each is deselected and its tooltip is anchored to the
    /// shared tooltip anchor.
    /// </summary>
    private void RefreshShipItem(AgeTransform tableItem, GuiShip guiShip, int index)
    {
        ShipItem shipItem = tableItem.GetComponent<ShipItem>();
        if (shipItem != null)
        {
            shipItem.Bind(guiShip, null);
            shipItem.SelectionToggle.State = false;
            shipItem.AgeTransform.AgeTooltip.Anchor = this.ShipItemTooltipAnchor;
        }
    }

    /// <summary>
    /// Splits the table width evenly between thresholds and gives each one the cost range after the
    /// previous one. Example: costs 10, 20 and 30 give ranges 0–10, 10–30 and 30–60. Each range is
    /// compared against the current reinforcements stock. The label is the threshold's 1-based
    /// position.
    /// </summary>
    private void RefreshReinforcementsThresholdItem(AgeTransform item, PirateFleetReinforcement reinforcementThreshold, int index)
    {
        item.Width = Mathf.FloorToInt(this.ReinforcementsThresholdsTable.Width / this.reinforcementsThresholds.Count);
        float minValue = this.reinforcementThresholdSum;
        reinforcementThresholdSum += reinforcementThreshold.Cost;
        float maxValue = this.reinforcementThresholdSum;
        float currentValue = this.PirateService.PirateReinforcementsStock;

        var thresholdItem = item.GetComponent<ThresholdItem>();
        thresholdItem.Bind(null, minValue, maxValue, currentValue, thresholdItem.Circle.Width);
        thresholdItem.ThresholdMaxValue.Text = (index + 1).ToString();
        thresholdItem.CircleTooltip.Class = "PirateReinforcementThreshold";
        thresholdItem.CircleTooltip.Content = "PirateReinforcementThreshold";
        thresholdItem.CircleTooltip.Target = reinforcementThreshold;
        thresholdItem.CircleTooltip.Context = this.PirateEmpire;
        thresholdItem.CircleTooltip.Anchor = this.ShipItemTooltipAnchor;
    }

    /// <summary>
    /// Only table children that carry a PirateDiplomacyActionItem are bound and recorded. The
    /// window's game object is passed to each item.
    /// </summary>
    private void BindPirateActionItem(AgeTransform tableItem, PirateDiplomaticActionDefinition pirateActionDefinition, int index)
    {
        var item = tableItem.GetComponent<PirateDiplomacyActionItem>();
        if (item != null)
        {
            item.Bind(pirateActionDefinition, this.PirateEmpire, this.PlayerEmpire, this.gameObject);
            this.pirateActionItems.Add(item);
        }
    }

    /// <summary>
    /// Moves the treasury resource handlers from the previous player empire to the new one. A value
    /// that is not a MajorEmpire leaves PlayerEmpire null with no handlers attached.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire empire)
    {
        if (this.PlayerEmpire != null)
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }

        this.PlayerEmpire = (empire as MajorEmpire);

        if (this.PlayerEmpire != null)
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }

        this.Dirty = true;
    }

    /// <summary>
    /// After an action starts, the window is marked dirty. If the action's GUI element names a
    /// dialogue, the pirate portrait speaks it.
    /// </summary>
    private void OnEntityActionStartedCb(PirateDiplomacyActionItem item)
    {
        this.Dirty = true;

        if (this.piratePortraitLipSync != null)
        {
            EmpireActionGuiElement pirateAction = Gui.GetGuiElement(item.EntityActionDefinitionName) as EmpireActionGuiElement;
            if (pirateAction != null && pirateAction.PirateDialogueType != PirateDialogueType.None)
            {
                this.piratePortraitLipSync.PlayDialogue(pirateAction.PirateDialogueType, true);
            }
        }
    }

    private void OnCloseCb()
    {
        // Closing goes through the same Exit input path as the keyboard.
        this.HandleInput(InputAction.Exit);
    }

    /// <summary>
    /// The panel's visibility simply follows the toggle's current state.
    /// </summary>
    private void OnToggleNextFleetInfoCb(GameObject obj = null)
    {
        if (this.NextFleetInfoToggle.State)
        {
            this.NextFleetInfoPanel.Show();
        }
        else
        {
            this.NextFleetInfoPanel.Hide();
        }
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        this.Dirty = true;
    }

    private void PirateDepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void PirateService_OnRelationPointsChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Only the main turn state and the finished-and-locked state mark the window dirty. Other
    /// client state changes are ignored.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    /// <summary>
    /// The treasury and influence click handlers below act only in god mode. Each posts a resource
    /// transfer order for the player empire. A click adds 100, holding left Control makes it
    /// subtract, a double click moves 49900 in the same way, and a middle click takes away 10.
    /// </summary>
    private void OnClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int value = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f * value);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnDoubleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int value = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, 49900f * value);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnMiddleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, -10f);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int value = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 100f * value);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnDoubleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int value = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 49900f * value);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnMiddleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -10f);
            this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Adds a quarter of the current power level's span to the pirate empire's power points, or
    /// subtracts it with left Control held. Example: a span of 100 moves 25 points. The window is
    /// marked dirty once the order is processed.
    /// </summary>
    private void OnClickPiratePowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int value = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;
            int piratePowerLevelSpan = (int)this.PirateService.GetNextPowerPointsThreshold() - (int)this.PirateService.PowerLevel.MinimumPowerPointsStock;
            Order order = new OrderTransferResource(this.PirateEmpire.Index, DepartmentOfTheTreasury.Resources.PowerPoints, 0.25f * piratePowerLevelSpan * value);
            Ticket ticket;
            PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnOrderProcessed);
        }
    }

    private void OnOrderProcessed(object sender, EventArgs e)
    {
        this.Dirty = true;
    }
}
