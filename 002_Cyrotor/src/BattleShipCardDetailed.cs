using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Animated card displayed above a ship during battle.
/// </summary>
public class BattleShipCardDetailed : BattleEntityCardExtended
{
	#region Fields

	/// <summary>
	/// Gets or sets the health label.
	/// </summary>
	public AgePrimitiveLabel HealthLabel;

	/// <summary>
	/// Gets or sets the max health label.
	/// </summary>
	public AgePrimitiveLabel MaxHealthLabel;

	/// <summary>
	/// Gets or sets the cursor at the current health end of the losing health gauge.
	/// </summary>
	public AgePrimitiveSector LosingHealthCursorMin;

	/// <summary>
	/// Gets or sets the cursor at the losing health end of the losing health gauge.
	/// </summary>
	public AgePrimitiveSector LosingHealthCursorMax;

	/// <summary>
	/// Gets or sets the defense damage cursor.
	/// </summary>
	public AgePrimitiveSector DefenseDamageCursor;

	/// <summary>
	/// Gets or sets the defense plating cursor.
	/// </summary>
	public AgePrimitiveSector DefensePlatingCursor;

	/// <summary>
	/// Gets or sets the defense shield cursor.
	/// </summary>
	public AgePrimitiveSector DefenseShieldCursor;

	/// <summary>
	/// Gets or sets the attack damage cursor.
	/// </summary>
	public AgePrimitiveSector AttackDamageCursor;

	/// <summary>
	/// Gets or sets the attack plating cursor.
	/// </summary>
	public AgePrimitiveSector AttackPlatingCursor;

	/// <summary>
	/// Gets or sets the attack shield cursor.
	/// </summary>
	public AgePrimitiveSector AttackShieldCursor;

	/// <summary>
	/// Gets or sets the defense damage icon label.
	/// </summary>
	public AgePrimitiveLabel DefenseDamageIconLabel;

	/// <summary>
	/// Gets or sets the defense plating icon label.
	/// </summary>
	public AgePrimitiveLabel DefensePlatingIconLabel;

	/// <summary>
	/// Gets or sets the defense shield icon label.
	/// </summary>
	public AgePrimitiveLabel DefenseShieldIconLabel;

	/// <summary>
	/// Gets or sets the attack damage icon label.
	/// </summary>
	public AgePrimitiveLabel AttackDamageIconLabel;

	/// <summary>
	/// Gets or sets the attack plating icon label.
	/// </summary>
	public AgePrimitiveLabel AttackPlatingIconLabel;

	/// <summary>
	/// Gets or sets the attack shield icon label.
	/// </summary>
	public AgePrimitiveLabel AttackShieldIconLabel;

	/// <summary>
	/// Gets or sets the ship title label.
	/// </summary>
	public AgePrimitiveLabel ShipTitleLabel;

	/// <summary>
	/// Radius passed to SetPolarCoordinates when placing the side gauge icon labels.
	/// </summary>
	public float IconsRadius = 1.2f;
	#endregion

	#region Methods
	/// <summary>
	/// To be called once for loading.
	/// </summary>
	public override void Load()
	{
		base.Load();
        // These icon labels are moved to polar positions every Update. Pixel-perfect is turned off
        // for them.
        this.DefenseDamageIconLabel.AgeTransform.PixelPerfect = false;
        this.DefensePlatingIconLabel.AgeTransform.PixelPerfect = false;
        this.DefenseShieldIconLabel.AgeTransform.PixelPerfect = false;
        this.AttackDamageIconLabel.AgeTransform.PixelPerfect = false;
        this.AttackPlatingIconLabel.AgeTransform.PixelPerfect = false;
        this.AttackShieldIconLabel.AgeTransform.PixelPerfect = false;
	}

