/*
 * Turns UpdateHealth events carrying new health and delta into an OnUpdateHealth call with health
 * as a fraction of maximum. The maximum comes from the MaximumHealth simulation property fetched
 * in Ignite, or, for entities without a simulation object, from a salvo's own maximum. If neither
 * applies the maximum is 0 and the events pass unhandled. Release drops the property reference.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections;
using UnityEngine;

public class Alteration_UpdateHealth : Alteration
{
	/// <summary>
	/// Public so the property alteration can spot health changes by name.
	/// </summary>
	public static readonly StaticString HealthPropertyName = "Health";

	private static readonly StaticString MaximumHealthPropertyName = "MaximumHealth";

	private SimulationProperty maximumHealthProperty;

	public float MaximumHealth
	{
		get
		{
			if (this.maximumHealthProperty != null)
			{
				// The property value is cast to float on each read, so it follows later changes to
				// the maximum.
				return (float)this.maximumHealthProperty.Value;
			}
			GalaxyEncounterSalvo galaxyEncounterSalvo = this.Entity as GalaxyEncounterSalvo;
			if (galaxyEncounterSalvo != null)
			{
				return galaxyEncounterSalvo.MaximumHealth;
			}
			return 0f;
		}
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		if (this.Entity.SimulationObject != null)
		{
			this.maximumHealthProperty = this.Entity.SimulationObject.GetProperty(Alteration_UpdateHealth.MaximumHealthPropertyName);
			Encounter.AssertNotNull(this.maximumHealthProperty);
		}
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.UpdateHealth)
		{
			float maximumHealth = this.MaximumHealth;
			// A zero maximum passes the event on and also avoids dividing by zero below.
			if (maximumHealth == 0f)
			{
				return Alteration.EventResponse.Pass;
			}
			float newHealth = 0f;
			float deltaHealth = 0f;
			if (parameters.Length >= 2)
			{
				if (parameters[0] is float)
				{
					newHealth = (float)parameters[0];
				}
				if (parameters[1] is float)
				{
					deltaHealth = (float)parameters[1];
				}
				// A zero delta skips the callback but the event is still stopped. 30 of 120 gives
				// a ratio of 0.25, and 150 of 120 clamps to 1.
				if (deltaHealth != 0f)
				{
					float newHealthRatio = Mathf.Clamp01(newHealth / maximumHealth);
					this.Entity.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);
				}
				// Stop is returned only with two or more parameters; fewer fall through to Pass.
				return Alteration.EventResponse.Stop;
			}
		}
		return Alteration.EventResponse.Pass;
	}

	public override void Release()
	{
		base.Release();
		this.maximumHealthProperty = null;
	}
}
