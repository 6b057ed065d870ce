/*
 * Records hits between ships. At ignite it finds the ship for this entity: the entity itself, or a
 * ship-typed parent found through the filter. On a Hit event it asks the ship above the event's
 * source entity to record damage against that ship.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public class Alteration_Hit : Alteration
{
	private GalaxyEncounterShip galaxyEncounterShip;

	/// <summary>
	/// Filter on the Ship entity type, used to climb from any entity to the ship above it.
	/// </summary>
	private EncounterEntityFilterDefinition parentFilterToShip = new EncounterEntityFilterDefinition(EncounterEntityType.Ship, EncounterEntityTags.None);

	public Alteration_Hit()
	{
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		if (base.Entity is GalaxyEncounterShip)
		{
			this.galaxyEncounterShip = (GalaxyEncounterShip)base.Entity;
		}
		else
		{
			this.galaxyEncounterShip = (base.Entity.GetFilteredParent(this.parentFilterToShip, base.Entity) as GalaxyEncounterShip);
		}
		yield break;
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.Hit)
		{
			// Parameters are the source entity, the delay as a boxed double and the chance of
			// success as a boxed float. Any mismatch skips recording silently.
			if (this.galaxyEncounterShip != null && parameters.Length >= 3 && parameters[0] is IGalaxyEncounterEntity)
			{
				IGalaxyEncounterEntity galaxyEncounterEntity = (IGalaxyEncounterEntity)parameters[0];
				GalaxyEncounterShip galaxyEncounterShip = galaxyEncounterEntity.GetFilteredParent(this.parentFilterToShip, galaxyEncounterEntity) as GalaxyEncounterShip;
				if (galaxyEncounterShip != null && parameters[1] is double && parameters[2] is float)
				{
					double delay = (double)parameters[1];
					float chanceOfSuccess = (float)parameters[2];
					galaxyEncounterShip.RecordDamagesAgainstTarget(delay, chanceOfSuccess, this.galaxyEncounterShip);
				}
			}
			// Stop is returned for every Hit, recorded or not, so later alterations never receive
			// it.
			return Alteration.EventResponse.Stop;
		}
		return Alteration.EventResponse.Pass;
	}
}
