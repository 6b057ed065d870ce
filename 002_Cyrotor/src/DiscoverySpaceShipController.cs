/*
 * Keeps one ship instance as a child of this object, built either from an assigned prefab or from
 * a game Ship through the galaxy entity mapping service. Both setters destroy any existing
 * instance, clear the initialized flag and rebuild. Start builds from the serialized prefab, and
 * Update rebuilds whenever realizationShipPrefab no longer matches currentRealizationShipPrefab,
 * so assigning the prefab field alone swaps the ship on the next frame. Each successful build
 * parents the instance under this transform, then force-loads every IGalaxyModule found here and
 * below and marks it arrived.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class DiscoverySpaceShipController : MonoBehaviour
{
	[NonSerialized]
	private GameObject shipObject;

	[SerializeField]
	private GameObject realizationShipPrefab;

	[NonSerialized]
	private GameObject currentRealizationShipPrefab;

	private bool initialized;

	public string RealizationShipPrefabName
	{
		get
		{
			if (this.realizationShipPrefab != null)
			{
				return this.realizationShipPrefab.name;
			}
			return "Not available.";
		}
	}

	public void SetContentFromShipPrefab(GameObject shipPrefab)
	{
		if (this.shipObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.shipObject);
			this.shipObject = null;
		}
		this.realizationShipPrefab = shipPrefab;
		// InitializeFromPrefab returns early while initialized is true, so this reset is what lets
		// the new prefab be instantiated.
		this.initialized = false;
		this.InitializeFromPrefab();
	}

	public void SetContentFromGameShip(global::Ship ship)
	{
		if (this.shipObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.shipObject);
			this.shipObject = null;
		}
		// Both prefab fields go to null so Update sees them equal and does not destroy the mapped
		// ship on the next frame.
		this.realizationShipPrefab = null;
		this.currentRealizationShipPrefab = null;
		this.initialized = false;
		this.InitializeFromShip(ship);
	}

	protected void InitArrivedStatus()
	{
		bool arrived = true;
		IGalaxyModule[] galaxyModules = base.GetComponentsInChildren<IGalaxyModule>();
		for (int i = 0; i < galaxyModules.Length; i++)
		{
			galaxyModules[i].SetInitialStatus(arrived, GalaxyModuleStatusModifier.None);
		}
	}

	private void InitializeFromPrefab()
	{
		if (!this.initialized && this.realizationShipPrefab != null)
		{
			this.currentRealizationShipPrefab = this.realizationShipPrefab;
			this.shipObject = UnityEngine.Object.Instantiate(this.realizationShipPrefab);
			this.InitializeShipObject();
			this.initialized = true;
		}
	}

	private void InitializeFromShip(global::Ship ship)
	{
		IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
		if (galaxyEntityMappingService == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The IGalaxyEntityMappingService could not be found...");
		}
		InterpreterContext interpreterContext = null;
		// interpreterContext starts null and is passed by ref, so AddMappingInfo can supply the
		// context that Instantiate uses.
		ship.AddMappingInfo(ref interpreterContext, null);
		this.shipObject = galaxyEntityMappingService.Instantiate("EncounterShip", ship.SimulationObject, interpreterContext);
		if (this.shipObject == null)
		{
			global::Cyrotor.Diagnostics.LogWarning("Mapping not found for encounter ship: {0}", new object[]
			{
				ship.Name
			});
			// With no mapping, nothing is parented and initialized stays false.
			return;
		}
		this.InitializeShipObject();
		this.initialized = true;
	}

	private void Start()
	{
		this.InitializeFromPrefab();
	}

	private void OnDestroy()
	{
	}

	private void Update()
	{
		if (this.realizationShipPrefab != this.currentRealizationShipPrefab)
		{
			UnityEngine.Object.DestroyImmediate(this.shipObject);
			this.shipObject = null;
			this.initialized = false;
			this.InitializeFromPrefab();
		}
	}

	private void InitializeShipObject()
	{
		// Passing false keeps the instance's local position, rotation and scale as they are, now
		// relative to this object.
		this.shipObject.transform.SetParent(base.transform, false);
		// Modules are force-loaded before their arrived status is set.
		this.ForceLoadModule();
		this.InitArrivedStatus();
	}

	private void ForceLoadModule()
	{
		IGalaxyModule[] galaxyModules = base.GetComponentsInChildren<IGalaxyModule>();
		for (int i = 0; i < galaxyModules.Length; i++)
		{
			galaxyModules[i].ForceLoadIFN();
		}
	}
}
