/*
 * Shows a group of battle card holders as one stacked card: a title with the holder count and a
 * circular health gauge split into three sectors for remaining health, recently lost health and
 * health already gone. Bind sums health over all holders and subscribes to their property-change
 * events. Each DamageReceived delta lowers the pooled current health and is logged in a
 * time-windowed recorder. Every frame, Update advances the recorders, retargets the two angle
 * animations when needed, steps them, and copies their current angles into the sectors. Load must
 * run before Bind because Load creates the dictionary entries that the later calls index.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class BattleEntityCardStack : GuiPanel, ITargetingArrowProvider
{
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveSector CurrentHealthGauge;
    public AgePrimitiveSector LosingHealthGauge;
    public AgePrimitiveSector LostHealthGauge;
    public bool UseTargetingArrow;
    public AgePrimitiveImage TargetingArrow;
    protected GalaxyEncounter galaxyEncounter;
    protected List<IGuiBattleCardHolder> visibilityObstacles;
    /// <summary>
    /// Holds two animated angles, keyed by BattleEntityCard.CurrentHealthAngle and
    /// BattleEntityCard.LosingHealthAngle. Load fills it and Unload empties it; RefreshHealthGauges
    /// and the animation methods assume both keys are present.
    /// </summary>
    protected Dictionary<Cyrotor.StaticString, BattleEntityCard.AngleAnimation> angleAnimationByName = new Dictionary<Cyrotor.StaticString, BattleEntityCard.AngleAnimation>();
    /// <summary>
    /// Load adds one recorder, for DamageReceived. Its AccumulatedValue drives the width of the
    /// "losing" sector in GetDamageAngle.
    /// </summary>
    protected Dictionary<Cyrotor.StaticString, TimeSpanValuesRecorder> recentValuesRecorderByProperty = new Dictionary<Cyrotor.StaticString, TimeSpanValuesRecorder>();
    protected List<IGuiBattleCardHolder> guiBattleCardHolders = new List<IGuiBattleCardHolder>();
    /// <summary>
    /// These are pooled over every bound holder. maximumHealth is never left at 0 after Bind, so
    /// the divisions in GetHealthAngle and GetDamageAngle stay finite.
    /// </summary>
    protected float currentHealth;
    protected float maximumHealth = 1f;
    /// <summary>
    /// These cache the last targets sent to the animations, so SetTarget runs only when a target
    /// actually moves.
    /// </summary>
    protected float targetHealthAngle;
    protected float targetDamageAngle;
    public static float TrackingDuration = 5f;
    private bool isLoaded;
    private BattleSquadronCardPositionning squadronPositionning;
    private List<string> squadronTypes = new List<string>();
    public float TargetingArrowRadius = 1f;

    public bool CanUseTargetArrow
    {
        get
        {
            return this.UseTargetingArrow && this.TargetingArrow != null;
        }
    }

    public override void Load()
    {
        base.Load();

        // Clearing first keeps a repeated Load from failing on duplicate dictionary keys.
        this.recentValuesRecorderByProperty.Clear();
        this.recentValuesRecorderByProperty.Add(SimulationProperties.EncounterShip.DamageReceived, new TimeSpanValuesRecorder(BattleEntityCard.TrackingDuration));

        this.angleAnimationByName.Clear();
        this.angleAnimationByName.Add(BattleEntityCard.CurrentHealthAngle, new BattleEntityCard.AngleAnimation(0.5f));
        this.angleAnimationByName.Add(BattleEntityCard.LosingHealthAngle, new BattleEntityCard.AngleAnimation(0.5f));

        this.guiBattleCardHolders.Clear();

        this.isLoaded = true;
    }

    public override void Unload()
    {
        this.isLoaded = false;

        this.Unbind();
        
        this.recentValuesRecorderByProperty.Clear();
        this.angleAnimationByName.Clear();

        base.Unload();
    }

    public virtual void Bind(IGuiBattleCardHolder[] battleCardHolders, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
    {
        // Rebinding drops the old event subscriptions first, so a holder is never subscribed
        // twice.
        if (this.guiBattleCardHolders.Count > 0)
        {
            this.Unbind();
        }

        this.currentHealth = 0.0f;
        this.maximumHealth = 0.0f;

        for (int index = 0; index < battleCardHolders.Length; index++)
        {
            IGuiBattleCardHolder battleCardHolder = battleCardHolders[index];
            
            this.guiBattleCardHolders.Add(battleCardHolder);

            battleCardHolder.SimulationPropertyChanged += this.GuiBattleCardHolder_SimulationPropertyChanged;

            // The stack shows one combined gauge. For example, holders at 100/200 and 50/100 give
            // 150/300, which GetHealthAngle turns into 180 degrees.
            this.currentHealth += battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.Health);
            this.maximumHealth += battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
        }

        this.galaxyEncounter = galaxyEncounter;
        this.visibilityObstacles = visibilityObstacles;
        
        // If every holder reports a maximum of 0, the stack warns and falls back to 1 so the
        // ratios below do not divide by zero.
        if (this.maximumHealth == 0.0f)
        {
            Gui.LogWarning("The BattleCardHolder stack of {0} squadrons has a maximum health of 0.", new object[] { this.guiBattleCardHolders.Count });

            this.maximumHealth = 1.0f;
        }

        // Passing true forces the gauge targets to be recomputed even though no recorder has
        // changed yet.
        this.ComputeAnimationsValuesIfNeeded(true);

        this.RefreshTitle();
        this.RefreshNow();
    }

    public virtual void Unbind()
    {
        this.visibilityObstacles = null;
        this.galaxyEncounter = null;

        // Each holder is unsubscribed before the list is cleared; otherwise the handler would keep
        // firing for holders that are no longer in the stack.
        for (int index = 0; index < this.guiBattleCardHolders.Count; index++)
        {
            IGuiBattleCardHolder battleSquadronCardHolder = this.guiBattleCardHolders[index];

            battleSquadronCardHolder.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;
        }

        this.guiBattleCardHolders.Clear();
    }

    public void RecordPropertyValueChange(Cyrotor.StaticString propertyName, float value)
    {
        // Damage is clamped to the remaining pooled health, so current health never goes below 0.
        // For example, with 30 left and 50 received, 30 is subtracted and 30 is recorded.
        if (propertyName == SimulationProperties.EncounterShip.DamageReceived)
        {
            if (value > this.currentHealth)
            {
                value = this.currentHealth;
            }

            this.currentHealth -= value;
        }

        // This needs a bound encounter for its timestamp. It also needs a recorder already
        // registered for propertyName, and Load adds only the DamageReceived recorder.
        this.recentValuesRecorderByProperty[propertyName].RecordValue(this.galaxyEncounter.CurrentTime, value);
        this.Dirty = true;
    }

    public void SetTargetingArrow(float angle)
    {
        if (this.TargetingArrow == null)
        {
            Gui.LogError("Trying to Setup a Targeting Arrow but it's not referenced :(");
            return;
        }

        if (this.guiBattleCardHolders.Count == 0)
        {
            Gui.LogError("Trying to Setup a Targeting Arrow but the stack has no card holder.");
            return;
        }

        this.TargetingArrow.Visible = true;

        // The arrow takes its side color from the first holder, so all holders in a stack are
        // treated as belonging to one empire.
        if (this.guiBattleCardHolders[0].Empire.Index == Gui.PlayerEmpire.Index)
        {
            this.TargetingArrow.TintColor = Gui.GetColor("ColorBattlePlayerSide");
        }
        else
        {
            this.TargetingArrow.TintColor = Gui.GetColor("ColorBattleEnemySide");
        }

        // The C# remainder keeps the sign of the dividend, so the angle is wrapped into [0, 360).
        // For example, -90 becomes 270 and 725 becomes 5.
        angle = angle % 360.0f;
        if (angle < 0.0f)
        {
            angle += 360.0f;
        }

        this.TargetingArrow.AgeTransform.SetPolarCoordinates(angle, this.TargetingArrowRadius);
        this.TargetingArrow.AgeTransform.TiltAngle = angle;
    }

    protected virtual void Update()
    {
        if (this.isLoaded)
        {
            // A loaded but unbound stack skips the frame, because every step below reads the
            // encounter's current time.
            if (this.galaxyEncounter == null)
            {
                Gui.LogWarning("GalaxyEncounter is null and shouldn't be. Seems like an entity card stack has not been correctly bound/unbound.");
                return;
            }

            // The order matters: targets are refreshed first, then the animations step toward
            // them, and only then are the resulting angles pushed into the sectors.
            this.ComputeAnimationsValuesIfNeeded();
            this.UpdateAnimationsCurrentAngles();
            this.RefreshHealthGauges();
        }
    }

    protected virtual void RefreshTitle()
    {
        this.TitleLabel.Text = "+" + this.guiBattleCardHolders.Count.ToString();

        if (this.guiBattleCardHolders.Count > 0)
        {
            this.TitleLabel.TintColor = this.guiBattleCardHolders[0].Empire != Gui.PlayerEmpire ? Gui.GetColor("ColorBattleEnemySide") : Gui.GetColor("ColorBattlePlayerSide");
        }
    }

    protected virtual void RefreshHealthGauges(bool instant = false)
    {
        // The three sectors tile the full circle. Example: health 300/400 gives 270 degrees, and
        // 50 recent damage adds 45, so the sectors cover 0–270, 270–315 and 315–360.
        this.CurrentHealthGauge.MinAngle = 0.0f;
        this.CurrentHealthGauge.MaxAngle = this.angleAnimationByName[BattleEntityCard.CurrentHealthAngle].CurrentAngle;

        this.LosingHealthGauge.MinAngle = this.angleAnimationByName[BattleEntityCard.CurrentHealthAngle].CurrentAngle;
        this.LosingHealthGauge.MaxAngle = this.angleAnimationByName[BattleEntityCard.LosingHealthAngle].CurrentAngle;

        this.LostHealthGauge.MinAngle = this.angleAnimationByName[BattleEntityCard.LosingHealthAngle].CurrentAngle;
        this.LostHealthGauge.MaxAngle = 360.0f;
    }

    protected virtual void UpdateHealthGaugeAnimationStates()
    {
        float normalizedTime = (float)this.galaxyEncounter.CurrentTime;

        float targetHealthAngle = this.GetHealthAngle();
        if (this.targetHealthAngle != targetHealthAngle)
        {
            this.targetHealthAngle = targetHealthAngle;

            this.angleAnimationByName[BattleEntityCard.CurrentHealthAngle].SetTarget(this.targetHealthAngle, normalizedTime);
        }

        // The losing boundary sits on top of the health angle. Recently received damage is drawn
        // as the arc just past the remaining health.
        float targetDamageAngle = this.targetHealthAngle + this.GetDamageAngle();
        if (this.targetDamageAngle != targetDamageAngle)
        {
            this.targetDamageAngle = targetDamageAngle;

            this.angleAnimationByName[BattleEntityCard.LosingHealthAngle].SetTarget(this.targetDamageAngle, normalizedTime);
        }
    }

    protected virtual void ComputeAnimationsValuesIfNeeded(bool firstTime = false)
    {
        bool neededUpdate = false;

        // Every recorder is updated, and none is skipped once one has reported a change, because
        // Update is also what advances each recorder's window.
        foreach (KeyValuePair<Cyrotor.StaticString, TimeSpanValuesRecorder> valuesRecorderByProperty in this.recentValuesRecorderByProperty)
        {
            if (valuesRecorderByProperty.Value.Update(this.galaxyEncounter.CurrentTime))
            {
                neededUpdate = true;
            }
        }

        if (firstTime || neededUpdate)
        {
            this.UpdateHealthGaugeAnimationStates();
        }
    }

    protected virtual void UpdateAnimationsCurrentAngles()
    {
        float normalizedTime = (float)this.galaxyEncounter.CurrentTime;

        this.angleAnimationByName[BattleEntityCard.CurrentHealthAngle].UpdateCurrentAngle(normalizedTime);
        this.angleAnimationByName[BattleEntityCard.LosingHealthAngle].UpdateCurrentAngle(normalizedTime);
    }

    protected virtual float GetHealthAngle()
    {
        // The ratio is clamped to [0, 1], so health above the maximum still draws at most a full
        // circle.
        float healthRatio = UnityEngine.Mathf.Clamp01(this.currentHealth / this.maximumHealth);
        return 360.0f * healthRatio;
    }

    protected virtual float GetDamageAngle()
    {
        float damageValue = this.recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceived].AccumulatedValue;
        float damageRatio = UnityEngine.Mathf.Clamp01(damageValue / this.maximumHealth);
        return 360.0f * damageRatio;
    }

    protected virtual void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
    {
        // Only the damage delta is tracked; other property changes from the holders are ignored.
        if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived)
        {
            this.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
        }
    }
}
