/*
 * Drives the visual steps of a planet destruction scene and is registered as the
 * IPlanetDestructionController service from Start until OnDestroy. The destroyer ship and target
 * planet are found by name among this object's descendants and cached. SpawnWeapon mounts a weapon
 * on the ship aimed at the planet and collects its prefixed particle-shooter objects, which
 * LaunchShot and StopShot switch on and off. LaunchImpact attaches a solid or gas impact effect to
 * the planet, and the planet methods move its PlanetoidRenderer through anomaly morphing to the
 * destroyed material and back via RestorePlanetState.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RealizationPlanetDestructionController : HxFxBehaviour, IPlanetDestructionController, IService
{
	[SerializeField]
	private GameObject weaponPrefab;

	[SerializeField]
	private string weaponFxPrefixName;

	[SerializeField]
	private string destroyerShipName;

	[SerializeField]
	private string targetPlanetName;

	[SerializeField]
	private string weaponAnchorName;

	[SerializeField]
	private GameObject impactSolidPlanetPrefab;

	[SerializeField]
	private GameObject impactGasPlanetPrefab;

	[SerializeField]
	private Material planetDestroyedMaterial;

	[SerializeField]
	private PlanetoidAnomaly planetDestroyedAnomaly;

	[NonSerialized]
	private GameObject shipGameObject;

	[NonSerialized]
	private GameObject targetPlanetGameObject;

	[NonSerialized]
	private GameObject weaponGameObject;

	[NonSerialized]
	private GameObject impactGameObject;

	[NonSerialized]
	private GameObject explosionGameObject;

	/// <summary>
	/// Material replaced by SwitchPlanetToDestroyedPlanet; RestorePlanetState puts it back and
	/// clears it, so a second restore does nothing.
	/// </summary>
	[NonSerialized]
	private Material planetIntactMaterial;

	private List<GameObject> weaponFxGameObjects = new List<GameObject>();

	private bool showGUI = true;

	public void SpawnWeapon()
	{
		// Any previous weapon is destroyed first, so at most one stays attached to the ship.
		if (this.weaponGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.weaponGameObject);
		}
		this.UpdateShipGameObjectIFN();
		this.UpdateTargetPlanetGameObjectIFN();
		if (this.shipGameObject != null && this.targetPlanetGameObject != null)
		{
			this.weaponGameObject = UnityEngine.Object.Instantiate<GameObject>(this.weaponPrefab);
			if (this.weaponGameObject != null)
			{
				MeshRenderer componentInChildren = this.weaponGameObject.GetComponentInChildren<MeshRenderer>();
				if (componentInChildren != null)
				{
					// Only the first MeshRenderer found is moved to the encounter layer.
					componentInChildren.gameObject.layer = GalaxyEncounter.EncounterLayerIndex;
				}
				List<HxFxParticleShooter> list = new List<HxFxParticleShooter>();
				this.weaponGameObject.transform.GetComponentsInChildren<HxFxParticleShooter>(list);
				// Shooters whose names start with the prefix are kept inactive until LaunchShot.
				this.weaponFxGameObjects.Clear();
				for (int i = 0; i < list.Count; i++)
				{
					GameObject gameObject = list[i].gameObject;
					string name = gameObject.name;
					if (name.StartsWith(this.weaponFxPrefixName))
					{
						gameObject.SetActive(false);
						this.weaponFxGameObjects.Add(gameObject);
					}
				}
				Transform weaponAnchor = this.shipGameObject.transform.FindDeepChild(this.weaponAnchorName);
				this.weaponGameObject.transform.SetParent(this.shipGameObject.transform, false);
				// The weapon is placed at the anchor's world position and then turned to face the
				// planet.
				this.weaponGameObject.transform.position = weaponAnchor.position;
				this.weaponGameObject.transform.LookAt(this.targetPlanetGameObject.transform);
				Transform bigWeaponAnchor = this.shipGameObject.transform.FindChild("BigWeaponAnchor");
				// The BigWeaponAnchor child is moved to the same spot as the weapon anchor.
				bigWeaponAnchor.position = weaponAnchor.position;
			}
		}
	}

	public void LaunchShot()
	{
		// Acts on the objects gathered by the last SpawnWeapon; before any spawn the list is
		// empty.
		foreach (GameObject weaponFxGameObject in this.weaponFxGameObjects)
		{
			weaponFxGameObject.SetActive(true);
		}
	}

	public void StopShot()
	{
		foreach (GameObject weaponFxGameObject in this.weaponFxGameObjects)
		{
			weaponFxGameObject.SetActive(false);
		}
	}

	public void LaunchImpact(PlanetDestructionImpactType impactType)
	{
		if (this.impactGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.impactGameObject);
		}
		this.UpdateTargetPlanetGameObjectIFN();
		if (this.targetPlanetGameObject != null)
		{
			// Any type other than solid or gas creates no impact object.
			if (impactType != PlanetDestructionImpactType.SolidPlanet)
			{
				if (impactType == PlanetDestructionImpactType.GasPlanet)
				{
					this.impactGameObject = UnityEngine.Object.Instantiate<GameObject>(this.impactGasPlanetPrefab);
				}
			}
			else
			{
				this.impactGameObject = UnityEngine.Object.Instantiate<GameObject>(this.impactSolidPlanetPrefab);
			}
			if (this.impactGameObject != null)
			{
				// Parenting with false keeps the prefab's local offset, now relative to the
				// planet.
				this.impactGameObject.transform.SetParent(this.targetPlanetGameObject.transform, false);
			}
		}
	}

	public void StopImpact()
	{
		if (this.impactGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.impactGameObject);
		}
	}

	public void LaunchMorphPlanetToDestroyedPlanet()
	{
		this.UpdateTargetPlanetGameObjectIFN();
		// Requires planetDestroyedMaterial even though this step only sets the anomaly; strength 0
		// starts the morph from the intact look.
		if (this.targetPlanetGameObject != null && this.planetDestroyedMaterial != null)
		{
			PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
			component.Anomaly = this.planetDestroyedAnomaly;
			component.AnomalyStrength = 0f;
		}
	}

	public void UpdateDestroyedPlanetMorphing(float morphRatio)
	{
		this.UpdateTargetPlanetGameObjectIFN();
		if (this.targetPlanetGameObject != null && this.planetDestroyedMaterial != null)
		{
			PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
			if (component.Anomaly != null)
			{
				// The ratio is applied as is, and only while an anomaly is set.
				component.AnomalyStrength = morphRatio;
			}
		}
	}

	public void SwitchPlanetToDestroyedPlanet()
	{
		this.UpdateTargetPlanetGameObjectIFN();
		if (this.targetPlanetGameObject != null && this.planetDestroyedMaterial != null)
		{
			PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
			// The intact material is saved before being replaced, for RestorePlanetState.
			this.planetIntactMaterial = component.Material;
			component.Anomaly = null;
			component.AnomalyStrength = 0f;
			component.Material = this.planetDestroyedMaterial;
		}
	}

	public void RestorePlanetState()
	{
		this.UpdateTargetPlanetGameObjectIFN();
		if (this.targetPlanetGameObject != null && this.planetIntactMaterial != null)
		{
			PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
			component.Material = this.planetIntactMaterial;
			this.planetIntactMaterial = null;
			component.Anomaly = null;
			component.AnomalyStrength = 0f;
		}
	}

	private void UpdateShipGameObjectIFN()
	{
		// Searches only while the cache is null; a destroyed object compares equal to null in
		// Unity, which triggers a new search by name.
		if (this.shipGameObject == null)
		{
			Transform transform = base.transform.FindDeepChild(this.destroyerShipName);
			if (transform != null)
			{
				this.shipGameObject = transform.gameObject;
			}
		}
	}

	private void InvalidateShipGameObject()
	{
		this.shipGameObject = null;
	}

	private void UpdateTargetPlanetGameObjectIFN()
	{
		if (this.targetPlanetGameObject == null)
		{
			Transform transform = base.transform.FindDeepChild(this.targetPlanetName);
			if (transform != null)
			{
				this.targetPlanetGameObject = transform.gameObject;
			}
		}
	}

	private void InvalidateTargetPlanetGameObject()
	{
		this.targetPlanetGameObject = null;
	}

	private void Start()
	{
		Cyrotor.Unity.Framework.Services.AddService<IPlanetDestructionController>(this);
	}

	private void OnDestroy()
	{
		Cyrotor.Unity.Framework.Services.RemoveService<IPlanetDestructionController>();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.H))
		{
			// H toggles showGUI.
			this.showGUI = !this.showGUI;
		}
	}
}
