/*
 * Draws a ship's battle card with several gauges: a shield ring, defense and attack side arcs
 * split into damage, plating, shield and missed segments, a manpower bar with a "losing" band, and
 * a row of boarding-pod icons. Load must run before Bind; it registers the value recorders and
 * named animations that everything later reads by key. Each cycle, ComputeAnimationsValuesIfNeeded
 * advances the recorders. When any of them changed, it recomputes the damage totals and hit ratios
 * first, then gives the animations new targets from those stats. UpdateAnimationsCurrentAngles
 * moves each animation toward its target, and the Refresh methods called from Update copy the
 * animated values onto the gauge primitives.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;


public class BattleEntityCardExtended : BattleEntityCard
{

	/// <summary>
	/// Keys into angleAnimationByName, registered in Load and read by the Refresh and Update
	/// methods. The two manpower keys reuse angle animations to animate a percentage from 0 to 100
	/// instead of degrees.
	/// </summary>
	public static Cyrotor.StaticString CurrentShieldAngle = "CurrentShieldAngle";
	public static Cyrotor.StaticString DefenseDamageAngle = "DefenseDamageAngle";
	public static Cyrotor.StaticString DefensePlatingAngle = "DefensePlatingAngle";
	public static Cyrotor.StaticString DefenseShieldAngle = "DefenseShieldAngle";
	public static Cyrotor.StaticString AttackDamageAngle = "AttackDamageAngle";
	public static Cyrotor.StaticString AttackPlatingAngle = "AttackPlatingAngle";
	public static Cyrotor.StaticString AttackShieldAngle = "AttackShieldAngle";
	public static Cyrotor.StaticString CurrentManpowerPercent = "CurrentManpowerPercent";
	public static Cyrotor.StaticString LosingManpowerPercent = "LosingManpowerPercent";

	/// <summary>
	/// Duration of current shield reduction animation (in seconds)
	/// </summary>
	public static float SideGaugesAnimationDuration = 1.0f;

	/// <summary>
	/// Starting angle (in degrees) of all the defense/attack side gauges
	/// </summary>
	public static float SideGaugesAngleMin = 220.0f;

	/// <summary>
	/// Maximum angle (in degrees) of all the defense/attack side gauges
	/// </summary>
	public static float SideGaugesAngleMax = 320.0f;

	/// <summary>
	/// The shield ring is drawn from 0 up to the animated shield angle, on a full 360-degree
	/// circle. Bind hides it when the ship's maximum shield is effectively zero.
	/// </summary>
	public AgePrimitiveSector CurrentShieldGauge;

	/// <summary>
	/// Four sectors placed end to end on the arc from SideGaugesAngleMin to SideGaugesAngleMax:
	/// damage, then plating, then shield. The missed sector covers whatever is left up to the end
	/// of the arc.
	/// </summary>
	public AgePrimitiveSector DefenseDamageGauge;
	public AgePrimitiveSector DefensePlatingGauge;
	public AgePrimitiveSector DefenseShieldGauge;
	public AgePrimitiveSector DefenseMissedGauge;

	/// <summary>
	/// Built from the same chained sectors as the defense side, but fed from damage this ship sent
	/// rather than damage it received.
	/// </summary>
	public AgePrimitiveSector AttackDamageGauge;
	public AgePrimitiveSector AttackPlatingGauge;
	public AgePrimitiveSector AttackShieldGauge;
	public AgePrimitiveSector AttackMissedGauge;

	/// <summary>
	/// When false, RefreshManpowerGauges does nothing and RefreshBoardingPods hides the pod label.
	/// </summary>
	public bool DisplayManpower;
	public AgeTransform ManpowerGroup;
	/// <summary>
	/// The bars split 0–100 percent: current covers 0 to current, losing covers current to losing,
	/// and lost covers losing to 100.
	/// </summary>
	public AgeTransform CurrentManpowerGauge;
	public AgeTransform LosingManpowerGauge;
	public AgeTransform LostManpowerGauge;
    /// <summary>
    /// Shown only when the entity is Deactivated and neither the current nor the losing manpower
    /// bar is visible.
    /// </summary>
    public AgeTransform CapturedShipGauge;
	public AgeTransform CapturedShipCorners;

	public AgePrimitiveLabel BoardingPodsLabel;

	/// <summary>
	/// The sum of the three accumulated damage values for the tracking window. It is the
	/// denominator in the side-angle getters, and when it is zero those getters return 0.
	/// </summary>
	protected float defenseAllDamage;
	protected float attackAllDamage;

	/// <summary>
	/// Hits divided by shots, clamped to 0–1. It scales how much of the 100-degree arc the three
	/// damage segments fill together; the missed segment takes the rest.
	/// </summary>
	protected float defenseHitRatio;
	protected float attackHitRatio;

	/// <summary>
	/// The ship has a shield value greater than zero.
	/// </summary>
	protected bool hasShield;

	/// <summary>
	/// The last targets handed to each animation. SetTarget is called only when a newly computed
	/// value differs from these, so an unchanged value never restarts its animation.
	/// </summary>
	private float targetShieldAngle = 0.0f;
	private float targetDefenseDamageAngle = 0.0f;
	private float targetDefensePlatingAngle = 0.0f;
	private float targetDefenseShieldAngle = 0.0f;
	private float targetAttackDamageAngle = 0.0f;
	private float targetAttackPlatingAngle = 0.0f;
	private float targetAttackShieldAngle = 0.0f;
	private float targetCurrentManpowerPercent = 0.0f;
	private float targetLosingManpowerPercent = 0.0f;
	/// <summary>
	/// Read once in Bind and never refreshed in this class. A value of zero hides the manpower
	/// group and makes GetManpowerPercent return 0.
	/// </summary>
	private float maximumManpower = 0.0f;

    /// <summary>
    /// The most pod icons written into the label; any pods beyond this are summed into a "+N"
    /// suffix.
    /// </summary>
    public int BoardingPodsThreshold = 5;

	/// <summary>
	/// Every recorder is created with TrackingDuration except ShipManpowerStock and
	/// ActiveBoardingPodCount, which get a duration of 0. These keys must match the ones the stats
	/// and angle getters index later.
	/// </summary>
	public override void Load()
	{
		base.Load ();
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.DamageReceivedAbsorbedByShield, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.DamageReceivedAbsorbedByHullPlating, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.DamageApplied, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.DamageAppliedAbsorbedByShield, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.DamageAppliedAbsorbedByHullPlating, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.TotalShotSent, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.TotalHitSent, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.TotalShotReceived, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.TotalHitReceived, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.Ship.Shield, new TimeSpanValuesRecorder (TrackingDuration));
		recentValuesRecorderByProperty.Add (SimulationProperties.Ship.ShipManpowerStock, new TimeSpanValuesRecorder (0.0));
		recentValuesRecorderByProperty.Add (SimulationProperties.EncounterShip.ActiveBoardingPodCount, new TimeSpanValuesRecorder (0.0));

		// The shield ring animation is built with 0.5f, while every side gauge and manpower
		// animation is built with 1.0f.
		angleAnimationByName.Add (CurrentShieldAngle, new AngleAnimation(0.5f));

		angleAnimationByName.Add (DefenseDamageAngle, new AngleAnimation(1.0f));
		angleAnimationByName.Add (DefensePlatingAngle, new AngleAnimation(1.0f));
		angleAnimationByName.Add (DefenseShieldAngle, new AngleAnimation(1.0f));
		angleAnimationByName.Add (AttackDamageAngle, new AngleAnimation(1.0f));
		angleAnimationByName.Add (AttackPlatingAngle, new AngleAnimation(1.0f));
		angleAnimationByName.Add (AttackShieldAngle, new AngleAnimation(1.0f));

		angleAnimationByName.Add (CurrentManpowerPercent, new AngleAnimation(1.0f));
		angleAnimationByName.Add (LosingManpowerPercent, new AngleAnimation(1.0f));
	}

    /// <summary>
    /// Exits with an error if Load has not run, since the gauges read recorders and animations that
    /// only Load registers. The shield flag and maximum manpower are cached before base.Bind runs.
    /// </summary>
    public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
    {
        if (!isLoaded)
        {
            Gui.LogError("Trying to bind an unloaded BattleEntityCardExtended. Please load it before binding it!");
            return;
        }

        // The 0.0001 threshold means a maximum shield of tiny floating-point size counts as no
        // shield, which hides the ring.
        this.hasShield = battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumShield) > 0.0001f;
        this.CurrentShieldGauge.AgeTransform.Visible = this.hasShield;

        this.maximumManpower = battleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);

        base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);
    }

	#region UI update methods

	/// <summary>
	/// The Refresh methods only copy current animated values onto the primitives; the targets are
	/// set in ComputeAnimationsValuesIfNeeded.
	/// </summary>
	protected override void Update()
	{
		base.Update ();

        RefreshShieldGauges();
        RefreshDefenseGauges();
        RefreshAttackGauges();
        RefreshManpowerGauges();
        RefreshBoardingPods();
	}

    protected virtual void RefreshShieldGauges()
    {
        // A ship without a shield is left untouched here because Bind already hid its ring.
        if (this.hasShield)
        {
            this.CurrentShieldGauge.MinAngle = 0.0f;
            this.CurrentShieldGauge.MaxAngle = this.angleAnimationByName[CurrentShieldAngle].CurrentAngle;
        }
    }

    /// <summary>
    /// Each sector starts at the previous sector's animated end, so the segments stay joined even
    /// while their animations run at different points.
    /// </summary>
    protected virtual void RefreshDefenseGauges(bool instant = false)
    {
        this.DefenseDamageGauge.MinAngle = SideGaugesAngleMin;
        this.DefenseDamageGauge.MaxAngle = this.angleAnimationByName[DefenseDamageAngle].CurrentAngle;
        this.DefensePlatingGauge.MinAngle = this.angleAnimationByName[DefenseDamageAngle].CurrentAngle;
        this.DefensePlatingGauge.MaxAngle = this.angleAnimationByName[DefensePlatingAngle].CurrentAngle;
        this.DefenseShieldGauge.MinAngle = this.angleAnimationByName[DefensePlatingAngle].CurrentAngle;
        this.DefenseShieldGauge.MaxAngle = this.angleAnimationByName[DefenseShieldAngle].CurrentAngle;
        this.DefenseMissedGauge.MinAngle = this.angleAnimationByName[DefenseShieldAngle].CurrentAngle;
        this.DefenseMissedGauge.MaxAngle = SideGaugesAngleMax;
    }

    protected virtual void RefreshAttackGauges(bool instant = false)
    {
        this.AttackDamageGauge.MinAngle = SideGaugesAngleMin;
        this.AttackDamageGauge.MaxAngle = this.angleAnimationByName[AttackDamageAngle].CurrentAngle;
        this.AttackPlatingGauge.MinAngle = this.angleAnimationByName[AttackDamageAngle].CurrentAngle;
        this.AttackPlatingGauge.MaxAngle = this.angleAnimationByName[AttackPlatingAngle].CurrentAngle;
        this.AttackShieldGauge.MinAngle = this.angleAnimationByName[AttackPlatingAngle].CurrentAngle;
        this.AttackShieldGauge.MaxAngle = this.angleAnimationByName[AttackShieldAngle].CurrentAngle;
        this.AttackMissedGauge.MinAngle = this.angleAnimationByName[AttackShieldAngle].CurrentAngle;
        this.AttackMissedGauge.MaxAngle = SideGaugesAngleMax;
    }

    /// <summary>
    /// For example, current 60 and losing 80 give a current bar from 0 to 60, a losing bar from 60
    /// to 80, and a lost bar from 80 to 100.
    /// </summary>
    protected virtual void RefreshManpowerGauges(bool instant = false)
    {
        if (this.DisplayManpower)
        {
            // With no manpower capacity, the whole group is hidden and none of the bars are
            // updated.
            if(this.maximumManpower == 0.0f)
            {
                this.ManpowerGroup.Visible = false;
                return;
            }

            this.ManpowerGroup.Visible = true;

            float currentManpower = this.angleAnimationByName[CurrentManpowerPercent].CurrentAngle;
            float losingManpower = this.angleAnimationByName[LosingManpowerPercent].CurrentAngle;

            // A current value of zero would give a bar of zero width, so the bar is hidden
            // instead.
            if (currentManpower > 0.0f)
            {
                this.CurrentManpowerGauge.Visible = true;
                this.CurrentManpowerGauge.PercentLeft = 0.0f;
                this.CurrentManpowerGauge.PercentRight = currentManpower;
            }
            else
            {
                this.CurrentManpowerGauge.Visible = false;
            }

            // Once the losing animation catches up with current, the band has no width and is
            // hidden.
            if (currentManpower != losingManpower)
            {
                this.LosingManpowerGauge.Visible = true;
                this.LosingManpowerGauge.PercentLeft = currentManpower;
                this.LosingManpowerGauge.PercentRight = losingManpower;
            }
            else
            {
                this.LosingManpowerGauge.Visible = false;
            }
            
            this.LostManpowerGauge.PercentLeft = losingManpower;
            this.LostManpowerGauge.PercentRight = 100.0f;

            this.CapturedShipGauge.Visible = this.GuiBattleCardHolder.EncounterEntity.Status == EncounterEntityStatus.Deactivated && !this.CurrentManpowerGauge.Visible && !this.LosingManpowerGauge.Visible;
            // CapturedShipCorners is optional and simply follows the captured gauge's visibility.
            if (this.CapturedShipCorners != null)
            {
                this.CapturedShipCorners.Visible = this.CapturedShipGauge.Visible;
            }
        }
    }

    /// <summary>
    /// For example, a threshold of 5 and 7 pods gives five "[boardingPod]" tokens, each followed by
    /// a space because index 4 is still below 6, and then "+2". With 3 pods the result is three
    /// tokens with no trailing space.
    /// </summary>
    protected virtual void RefreshBoardingPods()
    {
        if(this.BoardingPodsLabel != null)
        {
            if(this.DisplayManpower)
            {
                // FloorToInt drops any fractional part of the property value, so 2.9 pods shows as
                // 2.
                int currentBoardingPodsCount = Mathf.FloorToInt(this.GuiBattleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.EncounterShip.ActiveBoardingPodCount));
                if (currentBoardingPodsCount > 0)
                {
                    this.BoardingPodsLabel.Visible = true;

                    string boardingPodsLabel = string.Empty;
                    int overalPodCount = 0;
                    for(int index = 0; index < currentBoardingPodsCount; index++)
                    {
                        if(index < this.BoardingPodsThreshold)
                        {
                            boardingPodsLabel += "[boardingPod]";
                            if(index < currentBoardingPodsCount - 1)
                            {
                                boardingPodsLabel += " ";
                            }
                        }
                        else
                        {
                            overalPodCount++;
                        }
                    }

                    if(overalPodCount > 0)
                    {
                        boardingPodsLabel = boardingPodsLabel + "+" + overalPodCount.ToString();
                    }

                    this.BoardingPodsLabel.Text = boardingPodsLabel;
                }
                else
                {
                    this.BoardingPodsLabel.Visible = false;
                }
            }
            else
            {
                this.BoardingPodsLabel.Visible = false;
            }
        }
    }

	/// <summary>
	/// Every recorder is advanced on each call. Stats are computed before angle targets because the
	/// angle getters read defenseAllDamage, attackAllDamage and the hit ratios.
	/// </summary>
	protected override void ComputeAnimationsValuesIfNeeded(bool firstTime = false)
	{
		// Update all recent values recorders
		bool recordersHaveChanged = false;
		foreach (KeyValuePair<StaticString, TimeSpanValuesRecorder> recentValuesRecorder in this.recentValuesRecorderByProperty)
		{
			if (recentValuesRecorder.Value.Update(this.galaxyEncounter.CurrentTime))
			{
				recordersHaveChanged = true;
			}
		}

		// firstTime forces an initial computation even when no recorder has reported a change.
		if (firstTime || recordersHaveChanged)
		{
			this.UpdateDefenseStats();
			this.UpdateAttackStats();

			this.UpdateHealthGaugeAnimationStates();
			this.UpdateShieldGaugeAnimationStates();
			this.UpdateDefenseGaugeAnimationStates();
			this.UpdateAttackGaugeAnimationStates();
			this.UpdateManpowerGaugeAnimationStates();
		}
	}

	protected override void UpdateAnimationsCurrentAngles ()
	{
		base.UpdateAnimationsCurrentAngles ();

		// Every named animation is advanced with the same encounter time, so chained sectors move
		// in step.
		float taskCurrentTime = (float)this.galaxyEncounter.CurrentTime;

		this.angleAnimationByName[CurrentShieldAngle].UpdateCurrentAngle(taskCurrentTime);

		this.angleAnimationByName[DefenseDamageAngle].UpdateCurrentAngle(taskCurrentTime);
		this.angleAnimationByName[DefensePlatingAngle].UpdateCurrentAngle(taskCurrentTime);
		this.angleAnimationByName[DefenseShieldAngle].UpdateCurrentAngle(taskCurrentTime);

		this.angleAnimationByName[AttackDamageAngle].UpdateCurrentAngle(taskCurrentTime);
		this.angleAnimationByName[AttackPlatingAngle].UpdateCurrentAngle(taskCurrentTime);
		this.angleAnimationByName[AttackShieldAngle].UpdateCurrentAngle(taskCurrentTime);

		this.angleAnimationByName[CurrentManpowerPercent].UpdateCurrentAngle(taskCurrentTime);
		this.angleAnimationByName[LosingManpowerPercent].UpdateCurrentAngle(taskCurrentTime);
    }

	#endregion UI update methods

	#region Animations

	/// <summary>
	/// The target changes only when the shield ratio changes, and the ring then animates from its
	/// current angle toward the new one.
	/// </summary>
	private void UpdateShieldGaugeAnimationStates()
	{
		float currentTime = (float)this.galaxyEncounter.CurrentTime;

		float shipShieldAngle = this.GetShieldAngle();
		if (this.targetShieldAngle != shipShieldAngle)
		{
			this.targetShieldAngle = shipShieldAngle;
			this.angleAnimationByName[CurrentShieldAngle].SetTarget(this.targetShieldAngle, currentTime);
		}
	}

    /// <summary>
    /// Targets add up along the arc. For example, segment angles of 30, 10 and 10 give targets of
    /// 250, 260 and 270, and the missed sector then runs from 270 to 320.
    /// </summary>
    private void UpdateDefenseGaugeAnimationStates()
	{
		float currentTime = (float)this.galaxyEncounter.CurrentTime;

		// Defense gauge
		float shipDefenseDamageAngle = SideGaugesAngleMin + GetDefenseDamageAngle();
		if (this.targetDefenseDamageAngle != shipDefenseDamageAngle)
		{
			this.targetDefenseDamageAngle = shipDefenseDamageAngle;
			this.angleAnimationByName[DefenseDamageAngle].SetTarget(this.targetDefenseDamageAngle, currentTime);
		}

		// This builds on the stored damage target rather than the animated angle, so each target
		// is an exact sum of the segments before it.
		float shipDefensePlatingAngle = this.targetDefenseDamageAngle + GetDefensePlatingAngle();
		if (this.targetDefensePlatingAngle != shipDefensePlatingAngle)
		{
			this.targetDefensePlatingAngle = shipDefensePlatingAngle;
			this.angleAnimationByName[DefensePlatingAngle].SetTarget(this.targetDefensePlatingAngle, currentTime);
		}

		float shipDefenseShieldAngle = this.targetDefensePlatingAngle + GetDefenseShieldAngle();
		if (this.targetDefenseShieldAngle != shipDefenseShieldAngle)
		{
			this.targetDefenseShieldAngle = shipDefenseShieldAngle;
			this.angleAnimationByName[DefenseShieldAngle].SetTarget(this.targetDefenseShieldAngle, currentTime);
		}
	}

    /// <summary>
    /// Mirrors the defense chain, using the attack stats and the attack angle getters.
    /// </summary>
    private void UpdateAttackGaugeAnimationStates()
	{
		float currentTime = (float)this.galaxyEncounter.CurrentTime;

		// Attack Gauge
		float shipAttackDamageAngle = SideGaugesAngleMin + GetAttackDamageAngle();
		if (this.targetAttackDamageAngle != shipAttackDamageAngle)
		{
			this.targetAttackDamageAngle = shipAttackDamageAngle;
			this.angleAnimationByName[AttackDamageAngle].SetTarget(this.targetAttackDamageAngle, currentTime);
		}

		float shipAttackPlatingAngle = this.targetAttackDamageAngle + GetAttackPlatingAngle();
		if (this.targetAttackPlatingAngle != shipAttackPlatingAngle)
		{
			this.targetAttackPlatingAngle = shipAttackPlatingAngle;
			this.angleAnimationByName[AttackPlatingAngle].SetTarget(this.targetAttackPlatingAngle, currentTime);
		}

		float shipAttackShieldAngle = this.targetAttackPlatingAngle + GetAttackShieldAngle();
		if (this.targetAttackShieldAngle != shipAttackShieldAngle)
		{
			this.targetAttackShieldAngle = shipAttackShieldAngle;
			this.angleAnimationByName[AttackShieldAngle].SetTarget(this.targetAttackShieldAngle, currentTime);
		}
	}

    private void UpdateManpowerGaugeAnimationStates()
	{
		float currentTime = 0.0f;
		// With no encounter, the time falls back to 0 instead of reading CurrentTime.
		if (this.galaxyEncounter != null)
		{
			currentTime = (float)this.galaxyEncounter.CurrentTime;
		}

		// Manpower Gauges
		float shipCurrentManpowerPercent = GetManpowerPercent();
		// The previous target is saved before it is overwritten so the drop since the last
		// recompute can be measured.
		float previousCurrentManpowerPercent = this.targetCurrentManpowerPercent;
		if (this.targetCurrentManpowerPercent != shipCurrentManpowerPercent)
		{
			this.targetCurrentManpowerPercent = shipCurrentManpowerPercent;
			this.angleAnimationByName[CurrentManpowerPercent].SetTarget(this.targetCurrentManpowerPercent, currentTime);
		}

		// For example, a previous target of 80 and a new value of 60 give losing = 60 + 20 = 80, a
		// band from 60 to 80. On the next recompute with manpower still at 60, losing becomes 60
		// and the band shrinks away. An increase, such as 60 to 80, clamps the difference to 0, so
		// losing equals current.
		float shipLosingManpowerPercent = shipCurrentManpowerPercent + Mathf.Clamp(previousCurrentManpowerPercent - shipCurrentManpowerPercent, 0.0f, 100.0f);
		if (this.targetLosingManpowerPercent != shipLosingManpowerPercent)
		{
			this.targetLosingManpowerPercent = shipLosingManpowerPercent;
			this.angleAnimationByName[LosingManpowerPercent].SetTarget(this.targetLosingManpowerPercent, currentTime);
		}
	}

	#endregion Animations

	/// <summary>
	/// Totals the recorded received damage into defenseAllDamage and derives the hit ratio. With no
	/// shots received, the ratio is 0.
	/// </summary>
	private void UpdateDefenseStats()
	{
		float totalReceivedDamage = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceived].AccumulatedValue;
		float totalReceivedDamageHullPlating = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceivedAbsorbedByHullPlating].AccumulatedValue;
		float totalReceivedDamageShield = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceivedAbsorbedByShield].AccumulatedValue;

		this.defenseAllDamage = totalReceivedDamage + totalReceivedDamageHullPlating + totalReceivedDamageShield;

		float totalShotReceived = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.TotalShotReceived].AccumulatedValue;
		if (totalShotReceived != 0.0f)
		{
			float totalTargetHit = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.TotalHitReceived].AccumulatedValue;
			// Clamp01 keeps the ratio at most 1 even if the recorded hits exceed the recorded
			// shots.
			this.defenseHitRatio = Mathf.Clamp01(totalTargetHit / totalShotReceived);
		}
		else
		{
			this.defenseHitRatio = 0.0f;
		}
	}

	/// <summary>
	/// Does the same as UpdateDefenseStats, but for damage and shots this ship sent.
	/// </summary>
	private void UpdateAttackStats()
	{
		float totalDamageSent = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageApplied].AccumulatedValue;
		float totalDamageSentHullPlating = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageAppliedAbsorbedByHullPlating].AccumulatedValue;
		float totalDamageSentShield = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageAppliedAbsorbedByShield].AccumulatedValue;

		this.attackAllDamage = totalDamageSent + totalDamageSentHullPlating + totalDamageSentShield;
		
		float totalShotSent = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.TotalShotSent].AccumulatedValue;
		if (totalShotSent != 0.0f)
		{
			float totalTargetHit = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.TotalHitSent].AccumulatedValue;
			this.attackHitRatio = Mathf.Clamp01(totalTargetHit / totalShotSent);
		}
		else
		{
			this.attackHitRatio = 0.0f;
		}
	}

	/// <summary>
	/// For example, a shield of 50 with a maximum of 200 gives a ratio of 0.25, so 90 degrees. A
	/// maximum of zero gives 0.
	/// </summary>
	private float GetShieldAngle()
	{
		float maximumShield = this.GuiBattleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumShield);
		float shield = this.GuiBattleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.Shield);

		float shieldRatio = (maximumShield != 0.0f) ? (Mathf.Clamp01(shield / maximumShield)) : 0.0f;
		return shieldRatio * 360.0f;
	}

	/// <summary>
	/// Each segment angle is hitRatio times the 100-degree span times that category's share of all
	/// damage.
	/// </summary>
	private float GetDefenseDamageAngle()
	{
		if (this.defenseAllDamage == 0.0f)
		{
			return 0.0f;
		}
		// For example, a hit ratio of 0.5 gives a scale of 50. With 30 of 50 total damage, the
		// angle is 30 degrees.
		float scale = defenseHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalReceivedDamage = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceived].AccumulatedValue;
		return Mathf.Max(scale * totalReceivedDamage / this.defenseAllDamage);
	}

	private float GetDefensePlatingAngle()
	{
		if (this.defenseAllDamage == 0.0f)
		{
			return 0.0f;
		}
		float scale = defenseHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalReceivedDamageHullPlating = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceivedAbsorbedByHullPlating].AccumulatedValue;
		return Mathf.Max(scale * totalReceivedDamageHullPlating / this.defenseAllDamage);
	}

	private float GetDefenseShieldAngle()
	{
		if (this.defenseAllDamage == 0.0f)
		{
			return 0.0f;
		}
		float scale = defenseHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalReceivedDamageShield = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceivedAbsorbedByShield].AccumulatedValue;
		return Mathf.Max(scale * totalReceivedDamageShield / this.defenseAllDamage);
	}

	/// <summary>
	/// With the same formula as the defense side, the three attack segments add up to exactly
	/// attackHitRatio × 100 degrees.
	/// </summary>
	private float GetAttackDamageAngle()
	{
		if (this.attackAllDamage == 0.0f)
		{
			return 0.0f;
		}

		float scale = attackHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalDamageSent = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageApplied].AccumulatedValue;
		return scale * totalDamageSent / this.attackAllDamage;
	}

	private float GetAttackPlatingAngle()
	{
		if (this.attackAllDamage == 0.0f)
		{
			return 0.0f;
		}
		float scale = attackHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalDamageSentHullPlating = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageAppliedAbsorbedByHullPlating].AccumulatedValue;
		return scale * totalDamageSentHullPlating / this.attackAllDamage;
	}

	private float GetAttackShieldAngle()
	{
		if (this.attackAllDamage == 0.0f)
		{
			return 0.0f;
		}
		float scale = attackHitRatio * (SideGaugesAngleMax - SideGaugesAngleMin);

		float totalDamageSentShield = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageAppliedAbsorbedByShield].AccumulatedValue;
		return scale * totalDamageSentShield / this.attackAllDamage;
	}

	/// <summary>
	/// For example, a stock of 30 with a maximum of 120 gives 25. The ratio is clamped, so a stock
	/// above the maximum shows 100.
	/// </summary>
	private float GetManpowerPercent()
	{
		float currentManpower = this.GuiBattleCardHolder.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
		float manpowerRatio = (this.maximumManpower != 0.0f) ? (Mathf.Clamp01(currentManpower / this.maximumManpower)) : 0.0f;
		return 100.0f * manpowerRatio;
	}
}
