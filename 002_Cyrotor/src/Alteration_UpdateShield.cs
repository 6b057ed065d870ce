/*
 * Applies shield state changes to each of the ship's shields. An UpdateShield with power at or
 * below zero unpowers every shield, and positive power changes nothing here. DeactivateShield and
 * ReactivateShield set the activated flag on each shield and notify the ship. Only an UpdateShield
 * with at least one parameter is stopped; the other events pass on.
 */
using Cyrotor;
using System.Collections;

public class Alteration_UpdateShield : Alteration
{
	public static readonly StaticString ShieldPropertyName = "Shield";

	public GalaxyEncounterShip Ship
	{
		get;
		private set;
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		this.Ship = (Entity as GalaxyEncounterShip);
		Encounter.AssertNotNull(this.Ship);
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.UpdateShield)
		{
			// A missing or non-float value leaves 0, which counts as depleted and unpowers the
			// shields.
			float shieldPower = 0f;
			if (parameters.Length >= 1)
			{
				if (parameters[0] is float)
				{
					shieldPower = (float)parameters[0];
				}
				// Nothing here powers shields back on; positive values fall straight through to
				// Stop.
				if (shieldPower <= 0f && this.Ship.AvailableShields != null)
				{
					for (int i = 0; i < this.Ship.AvailableShields.Length; i++)
					{
						this.Ship.AvailableShields[i].ShieldPowered = false;
					}
				}
				return Alteration.EventResponse.Stop;
			}
		}
		else if (eventName == AlterationController.Events.DeactivateShield)
		{
			if (this.Ship.AvailableShields != null)
			{
				for (int j = 0; j < this.Ship.AvailableShields.Length; j++)
				{
					this.Ship.AvailableShields[j].ShieldActivated = false;
				}
			}
			// The ship is notified even when it has no shield array.
			this.Ship.OnShieldDeactivation(true);
		}
		else if (eventName == AlterationController.Events.ReactivateShield)
		{
			if (this.Ship.AvailableShields != null)
			{
				for (int k = 0; k < this.Ship.AvailableShields.Length; k++)
				{
					this.Ship.AvailableShields[k].ShieldActivated = true;
				}
			}
			this.Ship.OnShieldDeactivation(false);
		}
		return Alteration.EventResponse.Pass;
	}
}
