/*
 * Shows an entity's offensive and defensive military power as whole numbers and splits each into
 * two parts on horizontal gauges. Offense is split as kinetic plus missile against laser plus
 * beam, and defense as plating against shield absorption. Both target and context must be
 * non-null, although only the target, as an IMilitaryPowerBalanceProvider, is read.
 */
using Cyrotor.Extensions;

public class PanelFeatureMilitaryPowerBalance : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.", new object[0]);
			return;
		}
		IMilitaryPowerBalanceProvider provider = this.target as IMilitaryPowerBalanceProvider;
		if (provider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.OffenseLabel.Text = provider.OffensiveMilitaryPower.ToString(0, false, false);
		this.DefenseLabel.Text = provider.DefensiveMilitaryPower.ToString(0, false, false);
		float kineticMissilePower = provider.KineticPower + provider.MissilePower;
		float laserBeamPower = provider.LaserPower + provider.BeamPower;
		float totalOffensivePower = kineticMissilePower + laserBeamPower;
		// For example, kinetic 10, missile 5, laser 3 and beam 2 give a total of 20, split as 15
		// against 5.
		this.OffensiveBalanceGauge.Refresh(totalOffensivePower, kineticMissilePower, laserBeamPower);
		float totalAbsorption = provider.PlatingAbsorption + provider.ShieldAbsorption;
		this.DefensiveBalanceGauge.Refresh(totalAbsorption, provider.PlatingAbsorption, provider.ShieldAbsorption);
		// Layout runs after both gauges are refreshed, so the children are arranged with their new
		// contents.
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgePrimitiveLabel OffenseLabel;

	public AgePrimitiveLabel DefenseLabel;

	public RepartitionHorizontalGauge OffensiveBalanceGauge;

	public RepartitionHorizontalGauge DefensiveBalanceGauge;
}
