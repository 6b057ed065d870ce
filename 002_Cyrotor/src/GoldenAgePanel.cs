/*
 * Drives the golden age panel: it shows either how many turns the super colonizer stays locked in
 * a garrison, or the duration of the next golden age with a gauge and threshold marks. The
 * property setters for the empire, its two agencies and the two services detach their handler from
 * the old object and attach it to the new one. Events from those sources set lockDuration or
 * Dirty, and Refresh then redraws from that state. Load must run before Refresh can draw, and
 * BindPlayerEmpire must run before the gauge has a maximum.
 */
#pragma warning disable 618

using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class GoldenAgePanel : GuiPanel
{
    #region Static Readonly Fields

    /// <summary>
    /// Localization keys resolved through Gui.Localize. The gauge description is given the
    /// increment and the maximum, and the locked description is given the lock turns. The others
    /// are localized without arguments.
    /// </summary>
    public static readonly StaticString NextGoldenAgeDurationDescription = "%NextGoldenAgeDurationDescription";

    public static readonly StaticString GoldenAgeGaugeDescription = "%GoldenAgeGaugeDescription";

    public static readonly StaticString SuperColonizerLockedInGarrisonTitle = "%SuperColonizerLockedInGarrisonTitle";

    public static readonly StaticString SuperColonizerLockedInGarrisonDescription = "%SuperColonizerLockedInGarrisonDescription";

    public static readonly StaticString GoldenAgePanelShowLocationDescription = "%GoldenAgePanelShowLocationDescription";

    #endregion

    #region Fields

    public AgeTooltip GoldenAgeIconTooltip;

    public AgeTransform NextGoldenAgeDurationGroup;

    public AgePrimitiveLabel NextGoldenAgeDurationValue;

    public AgeTooltip NextGoldenAgeDurationTooltip;

    public AgeTransform LockDurationGroup;

    public AgePrimitiveLabel LockDurationLabel;

    public AgePrimitiveLabel LockDurationLabelValue;

    public AgeModifierSet NextGoldenAgeDurationValueBlink;

    public AgeTransform GoldenAgeGaugeGroup;

    public AgeTooltip GoldenAgeGaugeTooltip;

    public ProgressGauge GoldenAgeGauge;

    public Transform GaugeThresholdItem;

    public AgeTransform GaugeThresholdTable;

    public AgeTransform ColonizerLocationButton;

    /// <summary>
    /// Rebuilt on each bind, with one entry per interior turn mark of the gauge.
    /// </summary>
    private List<GaugeThresholdData> gaugeThresholds = new List<GaugeThresholdData>();

    /// <summary>
    /// Starts at -1. It is set by a lock event, set to 0 on recovery and decremented at every turn
    /// begin. Refresh shows the lock group only while it is above zero.
    /// </summary>
    private int lockDuration = -1;

    /// <summary>
    /// Stays -1 until BindPlayerEmpire reads the empire's maximum turns since super colonization.
    /// </summary>
    private int maximumDuration = -1;

    #endregion
    
    #region GuiPanel

    public override void Load()
    {
        base.Load();

        // Assigning the two services through their properties subscribes this panel's handlers, so
        // it starts listening at Load rather than when shown.
        this.SuperColonizeActionDefinition = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference) as SuperColonizeFleetActionDefinition;
        Gui.AssertNotNull(this.SuperColonizeActionDefinition);

        this.EventService = Services.GetService<IEventService>();
        Gui.AssertNotNull(this.EventService);

        this.EndTurnService = Services.GetService<IEndTurnService>();
        Gui.AssertNotNull(this.EndTurnService);
    }

    public override void Unload()
    {
        base.Unload();

        // Setting the service properties to null goes through their setters, which detach the
        // event handlers.
        this.SuperColonizeActionDefinition = null;
        
        if (this.EventService != null)
        {
            this.EventService = null;
        }

        if (this.EndTurnService != null)
        {
            this.EndTurnService = null;
        }
    }

    #endregion

    #region Properties

    public Empire PlayerEmpire
    {
        get
        {
            return this.privatePlayerEmpire;
        }

        // Detaches from the old empire before attaching to the new one. Reassigning the same
        // empire therefore still leaves exactly one Refreshed subscription.
        private set
        {
            if (this.privatePlayerEmpire != null)
            {
                this.privatePlayerEmpire.Refreshed -= this.PlayerEmpire_Refreshed;
            }

            this.privatePlayerEmpire = value;

            if (this.privatePlayerEmpire != null)
            {
                this.privatePlayerEmpire.Refreshed += this.PlayerEmpire_Refreshed;
            }
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            return this.privateDepartmentOfTheInterior;
        }

        // Same detach-then-attach pattern; a change in colonized star systems only marks the panel
        // dirty.
        set
        {
            if (this.privateDepartmentOfTheInterior != null)
            {
                this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            }

            this.privateDepartmentOfTheInterior = value;

            if (this.privateDepartmentOfTheInterior != null)
            {
                this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            }
        }
    }

    private DepartmentOfDefense DepartmentOfDefense
    {
        get
        {
            return this.privateDepartmentOfDefense;
        }

        // Same detach-then-attach pattern; fleet removals can disable the colonizer location
        // button.
        set
        {
            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange -= this.DepartmentOfDefense_FleetsCollectionChange;
            }

            this.privateDepartmentOfDefense = value;

            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange += this.DepartmentOfDefense_FleetsCollectionChange;
            }
        }
    }

    private IEventService EventService
    {
        get
        {
            return this.privateEventService;
        }

        // Same pattern; lock and recovery events for the super colonizer update lockDuration.
        set
        {
            if (this.privateEventService != null)
            {
                this.privateEventService.EventRaised -= this.EventService_EventRaised;
            }

            this.privateEventService = value;

            if (this.privateEventService != null)
            {
                this.privateEventService.EventRaised += this.EventService_EventRaised;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        // Same pattern; each turn begin counts lockDuration down.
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

    /// <summary>
    /// Resolved in Load. Refresh draws nothing while it is null.
    /// </summary>
    private SuperColonizeFleetActionDefinition SuperColonizeActionDefinition { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// A null empire is handled by unbinding. Otherwise PlayerEmpire is set first, because
    /// InitializeGaugeThresholds reads its maximum property.
    /// </summary>
    public void BindPlayerEmpire(Empire playerEmpire)
    {
        if (playerEmpire != null)
        {
            this.PlayerEmpire = playerEmpire;
            this.DepartmentOfTheInterior = playerEmpire.GetAgency<DepartmentOfTheInterior>();
            this.DepartmentOfDefense = playerEmpire.GetAgency<DepartmentOfDefense>();
            this.InitializeGaugeThresholds();
        }
        else
        {
            this.UnbindPlayerEmpire();
        }
    }

    /// <summary>
    /// Clears maximumDuration, but gaugeThresholds and lockDuration keep their last values.
    /// </summary>
    public void UnbindPlayerEmpire()
    {
        this.maximumDuration = -1;
        this.DepartmentOfTheInterior = null;
        this.DepartmentOfDefense = null;
        this.PlayerEmpire = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Marks the panel for a refresh every time it begins to show.
        this.Dirty = true;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Without a bound empire or the action definition, neither group is updated.
        if (this.PlayerEmpire == null || this.SuperColonizeActionDefinition == null)
        {
            return;
        }

        // Lock down infos
        this.LockDurationGroup.Visible = this.lockDuration > 0;
        // The two conditions are complementary, so exactly one group is visible. The initial
        // lockDuration of -1 shows the next golden age group.
        this.NextGoldenAgeDurationGroup.Visible = this.lockDuration <= 0;
        if (this.LockDurationGroup.Visible)
        {
            this.RefreshLockDuration();
        }

        if (this.NextGoldenAgeDurationGroup.Visible)
        {
            this.RefreshNextGoldenAgeDuration();
        }

        // Show colonish location
        if (this.ColonizerLocationButton.Enable)
        {
            this.ColonizerLocationButton.AgeTooltip.Content = Gui.Localize(GoldenAgePanelShowLocationDescription);
        }
    }

    /// <summary>
    /// Reads the maximum as an int, then places a mark at every whole turn strictly between 0 and
    /// that maximum. The marks are bound to table children through RefreshGaugeThreshold.
    /// </summary>
    private void InitializeGaugeThresholds()
    {
        this.maximumDuration = (int)this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumTurnsSinceSuperColonization);

        this.gaugeThresholds.Clear();

        int divider = this.maximumDuration;
        // Example: with a maximum of 4 and a table 200 wide, marks go at 50, 100 and 150. A
        // maximum of 1 or less adds no mark, and the division is then never reached.
        for (int index = 1; index < this.maximumDuration; index++)
        {
            float value = (this.GaugeThresholdTable.Width / divider) * index;

            this.gaugeThresholds.Add(new GaugeThresholdData(value, string.Empty));
        }

        // Children are reserved to match the list count before they are refreshed, so each
        // threshold gets one item.
        this.GaugeThresholdTable.ReserveChildren(this.gaugeThresholds.Count, this.GaugeThresholdItem, "GaugeThreshold");
        this.GaugeThresholdTable.RefreshChildrenIList(this.gaugeThresholds, (tableItem, data, index) => RefreshGaugeThreshold(tableItem, data, index));
    }

    private void RefreshLockDuration()
    {
        this.LockDurationGroup.AgeTooltip.Content = Gui.Localize(SuperColonizerLockedInGarrisonDescription, this.lockDuration);

        this.LockDurationLabel.Text = Gui.Localize(SuperColonizerLockedInGarrisonTitle);
        this.LockDurationLabelValue.Text = string.Format("{0}{1}", Gui.HighlightText(this.lockDuration.ToString()), "[turn]");
    }

    /// <summary>
    /// Reads the temporary effect duration and the per-colonization increment from the empire. It
    /// writes the turn text, fills the gauge and points the golden age icon tooltip at the golden
    /// age effect.
    /// </summary>
    private void RefreshNextGoldenAgeDuration()
    {
        // Next Golden Age
        int currentNumber = -1;
        float temporaryEffectDuration = -1.0f;
        float valueIncrement = -1.0f;
        SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference temporaryEffectReference = this.SuperColonizeActionDefinition.ColonizationTemporaryEffect;
        // When the action definition names no duration property, the number, duration and
        // increment all stay -1.
        if (StaticString.IsNullOrEmpty(temporaryEffectReference.DurationProperty) == false)
        {
            temporaryEffectDuration = this.PlayerEmpire.GetPropertyValue(temporaryEffectReference.DurationProperty);
            currentNumber = Mathf.FloorToInt(temporaryEffectDuration);
            valueIncrement = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SuperColonizationGoldenAgeDurationIncrement);
        }

        // Example: a duration of 5.7 with a maximum of 4 floors to 5, and the clamp shows 4, which
        // also starts the blink.
        currentNumber = Mathf.Min(currentNumber, this.maximumDuration);

        // current number
        this.SetNextGoldenAgeDurationText(currentNumber, this.maximumDuration);
        this.NextGoldenAgeDurationTooltip.Content = Gui.Localize(NextGoldenAgeDurationDescription);

        // Gauge
        this.GoldenAgeGaugeTooltip.Content = Gui.Localize(GoldenAgeGaugeDescription, Gui.HighlightText(valueIncrement.ToString(1, false, false)), this.maximumDuration);
        // The gauge runs from 0 to the maximum. It receives the unclamped duration together with
        // the increment.
        this.GoldenAgeGauge.Refresh(0, this.maximumDuration, temporaryEffectDuration, valueIncrement);

        // Golden age Icon
        DepartmentOfDevelopment departmentOfDevelopment = Gui.PlayerEmpire.GetAgency<DepartmentOfDevelopment>();
        Gui.AssertNotNull(departmentOfDevelopment);

        // Wraps the golden-age-in-progress effect definition so the icon tooltip can use its class
        // and show it as its target.
        GuiTemporaryEffect goldenAge = new GuiTemporaryEffect(departmentOfDevelopment.GetTemporaryEffectDefinition(StarSystemLabel.GoldenAgeInProgressTag), Gui.PlayerEmpire, null, false);
        this.GoldenAgeIconTooltip.Class = goldenAge.TooltipClass;
        this.GoldenAgeIconTooltip.Target = goldenAge;
        this.GoldenAgeIconTooltip.Anchor = null;
        this.GoldenAgeIconTooltip.AnchorMode = AgeTooltipAnchorMode.TargetToAnchor;
    }

    /// <summary>
    /// Both branches write the same text. Only the blink differs: it is on when the count has
    /// reached the maximum and off otherwise.
    /// </summary>
    private void SetNextGoldenAgeDurationText(int currentNumber, int maximum)
    {
        string number = Gui.HighlightText(currentNumber.ToString());
        if (currentNumber >= maximum)
        {
            this.NextGoldenAgeDurationValue.Text = string.Format("{0}{1}", number, "[turn]");
            this.AutoTriggerBlinkModifierSets(true);
        }
        else
        {
            this.NextGoldenAgeDurationValue.Text = string.Format("{0}{1}", number, "[turn]");

            this.AutoTriggerBlinkModifierSets(false); 
            // After blinking is turned off, alpha is reset so the value is not left at whatever
            // opacity the blink last set.
            this.NextGoldenAgeDurationValueBlink.AgeTransform.Alpha = 1f;
        }
    }

    /// <summary>
    /// Sets AutoTrigger on every modifier item. A null or empty item array is skipped.
    /// </summary>
    private void AutoTriggerBlinkModifierSets(bool trigger)
    {
        if (this.NextGoldenAgeDurationValueBlink.ModifierItems != null && this.NextGoldenAgeDurationValueBlink.ModifierItems.Length > 0)
        {
            for (int i = 0; i < this.NextGoldenAgeDurationValueBlink.ModifierItems.Length; i++)
            {
                this.NextGoldenAgeDurationValueBlink.ModifierItems[i].AutoTrigger = trigger;
            }
        }
    }

    /// <summary>
    /// Table items without a SimpleGaugeThresholdItem component are left unbound.
    /// </summary>
    private void RefreshGaugeThreshold(AgeTransform tableItem, GaugeThresholdData data, int index)
    {
        SimpleGaugeThresholdItem gaugeThresholdItem = tableItem.GetComponent<SimpleGaugeThresholdItem>();
        if (gaugeThresholdItem != null)
        {
            gaugeThresholdItem.Bind(data.Value, data.Prefix, false);
        }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Position of one threshold mark along the gauge table, plus a prefix that this panel always
    /// leaves empty.
    /// </summary>
    private struct GaugeThresholdData
    {
        public readonly float Value;

        public readonly string Prefix;

        public GaugeThresholdData(float value, string prefix)
        {
            this.Value = value;
            this.Prefix = prefix;
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Zooms only if a holder is found, but plays the sound either way.
    /// </summary>
    private void OnShowLocationCb(GameObject sender = null)
    {
        this.ZoomOnSuperColonizerFleet(this.GetSuperColonizerFleet());
        Gui.PlaySound(4244732026u);
    }

    #endregion

    #region Helper methods

    // Return the fleet or hangar holding the super colonizer, or null if there is no super colonizer in game
    private Garrison GetSuperColonizerFleet()
    {
        // If the PlayerEmpire does not own a super colonizer ship there is nothing to return
        if (Gui.PlayerEmpire.HasSuperColonizer == false)
        {
            return null;
        }

        // Try to get the super colonizer trough the DoD
        DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
        Gui.AssertNotNull(departmentOfDefense);

        // Fleets are scanned before hangars, and the first holder containing a super colonizer is
        // returned.
        for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
        {
            Fleet fleet = departmentOfDefense.Fleets[i];
            for (int j = 0; j < fleet.Ships.Count; j++)
            {
                Ship ship = fleet.Ships[j];
                if (ship.IsSuperColonizer)
                {
                    return fleet;
                }
            }
        }

        // Or in a hangar
        foreach (KeyValuePair<GameEntityGUID, Hangar> kvp in departmentOfDefense.HangarsByGameEntityGUID)
        {
            Hangar hangar = kvp.Value;
            for (int k = 0; k < hangar.Ships.Count; k++)
            {
                Ship ship = hangar.Ships[k];
                if (ship.IsSuperColonizer)
                {
                    return hangar;
                }
            }
        }

        // Also reached when the empire reports a super colonizer but no fleet or hangar holds it.
        return null;
    }

    /// <summary>
    /// A fleet is focused by its galaxy position, and a hangar by its game node. Null input, or a
    /// hangar without a node, leaves the view unchanged.
    /// </summary>
    private void ZoomOnSuperColonizerFleet(Garrison superColonizerGarrison)
    {
        if (superColonizerGarrison != null)
        {
            Fleet superColonizerFleet = superColonizerGarrison as Fleet;
            Hangar superColonizerHangar = superColonizerGarrison as Hangar;
            if (superColonizerFleet != null)
            {
                Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(superColonizerFleet.GalaxyPosition);
            }
            else if (superColonizerHangar != null)
            {
                var superColonizerGameNode = superColonizerGarrison.GetGameNode();
                if (superColonizerGameNode != null)
                {
                    Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(superColonizerHangar.GetGameNode());
                }
            }
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Rebinds to the given empire, and a null empire unbinds.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire inspectedEmpire)
    {
        this.BindPlayerEmpire(inspectedEmpire);
    }

    /// <summary>
    /// Only marks the panel dirty; Refresh does the redraw.
    /// </summary>
    private void PlayerEmpire_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Reacts only to the player empire's fleets being removed. When no fleet and no colonized star
    /// system remain, it disables the location button with a failure tooltip.
    /// </summary>
    private void DepartmentOfDefense_FleetsCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        Fleet fleet;

        fleet = e.Element as Fleet;
        if (fleet != null)
        {
            if(fleet.Empire != Gui.PlayerEmpire)
                return;

            if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
            {
                if (this.DepartmentOfDefense.Fleets.Count <= 0 && this.DepartmentOfTheInterior.ColonizedStarSystems.Count <= 0)
                {
                    this.ColonizerLocationButton.Enable = false;
                    this.ColonizerLocationButton.AgeTooltip.Content = Gui.FormatFailureInfo(string.Empty, new FailureInfo(FailureFlags.ArgosyDestroyed));
                }
            }
        }
    }

    /// <summary>
    /// Only super colonizer events for the empire of the bound interior department are handled. A
    /// lock event stores its duration, and a recovery sets it to 0, which shows the next golden age
    /// group again.
    /// </summary>
    private void EventService_EventRaised(object sender, Cyrotor.Unity.Event.EventRaisedEventArgs e)
    {
        EventShipLockedInGarrison eventShipLockedInGarrison;
        EventShipLockedInGarrisonRecovered eventShipLockedInRecovered;

        eventShipLockedInGarrison = e.RaisedEvent as EventShipLockedInGarrison;
        if (eventShipLockedInGarrison != null && eventShipLockedInGarrison.Ship.IsSuperColonizer)
        {
            if(this.DepartmentOfTheInterior == null || eventShipLockedInGarrison.Empire != this.DepartmentOfTheInterior.Empire)
                return;

            this.lockDuration = eventShipLockedInGarrison.LockDuration;

            this.Dirty = true;
        }

        eventShipLockedInRecovered = e.RaisedEvent as EventShipLockedInGarrisonRecovered;
        if (eventShipLockedInRecovered != null && eventShipLockedInRecovered.Ship.IsSuperColonizer)
        {
            if(this.DepartmentOfTheInterior == null || eventShipLockedInRecovered.Empire != this.DepartmentOfTheInterior.Empire)
                return;

            this.lockDuration = 0;

            this.Dirty = true;
        }
    }

    /// <summary>
    /// Example: a lock of 3 reaches 0 after three turn begins, and the panel switches back to the
    /// golden age duration. The count keeps going below zero afterwards, which still reads as
    /// unlocked.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_BeginEventDispatched))
        {
            this.lockDuration--;

            this.Dirty = true;
        }
    }

    #endregion

    #region Fields
    // Encapsulation with checking to auto-refresh when changes
    private IEventService privateEventService;

    private IEndTurnService privateEndTurnService;

    private Empire privatePlayerEmpire;

    private DepartmentOfTheInterior privateDepartmentOfTheInterior;

    private DepartmentOfDefense privateDepartmentOfDefense;
    #endregion
}
