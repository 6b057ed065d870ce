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
		// A context is required for the panel to show, even though only the target is read
		// afterwards.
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
		// Kinetic plus missile power forms one share of the offensive gauge and laser plus beam
		// the other, e.g. 10+5 and 3+2 give a total of 20 split 15/5.
		float value = provider.KineticPower + provider.MissilePower;
		float value2 = provider.LaserPower + provider.BeamPower;
		float value3 = value + value2;
		this.OffensiveBalanceGauge.Refresh(value3, value, value2);
		float value4 = provider.PlatingAbsorption + provider.ShieldAbsorption;
		// The defensive gauge splits total absorption into its plating and shield parts.
		this.DefensiveBalanceGauge.Refresh(value4, provider.PlatingAbsorption, provider.ShieldAbsorption);
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgePrimitiveLabel OffenseLabel;

	public AgePrimitiveLabel DefenseLabel;

	public RepartitionHorizontalGauge OffensiveBalanceGauge;

	public RepartitionHorizontalGauge DefensiveBalanceGauge;
}
