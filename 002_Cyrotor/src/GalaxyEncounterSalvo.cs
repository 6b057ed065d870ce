/*
 * Models a salvo in a galaxy encounter and reports its health changes, the hits it takes and its
 * removal to a salvo alteration service fetched from Services. The service keys everything by an
 * integer salvo id, which it maps from the entity GUID. Ignite must run before the other calls,
 * since it sets the GUID, launcher, maximum health and id they rely on. OnDestructionComplete
 * removes the salvo from the service, while Release only clears local state.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GalaxyEncounterSalvo : GalaxyEncounterEntity
{
	public override EncounterEntity EncounterEntity
	{
		get
		{
			return null;
		}
	}

	public GalaxyEncounterModule_Weapon Launcher { get; private set; }

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Launcher;
		}
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Salvo;
		}
	}

	public float MaximumHealth { get; private set; }

	public override bool IsTrackedByDirector
	{
		get
		{
			return false;
		}
	}

	private float currentHealthRatio = 1f;

	/// <summary>
	/// A value of -1 means no id is held. OnDestructionComplete checks for it before removing the
	/// salvo.
	/// </summary>
	private int salvoId = -1;

	public GalaxyEncounterSalvo()
	{
	}

	/// <summary>
	/// Clears both destruction flags, so an instance that was destroyed is live again after being
	/// ignited.
	/// </summary>
	public void Ignite(GameEntityGUID encounterEntityGUID, GalaxyEncounterModule_Weapon weapon, float maximumHealth, int projectilesCount)
	{
		this.EncounterEntityGUID = encounterEntityGUID;
		this.Launcher = weapon;
		this.MaximumHealth = maximumHealth;
		IGalaxyEncounterSalvoAlterationService galaxyEncounterSalvoAlterationService = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		this.salvoId = galaxyEncounterSalvoAlterationService.GetSalvoId(encounterEntityGUID);
		this.HasBeenDestroyed = false;
		this.IsBeingDestroyed = false;
	}

	public override void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
	{
		double serverTime = 0;
		// A zero change sends no alteration, but the base update still runs.
		if (deltaHealth != 0.0f)
		{
			IGalaxyEncounterSalvoAlterationService galaxyEncounterSalvoAlterationService = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
			if (galaxyEncounterSalvoAlterationService != null)
			{
				// The last argument is the change as a fraction of maximum health. For example,
				// -25 against a maximum of 100 gives -0.25.
				galaxyEncounterSalvoAlterationService.AddAlteration(new GalaxyEncounterSalvoAlteration_UpdateHealth(salvoId, serverTime, newHealthRatio, deltaHealth / MaximumHealth));
			}
		}
		base.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);
	}

	public override void OnDestructionComplete()
	{
		this.Launcher = null;
		this.EncounterEntityGUID = GameEntityGUID.Zero;
		IGalaxyEncounterSalvoAlterationService galaxyEncounterSalvoAlterationService = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		// The id check skips removal for a salvo that was never ignited or was already removed.
		if (galaxyEncounterSalvoAlterationService != null && this.salvoId != -1)
		{
			galaxyEncounterSalvoAlterationService.RemoveSalvo(this.salvoId);
			this.salvoId = -1;
		}
		base.OnDestructionComplete();
	}

	public override void Release()
	{
		// Unlike OnDestructionComplete, this does not call RemoveSalvo on the service.
		base.Release();
		this.Launcher = null;
		this.salvoId = -1;
		this.EncounterEntityGUID = GameEntityGUID.Zero;
	}

	public void OnBeeingAttacked(GameEntityGUID targetEncounterGUID, GameEntityGUID salvoEncounterGUID, GalaxyWeaponDefinition weaponDefinition, double hitTime, double shootingDuration)
	{
		// Returns without recording anything when this salvo is not the target.
		if (this.EncounterEntityGUID != targetEncounterGUID)
		{
			return;
		}

		IGalaxyEncounterSalvoAlterationService galaxyEncounterSalvoAlterationService = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		if (galaxyEncounterSalvoAlterationService != null)
		{
			// Falls back to material index 0 when the definition or its material is missing.
			int projectileMaterial = (weaponDefinition != null && weaponDefinition.ProjectileMaterial != null) ? weaponDefinition.ProjectileMaterial.Index : 0;

			int otherSalvoId = galaxyEncounterSalvoAlterationService.GetSalvoId(salvoEncounterGUID);

			// The hit spans from hitTime to hitTime plus shootingDuration. For example, 10.0 and
			// 1.5 give an end time of 11.5.
			galaxyEncounterSalvoAlterationService.AddAlteration(new GalaxyEncounterSalvoAlteration_Attacked(this.salvoId, projectileMaterial, hitTime, hitTime + shootingDuration, otherSalvoId));
		}
	}

	protected override void BuildAlterations()
	{
		base.BuildAlterations();
		this.AlterationController.AddAlteration(new Alteration_UpdateProperty());
		this.AlterationController.AddAlteration(new Alteration_UpdateHealth());
		this.AlterationController.AddAlteration(new Alteration_Destruction());
	}

	protected override IEnumerator Start()
	{
		yield return this.StartCoroutine(this.BuildAlterationController());
		yield break;
	}
}
