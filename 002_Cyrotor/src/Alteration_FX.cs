/*
 * Binds to the owning ship at ignite and forwards the Deactivation event to it, letting every
 * event pass on.
 */
using System.Collections;
using Cyrotor;

public class Alteration_FX : Alteration
{
	public GalaxyEncounterShip Ship { get; private set; }

	public Alteration_FX()
	{
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		// The owner must be a ship, because HandleEvent calls through this reference without a
		// null check.
		this.Ship = (base.Entity as GalaxyEncounterShip);
		global::Encounter.AssertNotNull(this.Ship);
		yield break;
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.Deactivation)
		{
			this.Ship.OnDeactivation();
		}
		return Alteration.EventResponse.Pass;
	}
}
