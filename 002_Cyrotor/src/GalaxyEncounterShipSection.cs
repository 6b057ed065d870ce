/*
 * Represents one ship section on the galaxy view and ties it to its simulated section, its parent
 * ship and its child modules. Ignite must run first: it stores the section and the ship, finds the
 * ship's section visuals named in the definition, then creates and ignites one module object per
 * simulated module, registering each in the repository before building the alteration controller.
 * Health changes and destruction are pushed from here to the visuals, to the modules and, for a
 * core section, to the ship. Release undoes this, destroying the module GameObjects and emptying
 * the module list.
 */
using AI;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AI;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity;
using Corale.Colore.Razer;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keypad;
using Cyrotor.IO;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GalaxyEncounterShipSection : GalaxyEncounterEntity, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	/// <summary>
	/// Simulated section set by Ignite and cleared by Release; the GUID getters return zero while
	/// it is null.
	/// </summary>
	private EncounterShipSection encounterShipSection;
	private GalaxyEncounterShip galaxyEncounterShip;
	/// <summary>
	/// Visuals owned by the parent ship and matched by name during Ignite; they receive the health
	/// ratio, and the first one supplies this section's position in UpdatePositionAndRotation.
	/// </summary>
	private List<GalaxyModuleShipSection> sectionVisuals = new List<GalaxyModuleShipSection>();
	/// <summary>
	/// Modules created by Ignite, in the order of the simulated section's module array; SubEntities
	/// yields them lazily in that order.
	/// </summary>
	private List<GalaxyEncounterModule> modules = new List<GalaxyEncounterModule>();
	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.encounterShipSection;
		}
	}
	public override IEncounterEntity Parent
	{
		get
		{
			return this.galaxyEncounterShip;
		}
	}
	public GalaxyEncounterShip GalaxyEncounterShip
	{
		get
		{
			return this.galaxyEncounterShip;
		}
	}
	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			int i = 0;
			while (i < this.modules.Count)
			{
				yield return this.modules[i];
				i++;
			}
			yield break;
		}
	}
	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			if (this.encounterShipSection != null)
			{
				return this.encounterShipSection.FlotillaEncounterGUID;
			}
			return GameEntityGUID.Zero;
		}
	}
	public GameEntityGUID ShipEncounterGUID
	{
		get
		{
			if (this.encounterShipSection != null)
			{
				return this.encounterShipSection.ShipEncounterGUID;
			}
			return GameEntityGUID.Zero;
		}
	}
	public override GameEntityGUID OcclusionGUID
	{
		get
		{
			if (this.galaxyEncounterShip != null)
			{
				return this.galaxyEncounterShip.OcclusionGUID;
			}
			return base.OcclusionGUID;
		}
	}
	/// <summary>
	/// Picks uniformly among the matched visuals; the integer Random.Range excludes its upper
	/// bound, so the index stays in range. Returns null when no visual was matched.
	/// </summary>
	public IGalaxyModuleSection GetRandomSectionVisual()
	{
		if (this.sectionVisuals.Count == 0)
		{
			return null;
		}
		int index = UnityEngine.Random.Range(0, this.sectionVisuals.Count);
		return this.sectionVisuals[index];
	}
	public IEnumerator Ignite(EncounterShipSection encounterShipSection, GalaxyEncounterShip parentShip, IGalaxyEncounterEntityRepository entityRepository)
	{
		if (encounterShipSection == null)
		{
			throw new ArgumentNullException("encounterShipSection");
		}
		this.galaxyEncounterShip = parentShip;
		base.EncounterEntityGUID = encounterShipSection.EncounterEntityGUID;
		this.encounterShipSection = encounterShipSection;
		// Looking up visuals needs a parent ship; a name with no matching visual is skipped rather
		// than failing.
		if (parentShip != null && encounterShipSection.SectionDefinition.VisualSectionNames != null)
		{
			for (int i = 0; i < encounterShipSection.SectionDefinition.VisualSectionNames.Length; i++)
			{
				GalaxyModuleShipSection sectionVisualByName = parentShip.GetSectionVisualByName(encounterShipSection.SectionDefinition.VisualSectionNames[i]);
				if (sectionVisualByName != null)
				{
					this.sectionVisuals.Add(sectionVisualByName);
					// The starting proportion is current health over maximum health, e.g. 30 of
					// 120 gives 0.25.
					sectionVisualByName.HealthProportion = encounterShipSection.GetPropertyValue(SimulationProperties.ShipSection.Health) / encounterShipSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
				}
			}
		}
		for (int j = 0; j < encounterShipSection.Modules.Length; j++)
		{
			GameObject moduleGameObject = new GameObject("Module#" + j);
			GalaxyEncounterModule galaxyModule = null;
			Transform moduleParentTransform = null;
			// Weapon and other modules go under this section's transform; squadron modules go
			// under the ship's parent instead, so they do not inherit the ship's motion through
			// the hierarchy.
			if (encounterShipSection.Modules[j].ModuleDefinition.Category == ModuleCategory.Weapon)
			{
				moduleParentTransform = this.myTransform;
				galaxyModule = moduleGameObject.AddComponent<GalaxyEncounterModule_Weapon>();
			}
			else if (encounterShipSection.Modules[j].ModuleDefinition.Category == ModuleCategory.Squadron)
			{
				moduleParentTransform = parentShip.transform.parent;
				galaxyModule = moduleGameObject.AddComponent<GalaxyEncounterModule_Squadron>();
				// Squadron modules also get an HxFxCollider, configured and loaded before the
				// module is ignited.
				HxFxCollider hxFxCollider = moduleGameObject.AddComponent<HxFxCollider>();
				hxFxCollider.SetRendererContextIndex(1);
				hxFxCollider.Load();
			}
			else
			{
				moduleParentTransform = this.myTransform;
				galaxyModule = moduleGameObject.AddComponent<GalaxyEncounterModule>();
			}
			if (galaxyModule != null)
			{
				// The module is parented and its local pose zeroed before its Ignite, so it starts
				// at its parent's origin.
				galaxyModule.transform.parent = moduleParentTransform;
				galaxyModule.transform.localPosition = Vector3.zero;
				galaxyModule.transform.localRotation = Quaternion.identity;
				// Each module's Ignite coroutine finishes before the module is registered and
				// listed, so the repository only receives ignited modules.
				yield return galaxyModule.Ignite(encounterShipSection.Modules[j], this, entityRepository);
				entityRepository.Register(galaxyModule);
				this.modules.Add(galaxyModule);
			}
		}
		// Alterations are built last, once every module exists.
		yield return this.BuildAlterationController();
		yield break;
	}
	/// <summary>
	/// Keeps the section's current offset from the ship and reapplies it to the ship's pose at the
	/// given time. The position offset is kept in the ship's frame, so it turns with the ship's
	/// rotation at that time. The actionId is not forwarded.
	/// </summary>
	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u)
	{
		// Without a parent ship, the current pose is returned unchanged.
		position = this.Position;
		rotation = this.Rotation;
		if (this.galaxyEncounterShip != null)
		{
			// The offset is expressed in the ship's frame: a ship at (10,0,0) with no rotation and
			// a section at (12,0,0) give (2,0,0); if at the given time the ship is at the origin
			// turned 90 degrees about Y, the result is (0,0,-2).
			Vector3 deltaPosition = Quaternion.Inverse(this.galaxyEncounterShip.Rotation) * (this.Position - this.galaxyEncounterShip.Position);
			Quaternion deltaRotation = Quaternion.Inverse(this.galaxyEncounterShip.Rotation) * this.Rotation;
			this.galaxyEncounterShip.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations, 0u);
			position += rotation * deltaPosition;
			rotation *= deltaRotation;
		}
	}
	public override void OnDestruction(double destructionDuration)
	{
		// Repeated or overlapping destruction calls are ignored.
		if (this.HasBeenDestroyed)
		{
			return;
		}
		if (this.IsBeingDestroyed)
		{
			return;
		}
		for (int i = 0; i < this.modules.Count; i++)
		{
			// Every module receives the destruction event before the base handling runs.
			this.modules[i].AlterationController.HandleEvent(global::AlterationController.Events.Destruction, new object[0]);
		}
		for (int j = 0; j < this.sectionVisuals.Count; j++)
		{
			this.sectionVisuals[j].HealthProportion = 0f;
		}
		base.OnDestruction(destructionDuration);
	}
	public override void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
	{
		base.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);
		// Only a core section forwards damage to the ship; the delta is negated, so a delta of -15
		// reports 15.
		if (this.encounterShipSection.SectionDefinition.IsCoreSection)
		{
			this.GalaxyEncounterShip.OnDamageReceived(-deltaHealth);
		}
		for (int i = 0; i < this.sectionVisuals.Count; i++)
		{
			this.sectionVisuals[i].HealthProportion = newHealthRatio;
		}
	}
	public override void Release()
	{
		// Each module's GameObject is destroyed directly, which also covers squadron modules
		// placed outside this section's hierarchy.
		base.Release();
		this.encounterShipSection = null;
		this.galaxyEncounterShip = null;
		for (int i = 0; i < this.modules.Count; i++)
		{
			this.modules[i].Release();
			UnityEngine.Object.DestroyImmediate(this.modules[i].gameObject);
		}
		this.modules.Clear();
	}
	public override void UpdatePositionAndRotation(double currentTime)
	{
		if (this.myTransform != null)
		{
			// The first matched visual supplies the position; the rotation is the ship's in both
			// branches.
			if (this.sectionVisuals != null && this.sectionVisuals.Count > 0)
			{
				this.Position = this.sectionVisuals[0].transform.position;
				this.Rotation = this.GalaxyEncounterShip.Rotation;
			}
			else
			{
				this.Position = this.myTransform.position;
				this.Rotation = this.GalaxyEncounterShip.Rotation;
			}
		}
	}
	protected override void BuildAlterations()
	{
		base.BuildAlterations();
		this.AlterationController.AddAlteration(new Alteration_Destruction());
		this.AlterationController.AddAlteration(new Alteration_UpdateProperty());
		this.AlterationController.AddAlteration(new Alteration_UpdateHealth());
		this.AlterationController.AddAlteration(new Alteration_Hit());
	}
}