	/// <summary>
	/// Refresh the display.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshHealthLabel();
	}

	/// <summary>
	/// Update the display.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// The health cursors are 2-degree sectors, so they show only when the losing-health span
		// is at least 2 degrees. The side gauge cursors use a 1-degree threshold.
		this.LosingHealthCursorMin.AgeTransform.Visible = Mathf.Abs(this.LosingHealthGauge.MaxAngle - this.LosingHealthGauge.MinAngle) >= 2f;
		this.LosingHealthCursorMax.AgeTransform.Visible = Mathf.Abs(this.LosingHealthGauge.MaxAngle - this.LosingHealthGauge.MinAngle) >= 2f;

		this.DefenseDamageCursor.AgeTransform.Visible = Mathf.Abs(this.DefenseDamageGauge.MaxAngle - this.DefenseDamageGauge.MinAngle) >= 1f;
		this.DefensePlatingCursor.AgeTransform.Visible = Mathf.Abs(this.DefensePlatingGauge.MaxAngle - this.DefensePlatingGauge.MinAngle) >= 1f;
		this.DefenseShieldCursor.AgeTransform.Visible = Mathf.Abs(this.DefenseShieldGauge.MaxAngle - this.DefenseShieldGauge.MinAngle) >= 1f;

		this.AttackDamageCursor.AgeTransform.Visible = Mathf.Abs(this.AttackDamageGauge.MaxAngle - this.AttackDamageGauge.MinAngle) >= 1f;
		this.AttackPlatingCursor.AgeTransform.Visible = Mathf.Abs(this.AttackPlatingGauge.MaxAngle - this.AttackPlatingGauge.MinAngle) >= 1f;
		this.AttackShieldCursor.AgeTransform.Visible = Mathf.Abs(this.AttackShieldGauge.MaxAngle - this.AttackShieldGauge.MinAngle) >= 1f;

        this.PlaceSideGaugeIconLabel(this.DefensePlatingIconLabel, this.DefensePlatingGauge);
        this.PlaceSideGaugeIconLabel(this.DefenseShieldIconLabel, this.DefenseShieldGauge);

        // Attack icons are placed counter-clockwise and defence icons clockwise.
        this.PlaceSideGaugeIconLabel(this.AttackPlatingIconLabel, this.AttackPlatingGauge, true);
        this.PlaceSideGaugeIconLabel(this.AttackShieldIconLabel, this.AttackShieldGauge, true);
	}

	/// <summary>
	/// Refreshes the title.
	/// </summary>
	protected override void RefreshTitle()
	{
		// If the holder is not a GalaxyEncounterShip, an error is logged and the title label is
		// left unchanged.
		var guiGalaxyEncounterShip = this.GuiBattleCardHolder as GalaxyEncounterShip;
		if (guiGalaxyEncounterShip == null)
		{
			Gui.LogError("The BattleShipCardDetailed's GuiBattleCardHolder is not a GalaxyEncounterShip.");
			return;
		}

		var guiBattleShip = new GuiBattleShip(guiGalaxyEncounterShip.EncounterShip, false, true);
		string title = guiBattleShip.GetFullTitle(this.ShipTitleLabel, false);

		this.ShipTitleLabel.Text = string.Format("{0} {1}", Gui.GetSymbolString(guiGalaxyEncounterShip.EncounterShip.RoleName), title);
		// A holder from any empire other than the player's gets the enemy colour.
		this.ShipTitleLabel.TintColor = this.GuiBattleCardHolder.Empire != Gui.PlayerEmpire ? Gui.GetColor("ColorBattleEnemySide") : Gui.GetColor("ColorBattlePlayerSide");

		var shipDesign = guiGalaxyEncounterShip.EncounterShip.ShipDesign;
	}

	/// <summary>
	/// Refreshes the health gauges.
	/// </summary>
	/// <param name="instant">if set to <c>true</c> [instant].</param>
	protected override void RefreshHealthGauges(bool instant = false)
	{
		base.RefreshHealthGauges(false);

		// The cursors follow the animated angles in angleAnimationByName, not the target values.
		// Example: current 90 and losing 120 give cursors at 90–92 and 118–120.
		this.LosingHealthCursorMin.MinAngle = this.angleAnimationByName[CurrentHealthAngle].CurrentAngle;
		this.LosingHealthCursorMin.MaxAngle = this.angleAnimationByName[CurrentHealthAngle].CurrentAngle + 2f;

		this.LosingHealthCursorMax.MinAngle = this.angleAnimationByName[LosingHealthAngle].CurrentAngle - 2f;
		this.LosingHealthCursorMax.MaxAngle = this.angleAnimationByName[LosingHealthAngle].CurrentAngle;

	}

	/// <summary>
	/// Refreshes the defense gauges.
	/// </summary>
	/// <param name="instant">if set to <c>true</c> [instant].</param>
	protected override void RefreshDefenseGauges(bool instant = false)
	{
		base.RefreshDefenseGauges(false);

		// Each side cursor is a 2-degree sector ending at its gauge's animated angle.
		this.DefenseDamageCursor.MinAngle = this.angleAnimationByName[DefenseDamageAngle].CurrentAngle - 2f;
		this.DefenseDamageCursor.MaxAngle = this.angleAnimationByName[DefenseDamageAngle].CurrentAngle;

		this.DefensePlatingCursor.MinAngle = this.angleAnimationByName[DefensePlatingAngle].CurrentAngle - 2f;
		this.DefensePlatingCursor.MaxAngle = this.angleAnimationByName[DefensePlatingAngle].CurrentAngle;

		this.DefenseShieldCursor.MinAngle = this.angleAnimationByName[DefenseShieldAngle].CurrentAngle - 2f;
		this.DefenseShieldCursor.MaxAngle = this.angleAnimationByName[DefenseShieldAngle].CurrentAngle;
	}

	/// <summary>
	/// Refreshes the attack gauges.
	/// </summary>
	/// <param name="instant">if set to <c>true</c> [instant].</param>
	protected override void RefreshAttackGauges(bool instant = false)
	{
		base.RefreshAttackGauges(false);
		this.AttackDamageCursor.MinAngle = this.angleAnimationByName[AttackDamageAngle].CurrentAngle - 2f;
		this.AttackDamageCursor.MaxAngle = this.angleAnimationByName[AttackDamageAngle].CurrentAngle;

		this.AttackPlatingCursor.MinAngle = this.angleAnimationByName[AttackPlatingAngle].CurrentAngle - 2f;
		this.AttackPlatingCursor.MaxAngle = this.angleAnimationByName[AttackPlatingAngle].CurrentAngle;

		this.AttackShieldCursor.MinAngle = this.angleAnimationByName[AttackShieldAngle].CurrentAngle - 2f;
		this.AttackShieldCursor.MaxAngle = this.angleAnimationByName[AttackShieldAngle].CurrentAngle;
	}

	#region Health
	/// <summary>
	/// Refreshes the current health label.
	/// </summary>
	private void RefreshHealthLabel()
	{
		this.HealthLabel.Text = this.currentHealth.ToString(0);
		this.MaxHealthLabel.Text = this.maximumHealth.ToString(0);
	}

    private void PlaceSideGaugeIconLabel(AgePrimitiveLabel iconLabel, AgePrimitiveSector gauge, bool counterClockwise = false)
    {
        // The icon sits at the middle of the gauge arc and hides below a 1-degree span, the same
        // threshold as the side cursors. Example: angles 40 and 80 place it at 60.
        if (Mathf.Abs(gauge.MaxAngle - gauge.MinAngle) >= 1f)
        {
            iconLabel.AgeTransform.Visible = true;
            iconLabel.AgeTransform.SetPolarCoordinates((gauge.MinAngle + gauge.MaxAngle) * 0.5f, this.IconsRadius, counterClockwise);
        }
        else
        {
            iconLabel.AgeTransform.Visible = false;
        }
    }
	#endregion
	#endregion
}
