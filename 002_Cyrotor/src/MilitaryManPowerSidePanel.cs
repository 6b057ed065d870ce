/*
 * Shows the inspected empire's manpower and troop mix, and decides whether the enroll button can
 * be used. Refresh reads the stock, maximum, raw gain and upkeep, derives the net gain, and writes
 * the labels. It splits a half circle between infantry, tanks and planes by their troop weights,
 * drawing each share as an arc with a four-point curve that leads to its row. It then checks the
 * enroll conditions in a fixed order. Bind attaches to the empire's Refreshed event and creates
 * the three troop tooltip targets. Clicks post an enroll order, post a god-mode manpower transfer,
 * or open the troop management window.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MilitaryManPowerSidePanel : SidePanel
{
	public AgePrimitiveLabel ManPowerStockLabel;

	public AgePrimitiveLabel ManPowerRawGainLabel;

	public AgePrimitiveLabel ManPowerFleetSystemUpkeepLabel;

	public AgePrimitiveLabel ManPowerNetGainLabel;

	public AgePrimitiveArc InfantryArc;

	public AgeTransform InfantryGroup;

	public AgeTooltip InfantryTooltip;

	public AgePrimitiveLabel InfantryPowerValueLabel;

	public AgePrimitiveCurve InfantryCurve;

	public AgePrimitiveArc TankArc;

	public AgeTransform TankGroup;

	public AgeTooltip TankTooltip;

	public AgePrimitiveLabel TanksPowerValueLabel;

	public AgePrimitiveCurve TankCurve;

	public AgeTransform PlaneGroup;

	public AgePrimitiveArc PlaneArc;

	public AgeTooltip PlaneTooltip;

	public AgePrimitiveLabel PlanesPowerValueLabel;

	public AgePrimitiveCurve PlaneCurve;

	public AgeTransform ManPowerTitleGroup;

	public AgeTransform GroundBattleUnitsGroup;

	public AgeControlButton EnrollButton;

	public AgeTooltip EnrollTooltip;

	private Empire privateInspectedEmpire;

	/// <summary>
	/// These values are overwritten on every successful Refresh and are only read within that call.
	/// </summary>
	private float manPower = 0f;

	private float maxManPower = 0f;

	private float manPowerRawGain = 0f;

	private float manPowerFleetsSystemsUpkeep = 0f;

	private float manPowerNetGain = 0f;

	/// <summary>
	/// Running start angle for the next arc. It is reset to 0 at each Refresh and advanced by each
	/// visible arc, so the arcs follow one another in order.
	/// </summary>
	private float currentAngle = 0f;

	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		set
		{
			// The Refreshed handler is detached from the previous empire before the new one is
			// stored.
			if (this.InspectedEmpire != null)
			{
				this.InspectedEmpire.Refreshed -= this.Empire_Refreshed;
			}
			this.privateInspectedEmpire = value;
			if (this.InspectedEmpire != null)
			{
				this.InspectedEmpire.Refreshed += this.Empire_Refreshed;
			}
		}
	}

	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
		this.InfantryTooltip.Target = new GuiTroop(this.InspectedEmpire, GroundBattleTroopType.Infantry);
		this.InfantryTooltip.Context = this.InspectedEmpire;
		this.TankTooltip.Target = new GuiTroop(this.InspectedEmpire, GroundBattleTroopType.Tank);
		this.TankTooltip.Context = this.InspectedEmpire;
		this.PlaneTooltip.Target = new GuiTroop(this.InspectedEmpire, GroundBattleTroopType.Plane);
		this.PlaneTooltip.Context = this.InspectedEmpire;
		this.Dirty = true;
	}

	public void Unbind()
	{
		// Only the empire is cleared. The troop tooltips keep their targets until the next Bind.
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Without an empire, the panel logs a warning and leaves every label and button as it was.
		if (this.InspectedEmpire == null)
		{
			Gui.LogWarning("Trying to refresh MilitaryManPowerSidePanel without any InspectedEmpire");
			return;
		}
		this.manPower = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		this.maxManPower = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
		this.manPowerRawGain = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpower);
		this.manPowerFleetsSystemsUpkeep = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerUpkeep);
		// Net gain is raw gain minus upkeep. For example, a raw gain of 30 and an upkeep of 50
		// give -20.
		this.manPowerNetGain = this.manPowerRawGain - this.manPowerFleetsSystemsUpkeep;
		this.ManPowerStockLabel.Text = Gui.Localize("%MilitarySideManPowerValueFormat", new object[]
		{
			Gui.FormatAmount(this.manPower, true, true, false),
			Gui.FormatAmount(this.maxManPower, true, true, false)
		});
		this.ManPowerRawGainLabel.Text = Gui.Localize("%MilitarySideManPowerDeltaFormat", new object[]
		{
			this.manPowerRawGain.ToString(0, false, true)
		});
		// Upkeep is displayed negated, so it reads as a deduction.
		this.ManPowerFleetSystemUpkeepLabel.Text = Gui.Localize("%MilitarySideManPowerDeltaFormat", new object[]
		{
			(-this.manPowerFleetsSystemsUpkeep).ToString(0, false, true)
		});
		// A net loss can never be shown as larger than the current stock. With a stock of 15 and a
		// net of -20, the label shows -15.
		if (this.manPowerNetGain < 0f && -this.manPowerNetGain >= this.manPower)
		{
			this.manPowerNetGain = -this.manPower;
		}
		this.ManPowerNetGainLabel.Text = Gui.Localize("%MilitarySideManPowerDeltaFormat", new object[]
		{
			this.manPowerNetGain.ToString(0, false, true)
		});
		DepartmentOfDefense departmentOfDefense = this.InspectedEmpire.GetAgency<DepartmentOfDefense>();
		float infantryWeight = departmentOfDefense.GetTroopWeight(GroundBattleTroopType.Infantry);
		float tankWeight = departmentOfDefense.GetTroopWeight(GroundBattleTroopType.Tank);
		float planeWeight = departmentOfDefense.GetTroopWeight(GroundBattleTroopType.Plane);
		float totalWeight = infantryWeight + tankWeight + planeWeight;
		// Each share is its weight divided by the total, and all shares are 0 when the total is
		// not positive. For example, weights 2, 1 and 1 give 0.5, 0.25 and 0.25.
		float infantryShare = (totalWeight > 0f) ? (infantryWeight / totalWeight) : 0f;
		float tankShare = (totalWeight > 0f) ? (tankWeight / totalWeight) : 0f;
		float planeShare = (totalWeight > 0f) ? (planeWeight / totalWeight) : 0f;
		this.InfantryPowerValueLabel.Text = infantryShare.ToString(0, true, false);
		this.TanksPowerValueLabel.Text = tankShare.ToString(0, true, false);
		this.PlanesPowerValueLabel.Text = planeShare.ToString(0, true, false);
		this.currentAngle = 0f;
		// The call order sets the arc order. Infantry starts at angle 0, tanks continue from where
		// infantry ended, and planes come last.
		this.BindValueAndCurve(infantryShare, this.InfantryArc, this.InfantryCurve, this.InfantryGroup);
		this.BindValueAndCurve(tankShare, this.TankArc, this.TankCurve, this.TankGroup);
		this.BindValueAndCurve(planeShare, this.PlaneArc, this.PlaneCurve, this.PlaneGroup);
		this.ContentGroup.ArrangeChildren(false);
		// The panel height adds one vertical spacing, scaled by the current upscale factor, to the
		// arranged content height.
		base.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();
		DepartmentOfTheInterior departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		float influenceCost;
		float empireGrowthCost;
		// CalculateEnrollCosts returns the total enroll cost and fills in the influence and growth
		// costs. All three are shown in the description.
		float enrollCost = departmentOfTheInterior.CalculateEnrollCosts(out influenceCost, out empireGrowthCost);
		string description = Gui.Localize("%MilitarySideManPowerEnrollButtonDescription", new object[]
		{
			influenceCost,
			empireGrowthCost,
			enrollCost
		});
		float manpowerStock = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		float maximumManpowerStock = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
		DepartmentOfTheTreasury departmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// The influence cost is negated because the affordability check is passed a withdrawal of
		// empire points.
		float influenceWithdrawal = -influenceCost;
		// Only the first failing check applies. A full stock wins over a zero cost, which wins
		// over being unable to afford the influence.
		if (manpowerStock >= maximumManpowerStock)
		{
			this.EnrollButton.Enable = false;
			this.EnrollTooltip.Content = Gui.FormatFailure(description, FailureFlags.ManpowerFull, null, null, null);
		}
		else if (enrollCost <= 0f)
		{
			this.EnrollButton.Enable = false;
			this.EnrollTooltip.Content = Gui.FormatFailure(description, FailureFlags.SystemGrowthEmpty, null, null, null);
		}
		else if (!departmentOfTheTreasury.IsTransferOfResourcePossible(this.InspectedEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref influenceWithdrawal))
		{
			this.EnrollButton.Enable = false;
			this.EnrollTooltip.Content = Gui.FormatFailure(description, FailureFlags.CannotAffordEmpirePoints, new object[]
			{
				influenceCost
			}, null, null);
		}
		else
		{
			this.EnrollButton.Enable = true;
			this.EnrollTooltip.Content = description;
		}
	}

	private void BindValueAndCurve(float ratio, AgePrimitiveArc arc, AgePrimitiveCurve curve, AgeTransform baseline)
	{
		// A share under 1% hides both the arc and its curve, and leaves currentAngle unchanged for
		// the next troop type.
		if (ratio < 0.01f)
		{
			arc.AgeTransform.Visible = false;
			curve.AgeTransform.Visible = false;
		}
		else
		{
			arc.AgeTransform.Visible = true;
			curve.AgeTransform.Visible = true;
			arc.MinAngle = this.currentAngle;
			// A share covers 180 degrees times its ratio. Starting at 90 with a ratio of 0.25, the
			// arc spans 90 to 135 with a middle at 112.5.
			arc.MaxAngle = this.currentAngle + 180f * ratio;
			float middleAngle = 0.5f * (arc.MinAngle + arc.MaxAngle);
			Rect globalPosition = arc.AgeTransform.GetGlobalPosition();
			float radius = arc.AgeTransform.Width * 0.5f;
			float angleRadians = Mathf.Deg2Rad * (90f - middleAngle);
			// The arc's middle is projected onto its rim. A middle of 0 gives (center x, rect y),
			// 90 gives (rect right edge, center y), and 180 gives (center x, rect y plus the
			// width).
			float x = globalPosition.x + radius + radius * Mathf.Cos(angleRadians);
			float y = globalPosition.y + radius - radius * Mathf.Sin(angleRadians);
			Rect baselinePosition = baseline.GetGlobalPosition();
			// The rim point is made relative to the troop row, because the curve points below are
			// placed in that row's space.
			float rimX = x - baselinePosition.x;
			float rimY = y - baselinePosition.y;
			float rowLeft = 0f;
			float rowMiddle = baseline.Height * 0.5f;
			// Point 0 sits on the arc rim. Points 1 to 3 step toward the row's left edge: 20
			// scaled units out at the rim height, then 10 and 4 units out at the row's vertical
			// middle.
			this.AddPoint(0, curve, rimX, rimY);
			this.AddPoint(1, curve, rowLeft - 20f * AgeUtils.CurrentUpscaleFactor(), rimY);
			this.AddPoint(2, curve, rowLeft - 10f * AgeUtils.CurrentUpscaleFactor(), rowMiddle);
			this.AddPoint(3, curve, rowLeft - 4f * AgeUtils.CurrentUpscaleFactor(), rowMiddle);
			// The next visible arc starts where this one ends.
			this.currentAngle = arc.MaxAngle;
		}
	}

	private void AddPoint(int index, AgePrimitiveCurve curve, float x, float y)
	{
		Vector2 point = Vector2.zero;
		point.x = x;
		point.y = y;
		curve.SetPointPositionAt(index, point);
	}

	private void Empire_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void OnEnrollButtonClickCb(UnityEngine.GameObject obj = null)
	{
		OrderEnroll order = new OrderEnroll(this.InspectedEmpire.Index);
		this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnClickManPowerCb(UnityEngine.GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			// In god mode, clicking the manpower area posts a transfer of 100 manpower to the
			// inspected empire.
			Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, 100f);
			this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	private void OnUpgradeButtonClickCb(UnityEngine.GameObject obj = null)
	{
		Gui.GuiService.ShowWindow<GroundTroopManagementModalWindow>(false);
	}
}
