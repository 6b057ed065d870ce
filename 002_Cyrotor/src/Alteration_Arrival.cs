/*
 * Stages a ship's arrival when the Arrival event carries its five timing values. Ignite reads the
 * realization delays and arrival motion values from the runtime registry. HandleEvent slides the
 * ship in through the UpdateFormationOffset event unless the arrival is instant, and shows its
 * visuals. It then schedules hulls, then turrets by order of appearance, then shields after the
 * last turret. Finally it repeats the visual step for owned squadron units and forwards the same
 * event to each squadron's own controller.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class Alteration_Arrival : Alteration
{
	private double delayMaxBetweenWeaponDeployements;

	private double delayBeforeShieldActivation;

	private float arrivalStartingOffset;

	private float arrivalMotionDuration;

	public GalaxyEncounterShip Ship { get; private set; }

	public Alteration_Arrival()
	{
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		this.Ship = (base.Entity as GalaxyEncounterShip);
		global::Encounter.AssertNotNull(this.Ship);
		this.delayMaxBetweenWeaponDeployements = Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBetweenWeaponDeployements");
		this.delayBeforeShieldActivation = Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBeforeShieldActivation");
		this.arrivalStartingOffset = Runtime.Registry.GetValue<float>("Gameplay/Encounter/ArrivalAttackerStartingOffset");
		this.arrivalMotionDuration = Runtime.Registry.GetValue<float>("Gameplay/Encounter/ArrivalAttackerMotionDuration");
		yield break;
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		// With fewer than five parameters the event is ignored. The casts below unbox exactly, so
		// a float where a double is expected throws InvalidCastException.
		if (eventName == AlterationController.Events.Arrival && parameters.Length >= 5)
		{
			double arrivalDelay = (double)parameters[0];
			double preferredDelay = (double)parameters[1];
			double turretsDeploymentDelay = (double)parameters[2];
			double modulesDeploymentDuration = (double)parameters[3];
			bool isInstant = (bool)parameters[4];
			if (!isInstant)
			{
				// Sent through this ship's own controller, so other alterations on the ship
				// receive it while this handler is still running.
				this.AlterationController.HandleEvent(AlterationController.Events.UpdateFormationOffset, new object[]
				{
					new Vector3(0f, 0f, this.arrivalStartingOffset),
					this.arrivalMotionDuration,
					true,
					(float)arrivalDelay,
					Alteration_UpdateFormationOffset.LerpFactorCalculationType.Linear
				});
			}
			for (int i = 0; i < this.Ship.Visuals.Length; i++)
			{
				if (isInstant)
				{
					this.Ship.Visuals[i].SetInitialStatus(true, GalaxyModuleStatusModifier.None);
				}
				else
				{
					this.Ship.Visuals[i].ArriveIn((float)arrivalDelay, GalaxyModuleStatusModifier.None);
				}
			}
			for (int j = 0; j < this.Ship.AvailableHulls.Length; j++)
			{
				this.Ship.AvailableHulls[j].DeployIn((float)(arrivalDelay + preferredDelay));
			}
			// Shrinks the preferred spacing when needed, so that the latest turret still finishes
			// within modulesDeploymentDuration.
			double delayBetweenWeaponDeployments = this.GetDelayBetweenWeaponDeployments(this.delayMaxBetweenWeaponDeployements, modulesDeploymentDuration);
			double lastTurretDeploymentTime = 0.0;
			for (int k = 0; k < this.Ship.AvailableTurrets.Length; k++)
			{
				double orderOfAppearance = this.Ship.AvailableTurrets[k].OrderOfAppearance + this.Ship.EncounterShip.ModuleOrderOfAppearanceOffset;
				// Example: arrivalDelay 1, turretsDeploymentDelay 0.5, order 2, spacing 0.25 and
				// duration 1 give 1 + 0.5 + 0.5 + 1 = 3.
				double turretDeploymentTime = arrivalDelay + turretsDeploymentDelay + orderOfAppearance * delayBetweenWeaponDeployments + (double)this.Ship.AvailableTurrets[k].DeploymentDuration;
				this.Ship.AvailableTurrets[k].DeployIn((float)turretDeploymentTime);
				if (turretDeploymentTime > lastTurretDeploymentTime)
				{
					lastTurretDeploymentTime = turretDeploymentTime;
				}
			}
			if (this.Ship.AvailableShields != null)
			{
				if (this.Ship.EncounterEntity.GetPropertyValue(SimulationProperties.Ship.MaximumShield) > float.Epsilon)
				{
					for (int l = 0; l < this.Ship.AvailableShields.Length; l++)
					{
						// The latest turret time starts at 0, so a ship with no turrets deploys
						// shields at delayBeforeShieldActivation alone, with no arrivalDelay
						// added.
						this.Ship.AvailableShields[l].DeployIn((float)(lastTurretDeploymentTime + this.delayBeforeShieldActivation));
					}
				}
				else
				{
					// A ship whose maximum shield is not above float.Epsilon keeps its shield
					// modules but marks them unpowered instead of deploying them.
					for (int m = 0; m < this.Ship.AvailableShields.Length; m++)
					{
						this.Ship.AvailableShields[m].ShieldPowered = false;
					}
				}
			}
			for (int n = 0; n < this.Ship.OwnedSquadrons.Count; n++)
			{
				GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = this.Ship.OwnedSquadrons[n];
				for (int unitIndex = 0; unitIndex < galaxyEncounterModule_Squadron.UnitVisuals.Count; unitIndex++)
				{
					if (isInstant)
					{
						galaxyEncounterModule_Squadron.UnitVisuals[unitIndex].SetInitialStatus(true, GalaxyModuleStatusModifier.None);
					}
					else
					{
						galaxyEncounterModule_Squadron.UnitVisuals[unitIndex].ArriveIn((float)arrivalDelay, GalaxyModuleStatusModifier.None);
					}
				}
				// Passes the original parameters on unchanged, so squadrons use the same arrival
				// timing as the ship.
				galaxyEncounterModule_Squadron.AlterationController.HandleEvent(eventName, parameters);
			}
		}
		// Always Pass, so later alterations in the list still see Arrival.
		return Alteration.EventResponse.Pass;
	}

	public override void Release()
	{
		this.Ship = null;
		base.Release();
	}

	/// <summary>
	/// Finds the turret whose order-scaled deployment ends last. If that fits within
	/// modulesDeploymentDuration, the preferred spacing stands; otherwise the overflow is taken out
	/// of that turret's share of spacing. Example: spacing 0.5 and a latest turret of order 4 with
	/// duration 1 end at 3. With 2 available, the overflow of 1 leaves 2 - 1 = 1 over 4 steps,
	/// giving 0.25, and 4 * 0.25 + 1 = 2 fits.
	/// </summary>
	private double GetDelayBetweenWeaponDeployments(double preferredDelay, double modulesDeploymentDuration)
	{
		int maxOrderOfAppearance = 0;
		double maxDeploymentTime = 0.0;
		for (int i = 0; i < this.Ship.AvailableTurrets.Length; i++)
		{
			int orderOfAppearance = this.Ship.AvailableTurrets[i].OrderOfAppearance + this.Ship.EncounterShip.ModuleOrderOfAppearanceOffset;
			double deploymentTime = orderOfAppearance * preferredDelay + (double)this.Ship.AvailableTurrets[i].DeploymentDuration;
			if (deploymentTime > maxDeploymentTime)
			{
				maxDeploymentTime = deploymentTime;
				maxOrderOfAppearance = orderOfAppearance;
			}
		}
		if (maxDeploymentTime <= modulesDeploymentDuration)
		{
			return preferredDelay;
		}
		double overflow = maxDeploymentTime - modulesDeploymentDuration;
		double availableTime = maxOrderOfAppearance * preferredDelay;
		// Also covers the case of order 0 with overflow: availableTime is then 0, so this returns
		// before the division.
		if (overflow > availableTime)
		{
			global::Encounter.LogError("There is not enough allocated time to deploy the turrets of the ship {0}", new object[]
			{
				this.Ship.name
			});
			return 0.0;
		}
		availableTime -= overflow;
		return availableTime / maxOrderOfAppearance;
	}
}
